/*
 * Creates GT SQL sessions from the shared settings. An analysis session is read-only and has no
 * undo script. A write session needs both an undo script and a configured write connection.
 */
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;

namespace Priretia.MigrationAssistant.Data
{
    public sealed class SqlSessionFactory : ISqlSessionFactory
    {
        public SqlSessionFactory(GtConnectionSettings ustawienia)
        {
            Ustawienia = ustawienia ?? throw new System.ArgumentNullException(nameof(ustawienia));
        }

        /// <summary>Skonfigurowane połączenia.</summary>
        public GtConnectionSettings Ustawienia { get; }

        /// <summary>
        /// Uses the Analiza connection string and can be called even when no write connection is
        /// set.
        /// </summary>
        public IGtSqlSession DlaAnalizy(ITaskLogger log) =>
            new GtSqlSession(Ustawienia.Analiza, tylkoOdczyt: true, baza: Ustawienia.Baza, undo: null, log: log);

        public IGtSqlSession DlaZapisu(UndoScript undo, ITaskLogger log)
        {
            // The undo check comes before the write-permission check, so a null undo always
            // reports the missing script. Either failure throws before any session is created.
            if (undo is null)
            {
                throw new System.ArgumentNullException(
                    nameof(undo), "Sesja zapisu wymaga skryptu cofającego (R4).");
            }
            if (!Ustawienia.MaZapis)
            {
                throw new System.InvalidOperationException(
                    "Nie skonfigurowano połączenia z prawem zapisu — dostępna jest wyłącznie analiza.");
            }
            return new GtSqlSession(Ustawienia.Zapis, tylkoOdczyt: false, baza: Ustawienia.Baza, undo: undo, log: log);
        }
    }
}
