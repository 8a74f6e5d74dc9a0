/*
 * Two named choices, valued 0 and 2, with no member valued 1.
 */
namespace Priretia.MigrationAssistant.Tasks.Rozrachunki;

public enum DataSplaty
{
    Dzisiejsza = 0,

    /// <summary>Data rozrachunku.</summary>
    JakRozrachunek = 2,
}
