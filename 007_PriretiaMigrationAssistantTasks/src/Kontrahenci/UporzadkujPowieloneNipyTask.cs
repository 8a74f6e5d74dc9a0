/*
 * Finds contractor records that share one normalized NIP and deactivates the findings passed back
 * for execution. AnalyzeAsync runs one SQL query that normalizes every NIP and keeps only NIPs
 * held by more than one non-one-time record. The query also attaches each record's document count
 * and last document date. AnalyzeAsync then regroups the rows in memory, can drop records that are
 * already blocked, and emits one warning finding per record, tagged with its NIP as the group.
 * ExecuteAsync goes through the approved findings and deactivates each one through
 * Dezaktywacja.WykonajAsync, or only logs it in simulation mode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;
using Priretia.MigrationAssistant.Data.GtCommands;
using Priretia.MigrationAssistant.Sfera.Repositories;

namespace Priretia.MigrationAssistant.Tasks.Kontrahenci
{
    /// <summary>
    /// Powtórzone NIP-y w kartotekach kontrahentów.
    ///
    /// To nie jest zadanie, które da się rozstrzygnąć samodzielnie: na jeden NIP
    /// przypada kilka kartotek i zadanie nie ma na tyle danych, żeby ocenić,
    /// która z nich ma zostać aktywna - więc zapyta o to konsultanta.
    ///
    /// Operator zostawia zaznaczoną dokładnie jedną kartotekę w każdej grupie
    /// i tylko ją. Pozostałe kartoteki tej grupy zostają dezaktywowane.
    /// Grupa bez żadnego zaznaczenia jest pomijana w całości.
    ///
    /// Zadanie podaje liczbę dokumentów i datę ostatniego dokumentu każdej
    /// kartoteki - ale decyzję podejmuje człowiek.
    /// </summary>
    [MigrationTask(Id = "kontrahenci.uporzadkuj-powielone-nipy", Nazwa = "Powtórzone NIP-y", Kategoria = TaskCategory.Kontrahenci,
        Resources = TaskResources.Sql | TaskResources.SqlWrite | TaskResources.Sfera, Ryzyko = TaskRisk.Srednie, Odwracalne = false, Podstawowe = true,
        Wplyw = WplywNaMigracje.Bloker)]
    public sealed class UporzadkujPowieloneNipyTask
        : MigrationTaskBase<UporzadkujPowieloneNipyParams>
    {
        /// <summary>
        /// Both dependencies are only handed on to Dezaktywacja.WykonajAsync; the constructor
        /// rejects null, so ExecuteAsync can pass them on without checks.
        /// </summary>
        private readonly IKontrahenciSfera _sfera;
        private readonly IKontrahenciZapis _zapis;

        public UporzadkujPowieloneNipyTask(IKontrahenciSfera sfera, IKontrahenciZapis zapis)
        {
            _sfera = sfera ?? throw new ArgumentNullException(nameof(sfera));
            _zapis = zapis ?? throw new ArgumentNullException(nameof(zapis));
        }

        /// <summary>
        /// The query upper-cases the NIP and strips NBSP, tab, CR, LF, space, hyphen, en dash, dot,
        /// comma and slash. It then peels up to two leading PL prefixes and keeps the peeled form
        /// only if it is all digits. A value that starts with two letters other than PL and
        /// contains a digit counts as foreign (Obcy = 1) and is grouped as cleaned, prefix
        /// included. Example: 'pl 123-456-78-90' becomes '1234567890', and 'DE 123.456.789' becomes
        /// 'DE123456789'. Domestic values count only at exactly 10 characters, foreign ones at any
        /// length. Rows are sorted by NIP, then most documents first, then id.
        /// </summary>
        protected override async System.Threading.Tasks.Task<AnalysisResult> AnalyzeAsync(
            ITaskContext ctx, UporzadkujPowieloneNipyParams p, System.Threading.CancellationToken ct)
        {
            ctx.Progress.Report(TaskProgress.Etapu("Szukanie powtórzonych NIP-ów…"));

            // Normalizacja tak jak w DoNormalizacjiNip, żeby "123-456-78-90" i "1234567890"
            // traktować jako ten sam identyfikator.
            var powiazane = await ctx.Sql.QueryRowsAsync(@"
;WITH znormalizowane AS (
    SELECT  k.kh_Id,
            k.kh_Symbol,
            a.adr_Nazwa                     AS Nazwa,
            k.kh_Zablokowany,
            -- Ta sama postać docelowa co w DoNormalizacjiNip - obie muszą być liczone
            -- identycznie, inaczej normalizacja i grupowanie duplikatów rozjeżdżają się
            -- na tym samym NIP-ie. Numer zagraniczny normalizacja pomija, więc tu zostaje
            -- oczyszczony z przedrostkiem.
            CASE WHEN 
    ( x.NipBezSmieci LIKE N'[A-Z][A-Z]%[0-9]%' AND LEFT(x.NipBezSmieci, 2) <> N'PL' ) THEN x.NipBezSmieci ELSE y.NipPo END AS NipCyfry,
            CASE WHEN 
    ( x.NipBezSmieci LIKE N'[A-Z][A-Z]%[0-9]%' AND LEFT(x.NipBezSmieci, 2) <> N'PL' ) THEN 1 ELSE 0 END                    AS Obcy
    FROM    kh__Kontrahent k
    LEFT JOIN adr__Ewid a
           ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1
    
CROSS APPLY ( SELECT 
    REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(
        UPPER(CAST(ISNULL(a.adr_NIP, N'') AS nvarchar(60))),
        NCHAR(160), N''), CHAR(9), N''), CHAR(10), N''), CHAR(13), N''), N' ', N''),
        N'-', N''), NCHAR(8211), N''), N'.', N''), N',', N''), N'/', N'') AS NipBezSmieci ) x
CROSS APPLY ( SELECT 
    CASE WHEN LEFT(x.NipBezSmieci, 2) = N'PL'
         THEN SUBSTRING(x.NipBezSmieci, 3, LEN(x.NipBezSmieci))
         ELSE x.NipBezSmieci END AS Nip1 ) p
CROSS APPLY ( SELECT 
    CASE WHEN LEFT(p.Nip1, 2) = N'PL'
         THEN SUBSTRING(p.Nip1, 3, LEN(p.Nip1))
         ELSE p.Nip1 END AS Nip2 ) q
CROSS APPLY ( SELECT 
    CASE WHEN LEN(q.Nip2) > 0 AND q.Nip2 NOT LIKE N'%[^0-9]%' THEN q.Nip2
         WHEN LEN(p.Nip1) > 0 AND p.Nip1 NOT LIKE N'%[^0-9]%' THEN p.Nip1
         ELSE x.NipBezSmieci END AS NipPo ) y
    WHERE   ISNULL(k.kh_Jednorazowy, 0) = 0
),
grupy AS (
    SELECT  NipCyfry, COUNT(*) AS Kart
    FROM    znormalizowane
    WHERE   ( Obcy = 0 AND LEN(NipCyfry) = 10 )
       OR   Obcy = 1
    GROUP BY NipCyfry
    HAVING  COUNT(*) > 1
)
SELECT  z.kh_Id             AS KhId,
        z.NipCyfry          AS NIP,
        z.kh_Symbol         AS Symbol,
        z.Nazwa             AS Nazwa,
        z.kh_Zablokowany    AS Zablokowany,
        g.Kart              AS [Kart w grupie],
        dk.Dokumentow       AS [Dokumentów],
        dk.Ostatni          AS [Data ostatniego dokumentu]
FROM    znormalizowane z
JOIN    grupy g ON g.NipCyfry = z.NipCyfry
-- Liczba i data z tego samego zbioru dokumentów, żeby kolumny w tabeli sobie nie przeczyły.
OUTER APPLY (
    SELECT  COUNT(*) AS Dokumentow, MAX(d.dok_DataWyst) AS Ostatni
    FROM    dok__Dokument d
    WHERE   d.dok_PlatnikId = z.kh_Id
) dk
ORDER BY z.NipCyfry, [Dokumentów] DESC, z.kh_Id;",
                cancellationToken: ct).ConfigureAwait(false);

            // This is the denominator for the result. It counts every record that is not one-time,
            // the same filter the duplicate query uses, so it covers all examined records and not
            // only the duplicates.
            var analizowane = await ctx.Sql.ScalarAsync<int>(
                "SELECT COUNT(*) FROM kh__Kontrahent WHERE ISNULL(kh_Jednorazowy, 0) = 0;",
                cancellationToken: ct).ConfigureAwait(false);

            // wszystkie gathers one finding per record in every surviving group; grup counts those
            // groups for the metric and the message.
            var wszystkie = new List<Finding>();
            int grup = 0;

            // Rows are grouped by the exact NIP string. With PomijajJuzNieaktywne on, blocked
            // records are dropped before the size check. So a pair with one blocked record
            // disappears, while a group of three with one blocked record still shows two. 'Kart w
            // grupie' is later taken from this filtered array, not from the SQL count.
            foreach (var grupa in powiazane
                .GroupBy(w => Tekst(w, "NIP"), StringComparer.Ordinal)
                .Select(g => new
                {
                    Nip   = g.Key,
                    Karty = g.Where(k => !p.PomijajJuzNieaktywne || !Zablokowana(k)).ToArray()
                })
                .Where(g => g.Karty.Length > 1))
            {
                // Cancellation is checked once per group.
                ct.ThrowIfCancellationRequested();
                grup++;

                // Kartoteka z największą liczbą dokumentów, a przy remisie - ta o niższym
                // identyfikatorze, dostaje osobny opis. Ostatecznie i tak wybiera operator.
                var domyslny = grupa.Karty
                    .OrderByDescending(k => Liczba(k, "Dokumentów"))
                    .ThenBy(k => Liczba(k, "KhId"))
                    .First();

                foreach (var kh in grupa.Karty)
                {
                    string symbol = Tekst(kh, "Symbol");
                    string nazwa  = Tekst(kh, "Nazwa");
                    int    dok    = Liczba(kh, "Dokumentów");

                    // The key is the record id as an invariant string, and ExecuteAsync passes
                    // f.KluczInt to the deactivation call. The label joins symbol and name,
                    // trimmed so a missing name leaves no stray space.
                    var f = Finding.Ostrzezenie(Liczba(kh, "KhId").ToString(CultureInfo.InvariantCulture),
                        (symbol + " " + nazwa).Trim(), "Dezaktywuj duplikat",
                        ReferenceEquals(kh, domyslny) ? "najwięcej dokumentów w grupie" : "duplikat NIP-u");
                    // Grupa holds the NIP; OpisWyboru puts it into the log and deactivation
                    // descriptions.
                    f.Grupa = grupa.Nip;

                    // Pozostaje is added empty here; OpisWyboru appends it to descriptions only
                    // when it holds non-blank text.
                    wszystkie.Add(f
                        .Z("NIP", grupa.Nip)
                        .Z("Symbol", symbol).Z("Nazwa", nazwa)
                        .Z("Dokumentów", dok)
                        .Z("Data ostatniego dokumentu", DataOstatniego(kh))
                        .Z("Kart w grupie", grupa.Karty.Length)
                        .Z("Pozostaje", string.Empty));
                }
            }

            var wynik = AnalysisResult.Of(wszystkie, analizowane);
            // The grouping column name matches the NIP value added to every finding;
            // WyborJednegoWGrupie is set alongside it.
            wynik.KolumnaGrupujaca = "NIP";
            wynik.WyborJednegoWGrupie = true;
            // There is one metric: the group count, formatted with thousand separators in the
            // current culture. It is a warning when any group exists and clean otherwise.
            wynik.Miary = new[]
            {
                new MiaraAnalizy("GRUP DO ROZSTRZYGNIĘCIA", grup.ToString("N0", CultureInfo.CurrentCulture),
                    grup > 0 ? Severity.Ostrzezenie : Severity.Czysty),
            };
            // With no groups, the message stays unset.
            if (grup > 0)
                wynik.Komunikat = grup + " grup kartotek dzieli ten sam NIP. W każdej grupie zaznacz "
                    + "jedną kartotekę - tę, która ma zostać aktywna. Pozostałe kartoteki grupy "
                    + "zostaną dezaktywowane. Grupa bez zaznaczenia zostaje nietknięta.";

            // The finding count equals the sum of group sizes after the blocked-record filter.
            ctx.Log.Inf("Grup z powtórzonym NIP-em: " + grup + " · kartotek w tabeli: " + wszystkie.Count);
            return wynik;
        }

        /// <summary>
        /// Each approved finding is handled on its own; in simulation only the simulated outcome is
        /// recorded. Otherwise Dezaktywacja.WykonajAsync deactivates the record with the mode and
        /// flag name from the parameters. A non-null return is a skip reason, and null means the
        /// record changed. A busy or already inactive record is recorded as skipped, any other
        /// exception as an error for that finding only, and cancellation stops the whole run.
        /// </summary>
        protected override async System.Threading.Tasks.Task<ExecutionResult> ExecuteAsync(
            ITaskContext ctx, UporzadkujPowieloneNipyParams p,
            IReadOnlyList<Finding> zatwierdzone, System.Threading.CancellationToken ct)
        {
            var wynik = new ExecutionResult();

            foreach (var f in zatwierdzone)
            {
                ct.ThrowIfCancellationRequested();

                string opisWyboru = OpisWyboru(f);

                // This branch continues past the progress report at the end of the loop, so it
                // reports progress itself.
                if (ctx.SymulacjaTylko)
                {
                    wynik.Symulowano(f);
                    ctx.Log.Inf(f.Etykieta + " → dezaktywacja duplikatu (" + opisWyboru + ") · symulacja, bez zapisu");
                    ctx.Progress.Report(TaskProgress.Of(wynik.Licznik, zatwierdzone.Count));
                    continue;
                }

                try
                {
                    var stan = await Dezaktywacja.WykonajAsync(
                        ctx, _zapis, _sfera, f.KluczInt, p.Tryb, p.NazwaFlagi,
                        f.Etykieta + " · duplikat: " + opisWyboru, ct).ConfigureAwait(false);

                    // A returned text is the reason the deactivation did not happen; null means
                    // success.
                    if (stan != null)
                    {
                        wynik.Pominieto(f, stan);
                        ctx.Log.Inf(f.Etykieta + " pominięty: " + stan + ".");
                    }
                    else
                    {
                        wynik.Zmieniono(f);
                        ctx.Log.Ok(f.Etykieta + " → nieaktywna (kh_Zablokowany = 1) · " + opisWyboru);
                    }
                }
                catch (KartotekaZajetaException jb)
                {
                    // A record locked by another GT session is marked as skipped, not failed, so a
                    // later run can retry it.
                    wynik.Pominieto(f, "kartoteka zajęta przez inną sesję GT");
                    ctx.Log.Wrn(f.Etykieta + " pominięty: " + jb.Message + " — do ponowienia");
                }
                catch (StanJuzOsiagnietyException juz)
                {
                    wynik.Pominieto(f, "kartoteka była już nieaktywna");
                    ctx.Log.Inf(f.Etykieta + " pominięty: " + juz.Message);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    // The filter above lets OperationCanceledException propagate; every other
                    // failure is kept against this finding and the loop continues.
                    wynik.Blad(f, ex.Message);
                    ctx.Log.Err(f.Etykieta + " błąd zapisu: " + ex.Message);
                }

                // Progress is reported after every outcome, counting finished findings against the
                // approved total.
                ctx.Progress.Report(TaskProgress.Of(wynik.Licznik, zatwierdzone.Count));
            }

            return wynik;
        }

        /// <summary>
        /// Builds the description used in logs and in the deactivation note: 'NIP 1234567890', or
        /// 'NIP 1234567890, zostaje X' when Pozostaje is non-blank.
        /// </summary>
        private static string OpisWyboru(Finding f)
        {
            string pozostaje = f.Wartosc<string>("Pozostaje");
            return string.IsNullOrWhiteSpace(pozostaje)
                ? "NIP " + f.Grupa
                : "NIP " + f.Grupa + ", zostaje " + pozostaje;
        }

        /// <summary>
        /// A record with no documents gets NULL from MAX in the query, which becomes 'brak
        /// dokumentów'; a date is written as yyyy-MM-dd whatever the culture.
        /// </summary>
        private static string DataOstatniego(IDictionary<string, object> wiersz)
        {
            object v;
            return wiersz.TryGetValue("Data ostatniego dokumentu", out v) && v != null && !(v is DBNull)
                ? Convert.ToDateTime(v, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                : "brak dokumentów";
        }

        /// <summary>
        /// A missing, null or DBNull flag counts as not blocked, so such records stay in their
        /// group even when blocked ones are skipped.
        /// </summary>
        private static bool Zablokowana(IDictionary<string, object> wiersz)
        {
            object v;
            return wiersz.TryGetValue("Zablokowany", out v) && v != null && !(v is DBNull)
                && Convert.ToBoolean(v, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A missing or null value gives an empty string; other values are converted with the
        /// current culture.
        /// </summary>
        private static string Tekst(IDictionary<string, object> wiersz, string kolumna)
        {
            object v;
            return wiersz.TryGetValue(kolumna, out v) && v != null
                ? Convert.ToString(v, CultureInfo.CurrentCulture) : "";
        }

        /// <summary>
        /// A missing, null or DBNull value gives 0; KhId and the document count are both read
        /// through this.
        /// </summary>
        private static int Liczba(IDictionary<string, object> wiersz, string kolumna)
        {
            object v;
            return wiersz.TryGetValue(kolumna, out v) && v != null && !(v is DBNull)
                ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : 0;
        }
    }
}
