/*
 * Builds display-ready summary rows from analysis findings: counts of matching findings, sums of
 * amount or quantity columns, and counts of distinct values. Each static factory reads one named
 * column from every finding's Kolumny dictionary through a lazy iterator, coerces values to
 * decimal where needed, and formats the result with the current culture. The formatted text, label
 * and severity then go to the constructor, which rejects a blank label. Values that cannot be read
 * as numbers are skipped instead of failing the sum.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Priretia.MigrationAssistant.Core.Findings
{
    /// <summary>
    /// Miara analizy — suma lub licznik liczony z wyników analizy, z gotowym tekstem
    /// do wyświetlenia.
    /// </summary>
    public sealed class MiaraAnalizy
    {
        /// <summary>Liczba pozycji spełniających warunek.</summary>
        public static MiaraAnalizy Ile(IEnumerable<Finding> findings, Func<Finding, bool> warunek, string etykieta, Severity waga = Severity.Czysty)
        {
            if (warunek == null)
            {
                throw new ArgumentNullException(nameof(warunek));
            }
            // A null sequence counts as zero findings, but the predicate is still mandatory.
            int ile = (findings ?? new Finding[0]).Count(warunek);
            // "N0" adds group separators and no decimals, so 12345 shows as "12,345" under an
            // English culture.
            return new MiaraAnalizy(etykieta, ile.ToString("N0", CultureInfo.CurrentCulture), waga);
        }

        /// <summary>
        /// Miara z gotowym tekstem; etykieta jest wymagana.
        /// </summary>
        public MiaraAnalizy(string etykieta, string wartosc, Severity waga = Severity.Czysty)
        {
            // Every factory ends here, so a blank label throws only after the value has been
            // computed.
            if (string.IsNullOrWhiteSpace(etykieta))
            {
                throw new ArgumentException("Miara bez etykiety.", nameof(etykieta));
            }
            Etykieta = etykieta;
            // A null value becomes empty text, so Wartosc is never null.
            Wartosc = wartosc ?? string.Empty;
            Waga = waga;
        }

        /// <summary>Etykieta wiersza w panelu "Miary analizy".</summary>
        public string Etykieta { get; }

        /// <summary>Gotowy tekst do wyświetlenia.</summary>
        public string Wartosc { get; }

        /// <summary>Waga miary.</summary>
        public Severity Waga { get; }

        /// <summary>
        /// Suma kwot z kolumny. Nie-liczby są pomijane.
        /// </summary>
        /// <param name="findings">Wyniki analizy.</param>
        /// <param name="kolumna">Nazwa kolumny kwotowej w <see cref="Finding.Kolumny"/>.</param>
        /// <param name="etykieta">Etykieta wiersza.</param>
        /// <param name="waluta">Symbol waluty.</param>
        /// <param name="waga">Wpływ na kolor wiersza.</param>
        public static MiaraAnalizy SumaKwot(IEnumerable<Finding> findings, string kolumna, string etykieta, string waluta = "zł", Severity waga = Severity.Czysty)
        {
            decimal suma = Sumuj(findings, kolumna);
            // The sum always gets two decimals, and the currency text is appended verbatim after a
            // space. For example, 1234.5 with the default currency gives "1,234.50 zł" under an
            // English culture.
            return new MiaraAnalizy(etykieta, suma.ToString("N2", CultureInfo.CurrentCulture) + " " + waluta, waga);
        }

        /// <summary>Suma ilości — bez waluty, z tysiącami.</summary>
        public static MiaraAnalizy SumaIlosci(IEnumerable<Finding> findings, string kolumna, string etykieta, string jednostka = null, Severity waga = Severity.Czysty)
        {
            decimal suma = Sumuj(findings, kolumna);
            // Whole sums drop their decimals: 1500 gives "1,500" and 1500.25 gives "1,500.25".
            string tekst = suma == Math.Truncate(suma) ? suma.ToString("N0", CultureInfo.CurrentCulture) : suma.ToString("N2", CultureInfo.CurrentCulture);
            if (!string.IsNullOrEmpty(jednostka))
            {
                tekst += " " + jednostka;
            }
            return new MiaraAnalizy(etykieta, tekst, waga);
        }

        /// <summary>Liczba różnych wartości w kolumnie — pusty tekst się nie liczy.</summary>
        public static MiaraAnalizy LiczbaRoznych(IEnumerable<Finding> findings, string kolumna, string etykieta, Severity waga = Severity.Czysty)
        {
            // Values are compared as current-culture text, ignoring case. So "ABC" and "abc" count
            // once, and the number 5 and the string "5" also count once. Null, empty and
            // whitespace-only values are excluded.
            int ile = Wartosci(findings, kolumna)
                .Select(w => Convert.ToString(w, CultureInfo.CurrentCulture) ?? string.Empty)
                .Where(w => !string.IsNullOrWhiteSpace(w))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Count();
            return new MiaraAnalizy(etykieta, ile.ToString("N0", CultureInfo.CurrentCulture), waga);
        }

        /// <summary>
        /// Suma liczbowych wartości kolumny; nie-liczby są pomijane.
        /// </summary>
        public static decimal Sumuj(IEnumerable<Finding> findings, string kolumna)
        {
            // A null or empty input, or a column present on no finding, yields 0.
            decimal suma = 0m;
            foreach (object wartosc in Wartosci(findings, kolumna))
            {
                if (Liczba(wartosc, out decimal d))
                {
                    suma += d;
                }
            }
            return suma;
        }

        /// <summary>
        /// Yields the column value only from findings that contain the key, null values included. A
        /// null sequence or a blank column name yields nothing.
        /// </summary>
        private static IEnumerable<object> Wartosci(IEnumerable<Finding> findings, string kolumna)
        {
            if (findings == null || string.IsNullOrWhiteSpace(kolumna))
            {
                yield break;
            }
            foreach (Finding f in findings)
            {
                if (f.Kolumny != null && f.Kolumny.TryGetValue(kolumna, out object w))
                {
                    yield return w;
                }
            }
        }

        private static bool Liczba(object wartosc, out decimal liczba)
        {
            liczba = 0m;
            // DBNull is treated like null and is not counted.
            if (wartosc == null || wartosc is DBNull)
            {
                return false;
            }
            // Boxed decimal, double, float, int, long, short and byte are converted directly.
            // Every other type goes through the text path below.
            if (wartosc is decimal d)
            {
                liczba = d;
                return true;
            }
            if (wartosc is double dbl)
            {
                // Casting a double to decimal throws OverflowException for NaN, infinity, or
                // magnitudes beyond the decimal range.
                liczba = (decimal)dbl;
                return true;
            }
            if (wartosc is float flt)
            {
                liczba = (decimal)flt;
                return true;
            }
            if (wartosc is int i)
            {
                liczba = i;
                return true;
            }
            if (wartosc is long l)
            {
                liczba = l;
                return true;
            }
            if (wartosc is short s)
            {
                liczba = s;
                return true;
            }
            if (wartosc is byte b)
            {
                liczba = b;
                return true;
            }
            // The text is first parsed with the invariant culture and no thousands separators, so
            // "1234.5" gives 1234.5. If that fails, it is parsed with the current culture, so
            // "1234,5" under a comma-decimal culture also gives 1234.5.
            string tekst = Convert.ToString(wartosc, CultureInfo.InvariantCulture);
            return decimal.TryParse(tekst, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out liczba)
                || decimal.TryParse(tekst, NumberStyles.Any, CultureInfo.CurrentCulture, out liczba);
        }
    }
}
