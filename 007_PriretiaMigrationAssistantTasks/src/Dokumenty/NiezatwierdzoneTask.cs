/*
 * Reports documents in status 0 or 3 issued before a cut-off that lies StarszeNizDni days before
 * the run's reference date. Zapytanie builds the query, Miary adds one sum of the Brutto column
 * over the findings, and Komunikat turns the candidate count into a message. There is no Ocen
 * override, and Akcja is the fixed text "raport", so nothing is written.
 */
using System.Collections.Generic;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Dokumenty
{
    /// <summary>Parametry – niezatwierdzone dokumenty.</summary>
    public sealed class NiezatwierdzoneParams : ITaskParameters
    {
        /// <summary>
        /// The range is 0–3650 and the default is 30. A value of 0 puts the cut-off at the
        /// reference date itself, so only documents issued strictly before it qualify.
        /// </summary>
        [Param("Dokumenty starsze niż (dni)",
               Podpowiedz = "dokument roboczy z dzisiaj to normalna praca, nie problem",
               Min = 0, Max = 3650, Kolejnosc = 10)]
        public int StarszeNizDni { get; set; } = 30;

        /// <summary>
        /// No cross-field rule exists, so every value is accepted here.
        /// </summary>
        public ValidationResult Waliduj() => ValidationResult.Ok;
    }

    /// <summary>
    /// Dokumenty wycofane i odłożone starsze niż próg – stan nieostateczny, który w ERP
    /// zostaje na zawsze.
    /// </summary>
    /// <remarks>
    /// <para><c>dok_Status</c> 0 (wycofany) i 3 (odłożony) to stany tymczasowe – dokument,
    /// na którym praca została nieskończona. Próg wieku oddziela bieżącą pracę od
    /// porzuconych dokumentów.</para>
    /// </remarks>
    [MigrationTask(Id = "dokumenty.niezatwierdzone", Nazwa = "Dokumenty wycofane i odłożone", Kategoria = TaskCategory.Dokumenty,
        Resources = TaskResources.Sql, Ryzyko = TaskRisk.BezZapisu, Odwracalne = false, Podstawowe = false,
        Wplyw = WplywNaMigracje.Higiena)]
    public sealed class NiezatwierdzoneTask : ZadanieSqloweBase<NiezatwierdzoneParams>
    {
        protected override string Akcja(NiezatwierdzoneParams p) => "raport";

        /// <summary>
        /// Yields a single measure: the Brutto total over all findings, in zł, at warning severity.
        /// </summary>
        protected override IEnumerable<MiaraAnalizy> Miary(IReadOnlyList<Finding> findings, NiezatwierdzoneParams p)
        {
            yield return MiaraAnalizy.SumaKwot(findings, "Brutto", "WARTOŚĆ DOKUMENTÓW ROBOCZYCH",
                                               "zł", Severity.Ostrzezenie);
        }

        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, NiezatwierdzoneParams p)
        {
            // For example, with a threshold of 30, the cut-off is 30 days before the reference
            // date.
            var granica = ctx.Run.DataOdniesienia.AddDays(-p.StarszeNizDni);

            // The query has no document type filter, so any status 0 or 3 document older than the
            // cut-off qualifies. Rows come oldest first.
            var sp = new ZapytanieAnalizy(@"
SELECT  d.dok_Id            AS DokId,
        d.dok_Typ           AS Typ,
        d.dok_NrPelnyOryg   AS Numer,
        d.dok_DataWyst      AS [Data wystawienia],
        d.dok_Status        AS Status,
        k.kh_Symbol         AS [Symbol kontrahenta],
        d.dok_WartBrutto    AS Brutto
FROM    dok__Dokument d
LEFT JOIN kh__Kontrahent k ON k.kh_Id = d.dok_PlatnikId
WHERE   d.dok_Status IN (0, 3)        -- 0 = wycofany, 3 = odłożony
  AND   d.dok_DataWyst < @granica
ORDER BY d.dok_DataWyst;",
                new { granica },
                kluczGidu: "DokId", doWyszukania: new[] { "Numer", "Symbol kontrahenta" });
            // Counts every row of dok__Dokument, not only the candidates.
            sp.SqlLicznika = "SELECT COUNT(*) FROM dok__Dokument;";
            // Typ is listed among the technical columns.
            sp.KolumnyTechniczne = new[] { "Typ" };
            return sp;
        }

        protected override string? Komunikat(AnalysisResult wynik, NiezatwierdzoneParams p)
        {
            // With 12 candidates and a 30-day threshold, the message begins "12 dokumentów" and
            // names 30 dni.
            if (wynik.Pusty) return null;
            return $"{wynik.Kandydatow} dokumentów jest wycofanych albo odłożonych dłużej niż " +
                   $"{p.StarszeNizDni} dni. Migracja ich nie przeniesie — trzeba je domknąć w GT.";
        }
    }
}
