namespace Priretia.MigrationAssistant.App.ViewModels;

/// <summary>
/// Rola, w jakiej pracuje kreator.
/// </summary>
public enum TrybPracy
{
    /// <summary>
    /// Serwisant is the default value and the fallback in TrybStore.
    /// </summary>
    Serwisant,
    Klient,
}
