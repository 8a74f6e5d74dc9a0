using System;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Odmiana polskich rzeczowników przy liczebnikach.
    /// </summary>
    /// <remarks>
    /// Reguła: 1 → forma pojedyncza, 2-4 (poza 12-14) → forma "kilka", reszta → forma "wiele".
    /// </remarks>
    public static class OdmianaPolska
    {
        /// <summary>
        /// Słowo w formie pasującej do liczby.
        /// </summary>
        public static string Forma(int liczba, string pojedyncza, string mnogaKilka, string mnogaWiele)
        {
            // Negative numbers take the same form as their absolute value.
            var n = Math.Abs(liczba);

            // Only exactly 1 is singular, so 21 takes the "wiele" form.
            if (n == 1) return pojedyncza;

            var jednosci = n % 10;
            var dziesiatkowo = n % 100;

            // Example: 22 takes "kilka", while 12 and 112 take "wiele".
            var wDrugiej = dziesiatkowo >= 12 && dziesiatkowo <= 14;

            return jednosci >= 2 && jednosci <= 4 && !wDrugiej ? mnogaKilka : mnogaWiele;
        }

        /// <summary>Liczba ze słowem w pasującej formie (<c>"7 dni"</c>).</summary>
        public static string Ile(int liczba, string pojedyncza, string mnogaKilka, string mnogaWiele)
            => liczba + " " + Forma(liczba, pojedyncza, mnogaKilka, mnogaWiele);

        public static string Licencje(int liczba) => Ile(liczba, "licencja", "licencje", "licencji");

        public static string ZakonczoneLicencje(int liczba) => Ile(liczba, "zakończona licencja", "zakończone licencje", "zakończonych licencji");

        /// <summary>
        /// Liczba dni: "1 dzień", a każda inna liczba "dni".
        /// </summary>
        public static string Dni(int liczba) => Ile(liczba, "dzień", "dni", "dni");

        /// <summary>
        /// "został 1 dzień", "zostały 2 dni", "zostało 5 dni".
        /// </summary>
        public static string Zostalo(int dni) => Forma(dni, "został", "zostały", "zostało") + " " + Dni(dni);

        /// <summary>Czasownik "wymaga" w formie pasującej do liczby.</summary>
        public static string Wymaga(int liczba) => Forma(liczba, "wymaga", "wymagają", "wymaga");
    }
}
