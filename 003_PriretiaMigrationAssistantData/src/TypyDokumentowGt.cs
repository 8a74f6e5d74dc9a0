/*
 * Maps GT document symbols to doc_Typ numbers and back, and sorts them into trade and warehouse
 * types, all from one static table. Every public list and lookup is derived from Typy, so a new
 * row there reaches all of them. Symbol lookups ignore case, while lookup by number takes the
 * first matching row. Unknown input is handled differently per method: the symbol is returned as
 * given, "typ N" is returned, false is returned, or an exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Priretia.MigrationAssistant.Data
{
    /// <summary>
    /// Odwzorowanie symboli dokumentów GT na doc_Dokumenty.doc_Typ.
    /// Dokumenty handlowe generują księgowanie, magazynowe — tylko ruch magazynowy.
    /// </summary>
    public static class TypyDokumentowGt
    {
        /// <summary>
        /// Magazynowy marks types that only move stock; every other row counts as a trade type.
        /// </summary>
        private sealed class TypDokumentu
        {
            public TypDokumentu(string symbol, int dokTyp, string nazwa, bool magazynowy)
            {
                Symbol = symbol;
                DokTyp = dokTyp;
                Nazwa = nazwa;
                Magazynowy = magazynowy;
            }

            public string Symbol { get; }
            public int DokTyp { get; }
            public string Nazwa { get; }
            public bool Magazynowy { get; }
        }

        /// <summary>
        /// Row order sets the order of Symbole and the derived lists, and of the allowed list shown
        /// in NaDokTyp's error message.
        /// </summary>
        private static readonly TypDokumentu[] Typy =
        {
            new("FZ", 1, "Faktura zakupu", false),
            new("FS", 2, "Faktura sprzedaży", false),
            new("RZ", 3, "Rachunek zakupu", false),
            new("RS", 4, "Rachunek sprzedaży", false),
            new("KFS", 6, "Korekta faktury sprzedaży", false),
            new("ZK", 16, "Zamówienie od klienta", false),
            new("PA", 21, "Paragon imienny", false),
            new("MM", 9, "Przesunięcie międzymagazynowe", true),
            new("PZ", 10, "Przyjęcie zewnętrzne", true),
            new("WZ", 11, "Wydanie zewnętrzne", true),
            new("PW", 12, "Przyjęcie wewnętrzne", true),
            new("RW", 13, "Rozchód wewnętrzny", true),
            new("KKD", 61, "Korekta kosztów dostawy", true),
        };

        /// <summary>Wszystkie obsługiwane symbole.</summary>
        public static IReadOnlyList<string> Symbole { get; } = Typy.Select(t => t.Symbol).ToArray();

        /// <summary>
        /// Typy handlowe (niemagazynowe).
        /// </summary>
        public static IReadOnlyList<string> SymboleHandlowe { get; } =
            Typy.Where(t => !t.Magazynowy).Select(t => t.Symbol).ToArray();

        /// <summary>SymboleHandlowe ∪ {PZ, WZ} — typy mogące odwoływać się do kontrahenta.</summary>
        public static IReadOnlyList<string> SymboleKontrahenta { get; } =
            Typy.Where(t => !t.Magazynowy || t.Symbol == "PZ" || t.Symbol == "WZ").Select(t => t.Symbol).ToArray();

        /// <summary>Typy magazynowe (MM/PZ/WZ/PW/RW/KKD).</summary>
        public static IReadOnlyList<string> SymboleMagazynowe { get; } =
            Typy.Where(t => t.Magazynowy).Select(t => t.Symbol).ToArray();

        /// <summary>"MM — Przesunięcie międzymagazynowe" albo sam symbol, gdy nieznany.</summary>
        public static string Nazwa(string symbol)
        {
            // Matching ignores case but the output uses the table's casing, e.g. "mm" gives "MM —
            // Przesunięcie międzymagazynowe". An unknown symbol is returned unchanged.
            var typ = Typy.FirstOrDefault(t => string.Equals(t.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
            return typ is null ? symbol : $"{typ.Symbol} — {typ.Nazwa}";
        }

        /// <summary>Symbol dokumentu dla doc_Typ — gdy typ nieznany, zwraca "typ N".</summary>
        public static string SymbolDla(int dokTyp)
        {
            // Exact match on the number, e.g. 11 gives "WZ" and 5 gives "typ 5".
            var typ = Typy.FirstOrDefault(t => t.DokTyp == dokTyp);
            return typ is null ? "typ " + dokTyp.ToString(CultureInfo.InvariantCulture) : typ.Symbol;
        }

        /// <summary>True wtedy, gdy dokument nie generuje księgowania (tylko ruch magazynowy).</summary>
        public static bool JestMagazynowy(string symbol)
        {
            // An unknown symbol gives false, the same answer as a trade type.
            var typ = Typy.FirstOrDefault(t => string.Equals(t.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
            return typ is not null && typ.Magazynowy;
        }

        /// <summary>
        /// Tłumaczy symbole ("FZ","rs") na doc_Typ do parametru @doc_Typ. Nieznany symbol
        /// (literówka) = InvalidOperationException — pusty wynik byłby mylący.
        /// </summary>
        public static int[] NaDokTyp(IEnumerable<string> symbole)
        {
            // A null sequence gives an empty array rather than an exception.
            if (symbole is null)
            {
                return Array.Empty<int>();
            }
            List<int> typy = new();
            List<string> nieznane = new();
            // Every symbol is checked before throwing, so the message lists all unknown ones, not
            // only the first.
            foreach (string symbol in symbole)
            {
                TypDokumentu? typ = Typy.FirstOrDefault(t =>
                    string.Equals(t.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
                if (typ is null)
                {
                    nieznane.Add(symbol);
                }
                else
                {
                    typy.Add(typ.DokTyp);
                }
            }
            if (nieznane.Count > 0)
            {
                throw new InvalidOperationException(
                    $"Nieznane symbole dokumentów: {string.Join(", ", nieznane)}. Dozwolone: {string.Join(", ", Symbole)}.");
            }
            // Duplicates are dropped while first-seen order is kept, e.g. "FZ", "fz", "RS" gives
            // 1, 4. Empty input gives an empty array.
            return typy.Distinct().ToArray();
        }
    }
}
