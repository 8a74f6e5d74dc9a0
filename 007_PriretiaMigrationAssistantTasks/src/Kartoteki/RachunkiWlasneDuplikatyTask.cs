/*
 * Reports the company's own bank accounts (rb_TypObiektu 0) and shows how many own accounts share
 * each normalized number. The SQL does the normalizing and the windowed count. Ocen turns that
 * count into a clean or warning grade. Pokazac uses the same count to hide unique numbers when
 * TylkoDuplikaty is on. Nothing is written: Akcja is the fixed text "raport".
 */
using System;
using System.Globalization;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Kartoteki
{
    /// <summary>Parametry duplikatów rachunków własnych.</summary>
    public sealed class RachunkiWlasneDuplikatyParams : ITaskParameters
    {
        /// <summary>
        /// Defaults to true. Only Pokazac reads it.
        /// </summary>
        [Param("Pokaż tylko duplikaty",
               Podpowiedz = "wyłączone: lista wszystkich rachunków własnych",
               Kolejnosc = 10)]
        public bool TylkoDuplikaty { get; set; } = true;

        public ValidationResult Waliduj() => ValidationResult.Ok;
    }

    /// <summary>
    /// Rachunki własne firmy (<c>rb_TypObiektu = 0</c>) z powtarzającym się numerem NRB.
    /// </summary>
    /// <remarks>
    /// <para>Firma posiada zwykle kilka rachunków – rozliczeniowy, wynagrodzeń, walutowy – i to
    /// normalne. Problemem jest ten sam numer przypięty do dwóch rekordów ewidencji.</para>
    ///
    /// <para>Normalizacja numeru: kolumna <c>rb_NumerZnormalizowany</c>, a gdy jest pusta –
    /// <c>rb_Numer</c> bez spacji i myślników.</para>
    /// </remarks>
    [MigrationTask(Id = "kartoteki.rachunki-wlasne-duplikaty", Nazwa = "Rachunki własne z powtórzonym numerem", Kategoria = TaskCategory.Kartoteki,
        Resources = TaskResources.Sql, Ryzyko = TaskRisk.BezZapisu, Odwracalne = false, Podstawowe = false,
        Wplyw = WplywNaMigracje.Higiena)]
    public sealed class RachunkiWlasneDuplikatyTask : ZadanieSqloweBase<RachunkiWlasneDuplikatyParams>
    {
        protected override string Akcja(RachunkiWlasneDuplikatyParams p) => "raport";

        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, RachunkiWlasneDuplikatyParams p)
        {
            // The normalized number falls back to rb_Numer with spaces and hyphens removed when
            // rb_NumerZnormalizowany is null or empty, so "12 3456-78" becomes "12345678".
            // Accounts whose result is empty are dropped before the window COUNT runs, so they
            // never count as duplicates. Sorting by the normalized number keeps duplicates next to
            // each other.
            return new ZapytanieAnalizy(@"
;WITH wlasne AS (
    SELECT  r.rb_Id, r.rb_Numer, r.rb_Nazwa, r.rb_IdWaluty,
            ISNULL(NULLIF(r.rb_NumerZnormalizowany, ''),
                   REPLACE(REPLACE(ISNULL(r.rb_Numer, ''), ' ', ''), '-', '')) AS NumerCyfry
    FROM    rb__RachBankowy r
    WHERE   r.rb_TypObiektu = 0
)
SELECT  w.rb_Id      AS RbId,
        w.rb_Nazwa   AS Nazwa,
        w.rb_Numer   AS Numer,
        w.rb_IdWaluty AS Waluta,
        COUNT(*) OVER (PARTITION BY w.NumerCyfry) AS [Rachunków z numerem]
FROM    wlasne w
WHERE   w.NumerCyfry <> ''
ORDER BY w.NumerCyfry, w.rb_Id;",
                kluczGidu: "RbId", doWyszukania: new[] { "Nazwa", "Numer" });
        }

        protected override OcenaWiersza Ocen(System.Collections.Generic.IDictionary<string, object?> wiersz,
                                             RachunkiWlasneDuplikatyParams p)
        {
            // Wiersze unikalne ukrywa Pokazac, gdy włączono p.TylkoDuplikaty.
            var liczba = Liczba(wiersz, "Rachunków z numerem");
            // A count of 1, or a missing count read as 0, is clean with "unikalny". A count of 3
            // gives the warning "numer x3".
            return liczba <= 1
                ? OcenaWiersza.Czysty("unikalny")
                : OcenaWiersza.Ostrzezenie($"numer x{liczba}");
        }

        /// <summary>
        /// When the flag is off, every row is shown. When it is on, only rows whose number appears
        /// more than once are shown.
        /// </summary>
        protected override bool Pokazac(System.Collections.Generic.IDictionary<string, object?> wiersz,
                                        OcenaWiersza ocena, RachunkiWlasneDuplikatyParams p)
            => !p.TylkoDuplikaty || Liczba(wiersz, "Rachunków z numerem") > 1;

        /// <summary>
        /// Returns 0 for an absent key or a null value. Anything else goes through Convert.ToInt32
        /// with the invariant culture.
        /// </summary>
        private static int Liczba(System.Collections.Generic.IDictionary<string, object?> wiersz, string kolumna)
            => wiersz.TryGetValue(kolumna, out var v) && v is not null
                ? Convert.ToInt32(v, CultureInfo.InvariantCulture)
                : 0;
    }
}
