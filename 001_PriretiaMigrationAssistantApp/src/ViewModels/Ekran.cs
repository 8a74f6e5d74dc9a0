/*
 * Wizard screens, in declared order: parameters, analysis, then execution.
 */
namespace Priretia.MigrationAssistant.App.ViewModels;

/// <summary>Ekran kreatora.</summary>
public enum Ekran
{
    Parametry,
    Analiza,
    Wykonanie,
}
