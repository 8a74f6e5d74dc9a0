/*
 * Collects trace text in an in-memory buffer, with writes and reads serialized by one lock.
 * ToString returns the collected text, or a message naming the listener when nothing was written.
 */
using System.Diagnostics;
using System.Text;

namespace Lumisoft.Diagnostics;

public sealed class StringTraceListener(string name) : TraceListener(name)
{
    public override bool IsThreadSafe => true;

    private readonly StringBuilder sb = new();
    private readonly Lock locker = new();

    public override void Write(string? message)
    {
        using var scope = locker.EnterScope();
        _ = sb.Append(message);
    }

    public override void WriteLine(string? message)
    {
        using var scope = locker.EnterScope();
        _ = sb.AppendLine(message);
    }

    public override string ToString()
    {
        using var scope = locker.EnterScope();
        return sb.Length == 0
            ? $"No trace for {Name}."
            : sb.ToString();
    }
}
