/*
 * Immutable snapshot of one feature's usage budget. All three constructors funnel into the widest
 * one, which clamps the counts to zero or above and turns blank strings into null. Read-only
 * computed properties then derive percentages, exhaustion flags and złoty amounts from those
 * stored values. Brak builds a budget that has been refused outright.
 */
using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Budżet jednej funkcji wyliczony z buforowanej ważności licencji.
    /// Pozwala desktopowi widzieć realny stan limitu bez oddzielnego połączenia.
    /// </summary>
    public sealed class BudzetFunkcji
    {
        /// <summary>
        /// Derives the used count as the pool minus the remaining count, with both floored at zero.
        /// For example, pula 100 and pozostalo 30 give 70; pozostalo -5 gives 100; pozostalo 120
        /// gives 0. Unit, usage kind, period start and package fields stay null.
        /// </summary>
        public BudzetFunkcji(
            string kodFunkcji,
            int pozostalo,
            int pula,
            int wBuforze = 0,
            string? odmowa = null,
            bool rozliczanieMiesieczne = true,
            System.DateTime? koniecOkresu = null)
            : this(kodFunkcji, pozostalo, pula, Math.Max(0, pula - Math.Max(0, pozostalo)), wBuforze, odmowa, rozliczanieMiesieczne, koniecOkresu, null, null, null, null, null)
        {
        }

        /// <summary>
        /// Fills the package total, the two package values and the currency with null, and sets
        /// dzialaZPakietu to false.
        /// </summary>
        public BudzetFunkcji(
            string kodFunkcji,
            int pozostalo,
            int pula,
            int zuzyto,
            int wBuforze,
            string? odmowa,
            bool rozliczanieMiesieczne,
            System.DateTime? koniecOkresu,
            string? jednostka,
            string? rodzajZuzycia,
            System.DateTime? poczatekOkresu,
            int? pakietyPozostalo,
            System.DateTime? pakietyNajblizszeWygasniecie)
            : this(kodFunkcji, pozostalo, pula, zuzyto, wBuforze, odmowa, rozliczanieMiesieczne, koniecOkresu, jednostka, rodzajZuzycia, poczatekOkresu, pakietyPozostalo, pakietyNajblizszeWygasniecie, null, null, null, null, false)
        {
        }

        public BudzetFunkcji(
            string kodFunkcji,
            int pozostalo,
            int pula,
            int zuzyto,
            int wBuforze,
            string? odmowa,
            bool rozliczanieMiesieczne,
            System.DateTime? koniecOkresu,
            string? jednostka,
            string? rodzajZuzycia,
            System.DateTime? poczatekOkresu,
            int? pakietyPozostalo,
            System.DateTime? pakietyNajblizszeWygasniecie,
            int? pakietyRazem,
            long? pakietyWartoscGrosze,
            long? pakietyPozostaloWartoscGrosze,
            string? pakietyWaluta,
            bool dzialaZPakietu)
        {
            KodFunkcji = kodFunkcji ?? string.Empty;
            // Negative counts become 0. The nullable package counts and values are stored exactly
            // as given, without clamping.
            Pozostalo = Math.Max(0, pozostalo);
            Pula = Math.Max(0, pula);
            Zuzyto = Math.Max(0, zuzyto);
            WBuforze = Math.Max(0, wBuforze);
            Odmowa = odmowa;
            RozliczanieMiesieczne = rozliczanieMiesieczne;
            KoniecOkresu = koniecOkresu;
            // Blank or whitespace-only text is stored as null, so callers only need to test for
            // null.
            Jednostka = string.IsNullOrWhiteSpace(jednostka) ? null : jednostka;
            RodzajZuzycia = string.IsNullOrWhiteSpace(rodzajZuzycia) ? null : rodzajZuzycia;
            PoczatekOkresu = poczatekOkresu;
            PakietyPozostalo = pakietyPozostalo;
            PakietyNajblizszeWygasniecie = pakietyNajblizszeWygasniecie;
            PakietyRazem = pakietyRazem;
            PakietyWartoscGrosze = pakietyWartoscGrosze;
            PakietyPozostaloWartoscGrosze = pakietyPozostaloWartoscGrosze;
            PakietyWaluta = string.IsNullOrWhiteSpace(pakietyWaluta) ? null : pakietyWaluta;
            DzialaZPakietu = dzialaZPakietu;
        }

        public string KodFunkcji { get; }
        public int Pozostalo { get; }
        public int Pula { get; }
        public int WBuforze { get; }
        public string? Odmowa { get; }
        public bool RozliczanieMiesieczne { get; }
        public System.DateTime? KoniecOkresu { get; }
        public int Zuzyto { get; }
        public string? Jednostka { get; }
        public string? RodzajZuzycia { get; }
        /// <summary>
        /// Case-insensitive match on "tokens"; a null usage kind yields false.
        /// </summary>
        public bool RozliczanaWTokenach =>
            string.Equals(RodzajZuzycia, "tokens", StringComparison.OrdinalIgnoreCase);
        public System.DateTime? PoczatekOkresu { get; }
        public int? PakietyPozostalo { get; }
        public System.DateTime? PakietyNajblizszeWygasniecie { get; }
        public int? PakietyRazem { get; }
        public double? PakietyProcentZuzycia
        {
            get
            {
                // Returns null when the package total is unknown or not positive, so the division
                // below never divides by zero.
                if (PakietyRazem == null || PakietyRazem.Value <= 0 || PakietyPozostalo == null)
                    return null;
                int wykorzystane = Math.Max(0, PakietyRazem.Value - PakietyPozostalo.Value);
                // Rounds down to one decimal place. For example, 3 used out of 7 gives 428.57 per
                // mille, floored to 428, which becomes 42.8. A negative remaining count makes
                // usage exceed the total, and the clamp then caps it at 100.
                double procent = Math.Floor(1000.0 * wykorzystane / PakietyRazem.Value) / 10.0;
                return Math.Min(100.0, Math.Max(0.0, procent));
            }
        }
        public long? PakietyWartoscGrosze { get; }
        public long? PakietyPozostaloWartoscGrosze { get; }
        /// <summary>
        /// Converts grosze to złoty using decimal division, so 12345 becomes 123.45 with no
        /// floating-point rounding.
        /// </summary>
        public decimal? PakietyPozostaloWartoscZl =>
            PakietyPozostaloWartoscGrosze == null ? null : (decimal)PakietyPozostaloWartoscGrosze.Value / 100;
        public decimal? PakietyWartoscZl =>
            PakietyWartoscGrosze == null ? null : (decimal)PakietyWartoscGrosze.Value / 100;
        public string? PakietyWaluta { get; }
        public bool DzialaZPakietu { get; }
        public double ProcentZuzycia
        {
            get
            {
                // A pool of zero or less counts as fully used.
                if (Pula <= 0)
                    return 100.0;
                // Same rounding as the package percentage. Use beyond the pool (for example, 5 of
                // 3 gives 166.6) is capped at 100; Przekroczono reports that overrun separately.
                double procent = Math.Floor(1000.0 * Zuzyto / Pula) / 10.0;
                return Math.Min(100.0, Math.Max(0.0, procent));
            }
        }
        public bool Przekroczono => Pula > 0 && Zuzyto > Pula;
        /// <summary>
        /// Any refusal counts as exhausted, even when units remain.
        /// </summary>
        public bool Wyczerpany => Odmowa != null || Pozostalo <= 0;
        /// <summary>
        /// True only when nothing remains, there is no refusal, and uses are still waiting in the
        /// buffer. It is therefore a special case of Wyczerpany.
        /// </summary>
        public bool WyczerpanyBuforem => Odmowa == null && Pozostalo <= 0 && WBuforze > 0;

        /// <summary>
        /// Goes through the short constructor, so remaining, pool and used are all 0:
        /// ProcentZuzycia reads 100 and Wyczerpany is true.
        /// </summary>
        public static BudzetFunkcji Brak(string kodFunkcji, string odmowa) =>
            new BudzetFunkcji(kodFunkcji, 0, 0, 0, odmowa, true, null);

        public override string ToString()
        {
            // A refusal message replaces the counts entirely.
            if (Odmowa != null)
                return KodFunkcji + ": " + Odmowa;
            // The buffer note appears only when buffered uses exist, giving text such as
            // "KodFunkcji: 3 z 10 (w buforze 2)".
            string bufor = WBuforze > 0 ? " (w buforze " + WBuforze + ")" : string.Empty;
            return KodFunkcji + ": " + Pozostalo + " z " + Pula + bufor;
        }
    }
}
