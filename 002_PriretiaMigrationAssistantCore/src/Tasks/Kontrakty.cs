using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;

namespace Priretia.MigrationAssistant.Core.Tasks
{
    /// <summary>Zasoby, których zadanie używa — deklaracja w <see cref="MigrationTaskAttribute.Resources"/>.</summary>
    [Flags]
    public enum TaskResources
    {
        /// <summary>Odczyt bazy podmiotu.</summary>
        Sql = 1,
        /// <summary>Zapis SQL z instrukcją cofającą.</summary>
        SqlWrite = 2,
        /// <summary>Zapis przez Sferę Subiekta GT.</summary>
        Sfera = 4,
    }

    /// <summary>Ryzyko zadania przy migracji.</summary>
    public enum TaskRisk { BezZapisu, Niskie, Srednie }

    /// <summary>Co pominięcie zadania daje migracji (<see cref="WplywNaMigracjeOpisy"/>).</summary>
    public enum WplywNaMigracje { Bloker, Wolumen, Higiena }

    /// <summary>Co dezaktywacja robi z kartoteką: wyłącza ją, wyłącza i nadaje flagę, albo tylko nadaje flagę.</summary>
    public enum TrybDezaktywacji { Dezaktywuj, DezaktywujINadajFlage, TylkoNadajFlage }

    /// <summary>Zadanie migracji: analiza (odczyt) i wykonanie zatwierdzonych wierszy.</summary>
    public interface IMigrationTask
    {
        TaskDescriptor Descriptor { get; }

        Task<AnalysisResult> AnalyzeAsync(ITaskContext ctx, CancellationToken ct);

        Task<ExecutionResult> ExecuteAsync(ITaskContext ctx, IReadOnlyList<Finding> zatwierdzone, CancellationToken ct);
    }

    /// <summary>Zadanie z typowanymi parametrami — <see cref="TaskDescriptor.TypParametrow"/>.</summary>
    public interface IParameterizedTask<TParams> : IMigrationTask where TParams : ITaskParameters
    {
    }

    /// <summary>Katalog zadań: lista, drzewo kategorii, wyszukiwanie.</summary>
    public interface ITaskCatalog
    {
        IReadOnlyList<TaskDescriptor> Wszystkie { get; }
        IReadOnlyList<CategoryNode> Drzewo { get; }
        TaskDescriptor Znajdz(string id);
        IReadOnlyList<TaskDescriptor> Filtruj(string fraza);
    }
}
