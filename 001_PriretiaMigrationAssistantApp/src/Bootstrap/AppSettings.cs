using Priretia.MigrationAssistant.Data;
using Priretia.MigrationAssistant.Licensing;
using System;
using System.IO;
using Priretia.MigrationAssistant.Reporting;
using Priretia.MigrationAssistant.Sfera;
using SqlCacheConnectionStringBuilder = System.Data.SqlClient.SqlConnectionStringBuilder;

namespace Priretia.MigrationAssistant.App.Bootstrap
{
    public sealed class AppSettings
    {
        /// <summary>
        /// Used when the configuration gives no server.
        /// </summary>
        public string Serwer { get; set; } = "(local)";
        /// <summary>Baza wybrana w oknie logowania; bez niej program nie ma skąd czytać danych.</summary>
        public string Baza { get; set; }
        public string LoginAnalizy { get; set; }
        public string HasloAnalizy { get; set; }
        public string LoginZapisu { get; set; }
        public string HasloZapisu { get; set; }
        /// <summary>Operator GT do logowania przez Sferę.</summary>
        public string OperatorGt { get; set; } = "Szef";
        /// <summary>Hasło operatora do Sfery; puste — bez hasła.</summary>
        public string OperatorGtHaslo { get; set; } = string.Empty;
        /// <summary>Sfera uruchamiana w tle.</summary>
        public bool SferaWTle { get; set; } = true;
        public bool TylkoAnaliza { get; set; }
        /// <summary>Adres serwera licencji z ustawień.</summary>
        public string AdresApiLicencji { get; set; }
        public string KatalogPrzebiegow { get; set; }
        public string KatalogDanych { get; set; }

        /// <summary>Katalog przebiegów (logi) — podany albo domyślny (podkatalog <c>przebiegi</c> katalogu domyślnego).</summary>
        public string KatalogPrzebiegowLubDomyslny =>
            string.IsNullOrWhiteSpace(KatalogPrzebiegow)
                ? Path.Combine(Priretia.MigrationAssistant.Reporting.ServiceCollectionExtensions.KatalogDomyslny(), "przebiegi")
                : KatalogPrzebiegow;

        public GtConnectionSettings Polaczenia()
        {
            // Called while the host is being built, so a missing database stops startup before any
            // connection string is created.
            if (string.IsNullOrWhiteSpace(Baza))
            {
                throw new InvalidOperationException("Nie wskazano bazy podmiotu — wybierz podmiot w oknie logowania.");
            }

            // An empty LoginAnalizy means integrated security. In TylkoAnaliza mode no write login
            // is passed, and integrated mode gets write access switched off.
            return string.IsNullOrWhiteSpace(LoginAnalizy)
                ? GtConnectionSettings.Zintegrowana(Serwer, Baza, !TylkoAnaliza)
                : GtConnectionSettings.ZLoginami(
                    Serwer,
                    Baza,
                    LoginAnalizy,
                    HasloAnalizy,
                    TylkoAnaliza ? null : LoginZapisu,
                    TylkoAnaliza ? null : HasloZapisu);
        }

        /// <summary>
        /// Ustawienia licencji: połączenie do cache'u licencji (<see cref="PolaczenieLicencji"/>),
        /// nazwa bazy, tryb wydania i adres serwera licencji.
        /// </summary>
        public UstawieniaLicencji Licencja() =>
            new UstawieniaLicencji
            {
                PolaczenieCache = PolaczenieLicencji(Polaczenia()),
                NazwaBazy = Baza,
                Tryb = SrodowiskoWydania.Tryb,
                AdresApi = AdresApiDlaBuildu(),
                WymagajHttps = WymagajHttpsDlaAdresu(AdresApiDlaBuildu()),
                PlatnosciWlaczone = true
            };

        /// <summary>Połączenie do cache'u licencji — połączenie zapisu, gdy jest, inaczej analizy;
        /// z własną nazwą aplikacji.</summary>
        private static string PolaczenieLicencji(GtConnectionSettings polaczenia)
        {
            // Prefers the write connection when one exists, so the licence cache uses the same
            // account that writes to the database.
            string bazowe = polaczenia.MaZapis ? polaczenia.Zapis : polaczenia.Analiza;
            return new SqlCacheConnectionStringBuilder(bazowe)
            {
                // rozpoznanie sesji licencji w Activity Monitorze
                ApplicationName = "Asystent Migracji GT (licencja)"
            }.ConnectionString;
        }

        /// <summary>
        /// TLS obowiązkowy dla każdego adresu.
        /// </summary>
        private static bool WymagajHttpsDlaAdresu(string adres)
        {
            return true;
        }

        /// <summary>
        /// Adres serwera licencji dla bieżącego builda — tu bez jawnego adresu (null).
        /// </summary>
        private string AdresApiDlaBuildu()
        {
            return null;
        }

        /// <summary>
        /// Sfera logs in with the analysis SQL login, not the write login.
        /// </summary>
        public SferaSettings Sfera() =>
            new SferaSettings
            {
                Serwer = Serwer,
                Baza = Baza,
                Operator = OperatorGt,
                OperatorHaslo = OperatorGtHaslo,
                Uzytkownik = LoginAnalizy,
                UzytkownikHaslo = HasloAnalizy,
                WTle = SferaWTle
            };

        /// <summary>
        /// Limit rekordów analizy przekazywany do kontekstu zadań; domyślnie 5000.
        /// </summary>
        public int MaksRekordowAnalizy { get; set; } = 5000;

        /// <summary>
        /// Tylko zadania podstawowe w katalogu zadań (domyślnie) albo wszystkie odnalezione.
        /// </summary>
        public bool TylkoZadaniaPodstawowe { get; set; } = true;
    }
}
