/*
 * Finds cen_CennikSzablon rows that have no rows in the element, group or column tables, and
 * passes them to the SQL delete base class keyed by cs_Id. Ocen keeps every such row approvable
 * unless PomijajAktywne is set and the row's cs_CzyWzorzec flag is true. SqlPelnegoWiersza loads
 * the whole template row by id.
 */
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Towary;

/// <summary>
/// Szablony cenników bez własnej zawartości (bez elementów, grup i kolumn).
/// Wzorce cenników można pominąć parametrem.
/// </summary>
[MigrationTask(Id = "towary.usun-nieuzywane-cenniki", Nazwa = "Nieużywane szablony cenników", Kategoria = TaskCategory.Towary,
    Resources = TaskResources.Sql | TaskResources.SqlWrite, Ryzyko = TaskRisk.Niskie, Odwracalne = true, Podstawowe = true,
    Wplyw = WplywNaMigracje.Wolumen)]
public sealed class UsunNieuzywaneCennikiTask : ZadanieUsuwaniaSql<UsunNieuzywaneCennikiParams>
{
    protected override string Tabela => "cen_CennikSzablon";
    protected override string KolumnaKlucza => "cs_Id";

    protected override string SqlPelnegoWiersza =>
        "SELECT * FROM cen_CennikSzablon WHERE cs_Id = @id;";

    /// <summary>
    /// All three NOT EXISTS conditions must hold, so any single element, group or column keeps the
    /// template out of the results. Rows are sorted by name.
    /// </summary>
    protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, UsunNieuzywaneCennikiParams p) =>
        new(
            """
            SELECT  c.cs_Id        AS CsId,
                    c.cs_Nazwa     AS Nazwa,
                    c.cs_Tytul     AS Tytuł,
                    c.cs_CzyWzorzec AS Wzorzec,
                    (SELECT COUNT(*) FROM cen_CennikElement e WHERE e.ce_IdSzablon = c.cs_Id) AS Elementów,
                    (SELECT COUNT(*) FROM cen_CennikGrupa g   WHERE g.cgr_IdSzablon = c.cs_Id) AS Grup,
                    (SELECT COUNT(*) FROM cen_CennikKolumna k WHERE k.cko_IdSzablon = c.cs_Id) AS Kolumn
            FROM    cen_CennikSzablon c
            WHERE   NOT EXISTS (SELECT 1 FROM cen_CennikElement e WHERE e.ce_IdSzablon = c.cs_Id)
              AND   NOT EXISTS (SELECT 1 FROM cen_CennikGrupa g   WHERE g.cgr_IdSzablon = c.cs_Id)
              AND   NOT EXISTS (SELECT 1 FROM cen_CennikKolumna k WHERE k.cko_IdSzablon = c.cs_Id)
            ORDER BY c.cs_Nazwa;
            """,
            null,
            "CsId", ["Nazwa"]);

    protected override OcenaWiersza Ocen(System.Collections.Generic.IDictionary<string, object?> wiersz, UsunNieuzywaneCennikiParams p)
    {
        // A missing or null Wzorzec value counts as false. Convert.ToBoolean turns a bit value or
        // a non-zero number into true.
        bool wzorzec = wiersz.TryGetValue("Wzorzec", out var w) && w is not null && Convert.ToBoolean(w);
        // A row is excluded only when the parameter and the template flag are both true. Every
        // other combination is Czysty.
        return p.PomijajAktywne && wzorzec
            ? OcenaWiersza.Wykluczony("wzorzec cennika")
            : OcenaWiersza.Czysty();
    }
}
