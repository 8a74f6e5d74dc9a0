using System;
using System.Globalization;

namespace Priretia.MigrationAssistant.Core.Findings
{
    /// <summary>
    /// Formatowanie wartości kolumn wyniku i podglądu: liczby, kwoty i daty według
    /// stałych wzorców.
    /// </summary>
    public static class FormatWartosci
    {
        /// <summary>Liczba ogólnego przeznaczenia (ilości, ceny).</summary>
        public const string WzorzecLiczby = "0.##";

        /// <summary>Kwoty pieniężne — zawsze 2 miejsca, tysiące z separatorem.</summary>
        public const string WzorzecKwoty = "#,##0.00";

        /// <summary>Data.</summary>
        public const string WzorzecDaty = "yyyy-MM-dd";

        // Kolumny kwot rozpoznajemy po początku nazwy.
        private static readonly string[] KolumnyKwot = new[]
        {
            "Kwota", "Pozostało", "Pozostalo", "Saldo", "Brutto", "Netto", "Suma",
            "Wartość", "Należność", "Zobowiązanie", "Wpłat", "Wypłat",
        };

        /// <summary>True, gdy kolumna o tej nazwie to kwota pieniężna.</summary>
        public static bool KolumnaKwoty(string kolumna)
        {
            // A null or empty name never counts as an amount, so unnamed columns get the general
            // number pattern.
            if (string.IsNullOrEmpty(kolumna))
            {
                return false;
            }
            foreach (string fragment in KolumnyKwot)
            {
                // Matching is by prefix, not containment: "SaldoKoncowe" matches, "KoncoweSaldo"
                // does not.
                if (kolumna.StartsWith(fragment, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Wzorzec doborany do typu wartości (i, gdy trzeba, nazwy kolumny).</summary>
        public static string WzorzecDla(object wartosc, string kolumna = null)
        {
            // Integers are not listed, so they get no pattern and are shown by the plain
            // conversion in Tekst.
            switch (wartosc)
            {
                case decimal _:
                case double _:
                case float _:
                    // Example: the amount 1234.5 in a "Brutto" column gives "#,##0.00", so 1
                    // 234,50 in Polish culture; in another column it gives 1234,5.
                    return KolumnaKwoty(kolumna) ? WzorzecKwoty : WzorzecLiczby;
                case DateTime _:
                case DateTimeOffset _:
                    return WzorzecDaty;
                default:
                    return null;
            }
        }

        /// <summary>Wartość → tekst do komórki. Bez wzorca — zwykła konwersja w kulturze.</summary>
        public static string Tekst(object wartosc, IFormatProvider kultura, string kolumna = null)
        {
            if (wartosc == null)
            {
                return string.Empty;
            }
            string wzorzec = WzorzecDla(wartosc, kolumna);
            // Each type is formatted separately, because a null pattern only works through the
            // typed ToString overloads.
            switch (wartosc)
            {
                case decimal d:
                    return d.ToString(wzorzec, kultura);
                case double d:
                    return d.ToString(wzorzec, kultura);
                case float f:
                    return f.ToString(wzorzec, kultura);
                case DateTime dt:
                    return dt.ToString(wzorzec, kultura);
                case DateTimeOffset dto:
                    return dto.ToString(wzorzec, kultura);
                default:
                    // Types without a pattern, integers included, are converted by the culture's
                    // default rules.
                    return Convert.ToString(wartosc, kultura);
            }
        }

        /// <summary>Bez kultury: bieżąca kultura.</summary>
        public static string Tekst(object wartosc, string kolumna = null)
            => Tekst(wartosc, CultureInfo.CurrentCulture, kolumna);
    }
}
