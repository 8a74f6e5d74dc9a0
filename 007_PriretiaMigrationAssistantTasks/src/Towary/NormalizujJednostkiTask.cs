/*
 * Finds unblocked product cards whose sales unit is empty, padded with whitespace or not all
 * lowercase, or whose purchase unit is empty or padded. Only a missing sales unit is graded as a
 * warning, since it forces the fallback unit. ExecuteAsync normalises the values through Ujednolic
 * and writes them with UstawJednostkiAsync. The string the repository returns goes into the undo
 * comment.
 */
using System;
using System.Collections.Generic;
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
    /// Ujednolica jednostki miary na kartotekach towarowych.
    ///
    /// GT ma trzy pola jednostki: podstawową, sprzedaży i zakupu. Jednostka sprzedaży
    /// bywa zapisana wielkimi literami albo z białym znakiem, a zakup bywa pusty.
    ///
    /// Rekord to kartoteka, której którekolwiek z pól sprzedaży lub zakupu wymaga poprawy.
    /// </summary>
    [MigrationTask(Id = "towary.normalizuj-jednostki", Nazwa = "Jednostki miary", Kategoria = TaskCategory.Towary,
        Resources = TaskResources.Sql | TaskResources.Sfera, Ryzyko = TaskRisk.Srednie, Odwracalne = false, Podstawowe = false,
        Wplyw = WplywNaMigracje.Higiena)]
    public sealed class NormalizujJednostkiTask : ZadanieSqloweBase<NormalizujJednostkiParams>
    {
        /// <summary>
        /// Repository used only in ExecuteAsync; it is set once in the constructor.
        /// </summary>
        private readonly ITowarySfera _sfera;

        public NormalizujJednostkiTask(ITowarySfera sfera)
        {
            _sfera = sfera ?? throw new ArgumentNullException(nameof(sfera));
        }

        protected override string Akcja(NormalizujJednostkiParams p) => "Ujednolić jednostki";

        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, NormalizujJednostkiParams p)
        {
            // The lowercase test uses a case-sensitive Polish collation, so "Szt." differs from
            // "szt.". It runs whatever MaleLitery says. The purchase unit is checked only for
            // emptiness and padding, not for case.
            return new ZapytanieAnalizy(@"
SELECT  t.tw_Id            AS TwId,
        t.tw_Symbol        AS Symbol,
        t.tw_Nazwa         AS Nazwa,
        t.tw_JednMiary     AS [Jm podstawowa],
        t.tw_JednMiarySprz AS [Jm sprzedaży],
        t.tw_JednMiaryZak  AS [Jm zakupu]
FROM    tw__Towar t
WHERE   ISNULL(t.tw_Zablokowany, 0) = 0
  AND ( ISNULL(t.tw_JednMiarySprz, '') = ''
     OR t.tw_JednMiarySprz <> LTRIM(RTRIM(t.tw_JednMiarySprz))
     OR t.tw_JednMiarySprz <> LOWER(t.tw_JednMiarySprz) COLLATE Polish_CS_AS
     OR ISNULL(t.tw_JednMiaryZak, '') = ''
     OR t.tw_JednMiaryZak <> LTRIM(RTRIM(t.tw_JednMiaryZak)) )
ORDER BY t.tw_Symbol;",
                null,
                "TwId", "Symbol", "Nazwa")
            { SqlLicznika = "SELECT COUNT(*) FROM tw__Towar;" };
        }

        /// <summary>
        /// Rows with a sales unit are clean even when the purchase unit is empty, because filling
        /// that is not counted as guessing here.
        /// </summary>
        protected override OcenaWiersza Ocen(IDictionary<string, object> wiersz, NormalizujJednostkiParams p)
        {
            // Brak jednostki sprzedaży oznacza wstawienie domyślnej, czyli zgadywanie.
            if (string.IsNullOrWhiteSpace(Tekst(wiersz, "Jm sprzedaży")))
                return OcenaWiersza.Ostrzezenie("brak jednostki → " + p.JednostkaDomyslna);
            return OcenaWiersza.Czysty();
        }

        protected override string Komunikat(AnalysisResult wynik, NormalizujJednostkiParams p)
        {
            // The count comes from ZOstrzezeniem, which only Ocen's missing-sales-unit warning
            // produces.
            if (wynik.ZOstrzezeniem == 0)
                return null;
            return wynik.ZOstrzezeniem + " kartotek nie ma jednostki sprzedaży — dostaną „" +
                   p.JednostkaDomyslna + "”. Rekordy startują odznaczone, bo to zgadywanie.";
        }

        protected override Task<ExecutionResult> ExecuteAsync(ITaskContext ctx, NormalizujJednostkiParams p,
            IReadOnlyList<Finding> zatwierdzone, CancellationToken ct)
        {
            return WykonajPoKoleiAsync(ctx, zatwierdzone, async (f, token) =>
            {
                // The value comes from the finding's "Jm sprzedaży" column, so it reflects the
                // unit as it was at analysis time.
                var sprzedaz = Ujednolic(f.Wartosc<string>("Jm sprzedaży"), p);
                // Jm zakupu wypełniamy tylko wtedy, gdy zadanie ma ją ujednolicić.
                var zakup = p.RownajZakup ? Ujednolic(f.Wartosc<string>("Jm zakupu"), p) : null;

                // The repository returns a string describing the card's units, which is written
                // into the undo comment as it is.
                var aktualna = await _sfera.UstawJednostkiAsync(
                    ctx.Sfera, f.KluczInt, sprzedaz, zakup, token).ConfigureAwait(false);

                ctx.Undo?.DopiszKomentarz("Sfera: tw_Id=" + f.KluczInt + " " + f.Etykieta + " · " + aktualna);
                // With both units, for example "Jm = szt. / kg"; without a purchase unit, just "Jm
                // = szt.".
                return "Jm = " + sprzedaz + (zakup == null ? string.Empty : " / " + zakup);
            }, ct);
        }

        private static string Ujednolic(string jednostka, NormalizujJednostkiParams p)
        {
            // The value is trimmed first, so "  SZT " becomes "SZT" and null becomes empty.
            var wartosc = (jednostka ?? string.Empty).Trim();
            // An empty result takes the trimmed fallback: an empty unit with the default gives
            // "szt.".
            if (wartosc.Length == 0)
                wartosc = p.JednostkaDomyslna.Trim();
            // Lowercasing is invariant, so "KG" becomes "kg" no matter what the current culture
            // is.
            return p.MaleLitery ? wartosc.ToLowerInvariant() : wartosc;
        }

        private static string Tekst(IDictionary<string, object> wiersz, string kolumna)
        {
            // A missing column or null becomes empty, which Ocen then treats as a missing unit.
            return wiersz.TryGetValue(kolumna, out var v) && v != null
                ? v.ToString()
                : string.Empty;
        }
    }
}
