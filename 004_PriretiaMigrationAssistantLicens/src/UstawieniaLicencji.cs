using System;

namespace Priretia.MigrationAssistant.Licensing;

/// <summary>
/// Parametry licencjonowania.
/// </summary>
public sealed class UstawieniaLicencji
{
    /// <summary>
    /// Licencjonowanie wyłączone całkowicie.
    /// </summary>
    public bool Wylaczone => Tryb == TrybLicencjonowania.Wylaczone;

    /// <summary>
    /// Połączenie z bazą podmiotu, w której licencja przechowuje swoje dane.
    /// </summary>
    public string PolaczenieCache { get; set; } = null!;

    /// <summary>
    /// Nazwa bazy podmiotu, w której siedzi licencja.
    /// </summary>
    public string NazwaBazy { get; set; } = null!;

    /// <summary>
    /// Adres API systemu obsługi licencji.
    /// </summary>
    public string AdresApi { get; set; } = null!;

    /// <summary>
    /// Tryb licencjonowania.
    /// </summary>
    public TrybLicencjonowania Tryb { get; set; }

    /// <summary>
    /// Z taką nazwą produkt zgłaszany jest przy aktywacji.
    /// </summary>
    public string ProgramInsert { get; set; } = "SUBIEKT_GT";

    public bool PlatnosciWlaczone { get; set; }

    public bool WymagajHttps { get; set; } = true;

    /// <summary>
    /// Nazwa trybu po polsku.
    /// </summary>
    public string NazwaTrybu => Tryb switch
    {
        TrybLicencjonowania.Produkcja => "produkcja",
        TrybLicencjonowania.Wylaczone => "wyłączone",
        _ => "staging",
    };

    /// <summary>
    /// Sprawdza, czy licencjonowanie dostało połączenie z bazą podmiotu.
    /// </summary>
    public void Sprawdz()
    {
        // When licensing is off, the check passes even with no connection, so the other settings
        // may stay unset.
        if (Wylaczone)
        {
            return;
        }

        // Null (the starting value), empty and whitespace-only strings all count as a missing
        // connection.
        if (string.IsNullOrWhiteSpace(PolaczenieCache))
        {
            // This throws instead of returning a result, so a caller that runs the check at
            // startup stops there when the connection is missing.
            throw new InvalidOperationException(
                "Licencjonowanie nie dostało połączenia z bazą podmiotu. Licencja przechowuje swoje dane w bazie podmiotu, więc bez tego połączenia nie wystartuje - sprawdź, czy w oknie logowania wybrano serwer i podmiot.");
        }
    }
}
