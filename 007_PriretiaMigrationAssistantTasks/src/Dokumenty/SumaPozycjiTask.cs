/*
 * Reports documents whose gross header value differs from the summed gross value of their lines by
 * more than a configurable tolerance, without changing any amounts. The parameters class holds the
 * tolerance, which is bound into the query as @tolerancja, and a warning threshold that Ocen
 * compares against each row's difference. Waliduj keeps that threshold at or above the tolerance.
 * Miary totals the difference column over the findings, and Komunikat adds a closing note only
 * when the result is not empty.
 */
using System.Collections.Generic;
using System.Globalization;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Dokumenty;

public sealed class SumaPozycjiParams : ITaskParameters
{
    [Param("Tolerancja różnicy", Podpowiedz = "różnice do tej kwoty to zaokrąglenia, nie błędy",
           Min = 0, Max = 1000, Kolejnosc = 10)]
    public decimal Tolerancja { get; set; } = 0.01m;

    [Param("Próg poważnej różnicy", Podpowiedz = "powyżej tej kwoty rekord dostaje ostrzeżenie",
           Min = 0, Max = 100000, Kolejnosc = 20)]
    public decimal ProgOstrzezenia { get; set; } = 1.00m;

    /// <summary>
    /// Equal values pass. A threshold below the tolerance is rejected, because every row the query
    /// returns already exceeds the tolerance.
    /// </summary>
    public ValidationResult Waliduj() => ProgOstrzezenia >= Tolerancja
        ? ValidationResult.Ok
        : ValidationResult.Blad("Próg ostrzeżenia nie może być mniejszy od tolerancji.");
}

/// <summary>
/// Suma pozycji dokumentu a suma nagłówka.
///
/// Suma kwot pozycji ma się zgadzać z wartością nagłówka.
/// </summary>
[MigrationTask(Id = "dokumenty.suma-pozycji", Nazwa = "Suma pozycji a wartość dokumentu", Kategoria = TaskCategory.Dokumenty,
    Resources = TaskResources.Sql, Ryzyko = TaskRisk.BezZapisu, Odwracalne = false, Podstawowe = false,
    Wplyw = WplywNaMigracje.Higiena)]
public sealed class SumaPozycjiTask : ZadanieSqloweBase<SumaPozycjiParams>
{
    protected override string Akcja(SumaPozycjiParams p) => "raport";

    protected override IEnumerable<MiaraAnalizy> Miary(
        IReadOnlyList<Finding> findings, SumaPozycjiParams p)
    {
        yield return MiaraAnalizy.SumaKwot(findings, "Różnica", "ŁĄCZNA RÓŻNICA",
                                           waluta: "zł", waga: Severity.Ostrzezenie);
    }

    /// <summary>
    /// Lines with no document id are left out, and null line values count as zero. The inner join
    /// drops documents that have no lines, so those are never reported. A null header value is
    /// compared as zero. The filter is strict, so a difference exactly equal to the tolerance is
    /// skipped, and rows come largest difference first.
    /// </summary>
    protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, SumaPozycjiParams p) => new(
        // Nagłówek: dok__Dokument. Pozycje: dok_Pozycja — wartość pozycji to ob_WartBrutto.
        """

            ;WITH sumy AS (
                SELECT  p.ob_DokHanId               AS DokId,
                        SUM(ISNULL(p.ob_WartBrutto, 0)) AS SumaPozycji,
                        COUNT(*)                    AS Pozycji
                FROM    dok_Pozycja p
                WHERE   p.ob_DokHanId IS NOT NULL
                GROUP BY p.ob_DokHanId
            )
            SELECT  d.dok_Id            AS DokId,
                    d.dok_Typ           AS Typ,
                    d.dok_NrPelnyOryg   AS Numer,
                    d.dok_DataWyst      AS [Data wystawienia],
                    d.dok_WartBrutto    AS [Brutto nagłówka],
                    s.SumaPozycji       AS [Suma pozycji],
                    ABS(ISNULL(d.dok_WartBrutto, 0) - ISNULL(s.SumaPozycji, 0)) AS Różnica,
                    s.Pozycji           AS Pozycji
            FROM    dok__Dokument d
            JOIN    sumy s ON s.DokId = d.dok_Id
            WHERE   d.dok_Status = 1
              AND   ABS(ISNULL(d.dok_WartBrutto, 0) - ISNULL(s.SumaPozycji, 0)) > @tolerancja
            ORDER BY Różnica DESC;
            """,
        new { tolerancja = p.Tolerancja },
        "DokId",
        ["Numer"])
    {
        // Counts every document regardless of status or lines, unlike the filtered main query.
        SqlLicznika = "SELECT COUNT(*) FROM dok__Dokument;",
        KolumnyTechniczne = ["Typ"],
    };

    protected override OcenaWiersza Ocen(IDictionary<string, object> wiersz, SumaPozycjiParams p)
    {
        var roznica = Kwota(wiersz, "Różnica");
        // Strict comparison: with the default threshold 1.00, a difference of 0.99 is marked as
        // rounding, while exactly 1.00 becomes a warning.
        return roznica < p.ProgOstrzezenia
            ? OcenaWiersza.Czysty("zaokrąglenie")
            : OcenaWiersza.Ostrzezenie(
                $"różnica {roznica.ToString("0.00", CultureInfo.CurrentCulture)}",
                Przejrzane: true);
    }

    protected override string? Komunikat(AnalysisResult wynik, SumaPozycjiParams p) =>
        wynik.Pusty ? null
        : $"Różnice powyżej {p.ProgOstrzezenia.ToString("0.00", CultureInfo.CurrentCulture)} są " +
          "oznaczone ostrzeżeniem. To raport — zadanie nie zmienia kwot na dokumentach.";

    /// <summary>
    /// A missing or null column yields 0. Values are converted with the invariant culture, unlike
    /// the current-culture formatting used in messages.
    /// </summary>
    private static decimal Kwota(IDictionary<string, object> wiersz, string kolumna) =>
        wiersz.TryGetValue(kolumna, out var w) && w is not null
            ? System.Convert.ToDecimal(w, CultureInfo.InvariantCulture) : 0m;
}
