using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;

namespace Priretia.MigrationAssistant.Data;

/// <summary>
/// Tworzy sesje GT — obszar nigdy nie widzi połączenia surowego, tylko sesję.
/// </summary>
public interface ISqlSessionFactory
{
    /// <summary>Sesja do analizy — TYLKO odczyt.</summary>
    /// <param name="log">Logger analizy; może być <c>null</c>.</param>
    IGtSqlSession DlaAnalizy(ITaskLogger? log);

    /// <summary>Sesja do aktualizacji — odczyt, zapis i cofnięcie.</summary>
    /// <param name="undo">Skrypt cofnięcia; może być <c>null</c>.</param>
    /// <param name="log">Logger obszaru; może być <c>null</c>.</param>
    IGtSqlSession DlaZapisu(UndoScript? undo, ITaskLogger? log);

    /// <summary>Ustawienia połączenia z bazą GT.</summary>
    GtConnectionSettings? Ustawienia { get; }
}
