using System;
using System.Globalization;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Stan licencji do pokazania w programie i do decyzji, czy program może zapisywać.
    /// </summary>
    public sealed class StanLicencji
    {
        // === Konstruktory stanów nazwanych (nie nazwanych parametrami bool,
        // bo nazwa mówi, czemu dany stan powstał) ===

        private StanLicencji(
            bool egzekwowana, bool dostepne, bool wazna, bool demo,
            string? typ, string opis, string? powod, DateTime? wygasa, bool zCache,
            bool wymagaZalogowania = false, bool zablokowanaZegarem = false)
        {
            Egzekwowana = egzekwowana;
            Dostepne = dostepne;
            Wazna = wazna;
            Demo = demo;
            Typ = typ;
            Opis = opis;
            Powod = powod;
            Wygasa = wygasa;
            ZPamieciPodrecznej = zCache;
            WymagaZalogowaniaNaKonto = wymagaZalogowania;
            ZablokowanaPoZmianieCzasu = zablokowanaZegarem;
        }

        /// <summary>Czy sprawdzanie licencji jest włączone.</summary>
        public bool Egzekwowana { get; }

        /// <summary>
        /// Czy udało się ustalić stan licencji.
        /// Nie to samo co <see cref="Wazna"/> false.
        /// </summary>
        public bool Dostepne { get; }

        /// <summary>Czy licencja jest ważna.</summary>
        public bool Wazna { get; }

        /// <summary>Wersja demonstracyjna.</summary>
        public bool Demo { get; }

        /// <summary>Typ licencji (np. "demo", "subscription") albo <c>null</c>.</summary>
        public string? Typ { get; }

        /// <summary>Krótki opis stanu do wyświetlenia.</summary>
        public string Opis { get; }

        /// <summary>Powód braku ważnej licencji; inaczej <c>null</c>.</summary>
        public string? Powod { get; }

        /// <summary>Data wygaśnięcia; <c>null</c>, gdy licencja bezterminowa lub brak licencji.</summary>
        public DateTime? Wygasa { get; }

        /// <summary>
        /// Czy stan pochodzi z pamięci podręcznej (bez połączenia), nie z serwera.
        /// </summary>
        public bool ZPamieciPodrecznej { get; }

        /// <summary>
        /// Czy do pracy trzeba się zalogować na konto.
        /// </summary>
        public bool WymagaZalogowaniaNaKonto { get; }

        /// <summary>
        /// Czy licencję zablokowano po wykryciu zmiany czasu na komputerze.
        /// </summary>
        public bool ZablokowanaPoZmianieCzasu { get; }

        /// <summary>
        /// Czy program powinien odmówić zapisu dalszych dokumentów.
        /// Pochodzi z <see cref="Egzekwowana"/> && !<see cref="Wazna"/>.
        /// </summary>
        public bool BlokujeZapis => Egzekwowana && !Wazna;

        // === Budowniczowie - progi i teksty są w SDK, nie w programie ===

        /// <summary>Stan przed pierwszym sprawdzeniem. Nie mylić z <see cref="Brak"/>.</summary>
        public static StanLicencji NieSprawdzona() => new StanLicencji(
            egzekwowana: true, dostepne: false, wazna: false, demo: false,
            typ: null, opis: "Licencja: sprawdzanie…", powod: null, wygasa: null, zCache: false);

        /// <summary>Sprawdzanie licencji wyłączone konfiguracją (wersja robocza).</summary>
        public static StanLicencji Wylaczone() => new StanLicencji(
            egzekwowana: false, dostepne: false, wazna: false, demo: false,
            typ: null, opis: "Licencja: wyłączona (wersja robocza)", powod: null, wygasa: null, zCache: false);

        /// <summary>Sprawdzanie włączone, ale stanu licencji nie udało się ustalić.</summary>
        public static StanLicencji Niedostepne(string? powod) => new StanLicencji(
            egzekwowana: true, dostepne: false, wazna: false, demo: false,
            typ: null, opis: "Licencja: niedostępna", powod: powod, wygasa: null, zCache: false);

        /// <summary>Sprawdzono, ale brak ważnej licencji.</summary>
        public static StanLicencji Brak(string? powod) => new StanLicencji(
            egzekwowana: true, dostepne: true, wazna: false, demo: false,
            typ: null, opis: "Licencja: brak", powod: powod, wygasa: null, zCache: false);

        /// <summary>
        /// Do pracy trzeba się zalogować na konto.
        /// </summary>
        public static StanLicencji WymagaZalogowania(string? powod) => new StanLicencji(
            egzekwowana: true, dostepne: true, wazna: false, demo: false,
            typ: null, opis: "Licencja: wymaga zalogowania", powod: powod, wygasa: null,
            zCache: false, wymagaZalogowania: true);


        /// <summary>Licencja zablokowana po wykryciu zmiany czasu na komputerze.</summary>
        public static StanLicencji ZablokowanaZmianaCzasu(string? powod) => new StanLicencji(
            egzekwowana: true, dostepne: true, wazna: false, demo: false,
            typ: null, opis: "Licencja: zablokowana — zmiana czasu na komputerze", powod: powod,
            wygasa: null, zCache: false, wymagaZalogowania: false, zablokowanaZegarem: true);

        /// <summary>Ważna licencja.</summary>
        public static StanLicencji WaznaLicencja(string? typ, bool demo, DateTime? wygasa, bool zPamieciPodrecznej = false)
        {
            // A year of 2099 or later is shown as "bezterminowa", matching
            // LicenseInfo.IsPerpetual, so far-future dates are not printed as a real expiry date.
            string opis = demo
                ? "Licencja: wersja demonstracyjna" + DoDaty(wygasa)
                : "Licencja: pełna" + (wygasa == null || wygasa.Value.Year >= 2099
                    ? " · bezterminowa"
                    : DoDaty(wygasa));
            // Stan z pamięci podręcznej jest oznaczany w opisie.
            if (zPamieciPodrecznej) opis += " · bez połączenia";
            return new StanLicencji(
                egzekwowana: true, dostepne: true, wazna: true, demo: demo,
                typ: typ, opis: opis, powod: null, wygasa: wygasa, zCache: zPamieciPodrecznej);
        }

        /// <summary>
        /// Tworzy stan licencji z wyniku walidacji.
        /// </summary>
        public static StanLicencji ZWyniku(ValidationResult? wynik)
        {
            // With no result this builds Brak (determined, not valid) rather than Niedostepne, so
            // BlokujeZapis is true.
            if (wynik == null)
                return Brak("Serwer licencji nie odpowiedział.");
            // Zmiana czasu ma własny stan zamiast ogólnego braku licencji.
            if (!wynik.IsValid
                && (wynik.ErrorCode == "TIME_MANIPULATION_DETECTED" || wynik.ErrorCode == "CLOCK_CHANGE_LOCKED"))
                return ZablokowanaZmianaCzasu(
                    string.IsNullOrWhiteSpace(wynik.ErrorMessage) ? "Wykryliśmy zmianę czasu na tym komputerze. Ustaw poprawną datę i godzinę." : wynik.ErrorMessage);
            // Invalid results without a message still state a reason: the error code, or the
            // Status name if there is no code.
            if (!wynik.IsValid)
            {
                string powod = !string.IsNullOrWhiteSpace(wynik.ErrorMessage)
                    ? wynik.ErrorMessage
                    : "Brak ważnej licencji (" + (wynik.ErrorCode ?? wynik.Status.ToString()) + ").";
                return Brak(powod);
            }
            // Valid results become a valid state; IsOffline becomes the cache flag, which adds " ·
            // bez połączenia" to the description.
            return ZLicencji(wynik.License, wynik.IsOffline);
        }

        /// <summary>Tworzy stan z informacji o licencji, także z pamięci podręcznej.</summary>
        public static StanLicencji ZLicencji(LicenseInfo? licencja, bool zPamieciPodrecznej = false)
        {
            // A missing licence is treated as no licence, not as an unknown state.
            if (licencja == null)
                return Brak("Brak licencji w pamięci podręcznej.");
            return WaznaLicencja(licencja.LicenseType, licencja.IsDemo, licencja.ExpirationDate, zPamieciPodrecznej);
        }

        /// <summary>
        /// The date uses the current culture's short pattern, so the text depends on the user's
        /// locale.
        /// </summary>
        private static string DoDaty(DateTime? wygasa) =>
            wygasa == null ? string.Empty : " · do " + wygasa.Value.ToString("d", CultureInfo.CurrentCulture);

        /// <summary>
        /// The reason is appended only when present, so valid states print just the description.
        /// </summary>
        public override string ToString() => Powod == null ? Opis : Opis + " (" + Powod + ")";
    }
}
