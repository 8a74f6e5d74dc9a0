using Priretia.MigrationAssistant.Core.Licencje;

namespace Priretia.MigrationAssistant.Licensing;

/// <summary>
/// Środowisko licencji — stała kompilacji, nie konfiguracja.
/// Nie zmienia się przez konfigurację na miejscu.
/// </summary>
public static class SrodowiskoWydania
{
    /// <summary>
    /// Fixed at compile time. Changing the mode means changing this line and rebuilding.
    /// </summary>
    public static readonly TrybLicencjonowania Tryb = TrybLicencjonowania.Produkcja;
}
