/*
 * Lists every document issued before a cut-off that lies Lat years before the run's reference
 * date. Each document's age in full years is computed in SQL. Ocen marks a row as a warning once
 * its age reaches Lat plus 5, and leaves younger rows clean with an age label. Miary totals the
 * gross value and counts distinct contractors. Komunikat reports the candidate count. Akcja is the
 * fixed text "poza zakresem", and nothing is written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Dokumenty
{
    /// <summary>Parametry – dokumenty starsze niż wskazany okres.</summary>
    public sealed class StarszeNizLatParams : ITaskParameters
    {
        /// <summary>
        /// The range is 1–50 and the default is 5. Waliduj enforces the same bounds.
        /// </summary>
        [Param("Dokumenty starsze niż (lat)", Podpowiedz = "raport pokazuje, co zostałoby poza zakresem migracji",
               Min = 1, Max = 50, Kolejnosc = 10)]
        public int Lat { get; set; } = 5;

        [Param("Pokaż tylko podsumowanie typów", Podpowiedz = "wyłączone: lista pojedynczych dokumentów",
               Kolejnosc = 20)]
        public bool TylkoPodsumowanie { get; set; }

        /// <summary>
        /// Rejects any value outside 1–50 with a message naming that range.
        /// </summary>
        public ValidationResult Waliduj()
            => Lat >= 1 && Lat <= 50
                ? ValidationResult.Ok
                : ValidationResult.Blad("Liczba lat musi mieścić się w zakresie 1–50.");
    }

    /// <summary>
    /// Dokumenty starsze niż N lat – co zostałoby poza zakresem migracji, gdyby granicę
    /// ustawić dokładnie tam.
    /// </summary>
    /// <remarks>
    /// Zadanie tylko raportuje. Granica liczona jest od daty odniesienia przebiegu, a
    /// ostrzeżenie obejmuje dokumenty starsze od granicy o 5 lat i więcej.
    /// </remarks>
    [MigrationTask(Id = "dokumenty.starsze-niz-lat", Nazwa = "Dokumenty starsze niż N lat", Kategoria = TaskCategory.Dokumenty,
        Resources = TaskResources.Sql, Ryzyko = TaskRisk.BezZapisu, Odwracalne = false, Podstawowe = true,
        Wplyw = WplywNaMigracje.Wolumen)]
    public sealed class StarszeNizLatTask : ZadanieSqloweBase<StarszeNizLatParams>
    {
        protected override string Akcja(StarszeNizLatParams p) => "poza zakresem";

        /// <summary>
        /// Yields two measures: the Brutto total in zł and the number of distinct contractor
        /// symbols, both at clean severity.
        /// </summary>
        protected override IEnumerable<MiaraAnalizy> Miary(IReadOnlyList<Finding> findings, StarszeNizLatParams p)
        {
            yield return MiaraAnalizy.SumaKwot(findings, "Brutto", "WARTOŚĆ BRUTTO", "zł", Severity.Czysty);
            yield return MiaraAnalizy.LiczbaRoznych(findings, "Symbol kontrahenta", "KONTRAHENTÓW", Severity.Czysty);
        }

        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, StarszeNizLatParams p)
        {
            // In the SQL, DATEDIFF(YEAR) counts calendar year boundaries, so the CASE subtracts 1
            // when the anniversary in the reference year falls after the reference date. For a
            // mid-June issue date and an early-March reference date five calendar years later,
            // DATEDIFF gives 5, the anniversary is later than the reference date, and Lat becomes
            // 4.
            var granica = ctx.Run.DataOdniesienia.AddYears(-p.Lat);

            // Wiek dokumentu w pełnych latach liczony po stronie SQL.
            var sp = new ZapytanieAnalizy(@"
SELECT  d.dok_Id            AS DokId,
        d.dok_Typ           AS Typ,
        d.dok_NrPelnyOryg   AS Numer,
        d.dok_DataWyst      AS [Data wystawienia],
        DATEDIFF(YEAR, d.dok_DataWyst, @dataOdniesienia) - CASE WHEN DATEADD(YEAR, DATEDIFF(YEAR, d.dok_DataWyst, @dataOdniesienia), d.dok_DataWyst) > @dataOdniesienia THEN 1 ELSE 0 END AS Lat,
        k.kh_Symbol         AS [Symbol kontrahenta],
        d.dok_WartBrutto    AS Brutto
FROM    dok__Dokument d
LEFT JOIN kh__Kontrahent k ON k.kh_Id = d.dok_PlatnikId
WHERE   d.dok_DataWyst < @granica
ORDER BY d.dok_DataWyst;",
                new { granica, dataOdniesienia = ctx.Run.DataOdniesienia },
                kluczGidu: "DokId", doWyszukania: new[] { "Numer", "Symbol kontrahenta" });
            // Counts every row of dok__Dokument; Typ is a technical column.
            sp.SqlLicznika = "SELECT COUNT(*) FROM dok__Dokument;";
            sp.KolumnyTechniczne = new[] { "Typ" };
            return sp;
        }

        protected override OcenaWiersza Ocen(System.Collections.Generic.IDictionary<string, object?> wiersz,
                                             StarszeNizLatParams p)
        {
            // Reads the age computed by SQL. A missing value reads as 0 and therefore counts as
            // clean.
            var lat = Liczba(wiersz, "Lat");

            // With Lat = 5, documents aged 5 to 9 years are clean and those aged 10 or more are
            // warnings. Both carry a label such as "7 lat".
            return lat < p.Lat + 5
                ? OcenaWiersza.Czysty($"{lat} lat")
                : OcenaWiersza.Ostrzezenie($"{lat} lat");
        }

        protected override string? Komunikat(AnalysisResult wynik, StarszeNizLatParams p)
        {
            // The candidate count is formatted "N0" in the current culture, for example with
            // grouping separators.
            if (wynik.Pusty) return null;
            return $"{wynik.Kandydatow.ToString("N0", CultureInfo.CurrentCulture)} dokumentów jest starszych niż {p.Lat} lat. " +
                   "Ustal z klientem, czy migrujemy pełną historię, czy odcinamy ją na tej granicy.";
        }

        /// <summary>
        /// Returns 0 for an absent key or a null value. Anything else goes through Convert.ToInt32
        /// with the invariant culture.
        /// </summary>
        private static int Liczba(System.Collections.Generic.IDictionary<string, object?> wiersz, string kolumna)
            => wiersz.TryGetValue(kolumna, out var v) && v is not null
                ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : 0;
    }
}
