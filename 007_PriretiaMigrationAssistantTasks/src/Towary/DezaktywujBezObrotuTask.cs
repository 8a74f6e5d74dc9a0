/*
 * Lists GT product cards that are not blocked, have a zero stock sum, and have no document line
 * dated on or after a cutoff taken from the run's reference date. Each row is then graded, and the
 * approved rows are deactivated through the Sfera repository. Zapytanie builds the SQL from the
 * two cutoffs. Ocen reads the returned columns through Liczba and checks, in order, promises,
 * cancelling stocks, services, new cards and cards that were never used. Komunikat summarises the
 * warning count. ExecuteAsync passes each approved finding's key, mode and flag name to
 * DezaktywujAsync and writes the previous active state into the undo comment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Tasks;
using Priretia.MigrationAssistant.Sfera.Repositories;
using Priretia.MigrationAssistant.Tasks.Wspolne;

namespace Priretia.MigrationAssistant.Tasks.Towary
{
    /// <summary>
    /// Dezaktywuje kartoteki bez ruchu w GT.
    ///
    /// Kandydat: kartoteka bez żadnej pozycji dokumentu od zadanej liczby miesięcy
    /// i bez stanu. Rezerwacje i otwarte zamówienia (ZD, ZK) oznaczają, że towar
    /// jest używany, choć ostatni dokument mógł go opuścić — takie wiersze są
    /// wykluczane albo dostają ostrzeżenie.
    /// </summary>
    [MigrationTask(Id = "towary.dezaktywuj-bez-obrotu", Nazwa = "Towary bez obrotu", Kategoria = TaskCategory.Towary,
        Resources = TaskResources.Sql | TaskResources.Sfera, Ryzyko = TaskRisk.Srednie, Odwracalne = false, Podstawowe = true,
        Wplyw = WplywNaMigracje.Wolumen)]
    public sealed class DezaktywujBezObrotuTask : ZadanieSqloweBase<DezaktywujBezObrotuParams>
    {
        /// <summary>
        /// Repository used only by ExecuteAsync to write the change; it is set once in the
        /// constructor and never replaced.
        /// </summary>
        private readonly ITowarySfera _sfera;

        public DezaktywujBezObrotuTask(ITowarySfera sfera)
        {
            // A missing repository fails here, when the task is built, instead of in the middle of
            // an execution.
            _sfera = sfera ?? throw new ArgumentNullException(nameof(sfera));
        }

        protected override string Akcja(DezaktywujBezObrotuParams p)
        {
            // Only the two named modes get their own label; any other value of Tryb falls through
            // to "Dezaktywuj".
            switch (p.Tryb)
            {
                case TrybDezaktywacji.DezaktywujINadajFlage:
                    return "Dezaktywuj i nadaj flagę";
                case TrybDezaktywacji.TylkoNadajFlage:
                    return "Nadaj flagę";
                default:
                    return "Dezaktywuj";
            }
        }

        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, DezaktywujBezObrotuParams p)
        {
            // The cutoff is the reference date moved back MiesiecyBezObrotu months; for 12 it is
            // the same day one year earlier. AddMonths clamps the day, so the 31st minus one month
            // lands on the last day of a shorter month.
            var granica = ctx.Run.DataOdniesienia.AddMonths(-p.MiesiecyBezObrotu);
            ctx.Log.Inf("Granica braku obrotu: " + granica.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

            // Null switches the new-card exclusion off: the SQL CASE then yields NowaKarta = 0 for
            // every row.
            DateTime? granicaNowych = null;
            if (p.PomijajNowe)
            {
                granicaNowych = ctx.Run.DataOdniesienia.AddMonths(-p.MiesiecyNowy);
                ctx.Log.Inf("Towary dodane lub zmienione od " +
                            granicaNowych.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) +
                            " są nowe i zostaną wykluczone.");
            }

            // Towar uznajemy za używany, gdy figuruje na dowolnym dokumencie.
            var zap = new ZapytanieAnalizy(@"
;WITH stany AS (
    SELECT  s.st_TowId                        AS TwId,
            SUM(ISNULL(s.st_Stan, 0))         AS Stan,
            -- Suma wartości bezwzględnych odróżnia „nigdzie nic nie ma” od „+5 tu, -5 tam”.
            -- Bez niej towar ze stanem +5 na jednym magazynie i -5 na drugim sumuje się
            -- do zera i wygląda na martwy, choć fizycznie leży w magazynie — a po blokadzie
            -- nie da się nim skorygować tego właśnie rozjazdu. Stany ujemne są w GT możliwe,
            -- gdy podmiot ma włączoną sprzedaż przy braku stanu.
            SUM(ABS(ISNULL(s.st_Stan, 0)))    AS StanBezwzgledny,
            SUM(ISNULL(s.st_StanRez, 0))      AS Rezerwacje
    FROM    tw_Stan s
    GROUP BY s.st_TowId
),
ruch AS (
    SELECT  poz.ob_TowId            AS TwId,
            MAX(d.dok_DataWyst)     AS OstatniRuch,
            COUNT(*)                AS Pozycji
    FROM    dok_Pozycja poz
    JOIN    dok__Dokument d
              ON d.dok_Id = poz.ob_DokHanId OR d.dok_Id = poz.ob_DokMagId
    GROUP BY poz.ob_TowId
),
-- Towar zamówiony, ale jeszcze nie zarezerwowany. Rezerwacja (tw_Stan.st_StanRez) powstaje
-- w GT dopiero wtedy, gdy zamówienie ją zakłada: dok_Status 5 to „niezrealizowane BEZ
-- rezerwacji”, 7 to „z rezerwacją”. Pilnowanie samego st_StanRez widziało więc wyłącznie
-- przypadek 7, a towar wiszący na zwykłym ZK albo na ZD (towar w drodze od dostawcy) szedł
-- na listę jako martwy i dawał się zablokować - po czym nie było czym zrealizować zamówienia.
-- Pozycje zamówień siedzą po stronie handlowej dokumentu (ob_DokHanId).
zamowienia AS (
    SELECT  poz.ob_TowId            AS TwId,
            COUNT(*)                AS PozycjiZam
    FROM    dok_Pozycja poz
    JOIN    dok__Dokument d ON d.dok_Id = poz.ob_DokHanId
    WHERE   d.dok_Typ IN (15, 16)          -- ZD (do dostawcy), ZK (od klienta)
      AND   d.dok_Status IN (5, 6, 7)      -- niezrealizowane: bez / z rezerwacja
    GROUP BY poz.ob_TowId
)
SELECT  t.tw_Id                     AS TwId,
        t.tw_Symbol                 AS Symbol,
        t.tw_Nazwa                  AS Nazwa,
        t.tw_Rodzaj                 AS Rodzaj,
        ISNULL(st.Stan, 0)          AS Stan,
        ISNULL(st.StanBezwzgledny, 0) AS [Stan bezwzględny],
        ISNULL(st.Rezerwacje, 0)    AS Rezerwacje,
        ISNULL(z.PozycjiZam, 0)     AS [Otwarte zamówienia],
        r.OstatniRuch               AS [Ostatni ruch],
        ISNULL(r.Pozycji, 0)        AS [Pozycji dokumentów],
        zm.twz_CzasModyf            AS [Ostatnia zmiana karty],
        -- tw__Towar nie ma daty dodania. Jedyna data kartoteki to tw_ZmianaTw.twz_CzasModyf:
        -- jeden wiersz na towar, ustawiany przy założeniu i przy każdej zmianie (sprawdzone
        -- na Demo08_09, DEMO, Pridefen_v2, demo25_09 - wpis ma każdy towar). Świeżo założony
        -- towar ma więc świeżą datę; świeżo poprawiony też, i to jest w porządku - ktoś nad
        -- tą kartoteką właśnie pracuje. @granicaNowych = NULL wyłącza wykluczenie.
        CASE WHEN @granicaNowych IS NOT NULL AND zm.twz_CzasModyf >= @granicaNowych
             THEN 1 ELSE 0 END      AS NowaKarta
FROM    tw__Towar t
LEFT JOIN stany st ON st.TwId = t.tw_Id
LEFT JOIN ruch  r  ON r.TwId  = t.tw_Id
LEFT JOIN zamowienia z ON z.TwId = t.tw_Id
LEFT JOIN tw_ZmianaTw zm ON zm.twz_TowarId = t.tw_Id
WHERE   ISNULL(t.tw_Zablokowany, 0) = 0
  AND   (r.OstatniRuch IS NULL OR r.OstatniRuch < @granica)
  AND   ISNULL(st.Stan, 0) = 0
ORDER BY t.tw_Symbol;",
                new { granica, granicaNowych },
                "TwId", "Symbol", "Nazwa");

            // The counter query counts every card in tw__Towar, blocked ones included, not only
            // the rows the main query filters.
            zap.SqlLicznika = "SELECT COUNT(*) FROM tw__Towar;";
            // Ocen reads NowaKarta and Stan bezwzględny by these exact names, so renaming a column
            // in the SQL means changing it here and in Ocen.
            zap.KolumnyTechniczne = new[] { "NowaKarta", "Stan bezwzględny" };
            return zap;
        }

        protected override OcenaWiersza Ocen(IDictionary<string, object> wiersz, DezaktywujBezObrotuParams p)
        {
            // The promise check runs first. A row with both a reservation and stocks that cancel
            // out gets the promise reason, and whether it is excluded or only warned depends
            // solely on PomijajZRezerwacjami.
            var obietnica = PowodObietnicy(wiersz);
            if (obietnica != null)
            {
                // Rezerwacja w magazynie lub otwarte zamówienie oznacza, że towar ma obietnicę
                // realizacji u kogoś. Powód zostaje na zatwierdzenie jako ostrzeżenie.
                return p.PomijajZRezerwacjami
                    ? OcenaWiersza.Wykluczony(obietnica)
                    : OcenaWiersza.Ostrzezenie(obietnica);
            }

            // Stan równy zero przy niezerowej sumie bezwzględnej to nie „brak stanu”, tylko
            // towar ze stanami znoszącymi się między magazynami.
            var stanBezwzgledny = Liczba(wiersz, "Stan bezwzględny");
            // The SQL already keeps only rows with Stan = 0, so here the absolute sum decides.
            // With +5 on one warehouse and -5 on another, Stan is 0 but the absolute sum is 10, so
            // the row is excluded.
            if (Liczba(wiersz, "Stan") == 0 && stanBezwzgledny > 0)
            {
                // Half the absolute sum is the amount shown: +5/-5 gives 10/2 = ±5, and +3, -1, -2
                // gives 6/2 = ±3.
                var polówka = stanBezwzgledny / 2;
                return OcenaWiersza.Wykluczony(
                    "stan zeruje się między magazynami (±" + polówka.ToString("0.###", CultureInfo.CurrentCulture) + ")");
            }

            // Usługa w GT to rodzaj 2.
            if (p.PomijajUslugi && Liczba(wiersz, "Rodzaj") == 2)
                return OcenaWiersza.Wykluczony("usługa");

            // Kartoteka dodana lub poprawiona niedawno: ktoś właśnie nad nią pracuje.
            if (Liczba(wiersz, "NowaKarta") == 1)
                return OcenaWiersza.Wykluczony("nowa kartoteka (dodana lub zmieniona niedawno)");

            // Zero document lines means the card never appeared on any document. Such rows stay
            // candidates but get a warning, which Komunikat then counts.
            if (Liczba(wiersz, "Pozycji dokumentów") == 0)
                return OcenaWiersza.Ostrzezenie("nigdy nie użyty");

            // Only rows that pass every check above come out clean.
            return OcenaWiersza.Czysty();
        }

        protected override string Komunikat(AnalysisResult wynik, DezaktywujBezObrotuParams p)
        {
            // Without warnings there is no message at all. The count covers every warning row,
            // including promise warnings when PomijajZRezerwacjami is off.
            if (wynik.ZOstrzezeniem == 0)
                return null;
            // PomijajNowe selects the text; when it is off, the message also suggests turning on
            // the new-goods option.
            return p.PomijajNowe
                ? wynik.ZOstrzezeniem + " kartotek nie pojawiło się na żadnym dokumencie. Rekordy startują odznaczone."
                : wynik.ZOstrzezeniem + " kartotek nie pojawiło się na żadnym dokumencie - być może są dopiero zakładane. Włącz „Pomiń nowe towary”, żeby je wykluczyć. Rekordy startują odznaczone.";
        }

        // Rezerwacje w magazynie oraz otwarte ZD i ZK.
        private static string PowodObietnicy(IDictionary<string, object> wiersz)
        {
            // Reservations are tested with != 0, so a negative reservation sum also counts as a
            // promise. Open orders count only when positive.
            var rezerwacja = Liczba(wiersz, "Rezerwacje");
            var zamowienia = Liczba(wiersz, "Otwarte zamówienia");
            // When both hold, both reasons are joined, for example "rezerwacje ≠ 0 · otwarte
            // zamówienia: 3". Null means no promise, and Ocen goes on to its other checks.
            if (rezerwacja != 0 && zamowienia > 0)
                return "rezerwacje ≠ 0 · otwarte zamówienia: " + zamowienia.ToString("0", CultureInfo.CurrentCulture);
            if (rezerwacja != 0)
                return "rezerwacje ≠ 0";
            if (zamowienia > 0)
                return "otwarte zamówienia: " + zamowienia.ToString("0", CultureInfo.CurrentCulture);
            return null;
        }

        protected override Task<ExecutionResult> ExecuteAsync(ITaskContext ctx, DezaktywujBezObrotuParams p,
            IReadOnlyList<Finding> zatwierdzone, CancellationToken ct)
        {
            // Each approved finding is handed to the lambda together with the token; the string
            // the lambda returns is that finding's result text.
            return WykonajPoKoleiAsync(ctx, zatwierdzone, async (f, token) =>
            {
                // The key is the TwId from the query (KluczInt). The returned bool says whether
                // the card was active before the call.
                var aktywnyPrzed = await _sfera.DezaktywujAsync(
                    ctx.Sfera, f.KluczInt, p.Tryb, p.NazwaFlagi, token)
                    .ConfigureAwait(false);

                // Stan sprzed zmiany trafia do komentarza cofania.
                ctx.Undo?.DopiszKomentarz(
                    "Sfera: tw_Id=" + f.KluczInt + " " + f.Etykieta + " · Aktywny przed zmianą = " +
                    (aktywnyPrzed ? "1" : "0"));
                // The result text is the same fixed string for every finding, whatever the Tryb.
                return "nieaktywny (Aktywny = 0)";
            }, ct);
        }

        /// <summary>
        /// A missing column or a null value reads as 0. Anything else goes through
        /// Convert.ToDecimal with the invariant culture, which covers both integer counts and
        /// decimal stock values.
        /// </summary>
        private static decimal Liczba(IDictionary<string, object> wiersz, string kolumna)
        {
            if (!wiersz.TryGetValue(kolumna, out var wartosc) || wartosc == null)
                return 0;
            return Convert.ToDecimal(wartosc, CultureInfo.InvariantCulture);
        }
    }
}
