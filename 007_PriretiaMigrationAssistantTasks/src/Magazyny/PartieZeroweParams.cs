/*
 * Holds one age threshold in months: 24 by default, 1 to 240 in the form. Waliduj separately
 * rejects any value below 1 with an error.
 */
using Priretia.MigrationAssistant.Core.Parameters;

namespace Priretia.MigrationAssistant.Tasks.Magazyny;

public sealed class PartieZeroweParams : ITaskParameters
{
    [Param("Partie starsze niż (miesięcy)",
        Podpowiedz = "nowe partie mogą jeszcze dostać przyjęcie",
        Min = 1, Max = 240, Kolejnosc = 10)]
    public int StarszeNizMiesiecy { get; set; } = 24;

    public ValidationResult Waliduj() => StarszeNizMiesiecy >= 1
        ? ValidationResult.Ok
        : ValidationResult.Blad("Okres musi być dodatni.");
}
