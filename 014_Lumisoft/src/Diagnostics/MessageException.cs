/*
 * An exception type that ExceptionLoggerBase neither traces nor posts as a base cause.
 */
namespace Lumisoft.Diagnostics;

[Serializable]
public class MessageException : Exception
{
    public MessageException(string message)
        : base(message)
    { }
}
