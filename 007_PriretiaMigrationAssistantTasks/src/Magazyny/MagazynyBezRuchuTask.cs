/*
 * Reports warehouses with no stock documents in a configurable period as removal candidates,
 * keeping apart those that still hold stock. Zapytanie derives a boundary date from the run's
 * reference date and, for each warehouse, counts its non-zero stock positions and its documents
 * from that date on, and finds its latest document date. Ocen turns each row into excluded, clean
 * or warning from those two counts, and Pokazac can hide rows that still hold stock. Miary adds up
 * the stock positions that would have to be zeroed first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Magazyny;

public sealed class MagazynyBezRuchuParams : ITaskParameters
{
    /// <summary>
    /// The window runs back from the reference date: 1 to 240 months, 12 by default.
    /// </summary>
    [Param("Brak ruchu od (miesięcy)", Min = 1, Max = 240, Kolejnosc = 10)]
    public int MiesiecyBezRuchu { get; set; } = 12;

    /// <summary>
    /// This only changes what Pokazac shows; Ocen still rates rows with stock as warnings.
    /// </summary>
    [Param("Pokaż tylko magazyny bez stanu",
        Podpowiedz = "magazyn ze stanem trzeba najpierw wyzerować",
        Kolejnosc = 20)]
    public bool TylkoBezStanu { get; set; }

    public ValidationResult Waliduj() => ValidationResult.Ok;
}

/// <summary>
/// Magazyny bez ruchu — kandydaci do usunięcia.
///
/// Magazyn da się usunąć tylko pusty. Dlatego raport pokazuje osobno te ze stanem:
/// najpierw zero, dopiero potem wykreślenie.
/// </summary>
[MigrationTask(Id = "magazyny.magazyny-bez-ruchu", Nazwa = "Magazyny bez ruchu", Kategoria = TaskCategory.Magazyny,
    Resources = TaskResources.Sql, Ryzyko = TaskRisk.BezZapisu, Odwracalne = false, Podstawowe = true,
    Wplyw = WplywNaMigracje.Wolumen)]
public sealed class MagazynyBezRuchuTask : ZadanieSqloweBase<MagazynyBezRuchuParams>
{
    protected override string Akcja(MagazynyBezRuchuParams p) => "raport";

    protected override IEnumerable<MiaraAnalizy> Miary(IReadOnlyList<Finding> findings,
        MagazynyBezRuchuParams p)
    {
        // Ile pozycji stanu trzeba wyzerować, żeby te magazyny dało się wykreślić.
        yield return MiaraAnalizy.SumaIlosci(findings, "Pozycji ze stanem",
            "POZYCJI ZE STANEM", null, Severity.Czysty);
    }

    // Limit w parametrze — nie hardcode. „Ruch” = dowolny dokument magazynowy.
    protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, MagazynyBezRuchuParams p)
    {
        // AddMonths moves back whole calendar months and clamps to the last day of a shorter
        // month. With the default of 12, the boundary is the same day one year earlier.
        var granica = ctx.Run.DataOdniesienia.AddMonths(-p.MiesiecyBezRuchu);

        // The document count uses >= @granica, so a document dated exactly on the boundary counts
        // as movement. The stock count treats a null stock as 0 and counts any non-zero stock,
        // negative included. MagId is the row key and Nazwa is its label.
        return new(
            """

            SELECT  m.mag_Id            AS MagId,
                    m.mag_Nazwa         AS Nazwa,
                    m.mag_Symbol        AS Symbol,
                    m.mag_Glowny        AS Główny,
                    m.mag_Status        AS Status,
                    (SELECT COUNT(*) FROM tw_Stan s
                      WHERE s.st_MagId = m.mag_Id AND ISNULL(s.st_Stan, 0) <> 0)      AS [Pozycji ze stanem],
                    (SELECT MAX(d.dok_DataWyst) FROM dok__Dokument d
                      WHERE d.dok_MagId = m.mag_Id)                                    AS [Ostatni dokument],
                    (SELECT COUNT(*) FROM dok__Dokument d
                      WHERE d.dok_MagId = m.mag_Id AND d.dok_DataWyst >= @granica)     AS [Dokumentów w okresie]
            FROM    sl_Magazyn m
            ORDER BY m.mag_Nazwa;
            """,
            new { granica }, "MagId", new[] { "Nazwa" });
    }

    // Ruch w okresie wyklucza magazyn; bez ruchu, ale ze stanem — ostrzeżenie.
    protected override OcenaWiersza Ocen(IDictionary<string, object?> wiersz, MagazynyBezRuchuParams p)
    {
        int dokumentow = Liczba(wiersz, "Dokumentów w okresie");
        int pozycjiZeStanem = Liczba(wiersz, "Pozycji ze stanem");

        // Movement settles the row first: a warehouse with documents in the period is excluded
        // whatever its stock.
        if (dokumentow > 0)
            return OcenaWiersza.Wykluczony($"{dokumentow} dok. w okresie");

        // The test is <= 0 rather than == 0, so a missing or null count (read as 0) also lands
        // here as empty.
        if (pozycjiZeStanem <= 0)
            return OcenaWiersza.Czysty("pusty i bez ruchu");

        // Stock without movement needs zeroing before removal, so the row is a warning left
        // unreviewed.
        return OcenaWiersza.Ostrzezenie($"{pozycjiZeStanem} poz. ze stanem", Przejrzane: false);
    }

    protected override bool Pokazac(IDictionary<string, object?> wiersz, OcenaWiersza ocena,
        MagazynyBezRuchuParams p)
    {
        if (!p.TylkoBezStanu) return true;
        // This tests the stock count directly, not the rating. A row that is excluded for movement
        // is still hidden when it has stock.
        return Liczba(wiersz, "Pozycji ze stanem") == 0;
    }

    /// <summary>
    /// Returns 0 for a missing column or a null value. Otherwise it converts with the invariant
    /// culture, so a text value such as "3" reads the same under any UI culture.
    /// </summary>
    private static int Liczba(IDictionary<string, object?> wiersz, string kolumna)
    {
        if (!wiersz.TryGetValue(kolumna, out var wartosc) || wartosc == null)
            return 0;
        return Convert.ToInt32(wartosc, CultureInfo.InvariantCulture);
    }
}
