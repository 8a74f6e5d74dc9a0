/*
 * Builds immutable license notices for the user through static builders, one per signal: license
 * or demo expiring, expired, offline work ending, and a clock-change lock. Each builder fixes the
 * kind, weight, title, body, optional day threshold and deadline, and whether a purchase button is
 * offered. Weight Pilne is what makes CzekaNaKlikniecie true. KluczPamieci lets the caller
 * remember a shown notice per kind and threshold.
 */
using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Komunikat do pokazania użytkownikowi o stanie licencji. SDK go przygotowuje,
    /// program go przedstawia.
    /// </summary>
    public sealed class PowiadomienieLicencji
    {
        /// <summary>
        /// Private, so instances come only from the builders below; values are stored as given,
        /// without checks.
        /// </summary>
        private PowiadomienieLicencji(RodzajPowiadomienia rodzaj, WagaPowiadomienia waga,
            string tytul, string tresc, int? prog, DateTime? termin, bool mozliwyZakup)
        {
            Rodzaj = rodzaj;
            Waga = waga;
            Tytul = tytul;
            Tresc = tresc;
            Prog = prog;
            Termin = termin;
            MozliwyZakup = mozliwyZakup;
        }

        /// <summary>
        /// With Prog this forms KluczPamieci: a full-license expiry notice at threshold 7 yields
        /// "Wygasa:7", distinct from the one at threshold 3.
        /// </summary>
        public RodzajPowiadomienia Rodzaj { get; }
        public WagaPowiadomienia Waga { get; }

        /// <summary>
        /// Czy program ma poczekać na kliknięcie użytkownika (komunikat pilny).
        /// </summary>
        public bool CzekaNaKlikniecie => Waga == WagaPowiadomienia.Pilne;

        public string Tytul { get; }

        /// <summary>Treść komunikatu.</summary>
        public string Tresc { get; }

        /// <summary>
        /// Próg (w dniach), przy którym powstał komunikat; null, gdy nie dotyczy.
        /// </summary>
        public int? Prog { get; }

        public DateTime? Termin { get; }

        /// <summary>
        /// Czy obok tekstu ma być przycisk do zakupu.
        /// </summary>
        public bool MozliwyZakup { get; }

        /// <summary>
        /// Klucz do zapamiętania, że komunikat już pokazano - osobny dla każdego rodzaju i progu.
        /// </summary>
        public string KluczPamieci => Prog.HasValue
            ? Rodzaj + ":" + Prog.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)
            : Rodzaj.ToString();

        // === Budowniczowie - po jednym na sygnał. ===

        public static PowiadomienieLicencji Wygasa(int dni, int prog, DateTime? termin, bool demo)
        {
            // Any dni of 1 or less, zero and negatives included, gives the "today" title; dni 5
            // gives "... kończy się za 5 dni".
            string tytul = dni <= 1
                ? (demo ? "Wersja demonstracyjna kończy się dziś" : "Licencja kończy się dziś")
                : (demo ? "Wersja demonstracyjna kończy się za " + Dni(dni)
                        : "Licencja kończy się za " + Dni(dni));

            string tresc = demo
                ? "Po tym terminie program przestanie zapisywać. Pełną licencję można kupić z poziomu panelu licencji."
                : "Po tym terminie program przestanie zapisywać. Przedłuż licencję, żeby pracować bez przerwy.";

            // Kind follows demo; the weight becomes Pilne, so the notice waits for a click, only
            // when dni is at most 1.
            return new PowiadomienieLicencji(
                demo ? RodzajPowiadomienia.DemoWygasa : RodzajPowiadomienia.Wygasa,
                dni <= 1 ? WagaPowiadomienia.Pilne : WagaPowiadomienia.Informacja,
                tytul, tresc, prog, termin, mozliwyZakup: true);
        }

        /// <summary>
        /// Demo and full licenses share the kind Wygasla and have no threshold, so both map to the
        /// memory key "Wygasla".
        /// </summary>
        public static PowiadomienieLicencji Wygasla(DateTime? termin, bool demo) => new PowiadomienieLicencji(
            RodzajPowiadomienia.Wygasla, WagaPowiadomienia.Pilne,
            demo ? "Wersja demonstracyjna zakończona" : "Licencja wygasła",
            demo ? "Okres próbny dobiegł końca, więc program nie zapisuje. Pełną licencję można kupić z poziomu panelu licencji."
                 : "Program nie zapisuje do czasu przedłużenia licencji.",
            prog: null, termin: termin, mozliwyZakup: true);

        /// <summary>
        /// Always Pilne and without a purchase button, whatever the days left; dniPozostalo of 1 or
        /// less selects the last-day title.
        /// </summary>
        public static PowiadomienieLicencji KoniecPracyBezPolaczenia(int dniPozostalo, int prog, DateTime? termin) => new PowiadomienieLicencji(
            RodzajPowiadomienia.KoniecPracyBezPolaczenia, WagaPowiadomienia.Pilne,
            dniPozostalo <= 1 ? "Dziś ostatni dzień pracy bez połączenia"
                              : "Zostało " + Dni(dniPozostalo) + " pracy bez połączenia",
            "Program nie połączył się z serwerem licencji od dłuższego czasu. Połącz ten komputer "
            + "z internetem i uruchom program jeszcze raz - potwierdzenie licencji trwa chwilę "
            + "i wystarczy raz.",
            prog, termin, mozliwyZakup: false);

        /// <summary>
        /// A null, empty or whitespace reason falls back to the fixed body; any other text is shown
        /// as the body unchanged.
        /// </summary>
        public static PowiadomienieLicencji ZmianaCzasu(string powod) => new PowiadomienieLicencji(
            RodzajPowiadomienia.ZmianaCzasu, WagaPowiadomienia.Pilne,
            "Licencja zablokowana",
            string.IsNullOrWhiteSpace(powod)
                ? "Wykryliśmy zmianę czasu na tym komputerze. Zdjęcie blokady wymaga naszej decyzji - napisz na pomoc@licencje.example."
                : powod,
            prog: null, termin: null, mozliwyZakup: false);

        /// <summary>
        /// Exactly 1 gives "1 dzień"; every other count, e.g. 3, gives "3 dni".
        /// </summary>
        private static string Dni(int ile) => ile == 1 ? "1 dzień" : ile + " dni";

        public override string ToString() => Rodzaj + ": " + Tytul;
    }
}
