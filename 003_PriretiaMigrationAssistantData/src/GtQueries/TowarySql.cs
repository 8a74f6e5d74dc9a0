namespace Priretia.MigrationAssistant.Data.GtQueries
{
    // Zapytania do kroku kartotek towarów. Metody nazwane po danych, które zwracają.
    //
    //  - tw_Stan musi być sumowane PO GRUPUJĄCYM TowId w CTE. LEFT JOIN 1:N bez agregacji
    //    mnożyłby wiersze KARTOTEKI i produkował fałszywe duplikaty symboli.
    //  - "Otwarte zamówienia" liczy pozycje niezrealizowanych zamówień (ZD/ZK), także tych
    //    bez rezerwacji: dok_Status 5 = bez rezerwacji, 7 = z rezerwacją.
    //  - "Ostatnia zmiana karty" = tw_ZmianaTw.twz_CzasModyf. Kartoteka NIE MA daty
    //    dodania.

    public static class TowarySql
    {
        // Wszystkie kartoteki, widoczne i zablokowane.

        public const string LiczbaKartotek =
            "SELECT COUNT(*) FROM tw__Towar;";


        // Zablokowane wykluczamy już w zapytaniu, a nie w regule: blokada istnieje właśnie
        // po to, żeby towaru nie ruszać. Ostatni ruch to najpóźniejsza data wystawienia
        // dokumentu, na którym towar występuje.

        public const string BezObrotuIBezStanu =
            @"
;WITH stany AS (
    SELECT  s.st_TowId                        AS TwId,
            SUM(ISNULL(s.st_Stan, 0))         AS Stan,
            -- Suma wartości bezwzględnych odróżnia „nigdzie nic nie ma” od „+5 tu, -5 tam”.
            -- Bez niej towar ze stanem +5 na jednym magazynie i -5 na drugim sumuje się
            -- do zera i wygląda na martwy, choć fizycznie leży w magazynie — a po blokadzie
            -- nie da się nim skorygować tego właśnie rozjazdu. Stany ujemne są w GT możliwe,
            -- gdy podmiot ma włączoną sprzedaż przy braku stanu.
            SUM(ABS(ISNULL(s.st_Stan, 0)))    AS StanBezwzgledny,
            SUM(ISNULL(s.st_StanRez, 0))      AS Rezerwacje
    FROM    tw_Stan s
    GROUP BY s.st_TowId
),
ruch AS (
    SELECT  poz.ob_TowId            AS TwId,
            MAX(d.dok_DataWyst)     AS OstatniRuch,
            COUNT(*)                AS Pozycji
    FROM    dok_Pozycja poz
    JOIN    dok__Dokument d
              ON d.dok_Id = poz.ob_DokHanId OR d.dok_Id = poz.ob_DokMagId
    GROUP BY poz.ob_TowId
),
-- Towar zamówiony, ale jeszcze nie zarezerwowany. Rezerwacja (tw_Stan.st_StanRez) powstaje
-- w GT dopiero wtedy, gdy zamówienie ją zakłada: dok_Status 5 to „niezrealizowane BEZ
-- rezerwacji”, 7 to „z rezerwacją”. Pilnowanie samego st_StanRez widziało więc wyłącznie
-- przypadek 7, a towar wiszący na zwykłym ZK albo na ZD (towar w drodze od dostawcy) szedł
-- na listę jako martwy i dawał się zablokować - po czym nie było czym zrealizować zamówienia.
-- Pozycje zamówień siedzą po stronie handlowej dokumentu (ob_DokHanId).
zamowienia AS (
    SELECT  poz.ob_TowId            AS TwId,
            COUNT(*)                AS PozycjiZam
    FROM    dok_Pozycja poz
    JOIN    dok__Dokument d ON d.dok_Id = poz.ob_DokHanId
    WHERE   d.dok_Typ IN (15, 16)          -- ZD (do dostawcy), ZK (od klienta)
      AND   d.dok_Status IN (5, 6, 7)      -- niezrealizowane: bez / z rezerwacja
    GROUP BY poz.ob_TowId
)
SELECT  t.tw_Id                     AS TwId,
        t.tw_Symbol                 AS Symbol,
        t.tw_Nazwa                  AS Nazwa,
        t.tw_Rodzaj                 AS Rodzaj,
        ISNULL(st.Stan, 0)          AS Stan,
        ISNULL(st.StanBezwzgledny, 0) AS [Stan bezwzględny],
        ISNULL(st.Rezerwacje, 0)    AS Rezerwacje,
        ISNULL(z.PozycjiZam, 0)     AS [Otwarte zamówienia],
        r.OstatniRuch               AS [Ostatni ruch],
        ISNULL(r.Pozycji, 0)        AS [Pozycji dokumentów],
        zm.twz_CzasModyf            AS [Ostatnia zmiana karty],
        -- tw__Towar nie ma daty dodania. Jedyna data kartoteki to tw_ZmianaTw.twz_CzasModyf:
        -- jeden wiersz na towar, ustawiany przy założeniu i przy każdej zmianie (sprawdzone
        -- na Demo08_09, DEMO, Pridefen_v2, demo25_09 - wpis ma każdy towar). Świeżo założony
        -- towar ma więc świeżą datę; świeżo poprawiony też, i to jest w porządku - ktoś nad
        -- tą kartoteką właśnie pracuje. @granicaNowych = NULL wyłącza wykluczenie.
        CASE WHEN @granicaNowych IS NOT NULL AND zm.twz_CzasModyf >= @granicaNowych
             THEN 1 ELSE 0 END      AS NowaKarta
FROM    tw__Towar t
LEFT JOIN stany st ON st.TwId = t.tw_Id
LEFT JOIN ruch  r  ON r.TwId  = t.tw_Id
LEFT JOIN zamowienia z ON z.TwId = t.tw_Id
LEFT JOIN tw_ZmianaTw zm ON zm.twz_TowarId = t.tw_Id
WHERE   ISNULL(t.tw_Zablokowany, 0) = 0
  AND   (r.OstatniRuch IS NULL OR r.OstatniRuch < @granica)
  AND   ISNULL(st.Stan, 0) = 0
ORDER BY t.tw_Symbol;";


        // Dwa warianty jednocześnie: ten sam symbol i ten sam kod kreskowy.
        //
        // EAN to kod podstawowy (tw_PodstKodKresk), a gdy go brak - pierwszy kod
        // z tw_KodKreskowy.

        public const string DuplikatySymboluIEan =
            @"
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
ORDER BY z.tw_Symbol;";


        // Spójność zapisu jednostek: brak jednostki sprzedaży lub zakupu, spacje na brzegach
        // oraz wielkie litery w jednostce sprzedaży.

        public const string JednostkiDoNormalizacji =
            @"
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
ORDER BY t.tw_Symbol;";


        // Stawki i kod CN: brakująca stawka VAT sprzedaży lub zakupu albo pusty kod CN.

        public const string BrakVatLubCn =
            @"
SELECT  t.tw_Id         AS TwId,
        t.tw_Symbol     AS Symbol,
        t.tw_Nazwa      AS Nazwa,
        t.tw_Rodzaj     AS Rodzaj,
        t.tw_IdVatSp    AS [VAT sprzedaży],
        t.tw_IdVatZak   AS [VAT zakupu],
        t.tw_KodTowaru  AS [Kod CN],
        t.tw_PKWiU      AS PKWiU
FROM    tw__Towar t
WHERE   ISNULL(t.tw_Zablokowany, 0) = 0
  AND ( t.tw_IdVatSp IS NULL
     OR t.tw_IdVatZak IS NULL
     OR ISNULL(t.tw_KodTowaru, '') = '' )
ORDER BY t.tw_Symbol;";


        // Cenniki nieużywane: bez elementów, bez grup i bez kolumn.

        public const string NieuzywaneCenniki =
            @"
SELECT  c.cs_Id        AS CsId,
        c.cs_Nazwa     AS Nazwa,
        c.cs_Tytul     AS Tytuł,
        c.cs_CzyWzorzec AS Wzorzec,
        (SELECT COUNT(*) FROM cen_CennikElement e WHERE e.ce_IdSzablon = c.cs_Id) AS Elementów,
        (SELECT COUNT(*) FROM cen_CennikGrupa g   WHERE g.cgr_IdSzablon = c.cs_Id) AS Grup,
        (SELECT COUNT(*) FROM cen_CennikKolumna k WHERE k.cko_IdSzablon = c.cs_Id) AS Kolumn
FROM    cen_CennikSzablon c
WHERE   NOT EXISTS (SELECT 1 FROM cen_CennikElement e WHERE e.ce_IdSzablon = c.cs_Id)
  AND   NOT EXISTS (SELECT 1 FROM cen_CennikGrupa g   WHERE g.cgr_IdSzablon = c.cs_Id)
  AND   NOT EXISTS (SELECT 1 FROM cen_CennikKolumna k WHERE k.cko_IdSzablon = c.cs_Id)
ORDER BY c.cs_Nazwa;";


        public const string CennikPelnyWiersz =
            "SELECT * FROM cen_CennikSzablon WHERE cs_Id = @id;";


        // Załączniki bez powiązania: wpisy tw_Dokument wskazujące na nieistniejącą kartotekę,
        // także te z NULL w tdk_IdTowaru.

        public const string ZalacznikiBezPowiazania =
            @"
SELECT  b.tdk_Id        AS TdkId,
        b.tdk_IdTowaru  AS [Id towaru],
        b.tdk_Nazwa     AS Nazwa,
        b.tdk_Typ       AS Typ,
        b.tdk_Opis      AS Opis,
        DATALENGTH(b.tdk_Tresc) AS Rozmiar
FROM    tw_Dokument b
WHERE   NOT EXISTS (SELECT 1 FROM tw__Towar t WHERE t.tw_Id = b.tdk_IdTowaru)
ORDER BY b.tdk_Id;";


        /// <summary>
        /// Full row of a single tw_Dokument entry, for a TdkId taken from ZalacznikiBezPowiazania.
        /// That listing reports only DATALENGTH(tdk_Tresc), so many entries can be shown without
        /// pulling their contents. This query returns tdk_Tresc itself, so the cost of each call
        /// grows with the size of the attachment, which is why it fetches one entry by id rather
        /// than a batch. Lookup is by tdk_Id alone, so it also finds entries whose tdk_IdTowaru is
        /// NULL, which the listing includes among the unlinked ones. SELECT * ties the returned
        /// columns to the current tw_Dokument schema; read them by name. An id that no longer
        /// exists gives an empty result.
        /// </summary>
        public const string ZalacznikPelnyWiersz =
            "SELECT * FROM tw_Dokument WHERE tdk_Id = @id;";


        // Grupy do spłaszczenia: nazwy zawierające separator, w których liczba segmentów
        // przekracza @maksPoziom, wraz z liczbą przypiętych kartotek.

        public const string GrupyDoSplaszczenia =
            @"
SELECT  g.grt_Id     AS GrtId,
        g.grt_Nazwa  AS [Nazwa przed],
        LEN(g.grt_Nazwa) - LEN(REPLACE(g.grt_Nazwa, @separator, '')) + 1 AS Segmentów,
        (SELECT COUNT(*) FROM tw__Towar t WHERE t.tw_IdGrupa = g.grt_Id) AS Kartotek
FROM    sl_GrupaTw g
WHERE   CHARINDEX(@separator, g.grt_Nazwa) > 0
  AND   LEN(g.grt_Nazwa) - LEN(REPLACE(g.grt_Nazwa, @separator, '')) + 1 > @maksPoziom
ORDER BY g.grt_Nazwa;";
    }
}
