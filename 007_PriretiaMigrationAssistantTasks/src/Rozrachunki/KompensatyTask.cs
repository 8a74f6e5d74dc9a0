/*
 * Finds pairs of an open receivable and an open payable of the same contractor and, once
 * confirmed, offsets each pair through Sfera. The analysis query builds every receivable–payable
 * combination per contractor and offers the smaller remaining amount as the offset. Ocen drops
 * pairs under the minimum and, by default, leaves the rest unreviewed. ExecuteAsync runs the
 * confirmed pairs in order, trimming each amount by what earlier pairs of the same run used. It
 * notes every offset in the undo log when one is present.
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

namespace Priretia.MigrationAssistant.Tasks.Rozrachunki
{
    public sealed class KompensatyParams : ITaskParameters
    {
        /// <summary>
        /// Compared against the pair's 'Do kompensaty' amount. A pair offering exactly the minimum
        /// still passes.
        /// </summary>
        [Param("Minimalna kwota kompensaty", Podpowiedz = "pary poniżej tej kwoty nie są warte dokumentu", Min = 0, Max = 100000, Kolejnosc = 10)]
        public decimal MinimalnaKwota { get; set; } = 1.00m;

        [Param("Wymagaj potwierdzenia każdej pary", Podpowiedz = "kompensata to dokument finansowy — rekordy startują odznaczone", Kolejnosc = 20)]
        public bool WymagajPotwierdzenia { get; set; } = true;

        public ValidationResult Waliduj() => ValidationResult.Ok;
    }

    /// <summary>
    /// Kompensaty należności z zobowiązaniami wzajemnymi.
    ///
    /// Para jest rekordem: z jednej strony należność, z drugiej zobowiązanie tego samego
    /// kontrahenta. Wykonanie idzie przez Sferę, nie przez INSERT —
    /// kompensata to dokument finansowy w GT.
    ///
    /// Cofnięcie nie jest skryptem SQL: rozliczenie usuwa się ręcznie w GT.
    /// Raport dostaje adnotację.
    /// </summary>
    [MigrationTask(Id = "rozrachunki.kompensaty", Nazwa = "Kompensaty należności i zobowiązań", Kategoria = TaskCategory.Rozrachunki,
        Resources = TaskResources.Sql | TaskResources.Sfera, Ryzyko = TaskRisk.Srednie, Odwracalne = false, Podstawowe = true,
        Wplyw = WplywNaMigracje.Wolumen)]
    public sealed class KompensatyTask : ZadanieSqloweBase<KompensatyParams>
    {
        private readonly IRozrachunkiSfera _sfera;

        public KompensatyTask(IRozrachunkiSfera sfera)
        {
            // The repository that performs the offset is required, so a null one fails at
            // construction.
            _sfera = sfera ?? throw new ArgumentNullException(nameof(sfera));
        }

        protected override string Akcja(KompensatyParams p) => "Skompensuj";

        /// <summary>
        /// Adds two summary figures: the total of 'Do kompensaty' over all findings and the number
        /// of distinct contractor symbols.
        /// </summary>
        protected override IEnumerable<MiaraAnalizy> Miary(IReadOnlyList<Finding> findings, KompensatyParams p)
        {
            yield return MiaraAnalizy.SumaKwot(findings, "Do kompensaty",
                "ŁĄCZNA KWOTA KOMPENSAT", waluta: "zł", waga: Severity.Ostrzezenie);
            yield return MiaraAnalizy.LiczbaRoznych(findings, "Symbol kontrahenta",
                "KONTRAHENTÓW", waga: Severity.Czysty);
        }

        /// <summary>
        /// The CTE keeps open records with nzf_TypObiektu = 1 and a remaining amount above zero. It
        /// also requires a status that is unset or not 2, and a currency that is unset or PLN.
        /// Joining the CTE to itself on the same object id pairs each receivable with every payable
        /// of that contractor, so one record can appear in several rows. For example, a receivable
        /// of 100 with payables of 60 and 70 yields two pairs, offering 60 and 70.
        /// </summary>
        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, KompensatyParams p) => new ZapytanieAnalizy(@"
;WITH pozostale AS (
    SELECT  f.nzf_Id, f.nzf_Typ, f.nzf_NumerPelny, f.nzf_Data, f.nzf_IdObiektu,
            ISNULL(f.nzf_Wartosc, 0) AS Pozostalo
    FROM    nz__Finanse f
    WHERE   f.nzf_Typ IN (39, 40)
      AND   f.nzf_TypObiektu = 1
      AND   ISNULL(f.nzf_Status, 1) <> 2   -- 2 = nieściągalny
      AND   ISNULL(f.nzf_IdWaluty, 'PLN') = 'PLN'
      AND   ISNULL(f.nzf_Wartosc, 0) > 0
)
SELECT  n.nzf_Id            AS FinId,
        z.nzf_Id            AS [Id zobowiązania],
        k.kh_Symbol         AS [Symbol kontrahenta],
        a.adr_Nazwa         AS [Nazwa kontrahenta],
        n.nzf_NumerPelny    AS [Należność],
        n.Pozostalo         AS [Kwota należności],
        z.nzf_NumerPelny    AS [Zobowiązanie],
        z.Pozostalo         AS [Kwota zobowiązania],
        CASE WHEN n.Pozostalo < z.Pozostalo THEN n.Pozostalo ELSE z.Pozostalo END AS [Do kompensaty]
FROM    pozostale n
JOIN    pozostale z      ON z.nzf_IdObiektu = n.nzf_IdObiektu AND z.nzf_Typ = 40
JOIN    kh__Kontrahent k ON k.kh_Id = n.nzf_IdObiektu
LEFT JOIN adr__Ewid a    ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1
WHERE   n.nzf_Typ = 39
ORDER BY k.kh_Symbol, [Do kompensaty] DESC;", null, "FinId", new[] { "Symbol kontrahenta", "Należność" })
        {
            // Counts all receivables and payables, not the pairs the query returns.
            SqlLicznika = "SELECT COUNT(*) FROM nz__Finanse WHERE nzf_Typ IN (39, 40);",
            KolumnyTechniczne = new[] { "Id zobowiązania" },
        };

        /// <summary>
        /// With MinimalnaKwota 1.00, a pair offering 0.40 is excluded as below the minimum. A pair
        /// offering 250 becomes an unreviewed warning when confirmation is required, and a clean
        /// row otherwise.
        /// </summary>
        protected override OcenaWiersza Ocen(IDictionary<string, object?> wiersz, KompensatyParams p)
        {
            var kwota = Kwota(wiersz, "Do kompensaty");

            if (kwota < p.MinimalnaKwota)
                return OcenaWiersza.Wykluczony($"poniżej {p.MinimalnaKwota.ToString("0.00", CultureInfo.CurrentCulture)}");

            var tekst = kwota.ToString("0.00", CultureInfo.CurrentCulture);
            return p.WymagajPotwierdzenia
                ? OcenaWiersza.Ostrzezenie(tekst, Przejrzane: false)
                : OcenaWiersza.Czysty(tekst);
        }

        protected override string? Komunikat(AnalysisResult wynik, KompensatyParams p)
        {
            // No message is shown when the analysis found nothing.
            return wynik.Pusty ? null
                : "Kompensata to rozliczenie krzyżowe dwóch rozrachunków — nie da się jej cofnąć " +
                  "skryptem SQL. Rekordy startują odznaczone; potwierdzaj pary świadomie.";
        }

        protected override Task<ExecutionResult> ExecuteAsync(
            ITaskContext ctx,
            KompensatyParams p,
            IReadOnlyList<Finding> zatwierdzone,
            CancellationToken ct)
        {
            // Pairs are run one by one, and each one becomes its own offset in Sfera. A receivable
            // or payable in several pairs is offset only up to what is left of it after the
            // earlier pairs of this run.
            var skompensowano = new Dictionary<int, decimal>();
            // The callback returns a status text for each pair. Receivables and payables share the
            // dictionary above because both ids come from nz__Finanse.
            return WykonajPoKoleiAsync(ctx, zatwierdzone, async (f, token) =>
            {
                var idZobowiazania = f.Wartosc<int>("Id zobowiązania");
                var kwota = f.Wartosc<decimal>("Do kompensaty");

                // A pair without a payable id, or with a non-positive amount, fails before any
                // call to Sfera.
                if (idZobowiazania <= 0 || kwota <= 0m)
                    throw new InvalidOperationException("Para do kompensaty jest niepełna — analiza wymaga powtórzenia.");

                var finId = f.KluczInt;
                // Continuing the example of a receivable of 100 with payables of 60 and 70: the
                // first pair offsets min(60, 100, 60) = 60. The second gets min(70, 100 − 60, 70 −
                // 0) = 40, so the receivable never goes below zero.
                kwota = Math.Min(kwota, Math.Min(f.Wartosc<decimal>("Kwota należności") - skompensowano.GetValueOrDefault(finId),
                                                 f.Wartosc<decimal>("Kwota zobowiązania") - skompensowano.GetValueOrDefault(idZobowiazania)));
                // Reached when earlier pairs of this run have already used up one side. No Sfera
                // call is made.
                if (kwota <= 0m)
                    throw new NicDoPoprawieniaException("rozrachunek jest już skompensowany inną parą");
                // The returned value is used only in the undo note.
                var hash = await _sfera.KompensujAsync(ctx.Sfera, finId, idZobowiazania, kwota, token)
                                        .ConfigureAwait(false);
                // The counters grow only after Sfera returns, so a pair whose call throws does not
                // reduce what later pairs may use.
                skompensowano[finId] = skompensowano.GetValueOrDefault(finId) + kwota;
                skompensowano[idZobowiazania] = skompensowano.GetValueOrDefault(idZobowiazania) + kwota;

                // The amount in the note uses the invariant culture, while the returned status
                // text uses the current culture.
                ctx.Undo?.DopiszKomentarz(
                    $"Sfera: kompensata fin_Id={finId} ↔ {idZobowiazania} na " +
                    $"{kwota.ToString("0.00", CultureInfo.InvariantCulture)} · {hash} " +
                    "(rozliczenie usuwa się ręcznie w GT)");

                return $"skompensowane {kwota.ToString("0.00", CultureInfo.CurrentCulture)}";
            }, ct);
        }

        /// <summary>
        /// A missing or null value gives 0. Other values are converted with the invariant culture.
        /// </summary>
        private static decimal Kwota(IDictionary<string, object?> w, string k)
        {
            return w.TryGetValue(k, out var v) && v is not null
                ? Convert.ToDecimal(v, CultureInfo.InvariantCulture) : 0m;
        }
    }
}
