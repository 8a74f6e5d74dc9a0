using System;
using System.Collections.Generic;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Licencja z listy „moich licencji” w koncie – lusterko
    /// <c>CustomerLicenseDto</c>, spłaszczone do tego, co potrzebuje okno licencji.
    ///
    /// <see cref="Poziom"/> to nazwa poziomu licencji, <see cref="Stan"/> to surowy
    /// stan licencji (np. <c>"active"</c>).
    /// </summary>
    public sealed class LicencjaKonta
    {
        /// <summary>Czekające prośby o zwolnienie stanowisk tej licencji.</summary>
        public IReadOnlyList<CzekajaceZwolnienie> CzekajaceZwolnienia { get; } =
            Array.Empty<CzekajaceZwolnienie>();

        public LicencjaKonta(string klucz, string nazwaProduktu, string symbolProduktu,
            string? poziom, string stan, DateTime? waznaDo, int stanowiskaZajete, int stanowiskaMax)
        {
            // Only the key is mandatory. Other strings fall back to empty, and Stan must never be
            // null because Czynna and Zakonczona call Trim on it.
            Klucz = klucz ?? throw new ArgumentNullException(nameof(klucz));
            NazwaProduktu = nazwaProduktu ?? string.Empty;
            SymbolProduktu = symbolProduktu ?? string.Empty;
            Poziom = poziom;
            Stan = stan ?? string.Empty;
            WaznaDo = waznaDo;
            StanowiskaZajete = stanowiskaZajete;
            // StanowiskaMax of 0 or below means no limit, so MaWolneStanowisko is true for any
            // seat count.
            StanowiskaMax = stanowiskaMax;
        }

        /// <summary>
        /// Wersja z identyfikatorem licencji i dostępem pracownika.
        /// </summary>
        public LicencjaKonta(string klucz, string nazwaProduktu, string symbolProduktu,
            string? poziom, string stan, DateTime? waznaDo, int stanowiskaZajete, int stanowiskaMax,
            int idLicencji, bool dostepPracownika)
            : this(klucz, nazwaProduktu, symbolProduktu, poziom, stan, waznaDo, stanowiskaZajete, stanowiskaMax)
        {
            // With the shorter constructor these stay 0 and false.
            IdLicencji = idLicencji;
            DostepPracownika = dostepPracownika;
        }

        /// <summary>
        /// Wersja z czekającymi prośbami o zwolnienie stanowisk. Pozostałe wersje
        /// mają te dane puste.
        /// </summary>
        public LicencjaKonta(string klucz, string nazwaProduktu, string symbolProduktu,
            string? poziom, string stan, DateTime? waznaDo, int stanowiskaZajete, int stanowiskaMax,
            int idLicencji, bool dostepPracownika, IReadOnlyList<CzekajaceZwolnienie>? czekajaceZwolnienia)
            : this(klucz, nazwaProduktu, symbolProduktu, poziom, stan, waznaDo,
                  stanowiskaZajete, stanowiskaMax, idLicencji, dostepPracownika)
        {
            // Never null, so callers can enumerate pending releases without a null check.
            CzekajaceZwolnienia = czekajaceZwolnienia ?? Array.Empty<CzekajaceZwolnienie>();
        }

        /// <summary>Identyfikator licencji w serwisie.</summary>
        public int IdLicencji { get; }

        /// <summary>Czy licencja jest widoczna przez dostęp pracownika.</summary>
        public bool DostepPracownika { get; }

        /// <summary>Klucz licencji.</summary>
        public string Klucz { get; }

        /// <summary>Nazwa produktu (programu).</summary>
        public string NazwaProduktu { get; }

        /// <summary>Krótki symbol produktu.</summary>
        public string SymbolProduktu { get; }

        /// <summary>Nazwa poziomu licencji; <c>null</c>, gdy API poziomu nie zna.</summary>
        public string? Poziom { get; }

        /// <summary>Stan licencji w surowym znaczeniu, np. <c>"active"</c>, <c>"suspended"</c>.</summary>
        public string Stan { get; }

        /// <summary>Ważna do; <c>null</c>, gdy licencja nie wygasa.</summary>
        public DateTime? WaznaDo { get; }

        /// <summary>
        /// Compared with StanowiskaMax in MaWolneStanowisko. 2 of 3 taken leaves a free seat, and 3
        /// of 3 leaves none.
        /// </summary>
        public int StanowiskaZajete { get; }

        /// <summary>Maksymalna liczba stanowisk (0 lub mniej – bez limitu).</summary>
        public int StanowiskaMax { get; }

        /// <summary>
        /// Czy licencja jest <b>czynna</b> – stan czynna i data ważności nie minęła.
        /// </summary>
        public bool Czynna =>
            string.Equals(Stan.Trim(), "active", StringComparison.OrdinalIgnoreCase) && !PoTerminie;

        /// <summary>
        /// Czy data ważności już minęła; <c>WaznaDo</c> bez wskazanej strefy
        /// jest traktowana jako UTC.
        /// </summary>
        public bool PoTerminie =>
            WaznaDo.HasValue && JakoUtc(WaznaDo.Value) < DateTime.UtcNow;

        /// <summary>Czy licencja jest zakończona (wygasła, cofnięta, anulowana albo po terminie).</summary>
        public bool Zakonczona =>
            Stan.Trim().ToLowerInvariant() switch
            {
                "expired" or "revoked" or "cancelled" or "canceled" => true,
                "active" => PoTerminie,
                _ => false,
            };

        /// <summary>
        /// A Local value is converted to UTC. Unspecified and Utc values are relabelled as UTC
        /// without shifting, so an Unspecified 12:00 is read as 12:00 UTC. Because Czynna and
        /// Zakonczona both use PoTerminie, an "active" license past its date is ended and not
        /// active.
        /// </summary>
        private static DateTime JakoUtc(DateTime data) =>
            data.Kind == DateTimeKind.Local ? data.ToUniversalTime() : DateTime.SpecifyKind(data, DateTimeKind.Utc);

        /// <summary>Czy jest wolne stanowisko, żeby <b>tę</b> licencję zająć.</summary>
        public bool MaWolneStanowisko => StanowiskaMax <= 0 || StanowiskaZajete < StanowiskaMax;

        /// <summary>Czy da się tę licencję wybrać – czynna i jest wolne stanowisko.</summary>
        public bool MoznaWybrac => Czynna && MaWolneStanowisko;
    }

    /// <summary>
    /// Jedna prośba o zwolnienie stanowiska czekająca w koncie.
    /// </summary>
    public sealed class CzekajaceZwolnienie
    {
        public CzekajaceZwolnienie(long idProsby, int idUrzadzenia, string komputer, int? idKonta, DateTime zgloszone)
        {
            IdProsby = idProsby;
            IdUrzadzenia = idUrzadzenia;
            // A null computer name becomes empty, so Komputer is never null.
            Komputer = komputer ?? string.Empty;
            IdKonta = idKonta;
            Zgloszone = zgloszone;
        }

        /// <summary>Identyfikator prośby w serwisie.</summary>
        public long IdProsby { get; }

        /// <summary>Identyfikator urządzenia, którego dotyczy prośba.</summary>
        public int IdUrzadzenia { get; }

        /// <summary>Nazwa komputera zapamiętana przy prośbie.</summary>
        public string Komputer { get; }

        /// <summary>Identyfikator subkonta, które zgłosiło prośbę, gdy jest znany.</summary>
        public int? IdKonta { get; }

        /// <summary>Kiedy prośbę zgłoszono.</summary>
        public DateTime Zgloszone { get; }
    }

    /// <summary>
    /// Wynik wyboru licencji z konta: albo licencja została zapisana na tym
    /// komputerze, albo nie – wtedy <see cref="Zdanie"/> mówi dlaczego.
    /// </summary>
    public sealed class WynikWyboruLicencji
    {
        /// <summary>
        /// The constructor is private, so results come only from Wciagnieta, which always succeeds,
        /// and Nie, which always fails.
        /// </summary>
        private WynikWyboruLicencji(bool udalo, string zdanie)
        {
            Udalo = udalo;
            Zdanie = zdanie;
        }

        /// <summary>
        /// This is true only for results built by Wciagnieta.
        /// </summary>
        public bool Udalo { get; }

        /// <summary>Zdanie do pokazania użytkownikowi.</summary>
        public string Zdanie { get; }

        /// <summary>
        /// Licencja zapisana na tym komputerze; stanowisko zajmie dopiero aktywacja.
        /// </summary>
        public static WynikWyboruLicencji Wciagnieta(string nazwaProduktu) =>
            new WynikWyboruLicencji(true,
                "Licencja " + nazwaProduktu
                + " jest zapisana na tym komputerze. Aktywuj go, żeby zajął stanowisko.");

        /// <summary>Nie udało się – <paramref name="zdanie"/> mówi dlaczego.</summary>
        public static WynikWyboruLicencji Nie(string zdanie) => new WynikWyboruLicencji(false, zdanie);
    }
}
