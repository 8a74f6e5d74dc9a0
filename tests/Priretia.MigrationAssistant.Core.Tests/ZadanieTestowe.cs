/*
 * Defines the two task types the TaskRunner tests run. ZadanieTestowe reads id and state rows and
 * approves those below the threshold Prog; on execution it zeroes each approved row through an
 * SqlWrite that carries its own undo statement. RaportTestowy only reads. The state kept in each
 * finding's Kolumny at analysis feeds both the undo text and the exported columns.
 */
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Testy
{
    public sealed class ParametryTestowe : ITaskParameters
    {
        [Param("Próg")]
        public int Prog { get; set; } = 10;

        /// <summary>
        /// Only a negative threshold fails; 0 is accepted and then approves only rows whose state
        /// is negative.
        /// </summary>
        public ValidationResult Waliduj() => Prog < 0 ? ValidationResult.Blad("Próg nie może być ujemny.") : ValidationResult.Ok;
    }

    /// <summary>Zadanie testowe z zapisem SQL: wiersz ze stanem poniżej progu — do zmiany, powyżej — ostrzeżenie.</summary>
    [MigrationTask(Id = "test.wyzeruj", Nazwa = "Wyzeruj stany testowe", Kategoria = TaskCategory.Magazyny,
        Resources = TaskResources.Sql | TaskResources.SqlWrite, Podstawowe = true, Odwracalne = true)]
    public sealed class ZadanieTestowe : MigrationTaskBase<ParametryTestowe>
    {
        public Action<int> PoWierszu { get; set; }

        protected override async Task<AnalysisResult> AnalyzeAsync(ITaskContext ctx, ParametryTestowe p, CancellationToken ct)
        {
            var wiersze = await ctx.Sql.QueryRowsAsync("SELECT id, stan FROM t", null, ct);
            return AnalysisResult.Of(wiersze.Select(w =>
            {
                // With Prog 10, state 5 gives a clean finding and state 50 a warning; a state
                // equal to Prog also becomes a warning.
                int stan = Convert.ToInt32(w["stan"]);
                var f = stan < p.Prog
                    ? Finding.Czysty(w["id"].ToString(), "Pozycja " + w["id"], "Wyzeruj")
                    : Finding.Ostrzezenie(w["id"].ToString(), "Pozycja " + w["id"], "Wyzeruj", "stan ponad próg");
                // Stored so execution can build the undo statement without reading the row again.
                f.Kolumny["Stan"] = stan;
                return f;
            }), wiersze.Count);
        }

        protected override async Task<ExecutionResult> ExecuteAsync(ITaskContext ctx, ParametryTestowe p, IReadOnlyList<Finding> zatwierdzone, CancellationToken ct)
        {
            var wynik = new ExecutionResult();
            foreach (var f in zatwierdzone)
            {
                // Checked before each row, so a cancel raised after row n leaves rows 1 to n done
                // and throws before row n+1.
                ct.ThrowIfCancellationRequested();
                if (ctx.SymulacjaTylko) wynik.Symulowano(f);
                else
                {
                    // The forward statement binds the key as a parameter; the undo statement is
                    // concatenated from the stored state and the key, e.g. "UPDATE t SET stan = 3
                    // WHERE id = 1".
                    await ctx.Sql.ExecuteAsync(new SqlWrite("UPDATE t SET stan = 0 WHERE id = @id",
                        "UPDATE t SET stan = " + f.Kolumny["Stan"] + " WHERE id = " + f.Klucz, "zerowanie " + f.Klucz, new { id = f.Klucz }), ct);
                    wynik.Zmieniono(f);
                }
                ctx.Progress.Report(TaskProgress.Of(wynik.Licznik, zatwierdzone.Count));
                // Test hook that receives the number of rows handled so far.
                PoWierszu?.Invoke(wynik.Licznik);
            }
            return wynik;
        }
    }
}

namespace Priretia.MigrationAssistant.Testy
{
    /// <summary>Raport bez zapisu — do sprawdzenia deklaracji zasobów.</summary>
    [MigrationTask(Id = "test.raport", Nazwa = "Raport testowy", Kategoria = TaskCategory.Dokumenty)]
    public sealed class RaportTestowy : MigrationTaskBase<BezParametrow>
    {
        /// <summary>
        /// Returns one clean finding only when the context reports no Sfera, so a test can detect
        /// an undeclared Sfera from the candidate count.
        /// </summary>
        protected override Task<AnalysisResult> AnalyzeAsync(ITaskContext ctx, BezParametrow p, CancellationToken ct)
            => Task.FromResult(ctx.MaSfere ? AnalysisResult.Pusta("sfera") : AnalysisResult.Of(new[] { Finding.Czysty("1", "raport", null) }));
    }
}
