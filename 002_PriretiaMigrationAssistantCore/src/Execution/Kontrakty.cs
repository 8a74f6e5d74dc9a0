using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Core.Execution
{
    /// <summary>Poziom wpisu dziennika. <see cref="Operacja"/> — ślad techniczny, widoczny tylko w trybie serwisowym.</summary>
    public enum LogPoziom { Inf, Ok, Wrn, Err, Operacja }

    /// <summary>Dziennik przebiegu, do którego pisze zadanie.</summary>
    public interface ITaskLogger
    {
        void Zapisz(LogPoziom poziom, string komunikat);
    }

    /// <summary>Postęp zadania: licznik rekordów albo sam etap, gdy licznika nie ma.</summary>
    public sealed class TaskProgress
    {
        private TaskProgress(int wykonano, int razem, string etap)
        {
            Wykonano = wykonano;
            Razem = razem;
            Etap = etap;
        }

        public int Wykonano { get; }

        /// <summary>Ile razem; 0, gdy nieznane.</summary>
        public int Razem { get; }

        public string Etap { get; }

        /// <summary>Procent wykonania; 0, gdy razem nieznane.</summary>
        public double Procent => Razem > 0 ? 100.0 * Wykonano / Razem : 0;

        public static TaskProgress Of(int wykonano, int razem) => new TaskProgress(wykonano, razem, null);

        public static TaskProgress Etapu(string etap) => new TaskProgress(0, 0, etap);
    }

    /// <summary>Fasada, przez którą zadanie sięga po bazę, Sferę, dziennik i parametry.</summary>
    public interface ITaskContext
    {
        /// <summary>Sesja SQL bazy podmiotu — tylko dla zadania, które zadeklarowało SQL.</summary>
        IGtSqlSession Sql { get; }

        /// <summary>Sesja Sfery — tylko dla zadania, które zadeklarowało Sferę.</summary>
        ISferaSession Sfera { get; }

        /// <summary>Czy sesja Sfery jest dostępna.</summary>
        bool MaSfere { get; }

        ITaskLogger Log { get; }
        IProgress<TaskProgress> Progress { get; }
        RunContext Run { get; }
        ITaskParameters Parametry { get; }

        /// <summary>Skrypt cofający wykonania; <c>null</c> przy analizie.</summary>
        UndoScript Undo { get; }

        /// <summary>Bieg bez zapisu — analiza albo symulacja.</summary>
        bool SymulacjaTylko { get; }

        /// <summary>Najwięcej rekordów, które analiza bierze do wyniku; 0 — bez ograniczenia.</summary>
        int MaksRekordow { get; }
    }

    /// <summary>Sesja SQL bazy podmiotu GT.</summary>
    public interface IGtSqlSession
    {
        Task<IReadOnlyList<T>> QueryAsync<T>(string sql, object parametry = null, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<IDictionary<string, object>>> QueryRowsAsync(string sql, object parametry = null, CancellationToken cancellationToken = default);

        Task<T> ScalarAsync<T>(string sql, object parametry = null, CancellationToken cancellationToken = default);

        /// <summary>Wykonuje zapis i dopisuje jego instrukcję cofającą do skryptu przebiegu.</summary>
        Task<int> ExecuteAsync(SqlWrite zapis, CancellationToken cancellationToken = default);
    }

    /// <summary>Sesja Sfery — praca na jej własnym wątku STA.</summary>
    public interface ISferaSession : IDisposable
    {
        Task<T> NaWatkuStaAsync<T>(Func<T> praca, CancellationToken ct);

        Task NaWatkuStaAsync(Action praca, CancellationToken ct);
    }

    /// <summary>Brama kopii bazy (R6): ostatnia kopia bazy z historii serwera.</summary>
    public interface IKopiaBazyGuard
    {
        Task<KopiaBazyInfo> OstatniaKopiaAsync(string baza, CancellationToken ct = default);
    }

    /// <summary>Zapis i odczyt profili uruchomienia.</summary>
    public interface IProfileStore
    {
        /// <summary>Zapisuje profil; zwraca ścieżkę pliku.</summary>
        string Zapisz(RunProfile profil, string sciezka);

        RunProfile Wczytaj(string sciezka);
    }

    /// <summary>Tworzy instancję zadania z deskryptora.</summary>
    public interface IMigrationTaskFactory
    {
        IMigrationTask Utworz(TaskDescriptor deskryptor);
    }

    /// <summary>Tworzy kontekst zadania: do analizy (odczyt) albo do wykonania (zapis z undo, symulacja).</summary>
    public interface ITaskContextFactory
    {
        Task<ITaskContext> DlaAnalizyAsync(TaskDescriptor deskryptor, RunContext run, ITaskParameters parametry,
            ITaskLogger log, IProgress<TaskProgress> progress, CancellationToken ct);

        Task<ITaskContext> DlaWykonaniaAsync(TaskDescriptor deskryptor, RunContext run, ITaskParameters parametry,
            ITaskLogger log, IProgress<TaskProgress> progress, bool symulacjaTylko, CancellationToken ct);
    }

    /// <summary>Sterownik zadań: analiza i wykonanie zatwierdzonych wierszy.</summary>
    public interface ITaskRunner
    {
        Task<AnalysisResult> AnalizujAsync(TaskDescriptor deskryptor, RunContext run, ITaskParameters parametry,
            ITaskLogger log, IProgress<TaskProgress> progress, CancellationToken ct);

        Task<ExecutionResult> WykonajAsync(TaskDescriptor deskryptor, RunContext run, ITaskParameters parametry,
            AnalysisResult analiza, IReadOnlyList<Finding> zatwierdzone, bool symulacja,
            ITaskLogger log, IProgress<TaskProgress> progress, CancellationToken ct);
    }
}
