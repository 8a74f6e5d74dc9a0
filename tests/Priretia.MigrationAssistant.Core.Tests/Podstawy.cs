/*
 * Test implementations of the migration core's interfaces. SesjaTestowa is one SQL session shared
 * by both factory methods of KontekstyTestowe. Its reads answer from functions set by the test and
 * log every SQL text. Writes throw while TylkoOdczyt is set; otherwise they are queued and their
 * undo SQL is appended to the current UndoScript. DlaAnalizyAsync makes the session read-only, and
 * DlaWykonaniaAsync sets it from the simulation flag with a new UndoScript, so the context created
 * last decides how the shared session behaves.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Licencje;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Testy
{
    /// <summary>Sesja SQL dla testu: odpowiada wierszami podanymi przez test, zapisy zbiera i dopisuje ich undo jak sesja zapisu.</summary>
    public sealed class SesjaTestowa : IGtSqlSession
    {
        /// <summary>
        /// Wiersze gets each SQL text and gives the rows to answer with; by default there are none.
        /// </summary>
        public Func<string, IEnumerable<IDictionary<string, object>>> Wiersze { get; set; } = _ => Array.Empty<IDictionary<string, object>>();
        public Func<string, object> Skalar { get; set; } = _ => 0;
        public ConcurrentQueue<string> Zapytania { get; } = new();
        public ConcurrentQueue<SqlWrite> Zapisy { get; } = new();
        public UndoScript Undo { get; set; }
        /// <summary>
        /// The session starts read-only, so ExecuteAsync throws until DlaWykonaniaAsync is called
        /// for a real run.
        /// </summary>
        public bool TylkoOdczyt { get; set; } = true;

        public static IDictionary<string, object> Wiersz(params (string, object)[] kolumny)
        {
            // Keys ignore case, so a column matches a property of the same name in any case in
            // QueryAsync.
            var w = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var (k, v) in kolumny) w[k] = v;
            return w;
        }

        public Task<IReadOnlyList<IDictionary<string, object>>> QueryRowsAsync(string sql, object parametry = null, CancellationToken cancellationToken = default)
        {
            Zapytania.Enqueue(sql);
            // The rows are copied into an array on each call, so a lazy sequence from Wiersze runs
            // again for every query.
            return Task.FromResult<IReadOnlyList<IDictionary<string, object>>>(Wiersze(sql).ToArray());
        }

        public Task<IReadOnlyList<T>> QueryAsync<T>(string sql, object parametry = null, CancellationToken cancellationToken = default)
        {
            Zapytania.Enqueue(sql);
            var wynik = new List<T>();
            foreach (var w in Wiersze(sql))
            {
                // Primitive, string and decimal results take the first value of each row,
                // converted; a row holding 5L read as int gives 5.
                if (typeof(T).IsPrimitive || typeof(T) == typeof(string) || typeof(T) == typeof(decimal))
                { wynik.Add((T)Convert.ChangeType(w.Values.First(), typeof(T))); continue; }
                // Other types need a public parameterless constructor. Each writable public
                // property takes the column of its name, converted to the property type or, for a
                // nullable, to its underlying type. A missing or null column leaves the property
                // at its default.
                var obiekt = Activator.CreateInstance<T>();
                foreach (var p in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (p.CanWrite && w.TryGetValue(p.Name, out var v) && v != null)
                        p.SetValue(obiekt, Convert.ChangeType(v, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
                wynik.Add(obiekt);
            }
            return Task.FromResult<IReadOnlyList<T>>(wynik);
        }

        public Task<T> ScalarAsync<T>(string sql, object parametry = null, CancellationToken cancellationToken = default)
        {
            Zapytania.Enqueue(sql);
            // Convert.ChangeType turns the default int 0 into the type asked for, such as 0L for
            // long.
            return Task.FromResult((T)Convert.ChangeType(Skalar(sql), typeof(T)));
        }

        public Task<int> ExecuteAsync(SqlWrite zapis, CancellationToken cancellationToken = default)
        {
            // The check comes before queueing, so a refused write leaves no trace in Zapisy or in
            // the undo script.
            if (TylkoOdczyt) throw new InvalidOperationException("Sesja analizy jest tylko do odczytu.");
            Zapisy.Enqueue(zapis);
            // Undo is set only by DlaWykonaniaAsync, so a write after analysis alone would find no
            // script.
            Undo.Dopisz(zapis.UndoSql);
            return Task.FromResult(1);
        }
    }

    /// <summary>Fabryka kontekstów dla testu — jak fabryka programu: analiza na odczycie, wykonanie z undo, symulacja bez zapisu.</summary>
    public sealed class KontekstyTestowe : ITaskContextFactory
    {
        public SesjaTestowa Sql { get; } = new();
        public Func<ISferaSession> Sfera { get; set; }
        public int MaksRekordow { get; set; }

        public Task<ITaskContext> DlaAnalizyAsync(TaskDescriptor deskryptor, RunContext run, ITaskParameters parametry,
            ITaskLogger log, IProgress<TaskProgress> progress, CancellationToken ct)
        {
            Sql.TylkoOdczyt = true;
            // An analysis context gets no undo script and the read-only session, with MaksRekordow
            // passed on where the execution context passes 0.
            return Task.FromResult<ITaskContext>(new TaskContext(deskryptor, run, parametry, log, progress, null, Sql, null, true, MaksRekordow, Sfera));
        }

        public Task<ITaskContext> DlaWykonaniaAsync(TaskDescriptor deskryptor, RunContext run, ITaskParameters parametry,
            ITaskLogger log, IProgress<TaskProgress> progress, bool symulacjaTylko, CancellationToken ct)
        {
            // Each execution context gets a new UndoScript, built from the run id, the task id and
            // the run's undo folder, and it replaces the one on the shared session.
            var undo = new UndoScript(run.IdPrzebiegu, deskryptor.Id, run.KatalogUndo);
            // A simulation keeps the session read-only, so any write throws; a real run lets
            // writes through.
            Sql.TylkoOdczyt = symulacjaTylko;
            Sql.Undo = undo;
            return Task.FromResult<ITaskContext>(new TaskContext(deskryptor, run, parametry, log, progress, undo, Sql, null, symulacjaTylko, 0, Sfera));
        }
    }

    public sealed class ZadaniaTestowe : IMigrationTaskFactory
    {
        /// <summary>
        /// By default the descriptor's task type is created through its parameterless constructor;
        /// a test can set Tworz to supply its own instance.
        /// </summary>
        public Func<Type, IMigrationTask> Tworz { get; set; } = t => (IMigrationTask)Activator.CreateInstance(t);
        public IMigrationTask Utworz(TaskDescriptor deskryptor) => Tworz(deskryptor.TypZadania);
    }

    /// <summary>Limit licencji dla testu: bez ustawienia — zapis zablokowany, jak bez ważnej licencji.</summary>
    public sealed class LimitTestowy : ILimitZadan
    {
        /// <summary>
        /// When no limit is set, every check returns a blocked limit.
        /// </summary>
        public LimitZadania Limit { get; set; } = LimitZadania.Zablokowane("Brak ważnej licencji.");
        public List<(string Id, int Ilosc)> Zuzycia { get; } = new();

        public Task<LimitZadania> SprawdzAsync(string idZadania, CancellationToken ct) => Task.FromResult(Limit);

        public Task<WynikZuzycia> ZuzyjAsync(string idZadania, int ilosc, CancellationToken ct)
        {
            Zuzycia.Add((idZadania, ilosc));
            // Every use is recorded and answered as buffered with fixed values, whatever the
            // amount.
            return Task.FromResult(WynikZuzycia.Zbuforowane("T", ilosc, "test"));
        }
    }

    public sealed class DziennikTestowy : ITaskLogger
    {
        public ConcurrentQueue<(LogPoziom, string)> Wpisy { get; } = new();
        public void Zapisz(LogPoziom poziom, string komunikat) => Wpisy.Enqueue((poziom, komunikat));
    }

    /// <summary>Przebieg w katalogu tymczasowym, sprzątany po teście.</summary>
    public sealed class Przebieg : IDisposable
    {
        public Przebieg()
        {
            Katalog = Path.Combine(Path.GetTempPath(), "pma-" + Guid.NewGuid().ToString("N"));
            // The run id comes from today's date and 1. The run's folder is Katalog, which Dispose
            // removes only if something created it.
            Run = new RunContext(RunContext.NowyId(DateTime.Today, 1), "(local)", "GT_TEST", "Szef", DateTime.Today, Katalog);
        }

        public string Katalog { get; }
        public RunContext Run { get; }
        public void Dispose() { if (Directory.Exists(Katalog)) Directory.Delete(Katalog, true); }
    }
}
