/*
 * Finds categories that no document line, bank account or tw_Dokument row refers to, and offers
 * them for deletion. The ZadanieUsuwaniaSql base receives the table, the key column and a query
 * for one full row. Ocen excludes any category whose name contains a protected phrase. Pokazac
 * narrows the list to a single type when one is set. That type filter runs after the query, which
 * returns unused categories of every type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Slowniki
{
    public sealed class NieuzywaneKategorieParams : ITaskParameters
    {
        /// <summary>
        /// Values of 0 or below show all types.
        /// </summary>
        [Param("Typ kategorii", Podpowiedz = "0 = wszystkie typy", Min = 0, Max = 100, Kolejnosc = 20)]
        public int Typ { get; set; }

        /// <summary>
        /// Chronione splits this on commas and trims spaces from each phrase.
        /// </summary>
        [Param("Pomiń kategorie o nazwach zawierających", Podpowiedz = "lista fraz po przecinku", Kolejnosc = 10)]
        public string ChronioneNazwy { get; set; } = string.Empty;

        public ValidationResult Waliduj() => ValidationResult.Ok;
    }

    /// <summary>
    /// Nieużywane kategorie.
    /// </summary>
    [MigrationTask(Id = "slowniki.nieuzywane-kategorie", Nazwa = "Nieużywane kategorie", Kategoria = TaskCategory.Slowniki,
        Resources = TaskResources.Sql | TaskResources.SqlWrite, Ryzyko = TaskRisk.Niskie, Odwracalne = true, Podstawowe = true,
        Wplyw = WplywNaMigracje.Wolumen)]
    public sealed class NieuzywaneKategorieTask : ZadanieUsuwaniaSql<NieuzywaneKategorieParams>
    {
        protected override string Tabela => "sl_Kategoria";
        protected override string KolumnaKlucza => "kat_Id";
        protected override string SqlPelnegoWiersza => "SELECT * FROM sl_Kategoria WHERE kat_Id = @id;";

        /// <summary>
        /// A category is returned only when all three NOT EXISTS checks hold.
        /// </summary>
        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, NieuzywaneKategorieParams p) => new ZapytanieAnalizy(@"
SELECT  k.kat_Id        AS KatId,
        k.kat_Nazwa     AS Nazwa,
        k.kat_Typ       AS Typ,
        k.kat_Podtytul  AS Podtytuł
FROM    sl_Kategoria k
WHERE   NOT EXISTS (SELECT 1 FROM dok_Pozycja p     WHERE p.ob_KategoriaId = k.kat_Id)
  AND   NOT EXISTS (SELECT 1 FROM rb__RachBankowy r WHERE r.rb_IdKategorii = k.kat_Id)
  AND   NOT EXISTS (SELECT 1 FROM tw_Dokument t     WHERE t.tdk_IdKategorii = k.kat_Id)
ORDER BY k.kat_Typ, k.kat_Nazwa;", null, "KatId", new[] { "Nazwa" })
        {
            KolumnyTechniczne = new[] { "Typ" },
        };

        protected override OcenaWiersza Ocen(IDictionary<string, object?> wiersz, NieuzywaneKategorieParams p)
        {
            var nazwa = Tekst(wiersz, "Nazwa");

            // For example, ChronioneNazwy 'koszt, VAT' gives the phrases 'koszt' and 'VAT'. A
            // category named 'Koszty biura' is then excluded, because the match ignores case.
            foreach (var fraza in Chronione(p))
            {
                if (nazwa.IndexOf(fraza, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return OcenaWiersza.Wykluczony("nazwa chroniona");
            }

            return OcenaWiersza.Czysty("nieużywana");
        }

        protected override bool Pokazac(IDictionary<string, object?> wiersz, OcenaWiersza ocena,
            NieuzywaneKategorieParams p)
        {
            // Otherwise a row is shown only when its Typ equals the parameter. A null Typ reads as
            // 0 and so never matches a positive type.
            return p.Typ <= 0 || Liczba(wiersz, "Typ") == p.Typ;
        }

        private static IEnumerable<string> Chronione(NieuzywaneKategorieParams p)
        {
            if (string.IsNullOrWhiteSpace(p.ChronioneNazwy))
                return Array.Empty<string>();

            // Empty pieces, such as the one in 'a,,b', are dropped. An empty phrase would match
            // every name, because IndexOf of an empty string returns 0.
            return p.ChronioneNazwy.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }

        private static string Tekst(IDictionary<string, object?> w, string k)
        {
            // A null name becomes empty, which no non-empty phrase matches, so such a category
            // stays a candidate.
            return w.TryGetValue(k, out var v) && v is not null ? v.ToString()! : string.Empty;
        }

        private static int Liczba(IDictionary<string, object?> w, string k)
        {
            return w.TryGetValue(k, out var v) && v is not null
                ? Convert.ToInt32(v, System.Globalization.CultureInfo.InvariantCulture) : 0;
        }
    }
}
