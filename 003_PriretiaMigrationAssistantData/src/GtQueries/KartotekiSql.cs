namespace Priretia.MigrationAssistant.Data.GtQueries;

/// <summary>
/// Zapytania do kartotek ujętych w obiegu.
/// </summary>
public static class KartotekiSql
{
    /// <summary>
    /// Aktywni pracownicy bez żadnego dokumentu, umowy o pracę, umowy cywilnoprawnej ani
    /// rozrachunku - <c>NOT EXISTS</c> zamiast JOIN-a do filtrowanego zbioru.
    /// </summary>
    public const string PracownicyBezPowiazan = @"
SELECT  p.pr_Id         AS PrId,
        p.pr_Nazwisko   AS Nazwisko,
        p.pr_Imie       AS Imię,
        p.pr_Aktywny    AS Aktywny,
        (SELECT COUNT(*) FROM dok__Dokument d WHERE d.dok_PersonelId = p.pr_Id) AS [Dokumentów],
        (SELECT COUNT(*) FROM pl_UmowaOPrace u WHERE u.up_IdPracownika = p.pr_Id)  AS [Umów o pracę],
        (SELECT COUNT(*) FROM pl_UmowaCP c     WHERE c.ucp_IdPracownika = p.pr_Id) AS [Umów cywilnoprawnych],
        (SELECT COUNT(*) FROM nz__Finanse f
          WHERE f.nzf_IdObiektu = p.pr_Id AND f.nzf_TypObiektu = 2)               AS [Rozrachunków]
FROM    pr_Pracownik p
WHERE   ISNULL(p.pr_Aktywny, 0) = 1
  AND   NOT EXISTS (SELECT 1 FROM dok__Dokument d WHERE d.dok_PersonelId = p.pr_Id)
  AND   NOT EXISTS (SELECT 1 FROM pl_UmowaOPrace u WHERE u.up_IdPracownika = p.pr_Id)
  AND   NOT EXISTS (SELECT 1 FROM pl_UmowaCP c WHERE c.ucp_IdPracownika = p.pr_Id)
  AND   NOT EXISTS (SELECT 1 FROM nz__Finanse f
                     WHERE f.nzf_IdObiektu = p.pr_Id AND f.nzf_TypObiektu = 2)
ORDER BY p.pr_Nazwisko, p.pr_Imie;";

    /// <summary>
    /// Rachunki własne firmy (<c>rb_TypObiektu = 0</c>) z liczbą rachunków o tym samym numerze.
    /// Numer porównywany w postaci <c>rb_NumerZnormalizowany</c>, a przy pustej kolumnie
    /// w postaci bez spacji i myślników - dwa rachunki z myślnikiem i bez niego tworzą
    /// jedną grupę.
    /// </summary>
    public const string RachunkiWlasneDuplikaty = @"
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
ORDER BY w.NumerCyfry, w.rb_Id;";

    /// <summary>
    /// Instytucje bez żadnego powiązania w finansach ani rachunku bankowego.
    /// </summary>
    public const string InstytucjeBezUzycia = @"
SELECT  i.is_Id      AS IsId,
        i.is_Symbol  AS Symbol,
        a.adr_Nazwa  AS Nazwa,
        i.is_Rodzaj  AS Rodzaj,
        i.is_KodUS   AS [Kod US]
FROM    is__Instytucja i
LEFT JOIN adr__Ewid a ON a.adr_IdObiektu = i.is_Id AND a.adr_TypAdresu = 5
WHERE   NOT EXISTS (
            SELECT 1 FROM nz__Finanse f
            WHERE f.nzf_IdObiektu = i.is_Id AND f.nzf_TypObiektu = 3
        )
  AND   NOT EXISTS (
            SELECT 1 FROM rb__RachBankowy r
            WHERE r.rb_IdObiektu = i.is_Id AND r.rb_TypObiektu = 3
        )
ORDER BY a.adr_Nazwa, i.is_Symbol;";

    /// <summary>
    /// Pełny wiersz instytucji do kopii przed zmianą.
    /// </summary>
    public const string InstytucjaPelnyWiersz = @"SELECT * FROM is__Instytucja WHERE is_Id = @id;";
}
