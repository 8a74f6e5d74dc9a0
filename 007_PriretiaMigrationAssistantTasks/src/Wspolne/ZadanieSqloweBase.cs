/*
 * Base for tasks whose analysis is one SQL query. AnalyzeAsync reads the rows, lets the subclass
 * rate and filter each one, caps how many are kept and turns them into findings with all columns
 * attached. Subclasses supply the query and may override the rating, filter, action text, message
 * and measures. For execution a subclass calls WykonajPoKoleiAsync with its per-row write; that
 * method handles simulation, skips, errors, cancellation and progress.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;
using Priretia.MigrationAssistant.Sfera.Repositories;

namespace Priretia.MigrationAssistant.Tasks.Wspolne;

/// <summary>
/// Zadanie, którego analiza to jedno zapytanie SQL: wiersze → ocena → wyniki, z miarami i komunikatem.
/// Analiza bierze najwyżej <see cref="ITaskContext.MaksRekordow"/> wierszy. Wykonanie — <see cref="WykonajPoKoleiAsync"/>.
/// </summary>
public abstract class ZadanieSqloweBase<TParams> : MigrationTaskBase<TParams>
    where TParams : ITaskParameters, new()
{
    protected abstract ZapytanieAnalizy Zapytanie(ITaskContext ctx, TParams p);

    /// <summary>
    /// The default rating marks every row clean and approved.
    /// </summary>
    protected virtual OcenaWiersza Ocen(IDictionary<string, object> wiersz, TParams p) => OcenaWiersza.Czysty();

    /// <summary>Akcja przewidziana dla wiersza — tekst w kolumnie akcji.</summary>
    protected virtual string Akcja(TParams p) => Descriptor.Zapisuje ? "popraw" : "raport";

    /// <summary>Czy wiersz trafia do wyniku (filtr parametrów).</summary>
    protected virtual bool Pokazac(IDictionary<string, object> wiersz, OcenaWiersza ocena, TParams p) => true;

    /// <summary>Komunikat do wyniku; <c>null</c> — bez komunikatu.</summary>
    protected virtual string Komunikat(AnalysisResult wynik, TParams p) => null;

    protected virtual IEnumerable<MiaraAnalizy> Miary(IReadOnlyList<Finding> findings, TParams p) => Enumerable.Empty<MiaraAnalizy>();

    protected override async Task<AnalysisResult> AnalyzeAsync(ITaskContext ctx, TParams p, CancellationToken ct)
    {
        var zapytanie = Zapytanie(ctx, p);
        var wiersze = await ctx.Sql.QueryRowsAsync(zapytanie.Sql, zapytanie.Parametry, ct).ConfigureAwait(false);
        // With no count query, the scanned number is just the number of returned rows. The count
        // query is run without parameters.
        int przeskanowano = zapytanie.SqlLicznika == null
            ? wiersze.Count
            : await ctx.Sql.ScalarAsync<int>(zapytanie.SqlLicznika, null, ct).ConfigureAwait(false);

        string akcja = Akcja(p);
        var findings = new List<Finding>();
        bool przycieto = false;
        foreach (var wiersz in wiersze)
        {
            // Cancellation is checked per row, so rating a long result list can be abandoned part
            // way.
            ct.ThrowIfCancellationRequested();
            var ocena = Ocen(wiersz, p);
            if (!Pokazac(wiersz, ocena, p)) continue;
            // The cap counts only rows that passed Pokazac, and it trims only when one more shown
            // row exists. Example: with a cap of 500 and 800 shown rows, 500 are kept and the trim
            // notice is added; with exactly 500 rows there is no notice.
            if (ctx.MaksRekordow > 0 && findings.Count >= ctx.MaksRekordow) { przycieto = true; break; }
            findings.Add(Wiersz(zapytanie, wiersz, ocena, akcja));
        }

        var wynik = AnalysisResult.Of(findings, przeskanowano);
        wynik.KolumnyUkryte = zapytanie.KolumnyTechniczne ?? new string[0];
        // A null from Miary becomes an empty array.
        wynik.Miary = (Miary(findings, p) ?? Enumerable.Empty<MiaraAnalizy>()).ToArray();
        string komunikat = Komunikat(wynik, p);
        if (przycieto)
        {
            string limit = "Pokazano pierwsze " + ctx.MaksRekordow.ToString(CultureInfo.CurrentCulture) +
                           " wierszy (limit rekordów analizy) — po wykonaniu uruchom analizę ponownie.";
            ctx.Log.Wrn(limit);
            // The trim notice is appended to the subclass message, or becomes the whole message
            // when there is none.
            komunikat = komunikat == null ? limit : komunikat + " " + limit;
        }
        // Without a message, the result's own value is left as it is.
        if (komunikat != null) wynik.Komunikat = komunikat;
        return wynik;
    }

    private static Finding Wiersz(ZapytanieAnalizy zapytanie, IDictionary<string, object> wiersz, OcenaWiersza ocena, string akcja)
    {
        // The key comes from the column named by KluczGidu, formatted invariantly. A missing key
        // name, a missing column or a null value gives a null key.
        string klucz = zapytanie.KluczGidu != null && wiersz.TryGetValue(zapytanie.KluczGidu, out var k) && k != null
            ? Convert.ToString(k, CultureInfo.InvariantCulture)
            : null;
        // The label joins the searchable columns in current-culture form and drops missing and
        // blank values, including DBNull, which converts to an empty string.
        string etykieta = string.Join(" ", zapytanie.DoWyszukania
            .Select(c => wiersz.TryGetValue(c, out var v) ? Convert.ToString(v, CultureInfo.CurrentCulture) : null)
            .Where(t => !string.IsNullOrWhiteSpace(t)));

        Finding f;
        switch (ocena.Waga)
        {
            case Severity.Wykluczony:
                f = Finding.Wykluczenie(klucz, etykieta, ocena.Opis);
                break;
            case Severity.Ostrzezenie:
                f = Finding.Ostrzezenie(klucz, etykieta, akcja, ocena.Opis);
                // Only warnings take their approval from the rating, so a reviewed warning can
                // start approved. The other severities keep whatever their Finding factory sets.
                f.Zatwierdzone = ocena.Zatwierdzony;
                break;
            default:
                f = Finding.Czysty(klucz, etykieta, akcja, ocena.Opis);
                break;
        }
        // Every column is copied, with DBNull turned into null.
        foreach (var kolumna in wiersz)
            f.Kolumny[kolumna.Key] = kolumna.Value is DBNull ? null : kolumna.Value;
        return f;
    }

    /// <summary>
    /// Wykonuje zatwierdzone wiersze po kolei. W symulacji nie wywołuje <paramref name="zapis"/>, tylko odkłada wiersz.
    /// <see cref="NicDoPoprawieniaException"/> i zajęta kartoteka pomijają wiersz, inny wyjątek oznacza go jako błędny;
    /// kolejne wiersze idą dalej. Przerwanie kończy pętlę po bieżącym wierszu.
    /// </summary>
    /// <param name="zapis">Zapis jednego wiersza; zwraca opis zmiany do dziennika.</param>
    /// <param name="etap">Opis etapu do paska postępu przed pierwszym wierszem.</param>
    protected async Task<ExecutionResult> WykonajPoKoleiAsync(ITaskContext ctx, IReadOnlyList<Finding> zatwierdzone,
        Func<Finding, CancellationToken, Task<string>> zapis, CancellationToken ct, string etap = null)
    {
        var wynik = new ExecutionResult();
        if (etap != null) ctx.Progress.Report(TaskProgress.Etapu(etap));
        foreach (var f in zatwierdzone)
        {
            // Checked before each row, so a cancel finishes the current row and then stops; rows
            // not reached get no entry in the result.
            if (ct.IsCancellationRequested) break;
            if (ctx.SymulacjaTylko)
            {
                // Simulation never calls zapis, so nothing is written and no undo entry is
                // recorded for the row.
                wynik.Symulowano(f);
            }
            else
            {
                try
                {
                    string opis = await zapis(f, ct).ConfigureAwait(false);
                    wynik.Zmieniono(f);
                    ctx.Log.Ok(f.Etykieta + ": " + opis);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    // A row cancelled during its write gets no result entry and no progress
                    // report.
                    break;
                }
                catch (Exception ex) when (ex is NicDoPoprawieniaException || ex is KartotekaZajetaException)
                {
                    // A skipped row counts as handled, not failed, and the loop goes on.
                    wynik.Pominieto(f, ex.Message);
                    ctx.Log.Inf(f.Etykieta + ": pominięty — " + ex.Message);
                }
                catch (Exception ex)
                {
                    wynik.Blad(f, ex.Message);
                    ctx.Log.Err(f.Etykieta + ": " + ex.Message);
                }
            }
            // Reported after every handled row, whether it was changed, skipped, failed or
            // simulated, measured against the number of approved rows.
            ctx.Progress.Report(TaskProgress.Of(wynik.Licznik, zatwierdzone.Count));
        }
        return wynik;
    }
}
