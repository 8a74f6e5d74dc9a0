/*
 * Finds stock rows in tw_Stan with zero quantity, zero reservation, no minimum set and no document
 * for the item since the cut-off, then deletes the approved ones one at a time. The shared SQL
 * task base runs the analysis query. At execution, each row is re-read by its item and warehouse
 * pair before a delete built by SqlKomendy.UsunPoKluczach from the full row is issued.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Magazyny
{
    /// <summary>
    /// Usunięcie wierszy stanu towaru, które od dawna nie drgnęły: stan fizyczny i rezerwacja
    /// równe zeru, stan minimalny nieustawiony, a ostatni dokument towaru sprzed N miesięcy
    /// (albo żadnego dokumentu).
    /// <para>
    /// Undo odtwarza każdy usunięty wiersz instrukcją INSERT.
    /// </para>
    /// </summary>
    [MigrationTask(Id = "magazyny.partie-zerowe", Nazwa = "Zerowe wiersze stanów", Kategoria = TaskCategory.Magazyny,
        Resources = TaskResources.Sql | TaskResources.SqlWrite, Ryzyko = TaskRisk.Niskie, Odwracalne = true, Podstawowe = true,
        Wplyw = WplywNaMigracje.Wolumen)]
    public sealed class PartieZeroweTask : ZadanieSqloweBase<PartieZeroweParams>
    {
        protected override string Akcja(PartieZeroweParams p) => "Usuń wiersz stanu";

        protected override ZapytanieAnalizy Zapytanie(Core.Execution.ITaskContext ctx, PartieZeroweParams p)
        {
            // The cut-off is the reference date moved back StarszeNizMiesiecy months. The query
            // treats an item as idle when its latest document is before the cut-off or when it has
            // no document at all.
            var granica = ctx.Run.DataOdniesienia.AddMonths(-p.StarszeNizMiesiecy);
            return new ZapytanieAnalizy(
                @"
;WITH ruch AS (
    SELECT  poz.ob_TowId        AS TwId,
            MAX(d.dok_DataWyst) AS OstatniRuch
    FROM    dok_Pozycja poz
    JOIN    dok__Dokument d
              ON d.dok_Id = poz.ob_DokHanId OR d.dok_Id = poz.ob_DokMagId
    GROUP BY poz.ob_TowId
)
SELECT  s.st_TowId          AS TwId,
        s.st_MagId          AS MagId,
        t.tw_Symbol         AS Symbol,
        t.tw_Nazwa          AS Nazwa,
        m.mag_Nazwa         AS Magazyn,
        s.st_Stan           AS Stan,
        s.st_StanRez        AS Rezerwacje,
        s.st_StanMin        AS [Stan minimalny],
        r.OstatniRuch       AS [Ostatni ruch]
FROM    tw_Stan s
JOIN    tw__Towar t    ON t.tw_Id = s.st_TowId
LEFT JOIN sl_Magazyn m ON m.mag_Id = s.st_MagId
LEFT JOIN ruch r       ON r.TwId  = s.st_TowId
WHERE   ISNULL(s.st_Stan, 0) = 0
  AND   ISNULL(s.st_StanRez, 0) = 0
  AND   ISNULL(s.st_StanMin, 0) = 0
  AND   (r.OstatniRuch IS NULL OR r.OstatniRuch < @granica)
ORDER BY t.tw_Symbol, m.mag_Nazwa;",
                new { granica },
                "TwId",
                new[] { "Symbol", "Magazyn" })
            {
                // Every tw_Stan row counts as scanned. MagId is kept as a technical column because
                // the finding key holds only TwId, while the delete needs both parts of the row's
                // key.
                SqlLicznika = "SELECT COUNT(*) FROM tw_Stan;",
                KolumnyTechniczne = new[] { "MagId" },
            };
        }

        protected override string Komunikat(Core.Execution.AnalysisResult wynik, PartieZeroweParams p) => wynik.Pusty
            ? null
            : "Usuwane są wyłącznie wiersze o zerowym stanie, zerowej rezerwacji i bez "
              + "ustawionego stanu minimalnego. Undo odtwarza każdy wiersz instrukcją INSERT.";

        /// <summary>
        /// The lambda handles one approved finding through WykonajPoKoleiAsync and returns text
        /// describing what was done.
        /// </summary>
        protected override Task<Core.Execution.ExecutionResult> ExecuteAsync(Core.Execution.ITaskContext ctx, PartieZeroweParams p,
            IReadOnlyList<Finding> zatwierdzone, CancellationToken ct) => WykonajPoKoleiAsync(ctx, zatwierdzone, async (f, token) =>
        {
            int towId = f.KluczInt;
            int magId = f.Wartosc<int>("MagId");

            // The row is re-read at execution, so the delete works on the row's current content
            // rather than on the analysis snapshot.
            var wiersze = await ctx.Sql.QueryRowsAsync(
                "SELECT * FROM tw_Stan WHERE st_TowId = @towId AND st_MagId = @magId;",
                new { towId, magId }, token).ConfigureAwait(false);
            var wiersz = System.Linq.Enumerable.FirstOrDefault(wiersze);
            // If the row has vanished since analysis, handling of this finding ends with an
            // exception instead of a delete.
            if (wiersz == null)
            {
                throw new InvalidOperationException("Wiersz stanu tw_Stan (" + towId + ", " + magId
                    + ") zniknął między analizą a wykonaniem — usunięcie pominięte.");
            }

            // The delete targets the row by both key columns; the full row and the finding's label
            // are passed along with it.
            var klucze = new Dictionary<string, object> { ["st_TowId"] = towId, ["st_MagId"] = magId };
            var usun = Data.GtCommands.SqlKomendy.UsunPoKluczach("tw_Stan", klucze, wiersz, f.Etykieta);
            await ctx.Sql.ExecuteAsync(usun, token).ConfigureAwait(false);
            // The result text reports how many columns were read; e.g. a 12-column row gives "undo
            // odtwarza 12 kolumn".
            return "wiersz stanu usunięty (undo odtwarza "
                + wiersz.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) + " kolumn)";
        }, ct);
    }
}
