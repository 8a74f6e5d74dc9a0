/*
 * Finds entries of sl_Wlasny that no row of pw_Dane references in any of its ten dictionary
 * columns, and hands them to the ZadanieUsuwaniaSql base for deletion. The query returns unused
 * entries of every dictionary. Pokazac then keeps only the dictionary chosen in SlownikId when
 * that value is positive.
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
    public sealed class NieuzywanePozycjeSlownikowParams : ITaskParameters
    {
        /// <summary>
        /// 0 means no filtering. A positive value is compared with the row's 'Słownik' column.
        /// </summary>
        [Param("Identyfikator słownika", Podpowiedz = "0 = wszystkie słowniki własne", Min = 0, Max = 100000, Kolejnosc = 10)]
        public int SlownikId { get; set; }

        public ValidationResult Waliduj() => ValidationResult.Ok;
    }

    [MigrationTask(Id = "slowniki.nieuzywane-pozycje-slownikow", Nazwa = "Nieużywane pozycje słowników", Kategoria = TaskCategory.Slowniki,
        Resources = TaskResources.Sql | TaskResources.SqlWrite, Ryzyko = TaskRisk.Niskie, Odwracalne = true, Podstawowe = true,
        Wplyw = WplywNaMigracje.Wolumen)]
    public sealed class NieuzywanePozycjeSlownikowTask : ZadanieUsuwaniaSql<NieuzywanePozycjeSlownikowParams>
    {
        protected override string Tabela => "sl_Wlasny";
        protected override string KolumnaKlucza => "sw_Id";
        protected override string SqlPelnegoWiersza => "SELECT * FROM sl_Wlasny WHERE sw_Id = @id;";

        /// <summary>
        /// A NULL column never counts as a reference. When no column equals sw_Id, the NULLs make
        /// the IN test unknown, and NOT EXISTS treats that as no match.
        /// </summary>
        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, NieuzywanePozycjeSlownikowParams p)
        {
            // pwd_Fk01..10 — dziesięć atrybutów słownikowych, sprawdzane jeden po drugim.
            return new ZapytanieAnalizy(@"
SELECT  s.sw_Id         AS SwId,
        s.sw_SlownikId  AS [Słownik],
        s.sw_Nazwa      AS Nazwa
FROM    sl_Wlasny s
WHERE   NOT EXISTS (
            SELECT 1 FROM pw_Dane d
            WHERE s.sw_Id IN (d.pwd_Fk01, d.pwd_Fk02, d.pwd_Fk03, d.pwd_Fk04, d.pwd_Fk05,
                              d.pwd_Fk06, d.pwd_Fk07, d.pwd_Fk08, d.pwd_Fk09, d.pwd_Fk10)
        )
ORDER BY s.sw_SlownikId, s.sw_Nazwa;", null, "SwId", new[] { "Nazwa" });
        }

        protected override bool Pokazac(IDictionary<string, object?> wiersz, OcenaWiersza ocena,
            NieuzywanePozycjeSlownikowParams p)
        {
            if (p.SlownikId <= 0)
                return true;

            // A null or missing 'Słownik' reads as 0 and so never matches a positive id.
            return Liczba(wiersz, "Słownik") == p.SlownikId;
        }

        /// <summary>
        /// A missing or null value gives 0. Other values are converted with the invariant culture.
        /// </summary>
        private static int Liczba(IDictionary<string, object?> w, string k)
        {
            return w.TryGetValue(k, out var v) && v is not null
                ? Convert.ToInt32(v, System.Globalization.CultureInfo.InvariantCulture) : 0;
        }
    }
}
