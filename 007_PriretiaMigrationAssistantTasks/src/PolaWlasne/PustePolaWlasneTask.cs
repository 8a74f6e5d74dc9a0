/*
 * Reports, for each of the eight contractor custom fields, its label from kh_ParametrG and how
 * many contractors have a non-empty value in it. The query builds one row per field number with
 * UNION ALL. Each branch reads every row of kh_ParametrG, so the rows per number follow that
 * table's row count. Ocen marks a field clean when it has neither label nor data, and warns when
 * it has a label but no more fills than ProgUzycia. Komunikat turns the warning count into a
 * single summary message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.PolaWlasne;

public sealed class PustePolaWlasneParams : ITaskParameters
{
    /// <summary>
    /// Defaults to 0, range 0 to 10000. Ocen compares with &lt;=, so at 0 only labelled fields with
    /// no fills at all warn; at 5, a field with 5 fills warns and one with 6 does not.
    /// </summary>
    [Param("Próg „pole praktycznie nieużywane”",
        Podpowiedz = "liczba wypełnień, poniżej której pole uznajemy za śmieć",
        Min = 0, Max = 10000, Kolejnosc = 10)]
    public int ProgUzycia { get; set; }

    public ValidationResult Waliduj() => ValidationResult.Ok;
}

/// <summary>
/// Puste i nieużywane pola własne kontrahenta (kh_Pole1..8).
///
/// Zadanie analizowe: w nexo decyduje się, co z tego trafia do ewidencji.
/// Pola, które mają nazwę, ale nikt ich nie wypełnia, nie potrzebują
/// odpowiedników.
/// </summary>
[MigrationTask(Id = "polawlasne.puste-pola-wlasne", Nazwa = "Puste pola własne kontrahentów", Kategoria = TaskCategory.PolaWlasne,
    Resources = TaskResources.Sql, Ryzyko = TaskRisk.BezZapisu, Odwracalne = false, Podstawowe = false,
    Wplyw = WplywNaMigracje.Higiena)]
public sealed class PustePolaWlasneTask : ZadanieSqloweBase<PustePolaWlasneParams>
{
    protected override string Akcja(PustePolaWlasneParams p) => "raport";

    /// <summary>
    /// ISNULL(...,'') &lt;&gt; '' counts contractors whose field is neither null nor empty. Numer
    /// (1 to 8) is the key and Etykieta the label.
    /// </summary>
    protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, PustePolaWlasneParams p) =>
        new(
            """

            SELECT  1 AS Numer, p.khp_Nazwa1 AS Etykieta, (SELECT COUNT(*) FROM kh__Kontrahent k WHERE ISNULL(k.kh_Pole1, '') <> '') AS Wypełnionych FROM kh_ParametrG p
            UNION ALL SELECT 2, p.khp_Nazwa2, (SELECT COUNT(*) FROM kh__Kontrahent k WHERE ISNULL(k.kh_Pole2, '') <> '') FROM kh_ParametrG p
            UNION ALL SELECT 3, p.khp_Nazwa3, (SELECT COUNT(*) FROM kh__Kontrahent k WHERE ISNULL(k.kh_Pole3, '') <> '') FROM kh_ParametrG p
            UNION ALL SELECT 4, p.khp_Nazwa4, (SELECT COUNT(*) FROM kh__Kontrahent k WHERE ISNULL(k.kh_Pole4, '') <> '') FROM kh_ParametrG p
            UNION ALL SELECT 5, p.khp_Nazwa5, (SELECT COUNT(*) FROM kh__Kontrahent k WHERE ISNULL(k.kh_Pole5, '') <> '') FROM kh_ParametrG p
            UNION ALL SELECT 6, p.khp_Nazwa6, (SELECT COUNT(*) FROM kh__Kontrahent k WHERE ISNULL(k.kh_Pole6, '') <> '') FROM kh_ParametrG p
            UNION ALL SELECT 7, p.khp_Nazwa7, (SELECT COUNT(*) FROM kh__Kontrahent k WHERE ISNULL(k.kh_Pole7, '') <> '') FROM kh_ParametrG p
            UNION ALL SELECT 8, p.khp_Nazwa8, (SELECT COUNT(*) FROM kh__Kontrahent k WHERE ISNULL(k.kh_Pole8, '') <> '') FROM kh_ParametrG p
            ORDER BY Numer;
            """,
            null, "Numer", new[] { "Etykieta" });

    // Pole z etykietą, ale (prawie) bez danych — to trzeba zobaczyć, bo nie ma po co
    // zakładać dla niego cechy.
    protected override OcenaWiersza Ocen(IDictionary<string, object?> wiersz, PustePolaWlasneParams p)
    {
        // A missing or null label comes back as an empty string, which the blank checks below
        // treat like a whitespace-only label.
        var etykieta = Tekst(wiersz, "Etykieta");
        int uzytych = Liczba(wiersz, "Wypełnionych");

        // Data without a label fails both tests here and ends in the last branch. For example, no
        // label and 3 fills gives "3 kart".
        if (string.IsNullOrWhiteSpace(etykieta) && uzytych == 0)
            return OcenaWiersza.Czysty("pole nieużywane");

        // A label with few fills is the case this task exists to show, so it is a warning marked
        // as reviewed.
        if (!string.IsNullOrWhiteSpace(etykieta) && uzytych <= p.ProgUzycia)
            return OcenaWiersza.Ostrzezenie("etykieta bez danych", Przejrzane: true);

        return OcenaWiersza.Czysty($"{uzytych} kart");
    }

    /// <summary>
    /// Returns no message when there are no warnings. Otherwise the warning count leads the text;
    /// for example, 2 warnings gives "2 pól ma nazwę…".
    /// </summary>
    protected override string? Komunikat(AnalysisResult wynik, PustePolaWlasneParams p) =>
        wynik.ZOstrzezeniem == 0
            ? null
            : $"{wynik.ZOstrzezeniem} pól ma nazwę, ale nie ma danych — nie ma po co zakładać " +
              "dla nich cech w nexo.";

    /// <summary>
    /// Unlike the other readers, this one does not trim; the IsNullOrWhiteSpace checks in Ocen make
    /// that unnecessary there.
    /// </summary>
    private static string Tekst(IDictionary<string, object?> wiersz, string kolumna)
    {
        if (!wiersz.TryGetValue(kolumna, out var wartosc) || wartosc == null)
            return string.Empty;
        return wartosc.ToString()!;
    }

    /// <summary>
    /// Missing column or null value gives 0; otherwise invariant-culture integer conversion.
    /// </summary>
    private static int Liczba(IDictionary<string, object?> wiersz, string kolumna)
    {
        if (!wiersz.TryGetValue(kolumna, out var wartosc) || wartosc == null)
            return 0;
        return Convert.ToInt32(wartosc, CultureInfo.InvariantCulture);
    }
}
