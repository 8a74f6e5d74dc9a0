using System.Collections.Generic;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Reporting
{
    /// <summary>
    /// Dziennik uruchomień zadań.
    /// </summary>
    public interface IRunJournal
    {
        /// <summary>Zapisuje wpis przebiegu analizy; zwraca jego identyfikator.</summary>
        long ZapiszAnalize(RunContext run, TaskDescriptor deskryptor, string opisParametrow,
            AnalysisResult wynik);

        /// <summary>Uzupełnia wpis o wynik i ścieżkę skryptu undo.</summary>
        void ZapiszWykonanie(long idWpisu, ExecutionResult wynik, bool symulacja);

        /// <summary>Ostatnie przebiegi, najnowsze najpierw.</summary>
        IReadOnlyList<WpisDziennika> Ostatnie(int ile);

        /// <summary>
        /// The journal's SQLite file path, as passed to the constructor.
        /// </summary>
        string SciezkaBazy { get; }
    }
}
