/*
 * Finds rows in is__Instytucja with no nz__Finanse entry and no rb__RachBankowy entry for object
 * type 3. It hands them to the ZadanieUsuwaniaSql base, which receives the table name, the key
 * column and a query for the full row. Zapytanie takes the display name from the type 5 address
 * record. Ocen excludes any institution whose name or symbol contains one of the comma-separated
 * protected names that Chronione extracts from the parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Kartoteki
{
    /// <summary>
    /// Instytucje finansowe bez użycia — bez wpisu w rozrachunkach i bez rachunku bankowego.
    /// Każda taka instytucja pozostaje w słownikach i pojawia się na każdym wyborze.
    /// </summary>
    /// <remarks>
    /// Kandydat to instytucja bez żadnego wpisu w <c>nz__Finanse</c> i
    /// <c>rb__RachBankowy</c> (<c>TypObiektu = 3</c>).
    ///
    /// <para>Klucz to <c>is__Instytucja.is_Id</c>. Instytucje, których nazwa lub symbol
    /// zawiera jedną z nazw chronionych, są wykluczane.</para>
    /// </remarks>
    [MigrationTask(Id = "kartoteki.instytucje-bez-uzycia", Nazwa = "Instytucje finansowe bez użycia", Kategoria = TaskCategory.Kartoteki,
        Resources = TaskResources.Sql | TaskResources.SqlWrite, Ryzyko = TaskRisk.Niskie, Odwracalne = true, Podstawowe = true,
        Wplyw = WplywNaMigracje.Wolumen)]
    public sealed class InstytucjeBezUzyciaTask : ZadanieUsuwaniaSql<InstytucjeBezUzyciaParams>
    {
        protected override string Tabela        => "is__Instytucja";
        protected override string KolumnaKlucza => "is_Id";
        protected override string SqlPelnegoWiersza => "SELECT * FROM is__Instytucja WHERE is_Id = @id;";

        /// <summary>
        /// The LEFT JOIN keeps institutions that have no type 5 address, with a null Nazwa. An
        /// institution with several type 5 address rows appears once per row. Rows are ordered by
        /// name, then by symbol.
        /// </summary>
        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, InstytucjeBezUzyciaParams p)
        {
            return new ZapytanieAnalizy(@"
SELECT  i.is_Id      AS IsId,
        i.is_Symbol  AS Symbol,
        a.adr_Nazwa  AS Nazwa,
        i.is_Rodzaj  AS Rodzaj,
        i.is_KodUS   AS [Kod US]
FROM    is__Instytucja i
LEFT JOIN adr__Ewid a ON a.adr_IdObiektu = i.is_Id AND a.adr_TypAdresu = 5
WHERE   NOT EXISTS (
            SELECT 1 FROM nz__Finanse f
            WHERE f.nzf_IdObiektu = i.is_Id AND f.nzf_TypObiektu = 3
        )
  AND   NOT EXISTS (
            SELECT 1 FROM rb__RachBankowy r
            WHERE r.rb_IdObiektu = i.is_Id AND r.rb_TypObiektu = 3
        )
ORDER BY a.adr_Nazwa, i.is_Symbol;",
                                    kluczGidu: "IsId", doWyszukania: new[] { "Nazwa", "Symbol" });
        }

        protected override OcenaWiersza Ocen(System.Collections.Generic.IDictionary<string, object?> wiersz,
                                             InstytucjeBezUzyciaParams p)
        {
            // Tekst maps null to an empty string, so the IndexOf checks below never see null.
            var nazwa = Tekst(wiersz, "Nazwa");
            var symbol = Tekst(wiersz, "Symbol");

            // For example, with ChronioneNazwy "Bank, Kasa", a symbol "KASA01" contains "Kasa"
            // when case is ignored, so the row is excluded.
            foreach (var chroniona in Chronione(p))
            {
                // Matches substrings ignoring case, using current culture rules, in either the
                // name or the symbol.
                if (nazwa.IndexOf(chroniona, StringComparison.CurrentCultureIgnoreCase) >= 0
                 || symbol.IndexOf(chroniona, StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    return OcenaWiersza.Wykluczony("nazwa chroniona");
                }
            }

            return OcenaWiersza.Czysty();
        }

        private static IEnumerable<string> Chronione(InstytucjeBezUzyciaParams p)
        {
            // A null or blank setting yields no protected names, so every row passes as clean.
            if (string.IsNullOrWhiteSpace(p.ChronioneNazwy)) return Array.Empty<string>();
            // Pieces are trimmed and empty ones dropped, so "A,,B " gives A and B.
            return p.ChronioneNazwy.Split(',').Select(s => s.Trim())
                    .Where(s => s.Length > 0).ToArray();
        }

        /// <summary>
        /// Returns an empty string for an absent key or a null value, and ToString() for anything
        /// else.
        /// </summary>
        private static string Tekst(System.Collections.Generic.IDictionary<string, object?> wiersz, string kolumna)
            => wiersz.TryGetValue(kolumna, out var v) && v is not null ? v.ToString()! : string.Empty;
    }
}
