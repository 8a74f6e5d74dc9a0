/*
 * Parameters for the duplicate symbol/EAN report: two switches choose which fields are checked.
 */
using Priretia.MigrationAssistant.Core.Parameters;

namespace Priretia.MigrationAssistant.Tasks.Towary
{
    public sealed class DuplikatySymboluEanParams : ITaskParameters
    {
        [Param("Sprawdź powtórzone symbole", Kolejnosc = 10)]
        public bool SprawdzajSymbole { get; set; } = true;

        [Param("Sprawdź powtórzone kody EAN", Kolejnosc = 20)]
        public bool SprawdzajEan { get; set; } = true;

        public ValidationResult Waliduj()
        {
            // With both switches off the report would check nothing, so validation refuses that
            // combination.
            if (!SprawdzajSymbole && !SprawdzajEan)
                return ValidationResult.Blad("Wskaż co najmniej jedno pole do sprawdzenia.");
            return ValidationResult.Ok;
        }
    }
}
