/*
 * Finds receivables and payables (types 39 and 40) whose remaining amount is non-zero and no
 * larger than a threshold, skipping status 2, and closes that remainder through a Sfera
 * repository. In analysis, Ocen excludes rows by the type switches in the parameters and by a
 * currency other than PLN, and labels the rest with the remaining amount. Miary sums those amounts
 * and counts distinct contractors. ExecuteAsync hands the approved findings and a per-finding
 * delegate to WykonajPoKoleiAsync. For each finding, the delegate reads the amount and type, calls
 * ZamknijResztaAsync and appends a note to the undo log when one exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Sfera.Repositories;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Rozrachunki;

/// <summary>
/// Domyka rozrachunki, na których została drobna reszta nie wyższa niż próg.
///
/// Zadanie dotyczy właśnie tej drobnej wartości — nie wyrówna salda, które
/// różni się o tysiące.
/// </summary>
[MigrationTask(Id = "rozrachunki.rozlicz-grosze", Nazwa = "Groszowe reszty rozrachunków", Kategoria = TaskCategory.Rozrachunki,
    Resources = TaskResources.Sql | TaskResources.Sfera, Ryzyko = TaskRisk.Srednie, Odwracalne = false, Podstawowe = true,
    Wplyw = WplywNaMigracje.Wolumen)]
public sealed class RozliczGroszeTask : ZadanieSqloweBase<RozliczGroszeParams>
{
    /// <summary>
    /// The code the query gives a receivable. Ocen and the executor treat every other type as a
    /// payable, and the query lets through only 39 and 40.
    /// </summary>
    private const int TypNaleznosc = 39;

    private readonly IRozrachunkiSfera _sfera;

    public RozliczGroszeTask(IRozrachunkiSfera sfera)
    {
        // The repository is required; construction fails at once on null rather than at the first
        // execution.
        _sfera = sfera ?? throw new ArgumentNullException(nameof(sfera));
    }

    protected override string Akcja(RozliczGroszeParams p) => "Domknij resztę";

    protected override IEnumerable<MiaraAnalizy> Miary(IReadOnlyList<Finding> findings,
        RozliczGroszeParams p)
    {
        // The total adds up Pozostało across the findings and is labelled in złoty.
        yield return MiaraAnalizy.SumaKwot(findings, "Pozostało", "ŁĄCZNIE DO ODPISANIA",
            "zł", Severity.Czysty);
        yield return MiaraAnalizy.LiczbaRoznych(findings, "Symbol kontrahenta", "KONTRAHENTÓW",
            Severity.Czysty);
    }

    // Tylko zobowiązania i należności, bez nieściągalnych — u nich kwota zostaje celowo.
    protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, RozliczGroszeParams p) => new(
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
                f.nzf_TerminPlatnosci   AS [Termin płatności],
                k.kh_Symbol             AS [Symbol kontrahenta],
                a.adr_Nazwa             AS [Nazwa kontrahenta],
                f.nzf_WartoscPierwotna  AS Kwota,
                f.nzf_Wartosc           AS Pozostało,
                f.nzf_IdWaluty          AS Waluta
        FROM    nz__Finanse f
        LEFT JOIN kh__Kontrahent k ON k.kh_Id = f.nzf_IdObiektu AND f.nzf_TypObiektu = 1
        LEFT JOIN adr__Ewid a      ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1
        WHERE   f.nzf_Typ IN (39, 40)
          AND   ISNULL(f.nzf_Status, 1) <> 2   -- 2 = nieściągalny
          AND   ABS(ISNULL(f.nzf_Wartosc, 0)) > 0
          AND   ABS(ISNULL(f.nzf_Wartosc, 0)) <= @prog
        ORDER BY k.kh_Symbol, f.nzf_Data;
        """,
        new { prog = p.Prog }, "FinId", new[] { "Numer", "Symbol kontrahenta" })
    {
        // The main query's @prog comes from p.Prog and compares the absolute remainder. With 0.05,
        // remainders of 0.03 or -0.03 qualify, while 0.06 and 0 do not. The counter, by contrast,
        // counts every type 39 or 40 row without the status or amount filters.
        SqlLicznika = "SELECT COUNT(*) FROM nz__Finanse WHERE nzf_Typ IN (39, 40);",
        KolumnyTechniczne = new[] { "Typ" },
    };

    // Rozrachunki walutowe są wykluczane — domykamy tylko reszty w złotówkach.
    protected override OcenaWiersza Ocen(IDictionary<string, object?> wiersz, RozliczGroszeParams p)
    {
        // A missing Typ reads as 0 and therefore takes the payable path.
        int typ = Liczba(wiersz, "Typ");

        // The type switch is tested before the currency, so a foreign-currency receivable with
        // receivables switched off is excluded for its type.
        if (typ == TypNaleznosc && !p.Naleznosci)
            return OcenaWiersza.Wykluczony("należności pominięte");
        if (typ != TypNaleznosc && !p.Zobowiazania)
            return OcenaWiersza.Wykluczony("zobowiązania pominięte");

        // The value is trimmed and compared case-insensitively. An empty or null currency counts
        // as PLN, and "EUR" gives the exclusion "waluta EUR".
        var waluta = Tekst(wiersz, "Waluta");
        if (!string.IsNullOrEmpty(waluta) &&
            !string.Equals(waluta, "PLN", StringComparison.OrdinalIgnoreCase))
            return OcenaWiersza.Wykluczony($"waluta {waluta}");

        // The label uses two decimals in the current culture; for example, 0.03 shows as "0,03"
        // under a Polish culture.
        return OcenaWiersza.Czysty(
            Kwota(wiersz, "Pozostało").ToString("0.00", CultureInfo.CurrentCulture));
    }

    /// <summary>
    /// The irreversibility notice appears whenever the analysis found anything.
    /// </summary>
    protected override string? Komunikat(AnalysisResult wynik, RozliczGroszeParams p) =>
        wynik.Pusty
            ? null
            : "Zadanie wystawia dokumenty spłaty — jest nieodwracalne skryptem SQL. " +
              "Skasowanie takiego dokumentu wymaga ręcznej operacji w GT, dlatego dziennik " +
              "zapisuje numer każdej spłaty.";

    // Rozliczenia idą przez serwis Sfery; rozrachunek bez reszty jest odrzucany przed wywołaniem.
    protected override Task<ExecutionResult> ExecuteAsync(ITaskContext ctx, RozliczGroszeParams p,
        IReadOnlyList<Finding> zatwierdzone, CancellationToken ct) => WykonajPoKoleiAsync(
        ctx, zatwierdzone,
        async (f, token) =>
        {
            // Both values come from the finding as captured at analysis; nothing is re-read from
            // the database here.
            decimal pozostalo = f.Wartosc<decimal>("Pozostało");
            var rodzaj = f.Wartosc<int>("Typ") == TypNaleznosc
                ? RodzajRozrachunku.Naleznosc
                : RodzajRozrachunku.Zobowiazanie;

            // Any remainder of zero or less stops this finding with an exception before the
            // repository is called.
            if (pozostalo <= 0m)
                throw new InvalidOperationException(
                    "Rozrachunek nie ma już reszty do domknięcia — stan zmienił się po analizie.");

            // The finding's integer key is the FinId from the query, and the full remainder is
            // passed as the closing amount.
            var wynik = await _sfera.ZamknijResztaAsync(
                ctx.Sfera, f.KluczInt, pozostalo, rodzaj, token).ConfigureAwait(false);

            // With no undo log, nothing is recorded. The amount is written in the invariant
            // culture so the log reads the same under any UI culture, while the returned text uses
            // the current culture.
            ctx.Undo?.DopiszKomentarz(
                $"Sfera: fin_Id={f.KluczInt} {f.Etykieta} · {wynik} · " +
                $"domknięto kwotą {pozostalo.ToString("0.00", CultureInfo.InvariantCulture)} " +
                $"(spłatę trzeba usunąć ręcznie w GT)");

            return $"domknięte kwotą {pozostalo.ToString("0.00", CultureInfo.CurrentCulture)}";
        }, ct, null);

    /// <summary>
    /// Missing column or null value gives 0; otherwise invariant-culture decimal conversion.
    /// </summary>
    private static decimal Kwota(IDictionary<string, object?> wiersz, string kolumna)
    {
        if (!wiersz.TryGetValue(kolumna, out var wartosc) || wartosc == null)
            return 0m;
        return Convert.ToDecimal(wartosc, CultureInfo.InvariantCulture);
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

    /// <summary>
    /// Trims the text, so a padded currency code such as "PLN " still matches in Ocen.
    /// </summary>
    private static string Tekst(IDictionary<string, object?> wiersz, string kolumna)
    {
        if (!wiersz.TryGetValue(kolumna, out var wartosc) || wartosc == null)
            return string.Empty;
        return wartosc.ToString()!.Trim();
    }
}
