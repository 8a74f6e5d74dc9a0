/*
 * Lists payment forms with two counts and writes nothing: how many forms share each name, and how
 * many contractors point at each form. Names are matched ignoring case and leading or trailing
 * spaces. Ocen marks a unique name clean and a repeated one as a warning, with the warning text
 * depending on whether any contractor uses that form. Pokazac can narrow the list to duplicates
 * only.
 */
using System;
using System.Collections.Generic;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Slowniki
{
    /// <summary>
    /// Duplikaty form płatności — kandydaci do scalenia.
    ///
    /// Wyszukiwanie po nazwie, nie po nazwie-i-typie.
    /// </summary>
    [MigrationTask(Id = "slowniki.formy-platnosci-duplikaty", Nazwa = "Powtórzone formy płatności", Kategoria = TaskCategory.Slowniki,
        Resources = TaskResources.Sql, Ryzyko = TaskRisk.BezZapisu, Odwracalne = false, Podstawowe = false,
        Wplyw = WplywNaMigracje.Higiena)]
    public sealed class FormyPlatnosciDuplikatyTask
        : ZadanieSqloweBase<FormyPlatnosciDuplikatyParams>
    {
        protected override string Akcja(FormyPlatnosciDuplikatyParams p) => "raport";

        /// <summary>
        /// 'Form z nazwą' counts rows sharing the upper-cased, trimmed name, so 'Przelew' and '
        /// PRZELEW ' both get 2. 'Kartotek' counts contractors whose kh_IdFormaP equals this form's
        /// id.
        /// </summary>
        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, FormyPlatnosciDuplikatyParams p) => new ZapytanieAnalizy(@"
SELECT  f.fp_Id      AS FpId,
        f.fp_Nazwa   AS Nazwa,
        f.fp_Termin  AS [Termin dni],
        f.fp_Typ     AS Typ,
        f.fp_Aktywna AS Aktywna,
        f.fp_Glowna  AS Główna,
        COUNT(*) OVER (PARTITION BY UPPER(LTRIM(RTRIM(f.fp_Nazwa)))) AS [Form z nazwą],
        (SELECT COUNT(*) FROM kh__Kontrahent k WHERE k.kh_IdFormaP = f.fp_Id) AS [Kartotek]
FROM    sl_FormaPlatnosci f
ORDER BY f.fp_Nazwa;", null, "FpId", new[] { "Nazwa" })
        {
            KolumnyTechniczne = new[] { "Typ" },
        };

        protected override OcenaWiersza Ocen(IDictionary<string, object?> wiersz, FormyPlatnosciDuplikatyParams p)
        {
            var zNazwa = Liczba(wiersz, "Form z nazwą");
            var uzyc = Liczba(wiersz, "Kartotek");

            // A count of 0, which comes from a missing or null column, is also treated as unique.
            if (zNazwa <= 1)
                return OcenaWiersza.Czysty("unikalna");

            return uzyc != 0
                ? OcenaWiersza.Ostrzezenie($"duplikat, {uzyc} dok.")
                : OcenaWiersza.Ostrzezenie("duplikat bez użycia");
        }

        protected override bool Pokazac(IDictionary<string, object?> wiersz, OcenaWiersza ocena,
            FormyPlatnosciDuplikatyParams p)
        {
            // With TylkoDuplikaty off every row is listed. With it on, only names counted more
            // than once are listed.
            return !p.TylkoDuplikaty || Liczba(wiersz, "Form z nazwą") > 1;
        }

        /// <summary>
        /// Missing or null values read as 0. Others go through Convert.ToInt32 with the invariant
        /// culture.
        /// </summary>
        private static int Liczba(IDictionary<string, object?> w, string k)
        {
            return w.TryGetValue(k, out var v) && v is not null
                ? Convert.ToInt32(v, System.Globalization.CultureInfo.InvariantCulture) : 0;
        }
    }
}
