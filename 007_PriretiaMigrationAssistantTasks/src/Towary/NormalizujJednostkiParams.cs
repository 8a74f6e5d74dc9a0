/*
 * Parameters for unit normalisation: a fallback unit, lowercasing, and whether the purchase unit
 * is normalised too.
 */
using Priretia.MigrationAssistant.Core.Parameters;

namespace Priretia.MigrationAssistant.Tasks.Towary
{
    public sealed class NormalizujJednostkiParams : ITaskParameters
    {
        /// <summary>
        /// The fallback is trimmed before use and replaces an empty or blank unit. Ocen's warning
        /// also names it.
        /// </summary>
        [Param("Jednostka domyślna",
            Podpowiedz = "wstawiana tam, gdzie jednostki brakuje",
            Slownik = "JednostkiMiary",
            Kolejnosc = 10)]
        public string JednostkaDomyslna { get; set; } = "szt.";

        [Param("Zapisz jednostki małymi literami", Kolejnosc = 20)]
        public bool MaleLitery { get; set; } = true;

        [Param("Ujednolić także jednostkę zakupu", Kolejnosc = 30)]
        public bool RownajZakup { get; set; } = true;

        public ValidationResult Waliduj()
        {
            // A blank fallback is refused, because Ujednolic would otherwise write an empty unit
            // into a card that has none.
            if (string.IsNullOrWhiteSpace(JednostkaDomyslna))
                return ValidationResult.Blad("Podaj jednostkę domyślną, np. szt.");
            return ValidationResult.Ok;
        }
    }
}
