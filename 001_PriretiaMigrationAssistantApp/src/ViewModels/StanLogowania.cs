namespace Priretia.MigrationAssistant.App.ViewModels;

/// <summary>Stan wpisu w dzienniku operacji.</summary>
public enum StanLogowania
{
    /// <summary>
    /// Neutralny is the default value of this enum.
    /// </summary>
    Neutralny,
    Dobry,
    Ostrzezenie,
    Blad,
}
