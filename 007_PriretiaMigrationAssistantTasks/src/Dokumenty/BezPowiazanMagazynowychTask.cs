/*
 * Reports completed documents of types 1, 2 and 21 that have at least one commercial line item but
 * are not referenced through dok_DoDokId by any document of type 10 or 11. Zapytanie supplies the
 * SQL, keyed on DokId, with Numer and Symbol kontrahenta as search columns. Ocen then grades each
 * returned row by its commercial item count, which Liczba reads from the row dictionary. Nothing
 * is written back: Akcja is the fixed text "raport".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Dokumenty
{
    /// <summary>Parametry – dokumenty handlowe bez powiązanego ruchu magazynowego.</summary>
    public sealed class BezPowiazanMagazynowychParams : ITaskParameters
    {
        /// <summary>
        /// Defaults to true. Ocen reads this flag to exclude rows whose commercial item count is
        /// zero.
        /// </summary>
        [Param("Pomiń dokumenty bez pozycji", Kolejnosc = 10)]
        public bool PomijajBezPozycji { get; set; } = true;

        /// <summary>
        /// The only parameter is a bool, so there is nothing to reject.
        /// </summary>
        public ValidationResult Waliduj() => ValidationResult.Ok;
    }

    /// <summary>
    /// Wykonane dokumenty handlowe, które nie zostały rozliczone dokumentem magazynowym.
    /// </summary>
    [MigrationTask(Id = "dokumenty.bez-powiazan-magazynowych", Nazwa = "Dokumenty bez powiązań magazynowych", Kategoria = TaskCategory.Dokumenty,
        Resources = TaskResources.Sql, Ryzyko = TaskRisk.BezZapisu, Odwracalne = false, Podstawowe = false,
        Wplyw = WplywNaMigracje.Higiena)]
    public sealed class BezPowiazanMagazynowychTask : ZadanieSqloweBase<BezPowiazanMagazynowychParams>
    {
        protected override string Akcja(BezPowiazanMagazynowychParams p) => "raport";

        /// <summary>
        /// The two correlated COUNT subqueries count items linked through ob_DokHanId and through
        /// ob_DokMagId separately. EXISTS keeps only documents with at least one commercial item,
        /// and NOT EXISTS drops any document that a type 10 or 11 document points at. Rows come
        /// newest issue date first.
        /// </summary>
        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, BezPowiazanMagazynowychParams p)
        {
            return new ZapytanieAnalizy(@"
SELECT  d.dok_Id            AS DokId,
        d.dok_Typ           AS Typ,
        d.dok_NrPelnyOryg   AS Numer,
        d.dok_DataWyst      AS [Data wystawienia],
        k.kh_Symbol         AS [Symbol kontrahenta],
        (SELECT COUNT(*) FROM dok_Pozycja p WHERE p.ob_DokHanId = d.dok_Id) AS [Pozycji handlowych],
        (SELECT COUNT(*) FROM dok_Pozycja p WHERE p.ob_DokMagId = d.dok_Id) AS [Pozycji magazynowych]
FROM    dok__Dokument d
LEFT JOIN kh__Kontrahent k ON k.kh_Id = d.dok_PlatnikId
WHERE   d.dok_Typ IN (1, 2, 21)                          -- FZ, FS, PA
  AND   d.dok_Status = 1                                 -- tylko wykonane
  AND   EXISTS (SELECT 1 FROM dok_Pozycja p WHERE p.ob_DokHanId = d.dok_Id)
  AND   NOT EXISTS (
            SELECT 1
            FROM   dok__Dokument m
            WHERE  m.dok_DoDokId = d.dok_Id
              AND  m.dok_Typ IN (10, 11)                 -- PZ, WZ
        )
ORDER BY d.dok_DataWyst DESC;",
                                    kluczGidu: "DokId", doWyszukania: new[] { "Numer", "Symbol kontrahenta" })
            {
                // The counter query counts every row of dok__Dokument, not only the returned
                // candidates. Typ is listed among the technical columns.
                SqlLicznika = "SELECT COUNT(*) FROM dok__Dokument;",
                KolumnyTechniczne = new[] { "Typ" }
            };
        }

        // Dokument bez pozycji to papier bez ruchu – ostrzeżenie o nim nie ma sensu.
        protected override OcenaWiersza Ocen(System.Collections.Generic.IDictionary<string, object?> wiersz,
                                             BezPowiazanMagazynowychParams p)
        {
            // A missing or null column yields 0 through Liczba.
            var pozycji = Liczba(wiersz, "Pozycji handlowych");

            if (p.PomijajBezPozycji && pozycji == 0)
                return OcenaWiersza.Wykluczony("brak pozycji");

            // For example, a row with 3 commercial items becomes a warning reading "3 poz. bez
            // ruchu".
            return OcenaWiersza.Ostrzezenie($"{pozycji} poz. bez ruchu");
        }

        /// <summary>
        /// Returns 0 for an absent key or a null value. Anything else goes through Convert.ToInt32
        /// with the invariant culture.
        /// </summary>
        private static int Liczba(IDictionary<string, object?> wiersz, string kolumna)
            => wiersz.TryGetValue(kolumna, out var v) && v is not null
                ? Convert.ToInt32(v, CultureInfo.InvariantCulture)
                : 0;
    }
}
