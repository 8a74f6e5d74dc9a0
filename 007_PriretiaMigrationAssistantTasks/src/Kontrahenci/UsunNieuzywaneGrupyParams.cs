/*
 * Removes contractor groups in sl_GrupaKh that no contractor record references, except groups
 * whose names contain a protected phrase. The shared deletion base gets the table, the key column
 * and a query for one whole row by id. It asks Zapytanie for candidate rows and Ocen for each
 * row's verdict.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Kontrahenci
{
    /// <summary>
    /// A blank phrase list means no group is protected.
    /// </summary>
    public sealed class UsunNieuzywaneGrupyParams : ITaskParameters
    {
        public ValidationResult Waliduj() => ValidationResult.Ok;

        [Param("Pomiń grupy o nazwach zawierających", Podpowiedz = "lista fraz po przecinku; puste = brak wyjątków", Kolejnosc = 10)]
        public string ChronioneNazwy { get; set; } = "Domyślna, Podstawowa";
    }

    [MigrationTask(Id = "kontrahenci.usun-nieuzywane-grupy", Nazwa = "Nieużywane grupy kontrahentów", Kategoria = TaskCategory.Kontrahenci,
        Resources = TaskResources.Sql | TaskResources.SqlWrite, Ryzyko = TaskRisk.Niskie, Odwracalne = true, Podstawowe = true,
        Wplyw = WplywNaMigracje.Wolumen)]
    public sealed class UsunNieuzywaneGrupyTask : Wspolne.ZadanieUsuwaniaSql<UsunNieuzywaneGrupyParams>
    {
        protected override string Tabela => "sl_GrupaKh";
        protected override string KolumnaKlucza => "grk_Id";
        protected override string SqlPelnegoWiersza => "SELECT * FROM sl_GrupaKh WHERE grk_Id = @id;";

        /// <summary>
        /// Only groups with no kh__Kontrahent row pointing at them through kh_IdGrupa are returned,
        /// sorted by name, with GrkId as the key and Nazwa as the descriptive column.
        /// </summary>
        protected override Wspolne.ZapytanieAnalizy Zapytanie(Core.Execution.ITaskContext ctx, UsunNieuzywaneGrupyParams p)
        {
            return new Wspolne.ZapytanieAnalizy(@"
SELECT  g.grk_Id     AS GrkId,
        g.grk_Nazwa  AS Nazwa,
        (SELECT COUNT(*) FROM kh__Kontrahent k WHERE k.kh_IdGrupa = g.grk_Id) AS Kart
FROM    sl_GrupaKh g
WHERE   NOT EXISTS (SELECT 1 FROM kh__Kontrahent k WHERE k.kh_IdGrupa = g.grk_Id)
ORDER BY g.grk_Nazwa;", null, "GrkId", new[] { "Nazwa" });
        }

        /// <summary>
        /// This is a case-insensitive substring test in the current culture, and the first matching
        /// phrase excludes the row. Example: 'Grupa podstawowa' contains 'Podstawowa', so it is
        /// excluded.
        /// </summary>
        protected override Wspolne.OcenaWiersza Ocen(IDictionary<string, object> wiersz, UsunNieuzywaneGrupyParams p)
        {
            string nazwa = Nazwa(wiersz);
            foreach (string fraza in Chronione(p))
                if (nazwa.IndexOf(fraza, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return Wspolne.OcenaWiersza.Wykluczony("nazwa chroniona");

            return Wspolne.OcenaWiersza.Czysty("czysty");
        }

        protected override string Komunikat(Core.Execution.AnalysisResult wynik, UsunNieuzywaneGrupyParams p)
            => wynik.Wykluczonych != 0
                ? wynik.Wykluczonych + " grup wykluczono przez listę nazw chronionych."
                : null;

        /// <summary>
        /// Splits on commas, trims, and drops empty pieces, so 'Domyślna, , Podstawowa' yields two
        /// phrases. Dropping empties matters: IndexOf with an empty string returns 0, which would
        /// exclude every group.
        /// </summary>
        private static IEnumerable<string> Chronione(UsunNieuzywaneGrupyParams p)
        {
            if (string.IsNullOrWhiteSpace(p.ChronioneNazwy))
                return new string[0];

            return p.ChronioneNazwy.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }

        /// <summary>
        /// A missing or null name gives an empty string, which no non-empty phrase matches.
        /// </summary>
        private static string Nazwa(IDictionary<string, object> wiersz)
        {
            object v;
            return wiersz.TryGetValue("Nazwa", out v) && v != null ? v.ToString() : "";
        }
    }
}
