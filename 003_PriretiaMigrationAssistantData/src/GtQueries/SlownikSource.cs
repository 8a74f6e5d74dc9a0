/*
 * Supplies picklist entries (key and label pairs) for dictionaries chosen by name. The document
 * type lists come from the static TypyDokumentowGt symbols without touching the database. Every
 * other list is read through an analysis session taken from the factory. Plain lookup tables go
 * through ZBazyAsync. Flags go through FlagiAsync, which finds the flag group by name and falls
 * back to a number. Custom field names go through PolaStandardoweAsync, which reads eight name
 * columns of a parameter table. An unknown dictionary name returns an empty list, not an error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Parameters;

namespace Priretia.MigrationAssistant.Data.GtQueries;

/// <summary>
/// Źródło słowników PODPIĘTE do BAZY — lista dobierana WG nazwy słownika, nie ta sama dla wszystkich.
/// </summary>
/// <remarks>
/// <para>Flagi leżą w <c>fl__Flagi</c>, pogrupowane w <c>fl_Grupy</c>. Grupa jest szukana po nazwie
/// (z zapasowym numerem), a wartością pozycji jest tekst flagi.</para>
/// <para>Pola własne (<c>..._Pole1..8</c>) mają nazwy w osobnej tabeli parametrów dla kontrahentów
/// i dla towarów — stąd słowniki <c>PolaWlasneKontrahentow</c>/<c>PolaWlasneTowarow</c>, a nie jeden wspólny.</para>
/// </remarks>
public sealed class SlownikSource : ISlownikSource
{
    /// <summary>Grupa flag kartoteki kontrahenta (<c>fl_Grupy</c> w GT); dobierana po nazwie.</summary>
    private const string NazwaGrupyKontrahenci = "Kontrahenci";

    /// <summary>Numer tej grupy w GT. Zapasowy, gdy nazwa nie pasuje.</summary>
    private const int GrupaFlagKontrahenci = 18;

    /// <summary>Grupa flag kartoteki towaru; dobierana wzorcem LIKE.</summary>
    private const string NazwaGrupyTowary = "Towary%";

    /// <summary>Numer tej grupy w GT. Zapasowy, gdy nazwa nie pasuje.</summary>
    private const int GrupaFlagTowary = 19;

    /// <summary>
    /// The factory is asked for an analysis session, with a null logger, on every database-backed
    /// call. This class holds no session of its own.
    /// </summary>
    private readonly ISqlSessionFactory _sesje;

    /// <summary>Tworzy źródło słowników na fabryce sesji analizy.</summary>
    public SlownikSource(ISqlSessionFactory sesje) => _sesje = sesje ?? throw new ArgumentNullException(nameof(sesje));

    /// <inheritdoc />
    public async Task<IReadOnlyList<SlownikPozycja>> PobierzAsync(string nazwaSlownika, CancellationToken ct)
    {
        // A C# switch on a string compares exactly, so a name that differs only in letter case
        // falls through to the empty default.
        switch (nazwaSlownika)
        {
            case "TypyDokHandlowych":
                // The key is the document symbol and the label is its name from TypyDokumentowGt.
                // No query is made for these three lists.
                return TypyDokumentowGt.SymboleHandlowe.Select(s => new SlownikPozycja(s, TypyDokumentowGt.Nazwa(s))).ToArray();
            case "TypyDokKontrahenta":
                return TypyDokumentowGt.SymboleKontrahenta.Select(s => new SlownikPozycja(s, TypyDokumentowGt.Nazwa(s))).ToArray();
            case "TypyDokMagazynowych":
                return TypyDokumentowGt.SymboleMagazynowe.Select(s => new SlownikPozycja(s, TypyDokumentowGt.Nazwa(s))).ToArray();
            case "Magazyny":
                return await ZBazyAsync("SELECT mag_Id AS Klucz, mag_Nazwa AS Etykieta FROM sl_Magazyn ORDER BY mag_Nazwa;", ct).ConfigureAwait(false);
            case "GrupyKontrahentow":
                return await ZBazyAsync("SELECT grk_Id AS Klucz, grk_Nazwa AS Etykieta FROM sl_GrupaKh ORDER BY grk_Nazwa;", ct).ConfigureAwait(false);
            case "GrupyTowarow":
                return await ZBazyAsync("SELECT grt_Id AS Klucz, grt_Nazwa AS Etykieta FROM sl_GrupaTw ORDER BY grt_Nazwa;", ct).ConfigureAwait(false);
            case "StawkiVat":
                // When vat_Nazwa is NULL the label falls back to vat_Symbol. Rows with a NULL
                // visibility flag count as visible.
                return await ZBazyAsync(
                    "SELECT vat_Id AS Klucz, " +
                    "ISNULL(vat_Nazwa, vat_Symbol) AS Etykieta " +
                    "FROM sl_StawkaVAT WHERE ISNULL(vat_CzyWidoczna, 1) = 1 ORDER BY vat_Pozycja, vat_Nazwa;", ct).ConfigureAwait(false);
            case "FormyPlatnosci":
                // A NULL fp_Aktywna is treated as active, so only rows explicitly marked inactive
                // are hidden.
                return await ZBazyAsync("SELECT fp_Id AS Klucz, fp_Nazwa AS Etykieta FROM sl_FormaPlatnosci WHERE ISNULL(fp_Aktywna, 1) = 1 ORDER BY fp_Nazwa;", ct).ConfigureAwait(false);
            case "Cenniki":
                return await ZBazyAsync("SELECT cs_Id AS Klucz, ISNULL(cs_Nazwa, cs_Tytul) AS Etykieta FROM cen_CennikSzablon ORDER BY cs_Nazwa;", ct).ConfigureAwait(false);
            case "Operatorzy":
                // The label is the login followed by the full name in brackets. Example: login
                // "op1" with only the surname "Zet" gives "op1 (Zet)". With both name parts NULL,
                // the trimmed text is empty, NULLIF turns it into NULL, the whole bracket becomes
                // NULL, ISNULL replaces it with an empty string, and the label is just "op1".
                return await ZBazyAsync(
                    "SELECT uz_Id AS Klucz, " +
                    "uz_Login + ISNULL(' (' + NULLIF(LTRIM(RTRIM(" +
                    "ISNULL(uz_Imie, '') + ' ' + ISNULL(uz_Nazwisko, ''))), '') + ')', '') " +
                    "AS Etykieta FROM pd_Uzytkownik ORDER BY uz_Login;", ct).ConfigureAwait(false);
            case "JednostkiMiary":
                // Units are taken from goods records rather than a lookup table. Trimming happens
                // before DISTINCT, so "szt " and "szt" merge into one entry, and empty or NULL
                // units are skipped.
                return await ZBazyAsync(
                    "SELECT DISTINCT LTRIM(RTRIM(tw_JednMiarySprz)) AS Klucz, " +
                    "LTRIM(RTRIM(tw_JednMiarySprz)) AS Etykieta FROM tw__Towar " +
                    "WHERE ISNULL(tw_JednMiarySprz, '') <> '' ORDER BY 1;", ct).ConfigureAwait(false);
            case "CechyKontrahentow":
                return await ZBazyAsync("SELECT ckh_Id AS Klucz, ckh_Nazwa AS Etykieta FROM sl_CechaKh ORDER BY ckh_Nazwa;", ct).ConfigureAwait(false);
            // Flagi dobrane po NAZWIE grupy, z numerem grupy jako zapasem.
            case "FlagiKontrahentow":
                // The name has no wildcard, so LIKE matches it exactly. Group 18 is used only when
                // no group has that name.
                return await FlagiAsync(NazwaGrupyKontrahenci, GrupaFlagKontrahenci, ct).ConfigureAwait(false);
            case "FlagiTowarow":
                // The trailing % matches any group whose name starts with Towary. If several
                // match, the lowest flp_Id wins.
                return await FlagiAsync(NazwaGrupyTowary, GrupaFlagTowary, ct).ConfigureAwait(false);
            case "PolaWlasneKontrahentow":
                // The eight khp_Nazwa columns of kh_ParametrG become labels for the keys kh_Pole1
                // to kh_Pole8.
                return await PolaStandardoweAsync("kh_ParametrG", "khp_Nazwa", "kh_Pole", ct).ConfigureAwait(false);
            case "PolaWlasneTowarow":
                return await PolaStandardoweAsync("tw_Parametr", "twp_Nazwa", "tw_Pole", ct).ConfigureAwait(false);
            default:
                return Array.Empty<SlownikPozycja>();
        }
    }

    /// <summary>
    /// The subquery returns NULL when no group name matches, and ISNULL then switches to
    /// numerGrupy. When a name does match, the number is ignored.
    /// </summary>
    private async Task<IReadOnlyList<SlownikPozycja>> FlagiAsync(string nazwaGrupy, int numerGrupy, CancellationToken ct)
    {
        // Tekst flagi, nie jej identyfikator, jest i kluczem, i etykietą.
        // Pustych słownik nie bierze.
        const string sql =
            "SELECT f.flg_Text AS Klucz, f.flg_Text AS Etykieta FROM fl__Flagi f " +
            "WHERE f.flg_IdGrupy = ISNULL(" +
            /* Grupa szukana po nazwie (LIKE); gdy jej nie ma — zapasowy numer grupy. */
            "       (SELECT TOP (1) g.flp_Id FROM fl_Grupy g " +
            "          WHERE g.flp_Nazwa LIKE @nazwaGrupy ORDER BY g.flp_Id), @numerGrupy) " +
            "ORDER BY f.flg_Numer;";
        var wiersze = await _sesje.DlaAnalizy(null).QueryAsync<Wiersz>(sql,
            new { nazwaGrupy, numerGrupy },
            ct).ConfigureAwait(false);
        // Only Klucz is used, because it holds the same flag text as Etykieta. Whitespace-only
        // texts are dropped and the rest are trimmed. Duplicate texts are not merged.
        return wiersze.Select(w => Convert.ToString(w.Klucz))
            .Where(nazwa => !string.IsNullOrWhiteSpace(nazwa))
            .Select(nazwa => new SlownikPozycja(nazwa!.Trim(), nazwa.Trim()))
            .ToArray();
    }

    private async Task<IReadOnlyList<SlownikPozycja>> ZBazyAsync(string sql, CancellationToken ct)
    {
        var wiersze = await _sesje.DlaAnalizy(null).QueryAsync<Wiersz>(sql, null, ct).ConfigureAwait(false);
        // Keys of any column type become text through Convert.ToString, so mag_Id 3 becomes "3". A
        // blank label falls back to that key text.
        return wiersze.Select(w => new SlownikPozycja(Convert.ToString(w.Klucz), string.IsNullOrWhiteSpace(w.Etykieta) ? Convert.ToString(w.Klucz) : w.Etykieta)).ToArray();
    }

    private async Task<IReadOnlyList<SlownikPozycja>> PolaStandardoweAsync(string tabelaParametrow, string prefiksNazwy, string prefiksPola, CancellationToken ct)
    {
        // Builds "khp_Nazwa1 AS Nazwa1, …, khp_Nazwa8 AS Nazwa8" so the columns map onto the
        // WierszEtykiet properties.
        var kolumny = string.Join(", ", Enumerable.Range(1, 8)
            .Select(i => prefiksNazwy + i + " AS Nazwa" + i));
        // Table and column prefixes come only from the fixed literals in PobierzAsync. Only the
        // first row of the parameter table is read.
        var sql = "SELECT TOP (1) " + kolumny + " FROM " + tabelaParametrow + ";";
        var wiersze = await _sesje.DlaAnalizy(null).QueryAsync<WierszEtykiet>(sql, null, ct).ConfigureAwait(false);
        var z = wiersze.FirstOrDefault();
        // An empty parameter table gives an empty dictionary.
        if (z is null) return Array.Empty<SlownikPozycja>();
        var nazwy = new[] { z.Nazwa1, z.Nazwa2, z.Nazwa3, z.Nazwa4, z.Nazwa5, z.Nazwa6, z.Nazwa7, z.Nazwa8 };
        var pozycje = new List<SlownikPozycja>();
        for (var i = 0; i < nazwy.Length; i++)
        {
            // Blank names are skipped, but the loop index keeps the column number. Example: Nazwa1
            // "Region", Nazwa2 empty, Nazwa3 "Opiekun" give kh_Pole1 "Region" and kh_Pole3
            // "Opiekun", with no kh_Pole2.
            if (string.IsNullOrWhiteSpace(nazwy[i])) continue;
            pozycje.Add(new SlownikPozycja(prefiksPola + (i + 1), nazwy[i]!.Trim()));
        }
        return pozycje;
    }

    /// <summary>
    /// Klucz is typed object because the queries return integer ids for some dictionaries and text
    /// for others.
    /// </summary>
    private sealed class Wiersz
    {
        public object? Klucz { get; set; }
        public string? Etykieta { get; set; }
    }

    /// <summary>
    /// The eight properties match the Nazwa1 to Nazwa8 aliases built in PolaStandardoweAsync.
    /// </summary>
    private sealed class WierszEtykiet
    {
        public string? Nazwa1 { get; set; }
        public string? Nazwa2 { get; set; }
        public string? Nazwa3 { get; set; }
        public string? Nazwa4 { get; set; }
        public string? Nazwa5 { get; set; }
        public string? Nazwa6 { get; set; }
        public string? Nazwa7 { get; set; }
        public string? Nazwa8 { get; set; }
    }
}
