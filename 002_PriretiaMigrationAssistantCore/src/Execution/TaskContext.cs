/*
 * Builds the object through which one task reaches its SQL session, Sfera session, logger,
 * progress sink, undo script, parameters and run data. The descriptor gates resource access: Sql
 * throws unless the descriptor declares plain or write SQL use, and Sfera throws unless it
 * declares Sfera use. A Sfera session given to the constructor is used as is. Otherwise the
 * factory is called lazily, on the first read of Sfera or MaSfere, and at most once, so a missing
 * session stays missing for the life of the context. A null logger or progress sink is replaced
 * with a do-nothing object, so tasks can call them without checks.
 */
using System;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Core.Execution
{
    /// <summary>
    /// Implementacja fasady zadania. Dostęp do SQL i Sfery jest dozwolony tylko dla zasobów zadeklarowanych w deskryptorze;
    /// sesja Sfery jest otwierana leniwie — dopiero przy pierwszym sięgnięciu, z najwyżej jedną próbą.
    /// </summary>
    public sealed class TaskContext : ITaskContext
    {
        /// <summary>
        /// Logger that discards every entry; one shared instance serves every context created
        /// without a log.
        /// </summary>
        private sealed class NullLogger : ITaskLogger
        {
            public static readonly NullLogger Instancja = new NullLogger();
            public void Zapisz(LogPoziom poziom, string komunikat) { }
        }

        private readonly IGtSqlSession _sql;
        private readonly TaskDescriptor _deskryptor;
        private readonly Func<ISferaSession> _fabrykaSfery;
        private ISferaSession _sfera;
        /// <summary>
        /// Records that the factory has been called, whatever it returned, so a failed attempt is
        /// never repeated.
        /// </summary>
        private bool _probowanoSfery;

        public TaskContext(TaskDescriptor deskryptor, RunContext run, ITaskParameters parametry, ITaskLogger log,
            IProgress<TaskProgress> progress, UndoScript undo, IGtSqlSession sql, ISferaSession sfera,
            bool symulacjaTylko, int maksRekordow = 0, Func<ISferaSession> fabrykaSfery = null)
        {
            // The factory is kept even when a session is also given; Sesja returns the given
            // session and never calls the factory then.
            _fabrykaSfery = fabrykaSfery;
            _deskryptor = deskryptor ?? throw new ArgumentNullException(nameof(deskryptor));
            Run = run ?? throw new ArgumentNullException(nameof(run));
            Parametry = parametry;
            Log = log ?? NullLogger.Instancja;
            // A Progress with no handler, so reports from the task reach no one.
            Progress = progress ?? new Progress<TaskProgress>();
            Undo = undo;
            _sql = sql;
            _sfera = sfera;
            SymulacjaTylko = symulacjaTylko;
            MaksRekordow = maksRekordow;
        }

        /// <inheritdoc cref="ITaskContext.Sql"/>
        public IGtSqlSession Sql
        {
            get
            {
                // Either declaration is enough; a task that only declares SQL writes gets the same
                // session object as one that reads.
                if (!_deskryptor.UzywaSql && !_deskryptor.UzywaZapisuSql)
                    throw new InvalidOperationException(
                        "Zadanie " + _deskryptor.Id + " nie zadeklarowało TaskResources.Sql, a sięgnęło po ctx.Sql. " +
                        "Dopisz zasób do atrybutu [MigrationTask] albo usuń użycie.");
                // Checked after the declaration check, so an undeclared access reports the
                // descriptor error even when there is no connection.
                if (_sql == null)
                    throw new InvalidOperationException(
                        "Zadanie „" + _deskryptor.Nazwa + "” nie ma połączenia z bazą podmiotu. " +
                        "Zamknij program, zaloguj się ponownie do podmiotu i uruchom zadanie jeszcze raz.");
                return _sql;
            }
        }

        /// <inheritdoc cref="ITaskContext.Sfera"/>
        public ISferaSession Sfera
        {
            get
            {
                if (!_deskryptor.UzywaSfery)
                    throw new InvalidOperationException(
                        "Zadanie " + _deskryptor.Id + " nie zadeklarowało TaskResources.Sfera, a sięgnęło po ctx.Sfera. " +
                        "Dopisz zasób do atrybutu [MigrationTask] albo usuń użycie.");
                // May trigger the single factory call if no session exists yet.
                var sesja = Sesja();
                if (sesja == null)
                    throw new InvalidOperationException(
                        "Zadanie „" + _deskryptor.Nazwa + "” wymaga połączenia z Subiektem GT przez Sferę, a tego połączenia nie udało się nawiązać. " +
                        "Sprawdź, czy na tym komputerze jest aktywna Sfera dla Subiekta GT i czy wybrany operator GT może się zalogować, a potem uruchom zadanie ponownie. " +
                        "Przyczyna jest w dzienniku.");
                return sesja;
            }
        }

        /// <inheritdoc cref="ITaskContext.MaSfere"/>
        public bool MaSfere => _deskryptor.UzywaSfery && Sesja() != null;

        /// <summary>
        /// Zwraca sesję Sfery; fabrykę woła co najwyżej raz, a gdy sesji nie ma — zwraca <c>null</c>.
        /// </summary>
        private ISferaSession Sesja()
        {
            // A session from the constructor or from an earlier factory call is returned at once,
            // without looking at the flag.
            if (_sfera != null) return _sfera;
            if (_fabrykaSfery == null || _probowanoSfery) return null;
            // The flag is set before the call, so if the factory throws, this access fails and
            // every later call returns null without retrying.
            _probowanoSfery = true;
            _sfera = _fabrykaSfery();
            return _sfera;
        }

        /// <inheritdoc cref="ITaskContext.Log"/>
        public ITaskLogger Log { get; }

        /// <inheritdoc cref="ITaskContext.Progress"/>
        public IProgress<TaskProgress> Progress { get; }

        /// <inheritdoc cref="ITaskContext.Run"/>
        public RunContext Run { get; }

        /// <inheritdoc cref="ITaskContext.Parametry"/>
        public ITaskParameters Parametry { get; }

        /// <inheritdoc cref="ITaskContext.Undo"/>
        public UndoScript Undo { get; }

        /// <inheritdoc cref="ITaskContext.SymulacjaTylko"/>
        public bool SymulacjaTylko { get; }

        /// <inheritdoc cref="ITaskContext.MaksRekordow"/>
        public int MaksRekordow { get; }
    }
}
