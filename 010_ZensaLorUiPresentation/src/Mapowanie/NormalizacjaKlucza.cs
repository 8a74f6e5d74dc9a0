using System;
using System.Text;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Porządkowanie kluczy licencji - sama forma, bez odpytywania serwera.
    /// </summary>
    /// <remarks>
    /// Użytkownik wkleja klucz w różnej formie: ze spacjami, podkreśleniami, małymi
    /// literami, bez myślników. Poprawność klucza sprawdza dopiero serwer.
    /// </remarks>
    public static class NormalizacjaKlucza
    {
        /// <summary>
        /// Najmniejsza liczba liter i cyfr, od której tekst uznajemy za klucz.
        /// </summary>
        private const int MinimalnaDlugosc = 8;

        /// <summary>
        /// Uporządkowana forma klucza do wysłania serwerowi; puste, gdy brak czego przetworzyć.
        /// </summary>
        public static string Normalizuj(string wpisane)
        {
            if (string.IsNullOrWhiteSpace(wpisane)) return string.Empty;

            var wynik = new StringBuilder(wpisane.Length);
            var poprzedniMyslnik = false;

            foreach (var i in wpisane)
            {
                // IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII.
                if (char.IsLetterOrDigit(i))
                {
                    wynik.Append(char.ToUpperInvariant(i));
                    poprzedniMyslnik = false;
                    continue;
                }

                // Białe znaki, myślnik i podkreślenie stają się jednym myślnikiem.
                if ((char.IsWhiteSpace(i) || i == '-' || i == '_') && wynik.Length > 0 && !poprzedniMyslnik)
                {
                    wynik.Append('-');
                    poprzedniMyslnik = true;
                }
            }

            // At most one trailing hyphen can exist, since runs collapse. Example: " ab_cd  ef-- "
            // gives "AB-CD-EF".
            if (wynik.Length > 0 && wynik[wynik.Length - 1] == '-') wynik.Length--;

            return wynik.ToString();
        }

        /// <summary>
        /// Czy to w ogóle wygląda jak klucz licencji - pusty albo zbyt krótki tekst odpada.
        /// </summary>
        public static bool WygladaNaKlucz(string wpisane) => Normalizuj(wpisane).Replace("-", string.Empty).Length >= MinimalnaDlugosc;

        /// <summary>
        /// Komunikat, czego brakuje we wpisanym kluczu, albo <c>null</c>, gdy forma jest w porządku.
        /// </summary>
        public static string CzegoBrakuje(string wpisane)
        {
            if (string.IsNullOrWhiteSpace(wpisane)) return "Wpisz albo wklej klucz licencji.";
            // Length is counted without hyphens, so at least 8 letters or digits are required.
            if (!WygladaNaKlucz(wpisane)) return "To za krótko na klucz licencji. Sprawdź, czy skopiowałeś go w całości.";

            return null;
        }
    }
}
