/*
 * Holds one parameter: a comma-separated list of phrases, labelled as the institution names to
 * skip, with two phrases by default; Waliduj always returns Ok.
 */
using Priretia.MigrationAssistant.Core.Parameters;

namespace Priretia.MigrationAssistant.Tasks.Kartoteki
{
    public sealed class InstytucjeBezUzyciaParams : ITaskParameters
    {
        public ValidationResult Waliduj() => ValidationResult.Ok;

        [Param("Pomiń instytucje o nazwach zawierających", Podpowiedz = "lista fraz po przecinku", Kolejnosc = 10)]
        public string ChronioneNazwy { get; set; } = "Urząd Skarbowy, ZUS";
    }
}
