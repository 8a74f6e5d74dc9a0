/*
 * Finds contractor and goods symbols containing characters outside letters (including Polish
 * ones), digits and ._/-, and rewrites them. Both card tables are returned through one UNION ALL
 * query, with a Kartoteka literal telling the rows apart. Ocen runs Wyczysc to preview the new
 * symbol and excludes rows that would become empty or unchanged. ExecuteAsync recomputes Wyczysc
 * from the same "Symbol przed" value and parameters, so the written symbol matches the preview. It
 * then issues one SqlKomendy.Aktualizuj per approved finding through WykonajPoKoleiAsync, choosing
 * the table and columns from Kartoteka.
 */
using System.Text;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Data.GtCommands;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Spojnosc;

public sealed class ZnakiWSymbolachParams : ITaskParameters
{
    /// <summary>
    /// Waliduj requires exactly one character here. Wyczysc also uses this string to collapse
    /// repeated characters and to trim the ends of the symbol.
    /// </summary>
    [Param("Znak zastępujący", Podpowiedz = "niedozwolone znaki zostaną nim podmienione", Kolejnosc = 10)]
    public string? ZnakZastepujacy { get; set; } = "-";

    /// <summary>
    /// When this is off, the space character is dropped rather than replaced. Other whitespace
    /// inside the symbol is always replaced.
    /// </summary>
    [Param("Zamień spacje na znak zastępujący", Kolejnosc = 20)]
    public bool ZamieniajSpacje { get; set; } = true;

    /// <summary>
    /// A null or empty value is rejected first. Any other value must have length 1.
    /// </summary>
    public ValidationResult Waliduj() =>
        string.IsNullOrEmpty(ZnakZastepujacy)
            ? ValidationResult.Blad("Podaj znak zastępujący.")
            : ZnakZastepujacy!.Length is 1 ? ValidationResult.Ok : ValidationResult.Blad("Znak zastępujący musi być pojedynczym znakiem.");
}

/// <summary>
/// Symbole kontrahentów i towarów zawierające znaki poza dozwoloną grupą
/// (litery, cyfry plus . / _ -). Niedozwolony znak zostaje podmieniony na
/// wskazany znak zastępujący, powtórzenia zastępnika są scalane, a zastępnik
/// znika z końców symbolu.
/// </summary>
[MigrationTask(Id = "spojnosc.znaki-w-symbolach", Nazwa = "Niedozwolone znaki w symbolach", Kategoria = TaskCategory.Spojnosc,
    Resources = TaskResources.Sql | TaskResources.SqlWrite, Ryzyko = TaskRisk.Niskie, Odwracalne = true, Podstawowe = true,
    Wplyw = WplywNaMigracje.Bloker)]
public sealed class ZnakiWSymbolachTask : ZadanieSqloweBase<ZnakiWSymbolachParams>
{
    /// <summary>
    /// These characters pass through Wyczysc unchanged, together with anything char.IsLetterOrDigit
    /// accepts.
    /// </summary>
    private const string DozwoloneDodatkowe = "._/-";

    protected override string Akcja(ZnakiWSymbolachParams p) => "Popraw symbol";

