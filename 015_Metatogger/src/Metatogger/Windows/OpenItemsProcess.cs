namespace Metatogger.Windows;

/// <summary>
/// Defines processes that involve opening a file or a folder.
/// </summary>
public enum OpenItemsProcess
{
    /// <summary>
    /// Designs a process applied to files and folders.
    /// </summary>
    All,

    /// <summary>
    /// Designs a process applied to files.
    /// </summary>
    Files,

    /// <summary>
    /// Designs a process applied to folders.
    /// </summary>
    Folders,

    /// <summary>
    /// Designs a process applied to application states.
    /// </summary>
    ApplicationStates,
}
