using System;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Odmiana rzeczownika przez liczbę w polszczyźnie.
    /// </summary>
    public static class OdmianaPolska
    {
        /// <param name="liczba">Ile ich jest.</param>
        /// <param name="pojedyncza">Forma do 1 (dzień, licencja).</param>
        /// <param name="mnogaKilka">Forma dla 2, 3, 4 poza przedziałem 12-14 (dni, licencje).</param>
        /// <param name="mnogaWiele">Forma dla pozostałych liczb (dni, licencji).</param>
        public static string Forma(int liczba, string pojedyncza, string mnogaKilka, string mnogaWiele)
        {
            // The sign is ignored, so -3 takes the same form as 3.
            var wartosc = Math.Abs(liczba);
            if (wartosc == 1)
                return pojedyncza;

            var cyfra = wartosc % 10;
            var dwieOstatnie = wartosc % 100;

            // Numbers ending in 12-14 take the "wiele" form, e.g. 22 gives "kilka" but 12 and 112
            // give "wiele".
            var nakladka = dwieOstatnie >= 12 && dwieOstatnie <= 14;

            return cyfra >= 2 && cyfra <= 4 && !nakladka ? mnogaKilka : mnogaWiele;
        }

        /// <summary>Pełny zwrot - liczba i odmieniony rzeczownik obok siebie.</summary>
        public static string Ile(int liczba, string pojedyncza, string mnogaKilka, string mnogaWiele)
            => liczba + " " + Forma(liczba, pojedyncza, mnogaKilka, mnogaWiele);

        public static string Licencje(int liczba) => Ile(liczba, "licencja", "licencje", "licencji");

        public static string ZakonczoneLicencje(int liczba) => Ile(liczba, "zakończona licencja", "zakończone licencje", "zakończonych licencji");

        /// <summary>
        /// Only ±1 gives "dzień"; every other count, including 0, gives "dni".
        /// </summary>
        public static string Dni(int liczba)
        {
            if (Math.Abs(liczba) == 1)
                return liczba + " dzień";

            return liczba + " dni";
        }

        /// <summary>Zwrot „zostało [ile] dni" z czasownikiem zgodnym z liczbą.</summary>
        public static string Zostalo(int dni)
            => Forma(dni, "został", "zostały", "zostało") + " " + Dni(dni);

        /// <summary>Czasownik „wymaga/wymagają" zgodny z liczbą.</summary>
        public static string Wymaga(int liczba) => Forma(liczba, "wymaga", "wymagają", "wymaga");
    }
}
