/*
 * Reports receivables and payables whose linked source document no longer exists, without writing
 * anything. The query keeps finance records of types 39 and 40 that carry a document id with no
 * matching row in dok__Dokument, newest first. Ocen grades each row by its remaining amount, and
 * Pokazac combines that same amount with the TylkoNierozliczone switch to decide whether the row
 * is listed. Both read the amount through Kwota, so a missing or null value counts as settled.
 */
using System;
using System.Collections.Generic;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Rozrachunki
{
    public sealed class BezDokumentuZrodlowegoParams : ITaskParameters
    {
        /// <summary>
        /// Defaults to true, so by default only rows with a nonzero remaining amount are listed.
        /// </summary>
        [Param("Pokaż tylko nierozliczone", Podpowiedz = "rozrachunek rozliczony do zera nie blokuje migracji", Kolejnosc = 10)]
        public bool TylkoNierozliczone { get; set; } = true;

        /// <summary>
        /// Performs no checks of its own and returns Ok for every combination.
        /// </summary>
        public ValidationResult Waliduj() => ValidationResult.Ok;
    }

    /// <summary>
    /// Rozrachunki, którym zniknął dokument źródłowy.
    /// </summary>
    [MigrationTask(Id = "rozrachunki.bez-dokumentu-zrodlowego", Nazwa = "Rozrachunki bez dokumentu źródłowego", Kategoria = TaskCategory.Rozrachunki,
        Resources = TaskResources.Sql, Ryzyko = TaskRisk.BezZapisu, Odwracalne = false, Podstawowe = false,
        Wplyw = WplywNaMigracje.Higiena)]
    public sealed class BezDokumentuZrodlowegoTask : ZadanieSqloweBase<BezDokumentuZrodlowegoParams>
    {
        protected override string Akcja(BezDokumentuZrodlowegoParams p) => "raport";

        /// <summary>
        /// The contractor is joined only when nzf_TypObiektu equals 1. Because the join is LEFT,
        /// other rows stay in the result with a null symbol.
        /// </summary>
        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, BezDokumentuZrodlowegoParams p) => new ZapytanieAnalizy(@"
SELECT  f.nzf_Id            AS FinId,
        f.nzf_Typ           AS Typ,
        CASE f.nzf_Typ
             WHEN 39 THEN 'należność'
             WHEN 40 THEN 'zobowiązanie'
             WHEN 41 THEN 'spłata należności'
             WHEN 42 THEN 'spłata zobowiązania'
             WHEN 17 THEN 'spłata należności'
             WHEN 18 THEN 'spłata zobowiązania'
             WHEN 19 THEN 'spłata należności'
             WHEN 20 THEN 'spłata zobowiązania'
             ELSE         'inny dokument finansowy'
        END                     AS Rodzaj,
        f.nzf_NumerPelny    AS Numer,
        f.nzf_Data          AS Data,
        f.nzf_IdDokumentAuto AS [Id dokumentu],
        k.kh_Symbol         AS [Symbol kontrahenta],
        f.nzf_WartoscPierwotna AS Kwota,
        f.nzf_Wartosc       AS Pozostało
FROM    nz__Finanse f
LEFT JOIN kh__Kontrahent k ON k.kh_Id = f.nzf_IdObiektu AND f.nzf_TypObiektu = 1
WHERE   f.nzf_Typ IN (39, 40)
  AND   f.nzf_IdDokumentAuto IS NOT NULL
  AND   NOT EXISTS (
            SELECT 1 FROM dok__Dokument d WHERE d.dok_Id = f.nzf_IdDokumentAuto
        )
ORDER BY f.nzf_Data DESC;", null, "FinId", new[] { "Numer", "Symbol kontrahenta" })
        {
            // Counts every receivable and payable, not only the ones whose document is missing.
            SqlLicznika = "SELECT COUNT(*) FROM nz__Finanse WHERE nzf_Typ IN (39, 40);",
            KolumnyTechniczne = new[] { "Typ", "Id dokumentu" },
        };

        /// <summary>
        /// A remaining amount of exactly 0 gives a clean 'rozliczony' verdict. Any other value,
        /// negative included, gives a warning showing the amount to two decimals in the current
        /// culture.
        /// </summary>
        protected override OcenaWiersza Ocen(IDictionary<string, object?> wiersz, BezDokumentuZrodlowegoParams p)
        {
            var pozostalo = Kwota(wiersz, "Pozostało");

            return pozostalo != 0m
                ? OcenaWiersza.Ostrzezenie($"pozostało {pozostalo:0.00}")
                : OcenaWiersza.Czysty("rozliczony");
        }

        protected override bool Pokazac(IDictionary<string, object?> wiersz, OcenaWiersza ocena,
            BezDokumentuZrodlowegoParams p)
        {
            // With the switch off every row is shown. With it on, a row whose remaining amount
            // reads as 0 is hidden, and that includes a null or absent amount.
            return !p.TylkoNierozliczone || Kwota(wiersz, "Pozostało") != 0m;
        }

        /// <summary>
        /// Missing keys and nulls yield 0. Other values go through Convert.ToDecimal with the
        /// invariant culture, so a string such as "12.50" parses with a dot separator.
        /// </summary>
        private static decimal Kwota(IDictionary<string, object?> w, string k)
        {
            return w.TryGetValue(k, out var v) && v is not null
                ? Convert.ToDecimal(v, System.Globalization.CultureInfo.InvariantCulture) : 0m;
        }
    }
}
