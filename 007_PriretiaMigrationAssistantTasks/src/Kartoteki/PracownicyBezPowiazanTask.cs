/*
 * Selects active employees who have no document, no employment contract, no civil contract and no
 * nz__Finanse entry of object type 2. It marks them for deactivation through the
 * ZadanieAktualizacjiSql base. The Dezaktywuj parameter decides between two modes. When it is
 * true, Ocen passes every row as clean, and NoweWartosci/StareWartosci give the base the
 * pr_Aktywny change and its reverse. When it is false, Ocen excludes every row and Komunikat
 * explains that the run is a report only.
 */
using System.Collections.Generic;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Kartoteki
{
    /// <summary>Parametry kandydata – żaden pracownik bez powiązań.</summary>
    public sealed class PracownicyBezPowiazanParams : ITaskParameters
    {
        /// <summary>
        /// Defaults to true. Turning it off makes Ocen exclude every row and changes Akcja to
        /// "raport".
        /// </summary>
        [Param("Dezaktywuj kartoteki bez powiązań",
               Podpowiedz = "wyłączone: zadanie działa jako raport",
               Kolejnosc = 10)]
        public bool Dezaktywuj { get; set; } = true;

        /// <summary>
        /// The only parameter is a bool, so there is nothing to reject.
        /// </summary>
        public ValidationResult Waliduj() => ValidationResult.Ok;
    }

    /// <summary>
    /// Aktywni pracownicy bez żadnego powiązania – kandydaci do dezaktywacji.
    /// </summary>
    /// <remarks>
    /// „Żadnego powiązania” = ani dokument, ani umowa o pracę, ani umowa cywilnoprawna, ani
    /// wpis w <c>nz__Finanse</c>. Wymaganie wszystkich czterech warunków jednocześnie jest
    /// celowe: wystarczy jeden ślad w historii i osoba przestaje być kandydatem.
    /// </remarks>
    [MigrationTask(Id = "kartoteki.pracownicy-bez-powiazan", Nazwa = "Pracownicy bez powiązań", Kategoria = TaskCategory.Kartoteki,
        Resources = TaskResources.Sql | TaskResources.SqlWrite, Ryzyko = TaskRisk.Niskie, Odwracalne = true, Podstawowe = true,
        Wplyw = WplywNaMigracje.Wolumen)]
    public sealed class PracownicyBezPowiazanTask : ZadanieAktualizacjiSql<PracownicyBezPowiazanParams>
    {
        protected override string Tabela => "pr_Pracownik";
        protected override string KolumnaKlucza => "pr_Id";

        /// <summary>
        /// The action label follows the mode: "Dezaktywuj" when Dezaktywuj is true, otherwise
        /// "raport".
        /// </summary>
        protected override string Akcja(PracownicyBezPowiazanParams p)
            => p.Dezaktywuj ? "Dezaktywuj" : "raport";

        /// <summary>
        /// A null pr_Aktywny counts as inactive and is skipped. The four COUNT columns repeat the
        /// NOT EXISTS conditions, so every returned row shows zero in all of them. They serve as
        /// visible evidence only.
        /// </summary>
        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, PracownicyBezPowiazanParams p)
        {
            return new ZapytanieAnalizy(@"
SELECT  p.pr_Id         AS PrId,
        p.pr_Nazwisko   AS Nazwisko,
        p.pr_Imie       AS Imię,
        p.pr_Aktywny    AS Aktywny,
        (SELECT COUNT(*) FROM dok__Dokument d WHERE d.dok_PersonelId = p.pr_Id) AS [Dokumentów],
        (SELECT COUNT(*) FROM pl_UmowaOPrace u WHERE u.up_IdPracownika = p.pr_Id)  AS [Umów o pracę],
        (SELECT COUNT(*) FROM pl_UmowaCP c     WHERE c.ucp_IdPracownika = p.pr_Id) AS [Umów cywilnoprawnych],
        (SELECT COUNT(*) FROM nz__Finanse f
          WHERE f.nzf_IdObiektu = p.pr_Id AND f.nzf_TypObiektu = 2)               AS [Rozrachunków]
FROM    pr_Pracownik p
WHERE   ISNULL(p.pr_Aktywny, 0) = 1
  AND   NOT EXISTS (SELECT 1 FROM dok__Dokument d WHERE d.dok_PersonelId = p.pr_Id)
  AND   NOT EXISTS (SELECT 1 FROM pl_UmowaOPrace u WHERE u.up_IdPracownika = p.pr_Id)
  AND   NOT EXISTS (SELECT 1 FROM pl_UmowaCP c WHERE c.ucp_IdPracownika = p.pr_Id)
  AND   NOT EXISTS (SELECT 1 FROM nz__Finanse f
                     WHERE f.nzf_IdObiektu = p.pr_Id AND f.nzf_TypObiektu = 2)
ORDER BY p.pr_Nazwisko, p.pr_Imie;",
                kluczGidu: "PrId", doWyszukania: new[] { "Nazwisko", "Imię" });
        }

        // W trybie raportu żaden wiersz nie może zostać zatwierdzony.
        protected override OcenaWiersza Ocen(System.Collections.Generic.IDictionary<string, object?> wiersz,
                                             PracownicyBezPowiazanParams p)
        {
            // The row content is not examined; the outcome depends solely on the parameter.
            return p.Dezaktywuj
                ? OcenaWiersza.Czysty()
                : OcenaWiersza.Wykluczony("tryb raportu");
        }

        /// <summary>
        /// Informacja zamiast licznika zbiorczego: tryb raportu nie zmienia żadnego rekordu,
        /// więc mówimy to wprost.
        /// </summary>
        protected override string? Komunikat(AnalysisResult wynik, PracownicyBezPowiazanParams p)
        {
            // In deactivation mode the method returns null, which leaves the default message in
            // place.
            return p.Dezaktywuj
                ? null
                : "Zadanie działa w trybie raportu — żaden rekord nie da się zatwierdzić. " +
                  "Włącz parametr „Dezaktywuj kartoteki bez powiązań”, żeby wykonać zmianę.";
        }

        /// <summary>
        /// Sets pr_Aktywny to false for the finding's pr_Id row.
        /// </summary>
        protected override IDictionary<string, object?> NoweWartosci(Finding f, PracownicyBezPowiazanParams p)
            => new Dictionary<string, object?> { ["pr_Aktywny"] = false };

        /// <summary>
        /// The stored previous value is true, which matches the query's filter of pr_Aktywny = 1.
        /// </summary>
        protected override IDictionary<string, object?> StareWartosci(Finding f, PracownicyBezPowiazanParams p)
            => new Dictionary<string, object?> { ["pr_Aktywny"] = true };
    }
}
