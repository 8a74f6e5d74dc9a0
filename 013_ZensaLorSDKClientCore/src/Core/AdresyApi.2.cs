namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>Domyślne adresy usług licencjonowania według środowiska.</summary>
    /// <remarks>
    /// Pusty adres powoduje błąd wskazujący to miejsce, zamiast cichego powrotu do
    /// innego adresu.
    /// </remarks>
    public static class AdresyApi
    {
        /// <summary>Adres produkcyjnego serwera licencjonowania (bez końcowego ukośnika).</summary>
        public const string Produkcja = "https://api.licencjonowanie.example";
        /// <summary>Adres usługi na serwerze stagingu (bez końcowego ukośnika).</summary>
        public const string Staging = "https://api.stg-licencjonowanie.example";

        /// <summary>Adres serwera dla wskazanego środowiska, bez końcowego ukośnika. Brak adresu kończy się czytelnym błędem.</summary>
        public static string Dla(SrodowiskoLicencji srodowisko)
        {
            // Every value other than Produkcja falls to Staging, so a newly added environment
            // would silently use the staging address unless handled here.
            string adres = srodowisko == SrodowiskoLicencji.Produkcja ? Produkcja : Staging;
            // The check guards against either constant being emptied; a blank address would
            // otherwise become a relative base URI further on.
            if (string.IsNullOrWhiteSpace(adres))
            {
                throw new System.InvalidOperationException(
                    "Adres serwera dla środowiska " + srodowisko + " nie jest ustawiony w AdresyApi. " +
                    "Uzupełnij go w bibliotece albo podaj adres wprost w konfiguracji panelu (AdresApi).");
            }
            return adres.TrimEnd('/');
        }
    }
}
