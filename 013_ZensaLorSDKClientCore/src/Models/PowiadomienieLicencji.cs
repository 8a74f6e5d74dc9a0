/*
 * Builds the license notices shown to the user through fixed factories, one per situation. Each
 * factory sets the kind, the weight, the Polish title and body, an optional threshold and
 * deadline, and whether a purchase is offered. KluczPamieci combines the kind, the threshold and,
 * for base-deadline notices only, the date. A snoozed notice is therefore tracked per threshold,
 * and per deadline where one applies.
 */
using System;
using System.Globalization;

namespace ZensaLor.SDK.Client.Core.Models
{
    public sealed class PowiadomienieLicencji
    {
        /// <summary>
        /// Only PodstawaWygasa and PodstawaWygasla set this, so only they add the deadline to
        /// KluczPamieci.
        /// </summary>
        private readonly bool _kluczZTerminem;

        private PowiadomienieLicencji(RodzajPowiadomienia rodzaj, WagaPowiadomienia waga,
            string tytul, string tresc, int? prog, DateTime? termin, bool mozliwyZakup, bool kluczZTerminem = false)
        {
            Rodzaj = rodzaj;
            Waga = waga;
            Tytul = tytul;
            Tresc = tresc;
            Prog = prog;
            Termin = termin;
            MozliwyZakup = mozliwyZakup;
            _kluczZTerminem = kluczZTerminem;
        }

        public RodzajPowiadomienia Rodzaj { get; }
        public WagaPowiadomienia Waga { get; }

        /// <summary>
        /// Only urgent notices wait for a click.
        /// </summary>
        public bool CzekaNaKlikniecie => Waga == WagaPowiadomienia.Pilne;
        public string Tytul { get; }
        public string Tresc { get; }

        public int? Prog { get; }
        public DateTime? Termin { get; }

        public bool MozliwyZakup { get; }

        /// <summary>
        /// Klucz, pod którym zapamiętuje się odłożenie powiadomienia. Dla powiadomień o terminie
        /// podstawy zawiera także ten termin.
        /// </summary>
        public string KluczPamieci
        {
            get
            {
                // Invariant culture keeps the key the same under any locale. Wygasa with threshold
                // 7 gives "Wygasa:7", and a notice without a threshold gives just the kind.
                // PodstawaWygasa with threshold 3 gives "PodstawaWygasa:3@" followed by the
                // deadline as yyyyMMdd, so a new deadline yields a new key.
                var klucz = Prog.HasValue
                    ? $"{Rodzaj}:{Prog.Value.ToString(CultureInfo.InvariantCulture)}"
                    : Rodzaj.ToString();
                return _kluczZTerminem && Termin is { } termin
                    ? $"{klucz}@{termin.ToString("yyyyMMdd", CultureInfo.InvariantCulture)}"
                    : klucz;
            }
        }

        /// <summary>
        /// One day or less, including zero and negative values, makes the notice urgent with a
        /// "today" title. The demo flag switches the kind to Demo, so the key differs from a
        /// regular expiry notice.
        /// </summary>
        public static PowiadomienieLicencji Wygasa(int dni, int prog, DateTime? termin, bool demo) =>
            new(demo ? RodzajPowiadomienia.Demo : RodzajPowiadomienia.Wygasa,
                dni <= 1 ? WagaPowiadomienia.Pilne : WagaPowiadomienia.Informacja,
                dni <= 1
                    ? demo ? "Wersja demonstracyjna kończy się dziś" : "Licencja kończy się dziś"
                    : demo ? $"Wersja demonstracyjna kończy się za {Dni(dni)}" : $"Licencja kończy się za {Dni(dni)}",
                demo
                    ? "Po tym terminie program przestanie zapisywać. Pełną licencję można kupić z poziomu panelu licencji."
                    : "Po tym terminie program przestanie zapisywać. Przedłuż licencję, żeby pracować bez przerwy.",
                prog, termin, mozliwyZakup: true);

        public static PowiadomienieLicencji PodstawaWygasa(int dni, int prog, DateTime termin) =>
            new(RodzajPowiadomienia.PodstawaWygasa,
                dni <= 1 ? WagaPowiadomienia.Pilne : WagaPowiadomienia.Informacja,
                dni <= 1 ? "Podstawa licencji kończy się dziś" : $"Podstawa licencji kończy się za {Dni(dni)}",
                "Po tym terminie przestaną działać podstawowe funkcje programu. Dokupione moduły działają do swoich terminów. " +
                "Przedłuż licencję, żeby pracować bez przerwy.",
                prog, termin, mozliwyZakup: true, kluczZTerminem: true);

        public static PowiadomienieLicencji PodstawaWygasla(DateTime termin) =>
            new(RodzajPowiadomienia.PodstawaWygasla, WagaPowiadomienia.Pilne,
                "Podstawa wygasła - przedłuż licencję",
                "Podstawowe funkcje programu nie działają. Dokupione moduły działają dalej do swoich terminów. " +
                "Przedłuż licencję, żeby wrócić do pełnej pracy.",
                null, termin, mozliwyZakup: true, kluczZTerminem: true);

        /// <summary>
        /// No threshold is passed and the date is left out of the key, so the key is just the kind.
        /// </summary>
        public static PowiadomienieLicencji Wygasla(DateTime? termin, bool demo) =>
            new(RodzajPowiadomienia.Wygasla, WagaPowiadomienia.Pilne,
                demo ? "Wersja demonstracyjna zakończona" : "Licencja wygasła",
                demo
                    ? "Okres próbny dobiegł końca, więc program nie zapisuje. Pełną licencję można kupić z poziomu panelu licencji."
                    : "Program nie zapisuje do czasu przedłużenia licencji.",
                null, termin, mozliwyZakup: true);

        /// <summary>
        /// Always urgent, whatever the number of days left, and it never offers a purchase.
        /// </summary>
        public static PowiadomienieLicencji KoniecPracyBezPolaczenia(int dniPozostalo, int prog, DateTime? termin) =>
            new(RodzajPowiadomienia.KoniecPracyBezPolaczenia, WagaPowiadomienia.Pilne,
                dniPozostalo <= 1 ? "Dziś ostatni dzień pracy bez połączenia" : $"Zostało {Dni(dniPozostalo)} pracy bez połączenia",
                "Program nie połączył się z serwerem licencji od dłuższego czasu. Połącz ten komputer z internetem i uruchom program jeszcze raz - potwierdzenie licencji trwa chwilę i wystarczy raz.",
                prog, termin, mozliwyZakup: false);

        /// <summary>
        /// A null, empty or whitespace reason falls back to the default blocking text. With no
        /// threshold or deadline, the key is just the kind.
        /// </summary>
        public static PowiadomienieLicencji ZmianaCzasu(string powod) =>
            new(RodzajPowiadomienia.ZmianaCzasu, WagaPowiadomienia.Pilne,
                "Licencja zablokowana",
                string.IsNullOrWhiteSpace(powod)
                    ? "Wykryliśmy zmianę czasu na tym komputerze. Zdjęcie blokady wymaga naszej decyzji - napisz na pomoc@licencje.example."
                    : powod,
                null, null, mozliwyZakup: false);

        /// <summary>
        /// Only exactly 1 takes the singular form, so 0 gives "0 dni".
        /// </summary>
        private static string Dni(int ile) => ile == 1 ? "1 dzień" : $"{ile} dni";

        public override string ToString() => $"{Rodzaj}: {Tytul}";
    }
}
