namespace Lumisoft.Terminal;

/// <summary>
/// Reason the host process is about to exit.
/// </summary>
public enum ExitReason
{
    /// <summary>The user pressed Ctrl+C.</summary>
    CtrlC,

    /// <summary>The user pressed Ctrl+Break.</summary>
    CtrlBreak,

    /// <summary>The terminal window or console session was closed.</summary>
    TerminalClosed,

    /// <summary>A user session logoff ended the process.</summary>
    UserLogoff,

    /// <summary>The machine is shutting down.</summary>
    MachineShutdown,

    /// <summary>The process exited through a normal shutdown path.</summary>
    ProcessExit,

    /// <summary>Any other reason.</summary>
    Other
}
