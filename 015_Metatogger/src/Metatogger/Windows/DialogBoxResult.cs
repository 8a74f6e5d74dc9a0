namespace Metatogger.Windows;

/// <summary>
/// Provides a general result for a dialog.
/// </summary>
public enum DialogBoxResult
{
    /// <summary>
    /// True is the zero value, so an unassigned result reads as True, not NotSet.
    /// </summary>
    True,
    False,
    Cancelled,

    /// <summary>
    /// Defines a not set value (eg if the user closed the dialog without clicking on a button).
    /// </summary>
    NotSet
}
