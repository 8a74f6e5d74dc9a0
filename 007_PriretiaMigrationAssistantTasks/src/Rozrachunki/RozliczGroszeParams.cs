/*
 * Parameters for closing settlements whose leftover is at most a threshold, on the receivables
 * side, the payables side or both.
 */
using Priretia.MigrationAssistant.Core.Parameters;

namespace Priretia.MigrationAssistant.Tasks.Rozrachunki;

public sealed class RozliczGroszeParams : ITaskParameters
{
    [Param("Najwyższa reszta do domknięcia (zł)", Podpowiedz = "rozrachunki z resztą powyżej progu zostają bez zmian", Min = 0.01, Max = 100, Kolejnosc = 10)]
    public decimal Prog { get; set; } = 0.05m;

    [Param("Domykaj należności", Kolejnosc = 20)]
    public bool Naleznosci { get; set; } = true;

    [Param("Domykaj zobowiązania", Kolejnosc = 30)]
    public bool Zobowiazania { get; set; } = true;

    /// <summary>
    /// Waliduj rejects only a non-positive threshold and both sides switched off. The defaults,
    /// 0.05 with both sides on, pass.
    /// </summary>
    public ValidationResult Waliduj()
    {
        if (Prog <= 0m) return ValidationResult.Blad("Próg reszty musi być większy od zera.");
        if (!Naleznosci && !Zobowiazania)
            return ValidationResult.Blad("Wskaż, co domykać: należności, zobowiązania albo obie strony.");
        return ValidationResult.Ok;
    }
}
