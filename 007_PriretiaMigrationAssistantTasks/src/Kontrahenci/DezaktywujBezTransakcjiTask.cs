/*
 * Finds contractor cards with no documents of the selected kinds since a cut-off, then deactivates
 * or flags the ones the user approves. Analysis reads over SQL through the query interface: the
 * count of active cards, the candidates without documents since the cut-off, and, when enabled,
 * the cards carrying an excluding feature. Each candidate then gets one finding, either an
 * exclusion with a reason or an actionable finding for the chosen mode. Execution walks the
 * approved findings and hands each one to Dezaktywacja.WykonajAsync, turning its skip reason or
 * its exceptions into per-finding results.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;
using Priretia.MigrationAssistant.Data;
using Priretia.MigrationAssistant.Data.GtCommands;
using Priretia.MigrationAssistant.Data.GtQueries;
using Priretia.MigrationAssistant.Sfera;
using Priretia.MigrationAssistant.Sfera.Repositories;
using System;
using System.Globalization;

namespace Priretia.MigrationAssistant.Tasks.Kontrahenci
{
    /// <summary>
    /// Parametry zadania dezaktywacji kartotek bez dokumentów.
    /// </summary>
    public sealed class DezaktywujBezTransakcjiParams : ITaskParameters
    {
        /// <summary>
        /// Counted in months back from the run's reference date; with the default 18, the cut-off
        /// is the reference date moved back 18 months. Waliduj repeats the 1–240 range check.
        /// </summary>
        [Param("Brak dokumentów od (miesięcy)", Podpowiedz = "Ile miesięcy wstecz szukamy dokumentów.", Min = 1, Max = 240, Kolejnosc = 10)]
        public int MiesiecyBezTransakcji { get; set; } = 18;

        /// <summary>
        /// Kind codes are passed unchanged to the candidate query; blank entries stay in the array
        /// but are dropped from TypyTekst.
        /// </summary>
        [Param("Rodzaje dokumentów", Podpowiedz = "dokumenty, które bierzemy pod uwagę", Wielokrotny = true, Slownik = "TypyDokKontrahenta", Kolejnosc = 20)]
        public string[] TypyDokumentow { get; set; } = { "FS", "PA", "WZ", "ZK" };

        [Param("Pomiń kontrahentów z otwartymi zamówieniami", Podpowiedz = "niezrealizowane zamówienia od klienta (ZK)", Kolejnosc = 40)]
        public bool PomijajZOtwartymiZamowieniami { get; set; } = true;

        [Param("Pomiń nowych kontrahentów", Podpowiedz = "nowa kartoteka nie ma jeszcze dokumentów, a to nie znaczy, że jest zbędna", Kolejnosc = 70)]
        public bool PomijajNowe { get; set; } = true;

        /// <summary>
        /// Used only when PomijajNowe is on, and Waliduj checks its 1–120 range only in that case.
        /// </summary>
        [Param("Nowy, czyli dodany w ostatnich (miesięcy)", Podpowiedz = "liczone od daty dodania kartoteki w GT",
            Min = 1, Max = 120, WidocznyGdy = nameof(PomijajNowe), Kolejnosc = 75)]
        public int MiesiecyNowy { get; set; } = 3;

        [Param("Pomiń kontrahentów z cechą", Podpowiedz = "cechę nadaje się w GT zbiorczo z listy kartotek — to najszybszy sposób oznaczenia wyjątków przed uruchomieniem", Kolejnosc = 50)]
        public bool PomijajZCecha { get; set; }

        /// <summary>
        /// A feature id of zero or below counts as none chosen. Waliduj rejects that when
        /// PomijajZCecha is on, and ZCechaDoPominieciaAsync treats it as no exclusion.
        /// </summary>
        [Param("Cecha wykluczająca", Podpowiedz = "słownik cech kontrahenta (sl_CechaKh)", Slownik = "CechyKontrahentow",
            WidocznyGdy = nameof(PomijajZCecha), Kolejnosc = 60)]
        public int CechaWykluczajaca { get; set; }

        [Param("Tryb dezaktywacji", Kolejnosc = 80, WymagaSfery = true)]
        public TrybDezaktywacji Tryb { get; set; } = TrybDezaktywacji.Dezaktywuj;

        /// <summary>
        /// Waliduj requires it for every mode other than Dezaktywuj; it is passed unchanged through
        /// Dezaktywacja to the Sfera write.
        /// </summary>
        [Param("Flaga do nadania", Podpowiedz = "słownik flag kontrahenta z GT — flaga spoza słownika wywraca zapis Sferą",
            Slownik = "FlagiKontrahentow", WidocznyGdy = nameof(Tryb),
            WidocznyGdyWartosc = nameof(TrybDezaktywacji.DezaktywujINadajFlage) + "|" + nameof(TrybDezaktywacji.TylkoNadajFlage),
            WymagaSfery = true, Kolejnosc = 90)]
        public string NazwaFlagi { get; set; }

        /// <summary>
        /// Collects every message instead of stopping at the first, so the user sees all problems
        /// at once; it returns Ok only when the list is empty.
        /// </summary>
        public ValidationResult Waliduj()
        {
            var bledy = new List<string>();
            if (TypyDokumentow == null || TypyDokumentow.Length == 0)
            {
                bledy.Add("Wskaż co najmniej jeden rodzaj dokumentu.");
            }
            if (MiesiecyBezTransakcji < 1 || MiesiecyBezTransakcji > 240)
            {
                bledy.Add("Okres bez transakcji musi mieścić się w zakresie 1–240 miesięcy.");
            }

            if (PomijajNowe)
            {
                if (MiesiecyNowy < 1 || MiesiecyNowy > 120)
                {
                    bledy.Add("Okres, w którym kartoteka jest nowa, musi mieścić się w zakresie 1-120 miesięcy.");
                }
            }
            if (PomijajZCecha && CechaWykluczajaca <= 0)
            {
                bledy.Add("Wskaż cechę wykluczającą albo wyłącz pomijanie kartotek z cechą.");
            }
            if (Tryb != TrybDezaktywacji.Dezaktywuj && string.IsNullOrWhiteSpace(NazwaFlagi))
            {
                bledy.Add("Wskaż flagę do nadania albo wybierz tryb „Dezaktywuj”.");
            }

            return bledy.Count == 0 ? ValidationResult.Ok : ValidationResult.Wiele(bledy.ToArray());
        }

        /// <summary>
        /// Comma-joined list of the non-blank kinds, used in the log; e.g. { "FS", " ", "PA" }
        /// gives FS,PA, and a null array gives an empty string.
        /// </summary>
        public string TypyTekst => TypyDokumentow == null
            ? string.Empty
            : string.Join(",", System.Linq.Enumerable.Where(TypyDokumentow, t => !string.IsNullOrWhiteSpace(t)));
    }

    /// <summary>
    /// Dezaktywacja kontrahentów bez dokumentów wskazanych rodzajów od zadanej liczby miesięcy.
    /// Wykrycie idzie odczytem SQL modułu
    /// (<see cref="IKontrahenciQueries.BezDokumentowOdAsync"/>) i nie ma nic wspólnego z Sferą;
    /// Sfera wchodzi dopiero przy wykonaniu, i tylko gdy wybrany tryb to wskazuje.
    /// </summary>
    [MigrationTask(Id = "kontrahenci.dezaktywuj-bez-transakcji", Nazwa = "Kontrahenci bez dokumentów", Kategoria = TaskCategory.Kontrahenci,
        Resources = TaskResources.Sql | TaskResources.SqlWrite | TaskResources.Sfera, Ryzyko = TaskRisk.Srednie, Odwracalne = false, Podstawowe = true,
        Wplyw = WplywNaMigracje.Wolumen)]
    public sealed class DezaktywujBezTransakcjiTask : MigrationTaskBase<DezaktywujBezTransakcjiParams>
    {
        /// <summary>
        /// Read-side queries, used only during analysis.
        /// </summary>
        private readonly IKontrahenciQueries _q;
        /// <summary>
        /// _sfera and _zapis are not called directly in this class; both are handed to
        /// Dezaktywacja.WykonajAsync, which picks one by mode.
        /// </summary>
        private readonly IKontrahenciSfera _sfera;
        private readonly IKontrahenciZapis _zapis;

        public DezaktywujBezTransakcjiTask(
            IKontrahenciQueries q, IKontrahenciSfera sfera, IKontrahenciZapis zapis)
        {
            _q = q ?? throw new System.ArgumentNullException(nameof(q));
            _sfera = sfera ?? throw new System.ArgumentNullException(nameof(sfera));
            _zapis = zapis ?? throw new System.ArgumentNullException(nameof(zapis));
        }

        /// <summary>
        /// Builds the findings in one pass over the candidates; the count of active cards is
        /// reported as the scanned total.
        /// </summary>
        protected override async Task<AnalysisResult> AnalyzeAsync(
            ITaskContext ctx, DezaktywujBezTransakcjiParams p, CancellationToken ct)
        {
            // AddMonths keeps the day of month and clamps to the last day when the target month is
            // shorter.
            var granica = ctx.Run.DataOdniesienia.AddMonths(-p.MiesiecyBezTransakcji);
            ctx.Progress.Report(TaskProgress.Etapu("Skanowanie kartotek…"));
            ctx.Log.Inf("Granica braku dokumentów: " + granica.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                + " · rodzaje: " + p.TypyTekst);

            var przeskanowano = await _q.LiczbaAktywnychAsync(ctx.Sql, ct).ConfigureAwait(false);
            var kandydaci = await _q.BezDokumentowOdAsync(ctx.Sql, granica, p.TypyDokumentow, ct).ConfigureAwait(false);
            var zCecha = await ZCechaDoPominieciaAsync(ctx, p, ct).ConfigureAwait(false);
            // Stays null when PomijajNowe is off, which disables the new-card check in the loop.
            DateTime? granicaNowych = null;
            if (p.PomijajNowe)
            {
                granicaNowych = ctx.Run.DataOdniesienia.AddMonths(-p.MiesiecyNowy);
                ctx.Log.Inf("Kartoteki dodane od " + granicaNowych.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                    + " są nowe i zostaną wykluczone.");
            }

            var wykluczeniaSaldowe = 0;
            var findings = new List<Core.Findings.Finding>();
            foreach (var k in kandydaci)
            {
                ct.ThrowIfCancellationRequested();
                // A non-zero balance drops the candidate with no finding at all. It is only
                // counted for the log line after the loop, and it is checked before every other
                // rule.
                if (k.Saldo != 0m)
                {
                    wykluczeniaSaldowe++;
                    continue; // nie jest tym, czego zadanie szuka — nie rozmywa grida
                }
                // Exclusion rules are tried in a fixed order and the first match wins: open
                // orders, then the excluding feature, then newness. A card that is both new and
                // carries the feature is therefore reported with the feature reason.
                if (p.PomijajZOtwartymiZamowieniami && k.OtwarteZam > 0)
                {
                    findings.Add(Wykluczenie(k, k.OcenaOtwartychZamowien));
                }
                else if (zCecha.Contains(k.KhId))
                {
                    findings.Add(Wykluczenie(k, "cecha wykluczająca"));
                }
                else if (granicaNowych.HasValue && k.DataDodania.HasValue && k.DataDodania.Value >= granicaNowych.Value)
                {
                    findings.Add(Wykluczenie(k, "nowa kartoteka (dodana " + k.DataDodaniaTekst + ")"));
                }
                else
                {
                    // Only cards that pass every rule get an actionable finding built for the
                    // selected mode.
                    findings.Add(k.ToFinding(p.Tryb));
                }
            }

            if (wykluczeniaSaldowe > 0)
            {
                ctx.Log.Inf(wykluczeniaSaldowe + " kartotek pominięto bez pokazywania — mają nierozliczone rozrachunki, więc nie są kandydatami do dezaktywacji.");
            }

            // When open orders are not skipped, such cards fall through to the later branches and
            // can become actionable. They are counted here again, with the same zero-balance
            // filter, so the user gets a warning.
            if (!p.PomijajZOtwartymiZamowieniami)
            {
                var zWZam = System.Linq.Enumerable.Count(kandydaci, k => k.Saldo == 0m && k.OtwarteZam > 0);
                if (zWZam > 0)
                {
                    ctx.Log.Wrn(zWZam + " kartotek ma otwarte zamówienia (ZK/ZD) — pomijanie jest wyłączone, "
                        + "więc wchodzą na listę odznaczone, do świadomej decyzji.");
                }
            }
            return AnalysisResult.Of(findings, przeskanowano);
        }

        protected override async Task<ExecutionResult> ExecuteAsync(
            ITaskContext ctx, DezaktywujBezTransakcjiParams p, IReadOnlyList<Core.Findings.Finding> zatwierdzone, CancellationToken ct)
        {
            // Each approved finding ends as simulated, changed, skipped or error, and progress is
            // reported after each one; only cancellation ends the loop early.
            var wynik = new ExecutionResult();
            foreach (var f in zatwierdzone)
            {
                ct.ThrowIfCancellationRequested();
                // In simulation mode nothing is written and Dezaktywacja is never called.
                if (ctx.SymulacjaTylko)
                {
                    wynik.Symulowano(f);
                    ctx.Log.Inf(f.Etykieta + " → " + f.Akcja + " (symulacja, bez zapisu)");
                    ctx.Progress.Report(TaskProgress.Of(wynik.Licznik, zatwierdzone.Count));
                    continue;
                }

                try
                {
                    // The finding's label becomes the undo note, and the card id comes from the
                    // finding key produced by Klucz.
                    var powod = await Dezaktywacja.WykonajAsync(ctx, _zapis, _sfera, f.KluczInt, p.Tryb,
                            p.NazwaFlagi, f.Etykieta, ct)
                        .ConfigureAwait(false);
                    if (powod != null)
                    {
                        wynik.Pominieto(f, powod);
                        ctx.Log.Inf(f.Etykieta + " pominięty: " + powod + ".");
                    }
                    else
                    {
                        wynik.Zmieniono(f);
                        ctx.Log.Ok(f.Etykieta + " → " + SkutekTekst(p));
                    }
                }
                catch (KartotekaZajetaException ex)
                {
                    // A card locked by another GT session is skipped rather than failed, so the
                    // run continues and the card can be retried later.
                    wynik.Pominieto(f, "kartoteka zajęta przez inną sesję GT");
                    ctx.Log.Wrn(f.Etykieta + " pominięty: " + ex.Message + " — do ponowienia");
                }
                catch (StanJuzOsiagnietyException ex)
                {
                    // An already-reached state from the write layer gets the same skip reason as
                    // the SQL path's JuzNieaktywna result.
                    wynik.Pominieto(f, "kartoteka była już nieaktywna");
                    ctx.Log.Inf(f.Etykieta + " pominięty: " + ex.Message);
                }
                catch (OperationCanceledException)
                {
                    // Rethrown ahead of the generic catch, so cancellation stops the whole run
                    // instead of being recorded as one finding's error.
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other failure marks only this finding as an error, and the loop moves on
                    // to the next one.
                    wynik.Blad(f, ex.Message);
                    ctx.Log.Err(f.Etykieta + " błąd zapisu: " + ex.Message);
                }
                ctx.Progress.Report(TaskProgress.Of(wynik.Licznik, zatwierdzone.Count));
            }
            return wynik;
        }

        private async Task<HashSet<int>> ZCechaDoPominieciaAsync(
            ITaskContext ctx, DezaktywujBezTransakcjiParams p, CancellationToken ct)
        {
            // Returns an empty set when the feature option is off or no feature is set, so the
            // loop's Contains check excludes nothing.
            if (!p.PomijajZCecha || p.CechaWykluczajaca <= 0)
            {
                return new HashSet<int>();
            }
            var ids = await _q.ZCechaAsync(ctx.Sql, p.CechaWykluczajaca, ct).ConfigureAwait(false);
            ctx.Log.Inf("Cecha wykluczająca (sl_CechaKh = " + p.CechaWykluczajaca + ") ma "
                + ids.Count + " kartotek — zostaną wykluczone.");
            // A HashSet keeps the per-candidate lookup in the loop constant-time.
            return new HashSet<int>(ids);
        }

        /// <summary>
        /// Used only for the success log line; the default branch covers Dezaktywuj.
        /// </summary>
        private static string SkutekTekst(DezaktywujBezTransakcjiParams p)
        {
            switch (p.Tryb)
            {
                case TrybDezaktywacji.DezaktywujINadajFlage:
                    return "nieaktywna (Aktywny = 0) · flaga „" + p.NazwaFlagi + "”";
                case TrybDezaktywacji.TylkoNadajFlage:
                    return "flaga „" + p.NazwaFlagi + "” nadana (kartoteka nadal aktywna)";
                default:
                    return "nieaktywna (Aktywny = 0)";
            }
        }

        /// <summary>
        /// Invariant culture keeps the key text independent of the machine's culture settings.
        /// </summary>
        private static string Klucz(int khId) => khId.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Builds an exclusion finding with the given reason, adding the card's symbol, name, NIP,
        /// dates and open-order count as display columns.
        /// </summary>
        private static Core.Findings.Finding Wykluczenie(KontrahentBezDokumentow k, string powod) =>
            Core.Findings.Finding.Wykluczenie(Klucz(k.KhId), k.Etykieta, powod)
                .Z("Symbol", k.Symbol).Z("Nazwa", k.Nazwa).Z("NIP", k.Nip)
                .Z("Dodano", k.DataDodaniaTekst).Z("Ostatni dokument", k.OstatniDokumentTekst)
                .Z("Otw. zam.", k.OtwarteZam);
    }
}
