namespace Metatogger.Windows;

/// <summary>
/// Designs a process applied to a boolean and a set of possibilities.
/// </summary>
public enum CheckProcess
{
    /// <summary>
    /// Designs the process that sets the value to true.
    /// </summary>
    Check,

    /// <summary>
    /// Designs the process that sets the value to false.
    /// </summary>
    Uncheck,

    /// <summary>
    /// Designs the process that toggles the value.
    /// </summary>
    Invert,

    /// <summary>
    /// Design the process that sets the value to true, and all other possibilities to false.
    /// </summary>
    CheckAndUncheckOther,

    /// <summary>
    /// Design the process that sets the value to false, and all other possibilities to true.
    /// </summary>
    UncheckAndCheckOther
}
