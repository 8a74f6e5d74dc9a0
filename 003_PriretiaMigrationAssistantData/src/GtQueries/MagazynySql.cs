namespace Priretia.MigrationAssistant.Data.GtQueries;

/// <summary>
/// Zapytania do stanów magazynowych ujętych w obiegu.
/// </summary>
public static class MagazynySql
{
    /// <summary>
    /// Liczba pozycji stanu magazynowego.
    /// </summary>
    public const string LiczbaPozycjiStanu = @"SELECT COUNT(*) FROM tw_Stan;";

    /// <summary>
    /// Stany magazynowe poniżej zera, od najniższego.
    /// </summary>
    public const string StanyUjemne = @"
SELECT  CAST(s.st_TowId AS varchar(12)) + '-' + CAST(s.st_MagId AS varchar(12)) AS StKlucz,
        t.tw_Id             AS TwId,
        t.tw_Symbol         AS Symbol,
        t.tw_Nazwa          AS Nazwa,
        m.mag_Nazwa         AS Magazyn,
        s.st_Stan           AS Stan,
        s.st_StanRez        AS Rezerwacje,
        s.st_StanMin        AS [Stan minimalny]
FROM    tw_Stan s
JOIN    tw__Towar t    ON t.tw_Id = s.st_TowId
LEFT JOIN sl_Magazyn m ON m.mag_Id = s.st_MagId
WHERE   ISNULL(s.st_Stan, 0) < 0
ORDER BY s.st_Stan;";

    /// <summary>
    /// Pozycje w stanie zero (stan, rezerwacja, minima) bez ani jednego ruchu w dokumencie od
    /// granicy <c>granica</c>.
    /// </summary>
    public const string StanyZeroweBezRuchu = @"
;WITH ruch AS (
    SELECT  poz.ob_TowId        AS TwId,
            MAX(d.dok_DataWyst) AS OstatniRuch
    FROM    dok_Pozycja poz
    JOIN    dok__Dokument d
              ON d.dok_Id = poz.ob_DokHanId OR d.dok_Id = poz.ob_DokMagId
    GROUP BY poz.ob_TowId
)
SELECT  s.st_TowId          AS TwId,
        s.st_MagId          AS MagId,
        t.tw_Symbol         AS Symbol,
        t.tw_Nazwa          AS Nazwa,
        m.mag_Nazwa         AS Magazyn,
        s.st_Stan           AS Stan,
        s.st_StanRez        AS Rezerwacje,
        s.st_StanMin        AS [Stan minimalny],
        r.OstatniRuch       AS [Ostatni ruch]
FROM    tw_Stan s
JOIN    tw__Towar t    ON t.tw_Id = s.st_TowId
LEFT JOIN sl_Magazyn m ON m.mag_Id = s.st_MagId
LEFT JOIN ruch r       ON r.TwId  = s.st_TowId
WHERE   ISNULL(s.st_Stan, 0) = 0
  AND   ISNULL(s.st_StanRez, 0) = 0
  AND   ISNULL(s.st_StanMin, 0) = 0
  AND   (r.OstatniRuch IS NULL OR r.OstatniRuch < @granica)
ORDER BY t.tw_Symbol, m.mag_Nazwa;";

    /// <summary>Pełny wiersz stanu do kopii przed usunięciem - prod-plan.md, "(Symbol, Magazyn, Stan, mag_Id, tw_Id) dokładnie to, co znika".</summary>
    public const string StanPelnyWiersz = @"SELECT * FROM tw_Stan WHERE st_TowId = @towId AND st_MagId = @magId;";

    /// <summary>
    /// Magazyny z liczbą pozycji ze stanem, datą ostatniego dokumentu i liczbą dokumentów
    /// od granicy <c>granica</c>.
    /// </summary>
    public const string MagazynyBezRuchu = @"
SELECT  m.mag_Id            AS MagId,
        m.mag_Nazwa         AS Nazwa,
        m.mag_Symbol        AS Symbol,
        m.mag_Glowny        AS Główny,
        m.mag_Status        AS Status,
        (SELECT COUNT(*) FROM tw_Stan s
          WHERE s.st_MagId = m.mag_Id AND ISNULL(s.st_Stan, 0) <> 0)      AS [Pozycji ze stanem],
        (SELECT MAX(d.dok_DataWyst) FROM dok__Dokument d
          WHERE d.dok_MagId = m.mag_Id)                                    AS [Ostatni dokument],
        (SELECT COUNT(*) FROM dok__Dokument d
          WHERE d.dok_MagId = m.mag_Id AND d.dok_DataWyst >= @granica)     AS [Dokumentów w okresie]
FROM    sl_Magazyn m
ORDER BY m.mag_Nazwa;";
}
