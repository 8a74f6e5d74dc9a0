/*
 * Finds primary addresses of non-one-off contractors whose postal code is not in NN-NNN form,
 * whose town is empty or, with the space option on, whose town or street has stray spaces, and
 * turns each into a proposed update of adr__Ewid keyed by adr_Id. Ocen sorts rows into excluded,
 * warned and clean ones. NoweWartosci and StareWartosci build maps with the same keys for the same
 * options, so every written column has a matching before-value.
 */
using System.Collections.Generic;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Kontrahenci
{
    [MigrationTask(Id = "kontrahenci.normalizuj-adresy", Nazwa = "Kody pocztowe i spacje w adresach", Kategoria = TaskCategory.Kontrahenci,
        Resources = TaskResources.Sql | TaskResources.SqlWrite, Ryzyko = TaskRisk.Niskie, Odwracalne = true, Podstawowe = false,
        Wplyw = WplywNaMigracje.Higiena)]
    public sealed class NormalizujAdresyTask : ZadanieAktualizacjiSql<NormalizujAdresyParams>
    {
        protected override string Tabela => "adr__Ewid";
        protected override string KolumnaKlucza => "adr_Id";
        protected override string Akcja(NormalizujAdresyParams p) => "Popraw adres";

        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, NormalizujAdresyParams p)
        {
            // Only primary addresses (adr_TypAdresu = 1) of non-one-off contractors are checked;
            // "Kod po" is set only when the code has exactly 5 digits after removing dashes
            // and spaces, e.g. "61 123" or "61123" gives "61-123", otherwise NULL.
            var z = new ZapytanieAnalizy(@"
SELECT  a.adr_Id            AS AdrId,
        k.kh_Id             AS KhId,
        k.kh_Symbol         AS Symbol,
        a.adr_Nazwa         AS Nazwa,
        a.adr_Kod           AS [Kod przed],
        CASE
            WHEN REPLACE(REPLACE(ISNULL(a.adr_Kod, ''), '-', ''), ' ', '') LIKE '[0-9][0-9][0-9][0-9][0-9]'
                THEN SUBSTRING(REPLACE(REPLACE(a.adr_Kod, '-', ''), ' ', ''), 1, 2) + '-' +
                     SUBSTRING(REPLACE(REPLACE(a.adr_Kod, '-', ''), ' ', ''), 3, 3)
            ELSE NULL
        END                 AS [Kod po],
        a.adr_Miejscowosc   AS [Miejscowość],
        a.adr_Ulica         AS Ulica
FROM    kh__Kontrahent k
JOIN    adr__Ewid a
     ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1
WHERE   ISNULL(k.kh_Jednorazowy, 0) = 0
  AND ( ISNULL(a.adr_Kod, '') NOT LIKE '[0-9][0-9]-[0-9][0-9][0-9]'
     OR ISNULL(a.adr_Miejscowosc, '') = ''
        -- Spacje wykrywamy przez LIKE, nie przez porównanie z RTRIM: SQL Server ignoruje
        -- spacje końcowe przy równości ('Poznań ' = 'Poznań' jest prawdą), więc warunek
        -- oparty na <> RTRIM(...) byłby martwym kodem. Sprawdzone na serwerze 2026-09-07.
     OR ( @przytnijSpacje = 1
          AND ( a.adr_Miejscowosc LIKE ' %' OR a.adr_Miejscowosc LIKE '% '
             OR a.adr_Miejscowosc LIKE '%  %'
             OR a.adr_Ulica LIKE ' %' OR a.adr_Ulica LIKE '% '
             OR a.adr_Ulica LIKE '%  %' ) ) )
ORDER BY k.kh_Symbol;",
                new { przytnijSpacje = p.PrzytnijSpacje }, "AdrId", "Symbol", "Nazwa");
            // The counter counts all non-one-off contractors rather than addresses, so it shares
            // the contractor filter but none of the address conditions.
            z.SqlLicznika = "SELECT COUNT(*) FROM kh__Kontrahent WHERE ISNULL(kh_Jednorazowy, 0) = 0;";
            z.KolumnyTechniczne = new[] { "KhId" };
            return z;
        }

        protected override OcenaWiersza Ocen(IDictionary<string, object?> wiersz, NormalizujAdresyParams p)
        {
            // When the code is to be fixed, a row whose postal code cannot be rebuilt is excluded,
            // because writing "Kod po" would store NULL in adr_Kod.
            if (p.PoprawKodPocztowy && !(wiersz.TryGetValue("Kod po", out var kodPo) && kodPo is not null))
                return OcenaWiersza.Wykluczony("kod nierozpoznany");
            // The code check runs first, so a row with an unrecognised code and an empty town is
            // excluded rather than warned. An empty town only warns, because NoweWartosci has no
            // value to put there.
            if (wiersz.TryGetValue("Miejscowość", out var miejscowosc) && string.IsNullOrWhiteSpace(miejscowosc as string))
                return OcenaWiersza.Ostrzezenie("brak miejscowości");
            return OcenaWiersza.Czysty();
        }

        protected override IDictionary<string, object?> NoweWartosci(Finding f, NormalizujAdresyParams p)
        {
            var nowe = new Dictionary<string, object?>();
            // With the code option off, a row with a bad code is still listed but adr_Kod stays
            // out of the update.
            if (p.PoprawKodPocztowy) nowe["adr_Kod"] = f.Wartosc<string>("Kod po");
            // With the space option on, town and street are written for every row, even rows
            // listed only for their code. Clean values come back from Przytnij unchanged.
            if (p.PrzytnijSpacje)
            {
                nowe["adr_Miejscowosc"] = Przytnij(f.Wartosc<string>("Miejscowość"));
                nowe["adr_Ulica"] = Przytnij(f.Wartosc<string>("Ulica"));
            }
            return nowe;
        }

        protected override IDictionary<string, object?> StareWartosci(Finding f, NormalizujAdresyParams p)
        {
            // Kod przed is the code's before-value. The query does not alter town or street, so
            // their selected values serve as their own before-values.
            var stare = new Dictionary<string, object?>();
            if (p.PoprawKodPocztowy) stare["adr_Kod"] = f.Wartosc<string>("Kod przed");
            if (p.PrzytnijSpacje)
            {
                stare["adr_Miejscowosc"] = f.Wartosc<string>("Miejscowość");
                stare["adr_Ulica"] = f.Wartosc<string>("Ulica");
            }
            return stare;
        }

        /// <summary>Obcięcie spacji i usunięcie wewnętrznych podwójnych spacji.</summary>
        private static string? Przytnij(string? tekst)
        {
            // Null, empty and whitespace-only text is returned exactly as given, so a blank street
            // is not turned into an empty string.
            if (string.IsNullOrWhiteSpace(tekst)) return tekst;
            var wynik = tekst.Trim();
            // usuwamy podwójne spacje wewnętrzne (DOUBLE SPACE)
            while (wynik.Contains("  ")) wynik = wynik.Replace("  ", " ");
            return wynik;
        }
    }
}
