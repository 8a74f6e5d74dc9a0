using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Reporting
{
    /// <summary>Eksport wyników do XLSX — po analizie (raport do przeglądu) i po wykonaniu (co się zmieniło).</summary>
    public interface IXlsxExporter
    {
        /// <param name="sciezka">
        /// Plik docelowy; <c>null</c> — domyślnie w katalogu raporty przebiegu
        /// (bez przebiegu — w katalogu bieżącym).
        /// </param>
        string EksportujAnalize(TaskDescriptor deskryptor, ITaskParameters parametry,
            AnalysisResult wynik, RunContext run, string sciezka = null);

        /// <param name="sciezka">
        /// Plik docelowy; <c>null</c> — domyślnie w katalogu raporty przebiegu
        /// (bez przebiegu — w katalogu bieżącym).
        /// </param>
        string EksportujWykonanie(TaskDescriptor deskryptor, ITaskParameters parametry,
            ExecutionResult wynik, RunContext run, string sciezka = null);
    }
}
