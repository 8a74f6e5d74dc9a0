/*
 * Builds the per-run context for a task from the task descriptor's flags. The flags decide whether
 * the task gets a read session, a write session bound to an undo script, or no SQL session, and
 * whether it gets a deferred factory for a Sfera session. Neither method creates a Sfera session:
 * TaskContext receives sfera: null plus a delegate that logs in only when called. Both methods
 * finish synchronously and return already-completed tasks.
 */
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;
using Priretia.MigrationAssistant.Data;
using Priretia.MigrationAssistant.Sfera;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Priretia.MigrationAssistant.App.Bootstrap
{
    /// <summary>
    /// Kontekst zadania per przebieg:
    /// <list type="bullet">
    /// <item><description>analiza (odczyt): <see cref="ISqlSessionFactory.DlaAnalizy"/>;</description></item>
    /// <item><description>wykonanie z zapisem: <see cref="ISqlSessionFactory.DlaZapisu"/> z wypełnianym <see cref="UndoScript"/>;</description></item>
    /// <item><description>symulacja: odczyt, Sfera opcjonalna.</description></item>
    /// </list>
    /// </summary>
    public sealed class TaskContextFactory : ITaskContextFactory
    {
        private readonly ISqlSessionFactory _sql;
        private readonly ISferaSessionProvider _sfera;
        private readonly AppSettings _ustawienia;

        public TaskContextFactory(
            ISqlSessionFactory sql,
            ISferaSessionProvider sfera,
            AppSettings ustawienia = null)
        {
            _sql = sql ?? throw new ArgumentNullException(nameof(sql));
            _sfera = sfera ?? throw new ArgumentNullException(nameof(sfera));
            _ustawienia = ustawienia;
        }

        /// <summary>
        /// AppSettings is an optional constructor argument; without it, 0 is passed as the record
        /// limit.
        /// </summary>
        private int MaksRekordow => _ustawienia?.MaksRekordowAnalizy ?? 0;

        public Task<ITaskContext> DlaAnalizyAsync(
            TaskDescriptor deskryptor,
            RunContext run,
            ITaskParameters parametry,
            ITaskLogger log,
            IProgress<TaskProgress> progress,
            CancellationToken ct)
        {
            if (deskryptor == null)
            {
                throw new ArgumentNullException(nameof(deskryptor));
            }
            // Even a task flagged for SQL writes gets only the analysis session here, because
            // analysis never writes.
            IGtSqlSession sql = deskryptor.UzywaSql || deskryptor.UzywaZapisuSql
                ? _sql.DlaAnalizy(log)
                : null;
            // Sfera leniwie — tylko dla zadań sferowych bez SQL
            Func<ISferaSession> sfera = deskryptor.UzywaSfery && !deskryptor.UzywaSql
                ? (Func<ISferaSession>)(() => _sfera.Sesja(log))
                : null;
            // The analysis context always has no undo script and symulacjaTylko set to true. A
            // task flagged for both SQL and Sfera gets no Sfera factory here.
            return Task.FromResult<ITaskContext>(new TaskContext(
                deskryptor,
                run,
                parametry,
                log,
                progress,
                undo: null,
                sql: sql,
                sfera: null,
                symulacjaTylko: true,
                maksRekordow: MaksRekordow,
                fabrykaSfery: sfera));
        }

        public Task<ITaskContext> DlaWykonaniaAsync(
            TaskDescriptor deskryptor,
            RunContext run,
            ITaskParameters parametry,
            ITaskLogger log,
            IProgress<TaskProgress> progress,
            bool symulacjaTylko,
            CancellationToken ct)
        {
            if (deskryptor == null)
            {
                throw new ArgumentNullException(nameof(deskryptor));
            }
            if (run == null)
            {
                throw new ArgumentNullException(nameof(run));
            }
            // An undo script is created for every run, but only the write session fills it. It is
            // still passed to the context in simulation.
            var undo = new UndoScript(run.IdPrzebiegu, deskryptor.Id, run.KatalogUndo);
            IGtSqlSession sql = null;
            // A write session requires both the write flag and a non-simulated run. For example,
            // UzywaZapisuSql with symulacjaTylko true falls through to the analysis session below.
            if (deskryptor.UzywaZapisuSql && !symulacjaTylko)
            {
                sql = _sql.DlaZapisu(undo, log);
            }
            else if (deskryptor.UzywaSql || deskryptor.UzywaZapisuSql)
            {
                sql = _sql.DlaAnalizy(log);
            }
            // sesja Sfery leniwie — tworzona dopiero, gdy zadanie jej użyje
            Func<ISferaSession> sfera = null;
            if (deskryptor.UzywaSfery && !symulacjaTylko)
            {
                // In a real run, a login failure in the provider propagates to the task that calls
                // the factory.
                sfera = () => _sfera.Sesja(log);
            }
            else if (deskryptor.UzywaSfery)
            {
                // symulacja: Sfera niewymagana (zadanie i tak niczego nie zapisuje);
                // upada cicho — uruchomienie nie może być blokowane brakiem połączenia z GT
                sfera = () =>
                {
                    // In simulation, any exception from the provider is caught. The factory then
                    // returns null, so the caller must cope with a null session.
                    try
                    {
                        return _sfera.Sesja(log);
                    }
                    catch (Exception ex)
                    {
                        // The log may be null, and the null-conditional call avoids an exception
                        // inside the catch block.
                        log?.Wrn("Symulacja bez Sfery — nie udało się zalogować do GT (" + ex.Message + "). Uruchomienie policzy rekordy, ale nie sprawdzi, czy GT przyjmie dokumenty.");
                        return null;
                    }
                };
            }
            // The caller's symulacjaTylko value is passed through unchanged, next to the session
            // chosen above.
            return Task.FromResult<ITaskContext>(new TaskContext(
                deskryptor,
                run,
                parametry,
                log,
                progress,
                undo,
                sql,
                sfera: null,
                symulacjaTylko,
                maksRekordow: MaksRekordow,
                fabrykaSfery: sfera));
        }
    }
}
