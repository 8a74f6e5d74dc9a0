/*
 * Trace listener that collects everything written to it in memory and returns it as one string. A
 * single lock guards the builder in Write, WriteLine and ToString, which is what lets IsThreadSafe
 * report true.
 */
using System.Text;
using System.Diagnostics;

namespace Lumisoft {
    internal sealed class StringTraceListener(string name) : TraceListener(name) {
        public override bool IsThreadSafe => true;

        private readonly StringBuilder sb = new();
        private readonly System.Threading.Lock locker = new();

        public override void Write(string message) {
            using var _ = locker.EnterScope();
            sb.Append(message);
        }

        public override void WriteLine(string message) {
            using var _ = locker.EnterScope();
            sb.AppendLine(message);
        }

        public override string ToString() {
            using var _ = locker.EnterScope();
            if (sb.Length == 0)
                return $"No trace for {Name}.";
            return sb.ToString();
        }
    }
}
