namespace Priretia.MigrationAssistant.Data.GtQueries;

/// <summary>
/// SQL kategorii Rozrachunki i płatności.
/// </summary>
public static class RozrachunkiSql
{
    /// <summary>Liczba dokumentów rozrachunkowych (należności i zobowiązań).</summary>
    public const string LiczbaRozrachunkow = """
        SELECT COUNT(*) FROM nz__Finanse WHERE nzf_Typ IN (39, 40);
        """;

    /// <summary>
    /// Dokumenty rozrachunkowe z resztą &gt; 0 i nie większą od podanego progu
    /// (<c>@prog</c>), bez nieściągalnych.
    /// </summary>
    public const string ResztyGroszowe = """
        SELECT  f.nzf_Id                AS FinId,
                f.nzf_Typ               AS Typ,
                CASE f.nzf_Typ
                     WHEN 39 THEN 'należność'
                     WHEN 40 THEN 'zobowiązanie'
                     WHEN 41 THEN 'spłata należności'
                     WHEN 42 THEN 'spłata zobowiązania'
                     WHEN 17 THEN 'spłata należności'
                     WHEN 18 THEN 'spłata zobowiązania'
                     WHEN 19 THEN 'spłata należności'
                     WHEN 20 THEN 'spłata zobowiązania'
                     ELSE         'inny dokument finansowy'
                END                     AS Rodzaj,
                f.nzf_NumerPelny        AS Numer,
                f.nzf_Data              AS Data,
                f.nzf_TerminPlatnosci   AS [Termin płatności],
                k.kh_Symbol             AS [Symbol kontrahenta],
                a.adr_Nazwa             AS [Nazwa kontrahenta],
                f.nzf_WartoscPierwotna  AS Kwota,
                f.nzf_Wartosc           AS Pozostało,
                f.nzf_IdWaluty          AS Waluta
        FROM    nz__Finanse f
        LEFT JOIN kh__Kontrahent k ON k.kh_Id = f.nzf_IdObiektu AND f.nzf_TypObiektu = 1
        LEFT JOIN adr__Ewid a      ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1
        WHERE   f.nzf_Typ IN (39, 40)
          AND   ISNULL(f.nzf_Status, 1) <> 2   -- 2 = nieściągalny
          AND   ABS(ISNULL(f.nzf_Wartosc, 0)) > 0
          AND   ABS(ISNULL(f.nzf_Wartosc, 0)) <= @prog
        ORDER BY k.kh_Symbol, f.nzf_Data;
        """;

    /// <summary>
    /// Dokumenty rozrachunkowe wskazujące dokument źródłowy, którego <b>nie ma</b> w
    /// <c>dok__Dokument</c>.
    /// </summary>
    public const string BezDokumentuZrodlowego = """
        SELECT  f.nzf_Id            AS FinId,
                f.nzf_Typ           AS Typ,
                CASE f.nzf_Typ
                     WHEN 39 THEN 'należność'
                     WHEN 40 THEN 'zobowiązanie'
                     WHEN 41 THEN 'spłata należności'
                     WHEN 42 THEN 'spłata zobowiązania'
                     WHEN 17 THEN 'spłata należności'
                     WHEN 18 THEN 'spłata zobowiązania'
                     WHEN 19 THEN 'spłata należności'
                     WHEN 20 THEN 'spłata zobowiązania'
                     ELSE         'inny dokument finansowy'
                END                     AS Rodzaj,
                f.nzf_NumerPelny    AS Numer,
                f.nzf_Data          AS Data,
                f.nzf_IdDokumentAuto AS [Id dokumentu],
                k.kh_Symbol         AS [Symbol kontrahenta],
                f.nzf_WartoscPierwotna AS Kwota,
                f.nzf_Wartosc       AS Pozostało
        FROM    nz__Finanse f
        LEFT JOIN kh__Kontrahent k ON k.kh_Id = f.nzf_IdObiektu AND f.nzf_TypObiektu = 1
        WHERE   f.nzf_Typ IN (39, 40)
          AND   f.nzf_IdDokumentAuto IS NOT NULL
          AND   NOT EXISTS (
                    SELECT 1 FROM dok__Dokument d WHERE d.dok_Id = f.nzf_IdDokumentAuto
                )
        ORDER BY f.nzf_Data DESC;
        """;

