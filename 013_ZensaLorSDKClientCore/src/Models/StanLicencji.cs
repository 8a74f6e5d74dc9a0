/*
 * Turns a license check into an immutable state that is ready to display. The static factories
 * cover each outcome (not yet checked, gate disabled, unavailable, missing, login needed, clock
 * lock, valid), and each sets the private constructor's flags plus a ready Opis line. ZWyniku maps
 * a server ValidationResult onto these factories and ZLicencji maps a cached LicenseInfo; both end
 * in WaznaLicencja for a valid license. BlokujeZapis and PodstawaPoTerminie read only the stored
 * flags and dates, and ToString appends Powod to Opis when a reason exists.
 */
using System;
using System.Globalization;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Co mówi licencja - opis stanu gotowy do pokazania na ekranie.
    /// </summary>
    public sealed class StanLicencji
    {
        /// <summary>
        /// The trailing optional parameters keep the shorter factories compact. Each factory
        /// switches on only the flag it names, and every other flag keeps its default of false or
        /// null.
        /// </summary>
        private StanLicencji(
            bool egzekwowana,
            bool dostepne,
            bool wazna,
            bool demo,
            string? typ,
            string opis,
            string? powod,
            DateTime? wygasa,
            bool zCache,
            bool wymagaZalogowania = false,
            bool zablokowanaZegarem = false,
            DateTime? podstawaDo = null,
            string? kodPowodu = null)
        {
            KodPowodu = kodPowodu;

            PodstawaDo = podstawaDo;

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

        /// <summary>
        /// Bramka licencji włączona w ustawieniach. Wyłączona, bo licencja
        /// jest jeszcze w wersji roboczej - i wtedy nie ma o czym mówić.
        /// </summary>
        public bool Egzekwowana { get; }

        public bool Dostepne { get; }

        public bool Wazna { get; }

        public bool Demo { get; }

        public string? Typ { get; }

        public string Opis { get; }

        public string? Powod { get; }

        public DateTime? Wygasa { get; }

        /// <summary>
        /// Osobny termin podstawy licencji, niezależny od terminu modułów.
        /// Null, gdy go brak.
        /// </summary>
        public DateTime? PodstawaDo { get; }

        /// <summary>
        /// Czy osobny termin podstawy licencji już minął.
        /// </summary>
        public bool PodstawaPoTerminie(DateTime terazUtc)
            => PodstawaDo is { } p && !Core.OkresModulu.CzyWazny(terazUtc, p);

        public bool ZPamieciPodrecznej { get; }

        public bool WymagaZalogowaniaNaKonto { get; }

        public bool ZablokowanaPoZmianieCzasu { get; }

        /// <summary>
        /// Czy ta licencja wstrzymuje zapis danych.
        /// </summary>
        public bool BlokujeZapis => Egzekwowana && !Wazna;

        /// <summary>
        /// NieSprawdzona is enforced but not valid, so BlokujeZapis is true until a check finishes.
        /// Wylaczone has Egzekwowana false and so never blocks saving.
        /// </summary>
        public static StanLicencji NieSprawdzona()
            => new(true, false, false, false, null, "Licencja: sprawdzanie…", null, null, false);

        public static StanLicencji Wylaczone()
            => new(false, false, false, false, null,
                "Licencja: wyłączona (wersja robocza)", null, null, false);

        public static StanLicencji Niedostepne(string powod)
            => new(true, false, false, false, null, "Licencja: niedostępna", powod, null, false);

        /// <summary>
        /// Niedostepne and Brak differ only in Dostepne: Brak reports that an answer existed but
        /// granted no license.
        /// </summary>
        public static StanLicencji Brak(string powod)
            => new(true, true, false, false, null, "Licencja: brak", powod, null, false);

        /// <summary>
        /// Brak ważnej licencji wraz z kodem odmowy serwera.
        /// </summary>
        public static StanLicencji Brak(string powod, string kodPowodu)
            => new(true, true, false, false, null, "Licencja: brak",
                powod, null, false, false, false, null, kodPowodu);

        /// <summary>
        /// Kod odmowy serwera, gdy był podany.
        /// </summary>
        public string? KodPowodu { get; }

        public static StanLicencji WymagaZalogowania(string powod)
            => new(true, true, false, false, null,
                "Licencja: wymaga zalogowania", powod, null, false, wymagaZalogowania: true);

        public static StanLicencji ZablokowanaZmianaCzasu(string powod)
            => new(true, true, false, false, null,
                "Licencja: zablokowana - zmiana czasu na komputerze",
                powod, null, false, zablokowanaZegarem: true);

        /// <summary>
        /// Delegates with no separate base term, so the result takes the single-term branch and
        /// PodstawaDo stays null.
        /// </summary>
        public static StanLicencji WaznaLicencja(
            string? typ,
            bool demo,
            DateTime? wygasa,
            bool zPamieciPodrecznej = false)
            => WaznaLicencja(typ, demo, wygasa, zPamieciPodrecznej, null);

        public static StanLicencji WaznaLicencja(
            string? typ,
            bool demo,
            DateTime? wygasa,
            bool zPamieciPodrecznej,
            DateTime? podstawaDo)
        {
            // A separate base term is used only for non-demo licenses; for a demo it is ignored
            // and PodstawaDo stays null. The text is fixed at construction from DateTime.UtcNow,
            // so a state built before the base term lapses keeps describing it as current.
            if (podstawaDo is { } podstawa && !demo)
            {
                // Wygasa keeps the module date. The base date appears only in this text and in
                // PodstawaDo.
                var kupiony = Core.OkresModulu.CzyWazny(DateTime.UtcNow, podstawa)
                    ? "Licencja: pełna" + DoDaty(podstawa) + " · moduły" + DoDaty(wygasa)
                    : "Licencja: podstawa wygasła - przedłuż licencję · moduły" + DoDaty(wygasa);

                if (zPamieciPodrecznej) kupiony += " · bez połączenia";

                return new StanLicencji(
                    true, true, true, demo, typ, kupiony, null, wygasa, zPamieciPodrecznej,
                    false, false, podstawa);
            }

            // An expiry with a year of 2099 or later is shown as bezterminowa, the same as a
            // missing date. For example, a year of 2098 is still printed as a date.
            string opis = demo
                ? "Licencja: wersja demonstracyjna" + DoDaty(wygasa)
                : "Licencja: pełna" + (wygasa is null || wygasa.Value.Year >= 2099
                    ? " · bezterminowa"
                    : DoDaty(wygasa));

            if (zPamieciPodrecznej) opis += " · bez połączenia";

            return new StanLicencji(true, true, true, demo, typ, opis, null, wygasa, zPamieciPodrecznej);
        }

        /// <summary>
        /// Z odpowiedzi serwera.
        /// </summary>
        public static StanLicencji ZWyniku(ValidationResult? wynik)
        {
            // A missing result is treated as no license rather than as unavailable, so Dostepne
            // stays true.
            if (wynik is null)
                return Brak("Serwer licencji nie odpowiedział.");

            if (!wynik.IsValid)
            {
                // Two server codes map to the clock-lock state. A blank server message is replaced
                // by a fixed prompt to correct the date and time.
                if (wynik.ErrorCode == "TIME_MANIPULATION_DETECTED"
                    || wynik.ErrorCode == "CLOCK_CHANGE_LOCKED")
                {
                    return ZablokowanaZmianaCzasu(
                        string.IsNullOrWhiteSpace(wynik.ErrorMessage)
                            ? "Wykryliśmy zmianę czasu na tym komputerze. Ustaw poprawną datę i godzinę."
                            : wynik.ErrorMessage);
                }
            }

            if (!wynik.IsValid)
            {
                // Odmowę przekazujemy włącznie z jej kodem.
                var powodLudzki = !string.IsNullOrWhiteSpace(wynik.ErrorMessage)
                    ? wynik.ErrorMessage
                    : "Brak ważnej licencji (" + (wynik.ErrorCode ?? wynik.Status.ToString()) + ").";

                // The readable reason falls back to the error code, or to the Status name when no
                // code was sent, for example "Brak ważnej licencji (LICENSE_SUSPENDED)."
                return Brak(powodLudzki, wynik.ErrorCode);
            }

            // A valid result is built from its license object. IsOffline becomes the cached flag,
            // which appends " · bez połączenia" to the text.
            return ZLicencji(wynik.License, wynik.IsOffline);
        }

        public static StanLicencji ZLicencji(LicenseInfo? licencja, bool zPamieciPodrecznej = false)
        {
            // With no cached license the method returns the Brak state instead of throwing.
            if (licencja is null)
                return Brak("Brak licencji w pamięci podręcznej.");

            return WaznaLicencja(licencja.LicenseType, licencja.IsDemo,
                licencja.ExpirationDate, zPamieciPodrecznej, licencja.OsobnyTerminPodstawy);
        }

        /// <summary>
        /// Returns an empty string for a null date, so callers can concatenate without checks. The
        /// date uses the current culture's short format.
        /// </summary>
        private static string DoDaty(DateTime? wygasa)
            => wygasa is null
                ? string.Empty
                : " · do " + wygasa.Value.ToString("d", CultureInfo.CurrentCulture);

        public override string ToString()
            => Powod is null ? Opis : $"{Opis} ({Powod})";
    }
}
