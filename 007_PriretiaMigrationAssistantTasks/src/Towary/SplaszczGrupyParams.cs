/*
 * Parameters for flattening group names: the path separator, the deepest level kept, and whether
 * groups with cards are skipped.
 */
using Priretia.MigrationAssistant.Core.Parameters;

namespace Priretia.MigrationAssistant.Tasks.Towary
{
    public sealed class SplaszczGrupyParams : ITaskParameters
    {
        /// <summary>
        /// The C# literal "\\" is a single backslash, which is also used literally in the SQL
        /// REPLACE and CHARINDEX.
        /// </summary>
        [Param("Separator ścieżki w nazwie",
            Podpowiedz = "znak, którym w nazwie grupy zakodowano hierarchię",
            Kolejnosc = 5)]
        public string Separator { get; set; } = "\\";

        /// <summary>
        /// Names with more segments than this are shortened to their last MaksPoziom segments.
        /// </summary>
        [Param("Maksymalny poziom drzewa", Podpowiedz = "grupy głębiej niż ten poziom trafią pod korzeń swojej ścieżki",
            Min = 1, Max = 9, Kolejnosc = 10)]
        public int MaksPoziom { get; set; } = 2;

        [Param("Pomiń grupy z kartotekami", Podpowiedz = "przeniesienie grupy z towarami zmienia ich ścieżkę", Kolejnosc = 20)]
        public bool PomijajZKartotekami { get; set; } = true;

        public ValidationResult Waliduj()
        {
            // An empty separator is refused because neither the SQL segment count nor Split could
            // work with it.
            if (string.IsNullOrEmpty(Separator))
                return ValidationResult.Blad("Podaj separator ścieżki, np. \\ albo /.");
            // The same 1–9 bounds as the Param attribute, checked again here.
            if (MaksPoziom < 1 || MaksPoziom > 9)
                return ValidationResult.Blad("Poziom drzewa musi mieścić się w zakresie 1–9.");
            return ValidationResult.Ok;
        }
    }
}
