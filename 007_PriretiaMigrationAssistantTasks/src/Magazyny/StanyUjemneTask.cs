/*
 * Lists stock rows with a negative quantity without writing anything, and grades each row by how
 * far below zero it is. Ocen grades rows against the warning threshold. Miary adds a total of the
 * negative quantities and a count of distinct warehouses. Komunikat supplies a message only when
 * the result is not empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Magazyny
{
    /// <summary>
    /// Parametry raportu stanów ujemnych.
    /// </summary>
    public sealed class StanyUjemneParams : ITaskParameters
    {
        /// <summary>
        /// Rows at or below this value get a warning; with the default of -1, a stock of -1 is
        /// warned while -0.5 stays plain.
        /// </summary>
        [Param("Próg dużego minusa", Podpowiedz = "stany poniżej tej wartości dostają ostrzeżenie", Min = -100000, Max = 0, Kolejnosc = 10)]
        public decimal ProgOstrzezenia { get; set; } = -1m;

        public ValidationResult Waliduj() => ValidationResult.Ok;
    }

    /// <summary>
    /// Raport wierszy <c>tw_Stan</c> z ujemnym <c>st_Stan</c>. Zadanie <b>nie zapisuje nic</b>
    /// — poprawa to dokument w GT. Ujemny stan blokuje <b>start w nexo</b>.
    /// </summary>
    [MigrationTask(Id = "magazyny.stany-ujemne", Nazwa = "Stany ujemne", Kategoria = TaskCategory.Magazyny,
        Resources = TaskResources.Sql, Ryzyko = TaskRisk.BezZapisu, Odwracalne = false, Podstawowe = true,
        Wplyw = WplywNaMigracje.Bloker)]
    public sealed class StanyUjemneTask
        : ZadanieSqloweBase<StanyUjemneParams>
    {
        protected override string Akcja(StanyUjemneParams p) => "raport";

        protected override IEnumerable<Core.Findings.MiaraAnalizy> Miary(IReadOnlyList<Finding> findings, StanyUjemneParams p)
        {
            // Sums the Stan column over all findings and counts the distinct Magazyn values.
            yield return Core.Findings.MiaraAnalizy.SumaIlosci(findings, "Stan",
                "SUMA STANÓW UJEMNYCH", null, Core.Findings.Severity.Wykluczony);
            yield return Core.Findings.MiaraAnalizy.LiczbaRoznych(findings, "Magazyn", "MAGAZYNÓW");
        }

        /// <summary>
        /// The key joins the item and warehouse ids, e.g. item 12 in warehouse 3 gives 12-3,
        /// because neither id alone identifies a stock row. Rows come back ordered from the most
        /// negative.
        /// </summary>
        protected override ZapytanieAnalizy Zapytanie(Core.Execution.ITaskContext ctx, StanyUjemneParams p) =>
            new ZapytanieAnalizy(
                @"
SELECT  CAST(s.st_TowId AS varchar(12)) + '-' + CAST(s.st_MagId AS varchar(12)) AS StKlucz,
        t.tw_Id             AS TwId,
        t.tw_Symbol         AS Symbol,
        t.tw_Nazwa          AS Nazwa,
        m.mag_Nazwa         AS Magazyn,
        s.st_Stan           AS Stan,
        s.st_StanRez        AS Rezerwacje,
        s.st_StanMin        AS [Stan minimalny]
FROM    tw_Stan s
JOIN    tw__Towar t    ON t.tw_Id = s.st_TowId
LEFT JOIN sl_Magazyn m ON m.mag_Id = s.st_MagId
WHERE   ISNULL(s.st_Stan, 0) < 0
ORDER BY s.st_Stan;",
                null,
                "StKlucz",
                new[] { "Symbol", "Nazwa" })
            {
                // The scanned total is every tw_Stan row, and TwId is kept only as a technical
                // column.
                SqlLicznika = "SELECT COUNT(*) FROM tw_Stan;",
                KolumnyTechniczne = new[] { "TwId" },
            };

        protected override OcenaWiersza Ocen(IDictionary<string, object> wiersz, StanyUjemneParams p)
        {
            var stan = Kwota(wiersz, "Stan");
            // The comparison is inclusive. Both branches show the quantity with up to three
            // decimals in the current culture, e.g. -2.5000 shows as -2.5 with the local decimal
            // separator.
            return stan <= p.ProgOstrzezenia
                ? OcenaWiersza.Ostrzezenie(stan.ToString("0.###", CultureInfo.CurrentCulture), Przejrzane: true)
                : OcenaWiersza.Czysty(stan.ToString("0.###", CultureInfo.CurrentCulture));
        }

        protected override string Komunikat(Core.Execution.AnalysisResult wynik, StanyUjemneParams p) => wynik.Pusty
            ? null
            : "Stany ujemne blokują start w nexo. Popraw je dokumentem w GT — zadanie nie "
              + "rusza tabeli stanów.";

        /// <summary>
        /// A missing or null column reads as 0; any other value goes through Convert.ToDecimal with
        /// invariant culture.
        /// </summary>
        private static decimal Kwota(IDictionary<string, object> wiersz, string kolumna) =>
            wiersz.TryGetValue(kolumna, out var w) && w != null ? Convert.ToDecimal(w, CultureInfo.InvariantCulture) : 0m;
    }
}
