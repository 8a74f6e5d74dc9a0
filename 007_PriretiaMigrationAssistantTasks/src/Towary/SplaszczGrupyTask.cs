/*
 * Shortens product group names that encode a path with a separator and have more segments than
 * MaksPoziom. The SQL picks candidate groups and counts their cards. Ocen recomputes the new name
 * with Skroc and excludes names that would end up empty, unchanged, or, if asked, groups that hold
 * cards. The update base receives grt_Nazwa in sl_GrupaTw, keyed by grt_Id, as new and old values
 * that both come from the stored "Nazwa przed".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Tasks;
using Priretia.MigrationAssistant.Tasks.Wspolne;

namespace Priretia.MigrationAssistant.Tasks.Towary
{
    /// <summary>
    /// Spłaszcza drzewo grup towarowych zakodowane w nazwach grup.
    ///
    /// GT nie ma drzewa grup towarowych. Hierarchia przychodzi z systemu źródłowego
    /// zakodowana w nazwie grupy separatorem i bywa głębsza niż zadany poziom —
    /// wtedy nazwa jest skracana do ostatnich segmentów ścieżki.
    /// </summary>
    [MigrationTask(Id = "towary.splaszcz-grupy", Nazwa = "Spłaszczenie grup towarowych", Kategoria = TaskCategory.Towary,
        Resources = TaskResources.Sql | TaskResources.SqlWrite, Ryzyko = TaskRisk.Niskie, Odwracalne = true, Podstawowe = false,
        Wplyw = WplywNaMigracje.Higiena)]
    public sealed class SplaszczGrupyTask : ZadanieAktualizacjiSql<SplaszczGrupyParams>
    {
        /// <summary>
        /// Table and key column that the update base targets with the NoweWartosci/StareWartosci
        /// pairs.
        /// </summary>
        protected override string Tabela => "sl_GrupaTw";
        protected override string KolumnaKlucza => "grt_Id";

        protected override string Akcja(SplaszczGrupyParams p) => "Skróć nazwę";

        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, SplaszczGrupyParams p)
        {
            // The segment count is the length drop after removing the separator, plus one. For
            // "A\B\C" that is 5 - 3 + 1 = 3. This equals the number of separators plus one only
            // for a one-character separator.
            var zap = new ZapytanieAnalizy(@"
SELECT  g.grt_Id     AS GrtId,
        g.grt_Nazwa  AS [Nazwa przed],
        LEN(g.grt_Nazwa) - LEN(REPLACE(g.grt_Nazwa, @separator, '')) + 1 AS Segmentów,
        (SELECT COUNT(*) FROM tw__Towar t WHERE t.tw_IdGrupa = g.grt_Id) AS Kartotek
FROM    sl_GrupaTw g
WHERE   CHARINDEX(@separator, g.grt_Nazwa) > 0
  AND   LEN(g.grt_Nazwa) - LEN(REPLACE(g.grt_Nazwa, @separator, '')) + 1 > @maksPoziom
ORDER BY g.grt_Nazwa;",
                new { separator = p.Separator, maksPoziom = p.MaksPoziom },
                "GrtId", "Nazwa przed");
            // Segmentów is not read by Ocen, which recounts the segments itself through Skroc.
            zap.KolumnyTechniczne = new[] { "Segmentów" };
            return zap;
        }

        protected override OcenaWiersza Ocen(IDictionary<string, object> wiersz, SplaszczGrupyParams p)
        {
            var przed = Tekst(wiersz, "Nazwa przed");
            // Skroc may disagree with the SQL count. For "A\\B" the SQL sees 3 segments, but Skroc
            // sees 2 non-empty ones, returns the name unchanged, and the row is excluded.
            var po = Skroc(przed, p);

            if (string.IsNullOrWhiteSpace(po))
                return OcenaWiersza.Wykluczony("nazwa zostałaby pusta");
            if (string.Equals(przed, po, StringComparison.Ordinal))
                return OcenaWiersza.Wykluczony("nic do skrócenia");

            var kartotek = Liczba(wiersz, "Kartotek");
            // The card count is checked only after the name checks, so an unchanged name is
            // reported as such even when the group holds cards.
            if (p.PomijajZKartotekami && kartotek > 0)
                return OcenaWiersza.Wykluczony(kartotek + " kartotek");

            // With MaksPoziom 2, "A\B\C" previews as "→ B \ C", with spaces added around the
            // separator.
            return OcenaWiersza.Czysty("→ " + po);
        }

        protected override string Komunikat(AnalysisResult wynik, SplaszczGrupyParams p)
        {
            return wynik.Pusty
                ? null
                : "GT nie ma drzewa grup towarowych — zadanie skraca nazwy kodujące ścieżkę separatorem „" +
                  p.Separator + "” do " + p.MaksPoziom + " segmentów.";
        }

        /// <summary>
        /// The name is recomputed from the analysed name, so with the same parameters it matches
        /// the preview from Ocen.
        /// </summary>
        protected override IDictionary<string, object> NoweWartosci(Finding f, SplaszczGrupyParams p) =>
            new Dictionary<string, object> { ["grt_Nazwa"] = Skroc(f.Wartosc<string>("Nazwa przed"), p) };

        /// <summary>
        /// The old value is the analysed name, stored under the same column as the new one.
        /// </summary>
        protected override IDictionary<string, object> StareWartosci(Finding f, SplaszczGrupyParams p) =>
            new Dictionary<string, object> { ["grt_Nazwa"] = f.Wartosc<string>("Nazwa przed") };

        private static string Skroc(string nazwa, SplaszczGrupyParams p)
        {
            if (string.IsNullOrWhiteSpace(nazwa))
                return nazwa;

            // Segments are trimmed and empty ones dropped, so doubled or trailing separators do
            // not count as levels.
            var segmenty = nazwa.Split(new[] { p.Separator }, StringSplitOptions.None)
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .ToArray();

            // A name that is short enough is returned only trimmed, not rejoined, so its original
            // spacing stays.
            if (segmenty.Length <= p.MaksPoziom)
                return nazwa.Trim();

            // Zostawiamy ogon ścieżki: ogólne kategorie z przodu, najbardziej
            // szczegółowe z tyłu dają grupie znaczenie.
            return string.Join(" " + p.Separator + " ", segmenty.Skip(segmenty.Length - p.MaksPoziom));
        }

        private static string Tekst(IDictionary<string, object> wiersz, string kolumna)
        {
            return wiersz.TryGetValue(kolumna, out var v) && v != null ? v.ToString() : string.Empty;
        }

        private static int Liczba(IDictionary<string, object> wiersz, string kolumna)
        {
            // A missing column or null reads as 0 cards, which never triggers the card exclusion.
            return wiersz.TryGetValue(kolumna, out var v) && v != null
                ? Convert.ToInt32(v, CultureInfo.InvariantCulture)
                : 0;
        }
    }
}
