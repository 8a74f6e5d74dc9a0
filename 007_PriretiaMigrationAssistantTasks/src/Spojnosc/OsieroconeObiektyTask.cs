/*
 * Finds pw_Dane rows of object types -12 and -14 whose referenced contractor or goods id no longer
 * exists, and passes them to the SQL delete base class keyed by pwd_Id. Usuwaj switches the task
 * between deleting and reporting. With it off, Ocen excludes every row, Akcja returns "raport" and
 * Komunikat explains that nothing can be approved. SqlPelnegoWiersza loads the complete row by id,
 * and the delete message relies on those full rows being restored on undo.
 */
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Spojnosc;

public sealed class OsieroconeObiektyParams : ITaskParameters
{
    /// <summary>
    /// The flag defaults to false, so the task only reports until the user turns it on.
    /// </summary>
    [Param("Usuń osierocone wpisy", Podpowiedz = "wyłączone: zadanie działa jako raport", Kolejnosc = 10)]
    public bool Usuwaj { get; set; }

    public ValidationResult Waliduj() => ValidationResult.Ok;
}

/// <summary>
/// Wpisy pw_Dane wskazujące na kontrahenta lub towar, które już nie istnieją
/// (typ -12 = kh_Id, -14 = tw_Id). Z włączonym parametrem zatwierdzone rekordy
/// są kasowane; bez niego zadanie działa jako raport.
/// </summary>
[MigrationTask(Id = "spojnosc.osierocone-obiekty", Nazwa = "Osierocone wpisy pól własnych", Kategoria = TaskCategory.Spojnosc,
    Resources = TaskResources.Sql | TaskResources.SqlWrite, Ryzyko = TaskRisk.Niskie, Odwracalne = true, Podstawowe = true,
    Wplyw = WplywNaMigracje.Wolumen)]
public sealed class OsieroconeObiektyTask : ZadanieUsuwaniaSql<OsieroconeObiektyParams>
{
    protected override string Tabela => "pw_Dane";
    protected override string KolumnaKlucza => "pwd_Id";

    protected override string SqlPelnegoWiersza =>
        "SELECT * FROM pw_Dane WHERE pwd_Id = @id;";

    protected override string Akcja(OsieroconeObiektyParams p) => p.Usuwaj ? "Usuń" : "raport";

    /// <summary>
    /// Only types -12 and -14 are checked, so rows of other object types are never returned. The
    /// LEFT JOIN to gt__Obiekt keeps a row even when its type has no name. Rows are sorted by type,
    /// then by object id.
    /// </summary>
    protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, OsieroconeObiektyParams p) =>
        new(
            """
            SELECT  d.pwd_Id            AS PwdId,
                    d.pwd_TypObiektu    AS [Typ obiektu],
                    o.gto_Nazwa         AS [Nazwa typu],
                    d.pwd_IdObiektu     AS [Id obiektu]
            FROM    pw_Dane d
            LEFT JOIN gt__Obiekt o ON o.gto_Id = d.pwd_TypObiektu
            WHERE  ( d.pwd_TypObiektu = -12
                     AND NOT EXISTS (SELECT 1 FROM kh__Kontrahent k WHERE k.kh_Id = d.pwd_IdObiektu) )
               OR  ( d.pwd_TypObiektu = -14
                     AND NOT EXISTS (SELECT 1 FROM tw__Towar t WHERE t.tw_Id = d.pwd_IdObiektu) )
            ORDER BY d.pwd_TypObiektu, d.pwd_IdObiektu;
            """,
            null,
            "PwdId", ["Nazwa typu"])
        {
            KolumnyTechniczne = ["Typ obiektu", "Id obiektu"],
        };

    protected override OcenaWiersza Ocen(System.Collections.Generic.IDictionary<string, object?> wiersz, OsieroconeObiektyParams p)
    {
        // In report mode every row is Wykluczony, so none can be approved and nothing is deleted.
        return p.Usuwaj ? OcenaWiersza.Czysty() : OcenaWiersza.Wykluczony("tryb raportu");
    }

    protected override string Komunikat(AnalysisResult wynik, OsieroconeObiektyParams p)
    {
        // The message follows the same flag as Ocen. It promises a full-row undo only when
        // deletion is enabled.
        return p.Usuwaj
            ? "Usunięcie jest odwracalne — undo odtwarza pełne wiersze pw_Dane."
            : "Tryb raportu: rekordów nie da się zatwierdzić. Włącz „Usuń osierocone wpisy”, jeśli chcesz je skasować.";
    }
}
