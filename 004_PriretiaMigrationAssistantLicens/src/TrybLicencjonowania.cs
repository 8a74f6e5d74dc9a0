namespace Priretia.MigrationAssistant.Licensing;

/// <summary>
/// Tryb licencjonowania.
/// </summary>
public enum TrybLicencjonowania
{
    /// <summary>
    /// Staging is 0, so a Tryb that is never assigned means staging. NazwaTrybu also shows any
    /// unlisted value as staging.
    /// </summary>
    Staging = 0,
    Produkcja = 1,
    Wylaczone = 2,
}