    /// <summary>
    /// Należności przeciwstawiane zobowiązaniom <b>tego samego</b> kontrahenta.
    /// <para/>
    /// Kwota kompensaty to <c>MIN(należność, zobowiązanie)</c>. Brane są tylko pozycje w PLN
    /// z resztą &gt; 0, bez nieściągalnych (<c>ISNULL(f.nzf_Status, 1) &lt;&gt; 2</c>).
    /// </summary>
    public const string ParyDoKompensaty = """
        ;WITH pozostale AS (
            SELECT  f.nzf_Id, f.nzf_Typ, f.nzf_NumerPelny, f.nzf_Data, f.nzf_IdObiektu,
                    ISNULL(f.nzf_Wartosc, 0) AS Pozostalo
            FROM    nz__Finanse f
            WHERE   f.nzf_Typ IN (39, 40)
              AND   f.nzf_TypObiektu = 1
              AND   ISNULL(f.nzf_Status, 1) <> 2   -- 2 = nieściągalny
              AND   ISNULL(f.nzf_IdWaluty, 'PLN') = 'PLN'
              AND   ISNULL(f.nzf_Wartosc, 0) > 0
        )
        SELECT  n.nzf_Id            AS FinId,
                z.nzf_Id            AS [Id zobowiązania],
                k.kh_Symbol         AS [Symbol kontrahenta],
                a.adr_Nazwa         AS [Nazwa kontrahenta],
                n.nzf_NumerPelny    AS [Należność],
                n.Pozostalo         AS [Kwota należności],
                z.nzf_NumerPelny    AS [Zobowiązanie],
                z.Pozostalo         AS [Kwota zobowiązania],
                CASE WHEN n.Pozostalo < z.Pozostalo THEN n.Pozostalo ELSE z.Pozostalo END AS [Do kompensaty]
        FROM    pozostale n
        JOIN    pozostale z      ON z.nzf_IdObiektu = n.nzf_IdObiektu AND z.nzf_Typ = 40
        JOIN    kh__Kontrahent k ON k.kh_Id = n.nzf_IdObiektu
        LEFT JOIN adr__Ewid a    ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1
        WHERE   n.nzf_Typ = 39
        ORDER BY k.kh_Symbol, [Do kompensaty] DESC;
        """;

    /// <summary>Liczba rozrachunków i spłat (typy 17–20 i 39–42).</summary>
    public const string LiczbaRozrachunkowISplat = """
        SELECT COUNT(*) FROM nz__Finanse WHERE nzf_Typ IN (17, 18, 19, 20, 39, 40, 41, 42);
        """;

