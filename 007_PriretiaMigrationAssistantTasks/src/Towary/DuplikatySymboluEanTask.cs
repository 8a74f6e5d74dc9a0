using System;
using System.Collections.Generic;
using System.Globalization;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Tasks;
using Priretia.MigrationAssistant.Tasks.Wspolne;

namespace Priretia.MigrationAssistant.Tasks.Towary
{
    /// <summary>
    /// Wyszukuje kartoteki, których symbol lub kod kreskowy już występuje u innego towaru.
    ///
    /// Symbole w nexo są unikalne, a kod EAN też nie powinien się powtarzać.
    /// Scalanie kartotek to zadanie ręczne, bo użytkownik musi zdecydować, która wersja
    /// wygrywa. Tu wypisujemy tylko kolizje, żeby trafiły do raportu przed ruszeniem migracji.
    ///
    /// Kod EAN szukamy najpierw w polu tw_PodstKodKresk, a gdy puste — w tw_KodKreskowy.
    /// </summary>
    [MigrationTask(Id = "towary.duplikaty-symbolu-ean", Nazwa = "Powtórzone symbole i kody EAN", Kategoria = TaskCategory.Towary,
        Resources = TaskResources.Sql, Ryzyko = TaskRisk.BezZapisu, Odwracalne = false, Podstawowe = true,
        Wplyw = WplywNaMigracje.Bloker)]
    public sealed class DuplikatySymboluEanTask : ZadanieSqloweBase<DuplikatySymboluEanParams>
    {
        protected override string Akcja(DuplikatySymboluEanParams p) => "raport";

        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, DuplikatySymboluEanParams p)
        {
            // The first trimmed basic barcode wins; only when it is empty does an arbitrary first
            // entry from the barcode table take its place.
            return new ZapytanieAnalizy(@"
;WITH kody AS (
    SELECT  t.tw_Id, t.tw_Symbol, t.tw_Nazwa,
            ISNULL(NULLIF(LTRIM(RTRIM(ISNULL(t.tw_PodstKodKresk, ''))), ''),
                   (SELECT TOP (1) k.kk_Kod FROM tw_KodKreskowy k WHERE k.kk_IdTowar = t.tw_Id)) AS Ean
    FROM    tw__Towar t
),
zliczone AS (
    SELECT  k.tw_Id, k.tw_Symbol, k.tw_Nazwa, k.Ean,
            COUNT(*) OVER (PARTITION BY UPPER(LTRIM(RTRIM(k.tw_Symbol)))) AS KartZSymbolem,
            COUNT(*) OVER (PARTITION BY NULLIF(LTRIM(RTRIM(ISNULL(k.Ean, ''))), '')) AS KartZEan
    FROM    kody k
)
SELECT  z.tw_Id            AS TwId,
        z.tw_Symbol        AS Symbol,
        z.tw_Nazwa         AS Nazwa,
        z.Ean              AS EAN,
        z.KartZSymbolem    AS [Kart z symbolem],
        z.KartZEan         AS [Kart z EAN]
FROM    zliczone z
WHERE   z.KartZSymbolem > 1
   OR   (z.Ean IS NOT NULL AND LTRIM(RTRIM(z.Ean)) <> '' AND z.KartZEan > 1)
ORDER BY z.tw_Symbol;",
                null,
                "TwId", "Symbol", "Nazwa")
                { SqlLicznika = "SELECT COUNT(*) FROM tw__Towar;" };
        }

        protected override OcenaWiersza Ocen(IDictionary<string, object> wiersz, DuplikatySymboluEanParams p)
        {
            var symbol = Liczba(wiersz, "Kart z symbolem");
            var ean = Liczba(wiersz, "Kart z EAN");

            // Symbol collisions are reported first, so a row that collides on both symbol and EAN
            // shows only the symbol reason.
            if (p.SprawdzajSymbole && symbol > 1)
                return OcenaWiersza.Ostrzezenie("symbol x" + symbol);
            if (p.SprawdzajEan && ean > 1)
                return OcenaWiersza.Ostrzezenie("EAN x" + ean);

            return OcenaWiersza.Czysty();
        }

        /// <summary>
        /// Rows evaluated as clean are dropped from the view, which is how switched-off checks
        /// filter the list.
        /// </summary>
        protected override bool Pokazac(IDictionary<string, object> wiersz, OcenaWiersza ocena,
            DuplikatySymboluEanParams p) =>
            // Wiersze z kolizją tylko w niesprawdzanym polu nie pojawiają się w ogóle.
            ocena.Waga != Core.Findings.Severity.Czysty;

        protected override string Komunikat(AnalysisResult wynik, DuplikatySymboluEanParams p)
        {
            return wynik.Pusty
                ? null
                : "Symbole i kody EAN muszą być unikalne w nexo. To raport — zadanie nie scala kartotek.";
        }

        private static int Liczba(IDictionary<string, object> wiersz, string kolumna)
        {
            if (!wiersz.TryGetValue(kolumna, out var wartosc) || wartosc == null)
                return 0;
            // Both counts come from COUNT(*) windows, so they always fit in an int.
            return Convert.ToInt32(wartosc, CultureInfo.InvariantCulture);
        }
    }
}
