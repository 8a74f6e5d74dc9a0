/*
 * Finds customer orders (dok_Typ 16) in status 5, 6 or 7 whose dok_StatusEx is 0 or null, issued
 * before a cut-off and not referenced by any other document. It closes the approved ones through
 * the injected IDokumentySfera. Zapytanie derives the cut-off from the run's reference date, and
 * Ocen excludes orders above the value limit. Komunikat warns about the chosen closing mode.
 * ExecuteAsync passes each approved finding, in turn, to DomknijZamowienieAsync with the same
 * Tryb. The Sfera repository is required at construction and is the only state the methods share.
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

namespace Priretia.MigrationAssistant.Tasks.Dokumenty
{
    /// <summary>Parametry – stare niezrealizowane zamówienia.</summary>
    public sealed class DomknijZamowieniaParams : ITaskParameters
    {
        /// <summary>
        /// The range is 1–240 months and the default is 12. Waliduj repeats the lower bound check.
        /// </summary>
        [Param("Zamówienia starsze niż (miesięcy)", Min = 1, Max = 240, Kolejnosc = 10)]
        public int StarszeNizMiesiecy { get; set; } = 12;

        /// <summary>
        /// There is no initializer, so Tryb starts at the enum's default value. Akcja, Komunikat
        /// and the Sfera call all depend on whether it equals Anuluj.
        /// </summary>
        [Param("Sposób domknięcia",
               Podpowiedz = "anulowanie nie udaje, że towar wyszedł",
               Kolejnosc = 20)]
        public TrybDomkniecia Tryb { get; set; }

        /// <summary>
        /// The default of 0 switches the value limit off, because Ocen compares amounts only when
        /// this value is positive.
        /// </summary>
        [Param("Pomiń zamówienia z wartością powyżej",
               Podpowiedz = "duże zamówienie wymaga rozmowy z klientem, nie skryptu",
               Min = 0, Max = 10_000_000, Kolejnosc = 30)]
        public decimal PomijajPowyzej { get; set; }

        /// <summary>
        /// Only the month count is checked here. The mode and the value limit are accepted as they
        /// are.
        /// </summary>
        public ValidationResult Waliduj()
            => StarszeNizMiesiecy >= 1
                ? ValidationResult.Ok
                : ValidationResult.Blad("Okres musi być dodatni.");
    }

    /// <summary>
    /// Stare zamówienia od kontrahentów (<c>dok_Typ = 16</c>) w stanie niezrealizowanym –
    /// <c>dok_Status</c> 5, 6 lub 7 – bez realizacji (<c>dok_StatusEx = 0</c>) i bez
    /// dokumentu, który by się do nich odwoływał. Zatwierdzone zamówienia są domykane przez
    /// Sferę: anulowane albo oznaczane jako zrealizowane.
    /// </summary>
    [MigrationTask(Id = "dokumenty.domknij-zamowienia", Nazwa = "Domknij stare zamówienia", Kategoria = TaskCategory.Dokumenty,
        Resources = TaskResources.Sql | TaskResources.Sfera, Ryzyko = TaskRisk.Srednie, Odwracalne = false, Podstawowe = true,
        Wplyw = WplywNaMigracje.Wolumen)]
    public sealed class DomknijZamowieniaTask : ZadanieSqloweBase<DomknijZamowieniaParams>
    {
        /// <summary>
        /// This is the repository that ExecuteAsync uses for every write.
        /// </summary>
        private readonly IDokumentySfera _sfera;

        public DomknijZamowieniaTask(IDokumentySfera sfera)
        {
            // A null dependency fails at construction rather than partway through execution.
            _sfera = sfera ?? throw new ArgumentNullException(nameof(sfera));
        }

        protected override string Akcja(DomknijZamowieniaParams p)
            => p.Tryb == TrybDomkniecia.Anuluj ? "Anuluj zamówienie" : "Oznacz jako zrealizowane";

        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, DomknijZamowieniaParams p)
        {
            // AddMonths clamps to the last valid day, so one month back from the last day of March
            // lands on the last day of February. The SQL keeps only orders issued strictly before
            // this cut-off.
            var granica = ctx.Run.DataOdniesienia.AddMonths(-p.StarszeNizMiesiecy);

            // The cut-off is logged in yyyy-MM-dd format with the invariant culture, so the log
            // text does not depend on the machine's locale.
            ctx.Log.Inf("Zamówienia wystawione przed " + granica.ToString("yyyy-MM-dd",
                        CultureInfo.InvariantCulture) + " bez realizacji.");

            // ISNULL treats a null dok_StatusEx as 0. NOT EXISTS drops any order that some
            // document points at through dok_DoDokId. Rows come oldest first, and the counter
            // query counts the whole dok__Dokument table.
            return new ZapytanieAnalizy(@"
SELECT  d.dok_Id                AS DokId,
        d.dok_NrPelnyOryg       AS Numer,
        d.dok_DataWyst          AS [Data wystawienia],
        d.dok_TerminRealizacji  AS [Termin realizacji],
        d.dok_Status            AS Status,
        d.dok_StatusEx          AS [Status realizacji],
        k.kh_Symbol             AS [Symbol kontrahenta],
        d.dok_WartBrutto        AS Brutto
FROM    dok__Dokument d
LEFT JOIN kh__Kontrahent k ON k.kh_Id = d.dok_PlatnikId
WHERE   d.dok_Typ = 16                                    -- ZK
  AND   d.dok_Status IN (5, 6, 7)                         -- niezrealizowane: bez / z rezerwacją
  AND   ISNULL(d.dok_StatusEx, 0) = 0                     -- ani częściowo
  AND   d.dok_DataWyst < @granica
  AND   NOT EXISTS (SELECT 1 FROM dok__Dokument r WHERE r.dok_DoDokId = d.dok_Id)
ORDER BY d.dok_DataWyst;",
                new { granica },
                kluczGidu: "DokId", doWyszukania: new[] { "Numer", "Symbol kontrahenta" })
            { SqlLicznika = "SELECT COUNT(*) FROM dok__Dokument;" };
        }

        protected override OcenaWiersza Ocen(System.Collections.Generic.IDictionary<string, object?> wiersz,
                                             DomknijZamowieniaParams p)
        {
            // A missing or null Brutto reads as 0m, so such an order never exceeds the limit.
            var brutto = Kwota(wiersz, "Brutto");

            // With a limit of 50 000, a 60 000 order is excluded, and its reason shows the amount
            // formatted "N0" in the current culture plus "zł". An order of exactly 50 000 stays
            // clean because the comparison is strict.
            if (p.PomijajPowyzej > 0 && brutto > p.PomijajPowyzej)
                return OcenaWiersza.Wykluczony($"{brutto.ToString("N0", CultureInfo.CurrentCulture)} zł");

            return OcenaWiersza.Czysty();
        }

        /// <summary>
        /// Returns no message when the analysis is empty. Otherwise the message depends on the
        /// closing mode.
        /// </summary>
        protected override string? Komunikat(AnalysisResult wynik, DomknijZamowieniaParams p)
        {
            if (wynik.Pusty) return null;

            return p.Tryb == TrybDomkniecia.Anuluj
                ? "Zamówienia zostaną anulowane — rezerwacje towaru zwolnią się w GT."
                : "Tryb „oznacz jako zrealizowane” zapisuje w GT, że towar wyszedł. " +
                  "Używaj go tylko wtedy, gdy realizacja poszła innym dokumentem.";
        }

        protected override Task<ExecutionResult> ExecuteAsync(
            ITaskContext ctx, DomknijZamowieniaParams p,
            IReadOnlyList<Finding> zatwierdzone, CancellationToken ct)
        {
            // WykonajPoKoleiAsync receives the approved findings and a delegate that handles one
            // finding. The cancellation token is passed through to it.
            return WykonajPoKoleiAsync(ctx, zatwierdzone, async (f, token) =>
            {
                // f.KluczInt carries the dok_Id taken from the DokId key column. The value
                // returned by Sfera is used only in the undo comment.
                var dok = await _sfera.DomknijZamowienieAsync(ctx.Sfera, f.KluczInt, p.Tryb, token)
                                      .ConfigureAwait(false);
                // When ctx.Undo is null, no comment is recorded. Otherwise the comment records the
                // document id, the finding's label and the Sfera result.
                ctx.Undo?.DopiszKomentarz($"Sfera: dok_Id={f.KluczInt} {f.Etykieta} · {dok}");
                // The finding's own action text is returned as the outcome for this item.
                return f.Akcja;
            }, ct: ct);
        }

        /// <summary>
        /// Returns 0m for an absent key or a null value. Anything else goes through
        /// Convert.ToDecimal with the invariant culture.
        /// </summary>
        private static decimal Kwota(System.Collections.Generic.IDictionary<string, object?> wiersz, string kolumna)
            => wiersz.TryGetValue(kolumna, out var v) && v is not null
                ? Convert.ToDecimal(v, CultureInfo.InvariantCulture)
                : 0m;
    }
}