    /// <summary>
    /// Nierozliczone rozrachunki i spłaty kontrahentów z resztą co najmniej <c>@minKwota</c>
    /// (wartość bezwzględna).
    /// <para/>
    /// Dla 39/40 reszta to <c>nzf_Wartosc</c>; dla spłat — <c>nzf_Wartosc</c> pomniejszona
    /// o większą z kwot: sumę powiązań z <c>nz_FinanseSplata</c> albo <c>nzf_Splata</c>.
    /// <para/>
    /// Dni po terminie liczone są do daty <c>@odniesienie</c>, tylko dla 39/40 z terminem.
    /// </summary>
    public const string Nierozliczone = """
        ;WITH pozycje AS (
            SELECT  f.*,
                    CASE WHEN f.nzf_Typ IN (39, 40)
                         THEN ISNULL(f.nzf_Wartosc, 0)
                         ELSE ISNULL(f.nzf_Wartosc, 0) -
                              CASE WHEN ISNULL(s.Powiazane, 0) > ISNULL(f.nzf_Splata, 0)
                                   THEN ISNULL(s.Powiazane, 0)
                                   ELSE ISNULL(f.nzf_Splata, 0)
                              END
                    END AS Reszta
            FROM    nz__Finanse f
            OUTER APPLY (
                    SELECT SUM(x.nzs_WartoscWaluta) AS Powiazane
                    FROM   nz_FinanseSplata x
                    WHERE  x.nzs_IdSplaty = f.nzf_Id
                      AND  f.nzf_Typ NOT IN (39, 40)
            ) s
            WHERE   f.nzf_TypObiektu = 1
              AND   (
                        (f.nzf_Typ IN (39, 40)         AND ISNULL(f.nzf_Status, 1) <> 2)
                     OR (f.nzf_Typ IN (17, 18, 41, 42) AND ISNULL(f.nzf_Status, 1)  = 1)
                     OR  f.nzf_Typ IN (19, 20)
                    )
        )
        SELECT  f.nzf_Id                AS FinId,
                f.nzf_Typ               AS Typ,
                CASE f.nzf_Typ
                     WHEN 39 THEN 'należność'
                     WHEN 40 THEN 'zobowiązanie'
                     WHEN 41 THEN 'spłata należności'
                     WHEN 42 THEN 'spłata zobowiązania'
                     WHEN 17 THEN 'spłata należności'
                     WHEN 18 THEN 'spłata zobowiązania'
                     WHEN 19 THEN 'spłata należności'
                     ELSE         'spłata zobowiązania'
                END                     AS Rodzaj,
                f.nzf_NumerPelny        AS Numer,
                f.nzf_Data              AS Data,
                f.nzf_TerminPlatnosci   AS [Termin płatności],
                k.kh_Symbol             AS [Symbol kontrahenta],
                a.adr_Nazwa             AS [Nazwa kontrahenta],
                f.nzf_IdObiektu         AS [Id kontrahenta],
                CAST(ISNULL(k.kh_Zablokowany, 0) AS int) AS [Kontrahent zablokowany],
                CASE WHEN f.nzf_Typ IN (39, 40) THEN f.nzf_WartoscPierwotna
                     ELSE f.nzf_Wartosc
                END                     AS Kwota,
                f.Reszta                AS Pozostało,
                f.nzf_IdWaluty          AS Waluta,
                CASE WHEN f.nzf_TerminPlatnosci IS NULL OR f.nzf_Typ NOT IN (39, 40) THEN NULL
                     ELSE DATEDIFF(DAY, f.nzf_TerminPlatnosci, @odniesienie)
                END                     AS [Dni po terminie]
        FROM    pozycje f
        LEFT JOIN kh__Kontrahent k ON k.kh_Id = f.nzf_IdObiektu
        LEFT JOIN adr__Ewid a      ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1
        WHERE   ABS(f.Reszta) >= @minKwota
        ORDER BY k.kh_Symbol, f.nzf_Data;
        """;

    /// <summary>
    /// Dokumenty finansowe w walucie obcej bez kursu (kurs pusty lub nie większy od zera).
    /// </summary>
    public const string WalutoweBezKursu = """
        SELECT  f.nzf_Id                AS FinId,
                f.nzf_Typ               AS Typ,
                CASE f.nzf_Typ
                     WHEN 39 THEN 'należność'
                     WHEN 40 THEN 'zobowiązanie'
                     WHEN 41 THEN 'spłata należności'
                     WHEN 42 THEN 'spłata zobowiązania'
                     WHEN 17 THEN 'spłata należności'
                     WHEN 18 THEN 'spłata zobowiązania'
                     WHEN 19 THEN 'spłata należności'
                     WHEN 20 THEN 'spłata zobowiązania'
                     ELSE         'inny dokument finansowy'
                END                     AS Rodzaj,
                f.nzf_NumerPelny        AS Numer,
                f.nzf_Data              AS Data,
                k.kh_Symbol             AS [Symbol kontrahenta],
                f.nzf_IdWaluty          AS Waluta,
                f.nzf_Kurs              AS Kurs,
                f.nzf_RodzajKursu       AS [Rodzaj kursu],
                f.nzf_WartoscWaluta     AS [Kwota w walucie]
        FROM    nz__Finanse f
        LEFT JOIN kh__Kontrahent k ON k.kh_Id = f.nzf_IdObiektu AND f.nzf_TypObiektu = 1
        WHERE   ISNULL(f.nzf_IdWaluty, 'PLN') <> 'PLN'
          AND   ISNULL(f.nzf_Kurs, 0) <= 0
        ORDER BY f.nzf_Data DESC;
        """;
}
