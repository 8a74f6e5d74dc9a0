using System;
using System.Text;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    public static class NormalizacjaKlucza
    {
        private const int MinimalnaDlugosc = 8;

        public static string Normalizuj(string? wpisane)
        {
            if (string.IsNullOrWhiteSpace(wpisane))
                return string.Empty;

            var wynik = new StringBuilder(wpisane.Length);
            var poprzedniaJakoSeparator = false;

            foreach (var znak in wpisane)
            {
                if (char.IsLetterOrDigit(znak))
                {
                    // Letters and digits are upper-cased; any other character that is not a
                    // separator is dropped.
                    wynik.Append(char.ToUpperInvariant(znak));
                    poprzedniaJakoSeparator = false;
                    continue;
                }

                var udajeSeparator = char.IsWhiteSpace(znak) || znak == '-' || znak == '_';
                // Separators at the start and repeated ones are dropped, e.g. "  ab__ cd-" gives
                // "AB-CD".
                if (!udajeSeparator || wynik.Length == 0 || poprzedniaJakoSeparator)
                    continue;

                wynik.Append('-');
                poprzedniaJakoSeparator = true;
            }

            // At most one trailing dash can remain, because repeats were already merged.
            if (wynik.Length > 0 && wynik[wynik.Length - 1] == '-')
                wynik.Length -= 1;

            return wynik.ToString();
        }

        /// <summary>Czy wpisane to już coś, co warto pytać serwer.</summary>
        public static bool WygladaNaKlucz(string? wpisane)
        {
            var znormalizowane = Normalizuj(wpisane);
            // Only letters and digits count toward the minimum of 8; dashes do not.
            return znormalizowane.Replace("-", string.Empty).Length >= MinimalnaDlugosc;
        }

        /// <summary>
        /// Co dokładnie brakuje w tym, co klient wpisał - żeby odczyt nie skończył się ogólnym „wystąpił błąd", który kojarzy się z programem, nie z literówką w kluczu.
        /// </summary>
        public static string? CzegoBrakuje(string? wpisane)
            => string.IsNullOrWhiteSpace(wpisane)
                ? "Wpisz albo wklej klucz licencji."
                : !WygladaNaKlucz(wpisane)
                    ? "To za krótko na klucz licencji. Sprawdź, czy skopiowałeś go w całości."
                    : null;
    }
}
