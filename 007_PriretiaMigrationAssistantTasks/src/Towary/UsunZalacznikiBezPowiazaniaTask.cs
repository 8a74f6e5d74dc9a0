/*
 * Finds tw_Dokument attachment rows whose tdk_IdTowaru matches no tw__Towar row and passes them to
 * the SQL delete base class keyed by tdk_Id. The query measures each attachment's content with
 * DATALENGTH. Ocen converts that size to megabytes and excludes rows above the threshold, and
 * SqlPelnegoWiersza loads the whole row by id.
 */
using System.Globalization;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Towary;

public sealed class UsunZalacznikiBezPowiazaniaParams : ITaskParameters
{
    /// <summary>
    /// A value of 0 turns the size limit off, because Ocen applies it only when it is above zero.
    /// Waliduj itself accepts any value.
    /// </summary>
    [Param("Pomiń załączniki większe niż (MB)", Podpowiedz = "duży plik może być wart ręcznego sprawdzenia", Min = 0, Max = 1024, Kolejnosc = 10)]
    public int PomijajWiekszeNizMb { get; set; } = 10;

    public ValidationResult Waliduj() => ValidationResult.Ok;
}

/// <summary>
/// Załączniki przypięte do nieistniejących towarów. Załączniki większe niż
/// wskazany próg (w MB) są pomijane.
/// </summary>
[MigrationTask(Id = "towary.usun-zalaczniki-bez-powiazania", Nazwa = "Załączniki bez towaru", Kategoria = TaskCategory.Towary,
    Resources = TaskResources.Sql | TaskResources.SqlWrite, Ryzyko = TaskRisk.Niskie, Odwracalne = true, Podstawowe = true,
    Wplyw = WplywNaMigracje.Wolumen)]
public sealed class UsunZalacznikiBezPowiazaniaTask : ZadanieUsuwaniaSql<UsunZalacznikiBezPowiazaniaParams>
{
    protected override string Tabela => "tw_Dokument";
    protected override string KolumnaKlucza => "tdk_Id";

    protected override string SqlPelnegoWiersza =>
        "SELECT * FROM tw_Dokument WHERE tdk_Id = @id;";

    /// <summary>
    /// A NULL tdk_IdTowaru matches no goods, so such a row is returned. A NULL tdk_Tresc gives a
    /// NULL size, which Rozmiar reads as 0.
    /// </summary>
    protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, UsunZalacznikiBezPowiazaniaParams p) =>
        new(
            """
            SELECT  b.tdk_Id        AS TdkId,
                    b.tdk_IdTowaru  AS [Id towaru],
                    b.tdk_Nazwa     AS Nazwa,
                    b.tdk_Typ       AS Typ,
                    b.tdk_Opis      AS Opis,
                    DATALENGTH(b.tdk_Tresc) AS Rozmiar
            FROM    tw_Dokument b
            WHERE   NOT EXISTS (SELECT 1 FROM tw__Towar t WHERE t.tw_Id = b.tdk_IdTowaru)
            ORDER BY b.tdk_Id;
            """,
            null,
            "TdkId", ["Nazwa"])
        {
            KolumnyTechniczne = ["Id towaru", "Typ"],
        };

    protected override OcenaWiersza Ocen(System.Collections.Generic.IDictionary<string, object?> wiersz, UsunZalacznikiBezPowiazaniaParams p)
    {
        // Bytes are divided by 1024 twice. Example: 15,728,640 bytes gives 15.0, which exceeds a
        // limit of 10, so the row is excluded with the reason "15.0" MB written with the current
        // culture's decimal separator.
        double rozmiar = Rozmiar(wiersz) / 1024d / 1024d;
        // The comparison is strict, so an attachment of exactly 10.0 MB against a limit of 10
        // stays approvable.
        if (p.PomijajWiekszeNizMb > 0 && rozmiar > p.PomijajWiekszeNizMb)
        {
            return OcenaWiersza.Wykluczony($"{rozmiar.ToString("0.0", CultureInfo.CurrentCulture)} MB");
        }
        return OcenaWiersza.Czysty();
    }

    /// <summary>
    /// A missing or null size counts as 0, so such rows are never excluded by size.
    /// </summary>
    private static double Rozmiar(System.Collections.Generic.IDictionary<string, object?> wiersz) =>
        wiersz.TryGetValue("Rozmiar", out var v) && v is not null
            ? Convert.ToDouble(v, CultureInfo.InvariantCulture)
            : 0;
}
