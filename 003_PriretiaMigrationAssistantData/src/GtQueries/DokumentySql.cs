namespace Priretia.MigrationAssistant.Data.GtQueries;

/// <summary>
/// Zapytania do dokumentów uczestniczących w obiegu: co zostało po migracji w tabelach
/// związanych z obiegiem dokumentów.
/// </summary>
public static class DokumentySql
{
    /// <summary>
    /// Counts every document row whatever its type, status or date, so it can serve as the total
    /// that the filtered lists below are set against.
    /// </summary>
    public const string LiczbaDokumentow = @"SELECT COUNT(*) FROM dok__Dokument;";

    /// <summary>
    /// Dokumenty niezatwierdzone (0=wycofany, 3=odłożony - w dok_Status, nie w dok_StatusEx).
    /// Granica jako parametr @granica - raport podaje ją ("niezatwierdzone starsze niż ...").
    /// </summary>
    public const string Niezatwierdzone = @"
SELECT  d.dok_Id            AS DokId,
        d.dok_Typ           AS Typ,
        d.dok_NrPelnyOryg   AS Numer,
        d.dok_DataWyst      AS [Data wystawienia],
        d.dok_Status        AS Status,
        k.kh_Symbol         AS [Symbol kontrahenta],
        d.dok_WartBrutto    AS Brutto
FROM    dok__Dokument d
LEFT JOIN kh__Kontrahent k ON k.kh_Id = d.dok_PlatnikId
WHERE   d.dok_Status IN (0, 3)        -- 0 = wycofany, 3 = odłożony
  AND   d.dok_DataWyst < @granica
ORDER BY d.dok_DataWyst;";

    /// <summary>
    /// Wykonane FZ/FS/PA z pozycjami handlowymi, do których nie powstał żaden dokument
    /// magazynowy (PZ/WZ).
    /// </summary>
    public const string BezPowiazanMagazynowych = @"
SELECT  d.dok_Id            AS DokId,
        d.dok_Typ           AS Typ,
        d.dok_NrPelnyOryg   AS Numer,
        d.dok_DataWyst      AS [Data wystawienia],
        k.kh_Symbol         AS [Symbol kontrahenta],
        (SELECT COUNT(*) FROM dok_Pozycja p WHERE p.ob_DokHanId = d.dok_Id) AS [Pozycji handlowych],
        (SELECT COUNT(*) FROM dok_Pozycja p WHERE p.ob_DokMagId = d.dok_Id) AS [Pozycji magazynowych]
FROM    dok__Dokument d
LEFT JOIN kh__Kontrahent k ON k.kh_Id = d.dok_PlatnikId
WHERE   d.dok_Typ IN (1, 2, 21)                          -- FZ, FS, PA
  AND   d.dok_Status = 1                                 -- tylko wykonane
  AND   EXISTS (SELECT 1 FROM dok_Pozycja p WHERE p.ob_DokHanId = d.dok_Id)
  AND   NOT EXISTS (
            SELECT 1
            FROM   dok__Dokument m
            WHERE  m.dok_DoDokId = d.dok_Id
              AND  m.dok_Typ IN (10, 11)                 -- PZ, WZ
        )
ORDER BY d.dok_DataWyst DESC;";

    /// <summary>
    /// Dokumenty, których suma pozycji nie zgadza się z wartością brutto nagłówka.
    ///
    /// Tolerancja jako parametr @tolerancja: dokumenty walutowe nigdy nie zgadzają się co do
    /// grosza przez przeliczenia kursem. Sortowanie po wielkości różnicy.
    /// </summary>
    public const string SumaPozycjiVsNaglowek = @"
;WITH sumy AS (
    SELECT  p.ob_DokHanId               AS DokId,
            SUM(ISNULL(p.ob_WartBrutto, 0)) AS SumaPozycji,
            COUNT(*)                    AS Pozycji
    FROM    dok_Pozycja p
    WHERE   p.ob_DokHanId IS NOT NULL
    GROUP BY p.ob_DokHanId
)
SELECT  d.dok_Id            AS DokId,
        d.dok_Typ           AS Typ,
        d.dok_NrPelnyOryg   AS Numer,
        d.dok_DataWyst      AS [Data wystawienia],
        d.dok_WartBrutto    AS [Brutto nagłówka],
        s.SumaPozycji       AS [Suma pozycji],
        ABS(ISNULL(d.dok_WartBrutto, 0) - ISNULL(s.SumaPozycji, 0)) AS Różnica,
        s.Pozycji           AS Pozycji
FROM    dok__Dokument d
JOIN    sumy s ON s.DokId = d.dok_Id
WHERE   d.dok_Status = 1
  AND   ABS(ISNULL(d.dok_WartBrutto, 0) - ISNULL(s.SumaPozycji, 0)) > @tolerancja
ORDER BY Różnica DESC;";

    /// <summary>
    /// Zamówienia od klientów (ZK) niezrealizowane, bez śladu realizacji, wystawione przed
    /// granicą @granica.
    /// </summary>
    public const string ZamowieniaBezRealizacji = @"
SELECT  d.dok_Id                AS DokId,
        d.dok_NrPelnyOryg       AS Numer,
        d.dok_DataWyst          AS [Data wystawienia],
        d.dok_TerminRealizacji  AS [Termin realizacji],
        d.dok_Status            AS Status,
        d.dok_StatusEx          AS [Status realizacji],
        k.kh_Symbol             AS [Symbol kontrahenta],
        d.dok_WartBrutto        AS Brutto
FROM    dok__Dokument d
LEFT JOIN kh__Kontrahent k ON k.kh_Id = d.dok_PlatnikId
WHERE   d.dok_Typ = 16                                    -- ZK
  AND   d.dok_Status IN (5, 6, 7)                         -- niezrealizowane: bez / z rezerwacją
  AND   ISNULL(d.dok_StatusEx, 0) = 0                     -- ani częściowo
  AND   d.dok_DataWyst < @granica
  AND   NOT EXISTS (SELECT 1 FROM dok__Dokument r WHERE r.dok_DoDokId = d.dok_Id)
ORDER BY d.dok_DataWyst;";

    /// <summary>
    /// Liczba pełnych lat od wystawienia dokumentu do daty odniesienia @dataOdniesienia -
    /// sam DATEDIFF(YEAR) liczy przekroczenia granicy roku, nie pełne lata.
    /// </summary>
    public const string PelneLataOdWystawienia = @"DATEDIFF(YEAR, d.dok_DataWyst, @dataOdniesienia) - CASE WHEN DATEADD(YEAR, DATEDIFF(YEAR, d.dok_DataWyst, @dataOdniesienia), d.dok_DataWyst) > @dataOdniesienia THEN 1 ELSE 0 END";

    /// <summary>
    /// Dokumenty wystawione przed granicą @granica, z liczbą pełnych lat od wystawienia
    /// do daty odniesienia.
    /// </summary>
    public const string StarszeNizLat = @"
SELECT  d.dok_Id            AS DokId,
        d.dok_Typ           AS Typ,
        d.dok_NrPelnyOryg   AS Numer,
        d.dok_DataWyst      AS [Data wystawienia],
        " + PelneLataOdWystawienia + @" AS Lat,
        k.kh_Symbol         AS [Symbol kontrahenta],
        d.dok_WartBrutto    AS Brutto
FROM    dok__Dokument d
LEFT JOIN kh__Kontrahent k ON k.kh_Id = d.dok_PlatnikId
WHERE   d.dok_DataWyst < @granica
ORDER BY d.dok_DataWyst;";
}
