/*
 * Lists financial records whose currency is not PLN and whose exchange rate is missing, zero or
 * negative, newest first. The query has no type filter, so Rodzaj falls back to a generic label
 * for other types. Ocen parses the comma-separated skip list on every row: rows in a listed
 * currency are excluded, and every other row becomes a warning marked as reviewed. SqlLicznika
 * counts only types 39 and 40.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Rozrachunki;

public sealed class WalutoweBezKursuParams : ITaskParameters
{
    /// <summary>
    /// Entries are split on commas, trimmed, and dropped when empty, then matched
    /// case-insensitively. For example, "EUR,,usd " yields EUR and usd.
    /// </summary>
    [Param("Waluty do pominięcia", Podpowiedz = "lista kodów po przecinku, np. EUR, USD",
        Kolejnosc = 10)]
    public string PomijaneWaluty { get; set; } = string.Empty;

    public ValidationResult Waliduj() => ValidationResult.Ok;
}

/// <summary>
/// Należności i zobowiązania walutowe bez kursu.
///
/// Zadanie analizowe: niczego w bazie nie zmienia, pokazuje tylko, gdzie
/// brakuje kursu albo kurs jest niedodatni.
/// </summary>
[MigrationTask(Id = "rozrachunki.walutowe-bez-kursu", Nazwa = "Rozrachunki walutowe bez kursu", Kategoria = TaskCategory.Rozrachunki,
    Resources = TaskResources.Sql, Ryzyko = TaskRisk.BezZapisu, Odwracalne = false, Podstawowe = true,
    Wplyw = WplywNaMigracje.Bloker)]
public sealed class WalutoweBezKursuTask : ZadanieSqloweBase<WalutoweBezKursuParams>
{
    protected override string Akcja(WalutoweBezKursuParams p) => "raport";

    /// <summary>
    /// A null currency counts as PLN and is left out, while a null rate counts as 0 and is
    /// included.
    /// </summary>
    protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, WalutoweBezKursuParams p) => new(
        """

        SELECT  f.nzf_Id                AS FinId,
                f.nzf_Typ               AS Typ,
                CASE f.nzf_Typ
                     WHEN 39 THEN 'należność'
                     WHEN 40 THEN 'zobowiązanie'
                     WHEN 41 THEN 'spłata należności'
                     WHEN 42 THEN 'spłata zobowiązania'
                     WHEN 17 THEN 'spłata należności'
                     WHEN 18 THEN 'spłata zobowiązania'
                     WHEN 19 THEN 'spłata należności'
                     WHEN 20 THEN 'spłata zobowiązania'
                     ELSE         'inny dokument finansowy'
                END                     AS Rodzaj,
                f.nzf_NumerPelny        AS Numer,
                f.nzf_Data              AS Data,
                k.kh_Symbol             AS [Symbol kontrahenta],
                f.nzf_IdWaluty          AS Waluta,
                f.nzf_Kurs              AS Kurs,
                f.nzf_RodzajKursu       AS [Rodzaj kursu],
                f.nzf_WartoscWaluta     AS [Kwota w walucie]
        FROM    nz__Finanse f
        LEFT JOIN kh__Kontrahent k ON k.kh_Id = f.nzf_IdObiektu AND f.nzf_TypObiektu = 1
        WHERE   ISNULL(f.nzf_IdWaluty, 'PLN') <> 'PLN'
          AND   ISNULL(f.nzf_Kurs, 0) <= 0
        ORDER BY f.nzf_Data DESC;
        """,
        null, "FinId", new[] { "Numer", "Symbol kontrahenta" })
    {
        SqlLicznika = "SELECT COUNT(*) FROM nz__Finanse WHERE nzf_Typ IN (39, 40);",
        KolumnyTechniczne = new[] { "Typ" },
    };

    // To jest raport: nie oznacza niczego do naprawy. Waluty z listy pominiętych są wykluczane,
    // pozostałe zostają ostrzeżeniem — decyzję podejmuje obsługa.
    protected override OcenaWiersza Ocen(IDictionary<string, object?> wiersz, WalutoweBezKursuParams p)
    {
        // A null currency becomes an empty string, which never matches because empty list entries
        // are dropped.
        var waluta = Tekst(wiersz, "Waluta");
        var pomijane = Pomijane(p);

        // Every row that is not skipped is a warning; there is no clean outcome in this task.
        return pomijane.Contains(waluta, StringComparer.OrdinalIgnoreCase)
            ? OcenaWiersza.Wykluczony("waluta pominięta")
            : OcenaWiersza.Ostrzezenie($"brak kursu {waluta}", Przejrzane: true);
    }

    /// <summary>
    /// Returns an empty array for a blank setting, so Contains in Ocen simply finds nothing.
    /// </summary>
    private static IEnumerable<string> Pomijane(WalutoweBezKursuParams p)
    {
        if (string.IsNullOrWhiteSpace(p.PomijaneWaluty))
            return Array.Empty<string>();

        return p.PomijaneWaluty.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0)
            .ToArray();
    }

    /// <summary>
    /// Returns the trimmed text, or an empty string for a missing column or a null value.
    /// </summary>
    private static string Tekst(IDictionary<string, object?> wiersz, string kolumna)
    {
        if (!wiersz.TryGetValue(kolumna, out var wartosc) || wartosc == null)
            return string.Empty;
        return wartosc.ToString()!.Trim();
    }
}
