/*
 * Holds one boolean option, on by default and labelled as showing only duplicated names, and its
 * validation accepts every value.
 */
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;

namespace Priretia.MigrationAssistant.Tasks.Slowniki;

public sealed class FormyPlatnosciDuplikatyParams : ITaskParameters
{
    [Param("Pokaż tylko duplikaty nazw", Kolejnosc = 10)]
    public bool TylkoDuplikaty { get; set; } = true;

    public ValidationResult Waliduj() => ValidationResult.Ok;
}
