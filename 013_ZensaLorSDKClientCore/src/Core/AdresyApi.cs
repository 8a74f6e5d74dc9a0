namespace ZensaLor.SDK.Client.Core.Core;

/// <summary>
/// Publiczne adresy serwerów licencji.
///
/// Biblioteka sama wybiera adres dla środowiska z tej listy, zamiast przyjmować dowolny
/// adres wpisany w konfiguracji.
/// </summary>
public static class AdresyApi
{
    /// <summary>Produkcja.</summary>
    public const string Produkcja = "https://api.licencje.example";

    /// <summary>Staging.</summary>
    public const string Staging = "https://api.stg-licencje.example";

    /// <summary>
    /// Adres serwera dla środowiska, bez końcowego ukośnika.
    /// </summary>
    public static string Dla(SrodowiskoLicencji srodowisko)
    {
        // Any value other than Produkcja selects Staging, including an enum value that has not
        // been defined.
        var adres = srodowisko == SrodowiskoLicencji.Produkcja ? Produkcja : Staging;
        // If the chosen constant is blank, this throws instead of returning an unusable base
        // address.
        if (string.IsNullOrWhiteSpace(adres))
        {
            throw new InvalidOperationException(
                $"Adres serwera dla środowiska {srodowisko} nie jest ustawiony w AdresyApi. " +
                "Uzupełnij go w bibliotece albo podaj adres wprost w konfiguracji panelu (AdresApi).");
        }

        return adres.TrimEnd('/');
    }
}