    /// <summary>
    /// The LIKE pattern with Polish_CI_AS flags any symbol that has at least one character outside
    /// the listed set. ORDER BY sorts the combined result. Contractor names come from address rows
    /// of type 1.
    /// </summary>
    protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, ZnakiWSymbolachParams p) =>
        new(
            """
            SELECT  k.kh_Id      AS Id,
                    'Kontrahent' AS Kartoteka,
                    k.kh_Symbol  AS [Symbol przed],
                    a.adr_Nazwa  AS Nazwa
            FROM    kh__Kontrahent k
            LEFT JOIN adr__Ewid a ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1
            WHERE   k.kh_Symbol LIKE '%[^a-zA-Z0-9ĄĆĘŁŃÓŚŹŻąćęłńóśźż._/-]%' COLLATE Polish_CI_AS
            UNION ALL
            SELECT  t.tw_Id      AS Id,
                    'Towar'      AS Kartoteka,
                    t.tw_Symbol  AS [Symbol przed],
                    t.tw_Nazwa   AS Nazwa
            FROM    tw__Towar t
            WHERE   t.tw_Symbol LIKE '%[^a-zA-Z0-9ĄĆĘŁŃÓŚŹŻąćęłńóśźż._/-]%' COLLATE Polish_CI_AS
            ORDER BY Kartoteka, [Symbol przed];
            """,
            null,
            "Id", ["Kartoteka", "Symbol przed"]);

    protected override OcenaWiersza Ocen(System.Collections.Generic.IDictionary<string, object?> wiersz, ZnakiWSymbolachParams p)
    {
        string przed = Tekst(wiersz, "Symbol przed");
        string po = Wyczysc(przed, p);
        // Example with '-' as the replacement: "##" becomes "--", then "-", then "" after
        // trimming, so the row is excluded.
        if (string.IsNullOrWhiteSpace(po))
        {
            return OcenaWiersza.Wykluczony("symbol zostałby pusty");
        }
        // An unchanged result is excluded so that no update which changes nothing can be approved.
        // The comparison is ordinal, so a change of case alone would count as a change.
        return string.Equals(przed, po, StringComparison.Ordinal)
            ? OcenaWiersza.Wykluczony("nic do poprawy")
            : OcenaWiersza.Czysty($"→ {po}");
    }

    protected override Task<ExecutionResult> ExecuteAsync(
        ITaskContext ctx,
        ZnakiWSymbolachParams p,
        IReadOnlyList<Finding> zatwierdzone,
        CancellationToken ct)
    {
        return WykonajPoKoleiAsync(ctx, zatwierdzone, async (f, token) =>
        {
            string kartoteka = f.Wartosc<string>("Kartoteka")!;
            string przed = f.Wartosc<string>("Symbol przed")!;
            string po = Wyczysc(przed, p);
            // Only "Towar" (case ignored) targets tw__Towar. Any other Kartoteka value updates
            // kh__Kontrahent.
            bool towar = string.Equals(kartoteka, "Towar", StringComparison.OrdinalIgnoreCase);
            var sql = SqlKomendy.Aktualizuj(
                towar ? "tw__Towar" : "kh__Kontrahent",
                towar ? "tw_Id" : "kh_Id",
                f.KluczInt,
                towar ? "tw_Symbol" : "kh_Symbol",
                po,
                przed,
                f.Etykieta);
            await ctx.Sql.ExecuteAsync(sql, token).ConfigureAwait(false);
            return $"{przed} → {po}";
        }, ct);
    }

    /// <summary>
    /// Trace with '-' and spaces on: " a # b " trims to "a # b". The loop gives "a---b", the
    /// collapse gives "a-b", and the final trim leaves "a-b".
    /// </summary>
    private static string Wyczysc(string symbol, ZnakiWSymbolachParams p)
    {
        // A null or empty symbol is returned as is, and Ocen then excludes it as empty.
        if (string.IsNullOrEmpty(symbol))
        {
            return symbol;
        }
        // This falls back to '-' even though Waliduj already rejects an empty value.
        string zastepca = string.IsNullOrEmpty(p.ZnakZastepujacy) ? "-" : p.ZnakZastepujacy!;

        var wyczyszczony = new StringBuilder(symbol.Length);
        // Trim runs before the loop so leading and trailing whitespace never turns into
        // replacement characters.
        foreach (char znak in symbol.Trim())
        {
            if (char.IsLetterOrDigit(znak) || DozwoloneDodatkowe.IndexOf(znak) >= 0)
            {
                wyczyszczony.Append(znak);
            }
            else if (znak == ' ')
            {
                if (p.ZamieniajSpacje)
                {
                    wyczyszczony.Append(zastepca);
                }
            }
            else
            {
                wyczyszczony.Append(zastepca);
            }
        }

        string podwójny = zastepca + zastepca;
        string wynik = wyczyszczony.ToString();
        // A loop is needed because a single Replace does not rescan its own output: "a---b"
        // becomes "a--b" after one pass and "a-b" after the second. Runs of the replacement
        // character that were already in the original symbol are collapsed as well.
        while (wynik.Contains(podwójny))
        {
            wynik = wynik.Replace(podwójny, zastepca);
        }
        // Removes the replacement character from both ends, so "#AB#" becomes "-AB-" and then
        // "AB". If the replacement character is one of the allowed ones, for example '.', dots
        // already at the ends are removed too.
        return wynik.Trim([.. zastepca.ToCharArray()]);
    }

    /// <summary>
    /// Returns an empty string for a missing or null column.
    /// </summary>
    private static string Tekst(System.Collections.Generic.IDictionary<string, object?> wiersz, string kolumna) =>
        wiersz.TryGetValue(kolumna, out var v) && v is not null ? v.ToString()! : string.Empty;
}
