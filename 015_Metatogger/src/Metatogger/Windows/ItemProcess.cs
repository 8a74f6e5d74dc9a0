namespace Metatogger.Windows;

/// <summary>
/// Defines processes that involve a set of items like a ListView or a TreeView.
/// </summary>
public enum ItemProcess
{
    /// <summary>
    /// Designs a process applied to all items.
    /// </summary>
    All,

    /// <summary>
    /// Designs a process applied to selected items.
    /// </summary>
    Selected,

    /// <summary>
    /// Designs a process applied to checked items.
    /// </summary>
    Checked,

    /// <summary>
    /// Designs a process applied to selected tag grid cells
    /// </summary>
    SelectedTag,

    /// <summary>
    /// Designs a process applied to audio files with missing tags
    /// </summary>
    Missing
}
