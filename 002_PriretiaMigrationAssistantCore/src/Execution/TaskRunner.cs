/*
 * Guards and runs one migration task in two phases that a caller uses in order. AnalizujAsync
 * builds a read context, runs the task's analysis and stamps the result with the task id and a
 * parameter fingerprint. WykonajAsync accepts only such a stamped result, and for a writing run it
 * also demands a confirmed backup and enough licence budget before it builds the write context.
 * The task body runs through Task.Run, the undo script is saved in a finally block, and licence
 * usage is charged last: from the task's changed count, or after a cancel from the undo script's
 * instruction count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Licencje;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Core.Execution
{
    /// <summary>
    /// Sterownik zadań. Analiza: kontekst do odczytu, zadanie, wynik z identyfikatorem, odciskiem parametrów i czasem.
    /// Wykonanie: parametry poprawne, analiza aktualna, kopia potwierdzona (R6) i limit licencji — dopiero wtedy zadanie
    /// w kontekście zapisu; po nim skrypt cofający na dysk i zgłoszenie zużycia. Zadanie biegnie poza wątkiem wołającym,
    /// więc pauza w <see cref="IProgress{T}"/> wstrzymuje tylko je.
    /// </summary>
    public sealed class TaskRunner : ITaskRunner
    {
        /// <summary>
        /// Builds the read context or the write context; the write one carries the undo script and
        /// the simulation flag.
        /// </summary>
        private readonly ITaskContextFactory _konteksty;
        private readonly IMigrationTaskFactory _zadania;
        /// <summary>
        /// Licence budget: checked before a writing run and charged after it.
        /// </summary>
        private readonly ILimitZadan _limit;

        /// <summary>
        /// All three collaborators are required, so a null one fails at construction instead of
        /// during a run.
        /// </summary>
        public TaskRunner(ITaskContextFactory konteksty, IMigrationTaskFactory zadania, ILimitZadan limit)
        {
            _konteksty = konteksty ?? throw new ArgumentNullException(nameof(konteksty));
            _zadania = zadania ?? throw new ArgumentNullException(nameof(zadania));
            _limit = limit ?? throw new ArgumentNullException(nameof(limit));
        }

        public async Task<AnalysisResult> AnalizujAsync(TaskDescriptor deskryptor, RunContext run, ITaskParameters parametry,
            ITaskLogger log, IProgress<TaskProgress> progress, CancellationToken ct)
        {
            if (deskryptor == null) throw new ArgumentNullException(nameof(deskryptor));
            if (run == null) throw new ArgumentNullException(nameof(run));

            var zegar = Stopwatch.StartNew();
            var ctx = await _konteksty.DlaAnalizyAsync(deskryptor, run, parametry, log, progress, ct).ConfigureAwait(false);
            var zadanie = _zadania.Utworz(deskryptor);
            // A task that returns null yields an empty result, so the stamping below never meets
            // null.
            var wynik = await Task.Run(() => zadanie.AnalyzeAsync(ctx, ct), ct).ConfigureAwait(false)
                        ?? AnalysisResult.Pusta();

            wynik.IdZadania = deskryptor.Id;
            // WykonajAsync recomputes this fingerprint, so any parameter change after analysis
            // makes the result stale.
            wynik.OdciskParametrow = ParametersFingerprint.Policz(parametry);
            wynik.CzasTrwania = zegar.Elapsed;
            log.Inf("Analiza " + deskryptor.Id + ": " + wynik.Kandydatow + " kandydatów, " + wynik.Wykluczonych + " wykluczonych.");
            return wynik;
        }

        public async Task<ExecutionResult> WykonajAsync(TaskDescriptor deskryptor, RunContext run, ITaskParameters parametry,
            AnalysisResult analiza, IReadOnlyList<Finding> zatwierdzone, bool symulacja,
            ITaskLogger log, IProgress<TaskProgress> progress, CancellationToken ct)
        {
            if (deskryptor == null) throw new ArgumentNullException(nameof(deskryptor));
            if (run == null) throw new ArgumentNullException(nameof(run));
            if (zatwierdzone == null) throw new ArgumentNullException(nameof(zatwierdzone));

            // Null parameters count as valid. Invalid ones stop the run before the analysis checks
            // and before any context is built.
            var poprawnosc = parametry?.Waliduj() ?? ValidationResult.Ok;
            if (!poprawnosc.Poprawne)
                throw new ParametryNiepoprawneException(deskryptor.Id, poprawnosc);

            // The analysis must belong to this task, with ids compared case-insensitively; a
            // result from another task is rejected the same way as a missing one.
            if (analiza == null || !string.Equals(analiza.IdZadania, deskryptor.Id, StringComparison.OrdinalIgnoreCase))
                throw new AnalizaNiewaznaException(
                    "Brak analizy zadania „" + deskryptor.Nazwa + "” w tym przebiegu. Uruchom analizę, zatwierdź wiersze i wykonaj ponownie.");
            if (analiza.OdciskParametrow != ParametersFingerprint.Policz(parametry))
                throw new AnalizaNiewaznaException(
                    "Parametry zadania „" + deskryptor.Nazwa + "” zmieniły się od analizy. Uruchom analizę ponownie i zatwierdź wiersze jeszcze raz.");

            // Only a writing task outside simulation counts as a write. Simulations and read-only
            // tasks skip both the backup gate and the licence gate.
            bool zapis = deskryptor.Zapisuje && !symulacja;
            if (zapis && !run.KopiaPotwierdzona)
                throw new BrakPotwierdzeniaKopiiException(run.Baza, null);

            if (zapis)
            {
                var limit = await _limit.SprawdzAsync(deskryptor.Id, ct).ConfigureAwait(false);
                if (limit == null || !limit.Wolno)
                    throw new LimitLicencjiException(deskryptor.Id, limit);
                // More approved rows than the budget allows: refused whole, not cut silently.
                int wolno = limit.Przytnij(zatwierdzone.Count);
                // Example: 120 approved rows against a remaining budget of 100 give wolno = 100,
                // so the whole run is refused and nothing is written.
                if (wolno < zatwierdzone.Count)
                    throw new LimitLicencjiException(deskryptor.Id, LimitZadania.Zablokowane(
                        "Wersja demonstracyjna: zatwierdzono " + zatwierdzone.Count + " pozycji, a budżet tego zadania pozwala jeszcze na "
                        + wolno + " (z " + limit.Pula + "). Odznacz część wierszy albo otwórz okno „Licencja”."));
            }

            var zegar = Stopwatch.StartNew();
            var ctx = await _konteksty.DlaWykonaniaAsync(deskryptor, run, parametry, log, progress, symulacja, ct).ConfigureAwait(false);
            var zadanie = _zadania.Utworz(deskryptor);
            ExecutionResult wynik;
            string sciezkaUndo = null;
            // -1 means not yet known. Only the cancel path sets it; otherwise it is taken from the
            // task's changed count further down.
            int zapisanych = -1;
            try
            {
                // If the token is already cancelled, awaiting Task.Run throws a cancellation,
                // which the handler below treats like a cancel during work.
                wynik = await Task.Run(() => zadanie.ExecuteAsync(ctx, zatwierdzone, ct), ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // The task's own result is lost; what it wrote is counted from the undo script.
                wynik = new ExecutionResult();
                // Without an undo script the count is 0, so no usage is charged.
                zapisanych = ctx.Undo?.LiczbaInstrukcji ?? 0;
            }
            finally
            {
                // The undo script goes to disk even when the task failed half way: what was written stays revertible.
                sciezkaUndo = ctx.Undo?.Zapisz();
                if (sciezkaUndo != null) log.Inf("Skrypt cofający: " + sciezkaUndo);
            }

            // A task exception other than a requested cancel leaves the method right after the
            // finally block. Timing, logging and usage reporting below therefore run only for a
            // completed or cancelled run.
            wynik.CzasTrwania = zegar.Elapsed;
            wynik.SciezkaUndo = sciezkaUndo;
            // Taken from the token, so the run is marked interrupted whenever a cancel was
            // requested, even if the task returned normally.
            wynik.Przerwane = ct.IsCancellationRequested;
            wynik.Symulacja = symulacja;
            if (wynik.Przerwane) log.Wrn("Wykonanie " + deskryptor.Id + " przerwane: " + wynik.Podsumowanie + ".");
            else log.Ok("Wykonanie " + deskryptor.Id + ": " + wynik.Podsumowanie + ".");

            if (zapisanych < 0) zapisanych = wynik.Zmienionych;
            if (zapis && zapisanych > 0)
            {
                // Usage is reported even after a cancel: the changed records are written.
                var zuzycie = await _limit.ZuzyjAsync(deskryptor.Id, zapisanych, CancellationToken.None).ConfigureAwait(false);
                // A null usage result is not logged; Niepokojacy only chooses warning over info.
                if (zuzycie != null)
                {
                    if (zuzycie.Niepokojacy) log.Wrn("Licencja: " + zuzycie.Opis);
                    else log.Inf("Licencja: " + zuzycie.Opis);
                }
            }
            return wynik;
        }
    }
}
