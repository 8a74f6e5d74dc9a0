namespace Priretia.MigrationAssistant.Data.GtQueries;

/// <summary>
/// SQL analizy kontrahentów. Wszystkie zapytania uzasadnione w kontrahenci.md.
///
/// <para>Normalizacja NIP-u ujęta raz w <c>NipApply</c> - wspólna dla wykrywania duplikatów
/// i normalizacji, żeby oba patrzyły na tę samą postać. Najpierw wycinane są odstępy
/// i separatory, a dopiero potem ewentualny przedrostek PL.</para>
/// </summary>
public static class KontrahenciSql
{
    /// <summary>Liczba kartotek kontrahentów bez jednorazowych.</summary>
    public const string LiczbaKart = @"SELECT COUNT(*) FROM kh__Kontrahent WHERE ISNULL(kh_Jednorazowy, 0) = 0;";

    /// <summary>
    /// The raw NIP, with NULL turned into an empty string and the value cast to nvarchar(60).
    /// NipBezSmieci and DoNormalizacjiNip write the same expression inline, so all three must stay
    /// identical or the before-and-after comparison stops matching the cleaned value.
    /// </summary>
    private const string NipSurowy = @"CAST(ISNULL(a.adr_NIP, N'') AS nvarchar(60))";

    /// <summary>Zamienia na wielkie litery i usuwa odstępy, myślniki, kropki, przecinki i ukośniki - ta sama operacja za każdym razem, żeby wykrywanie i normalizacja patrzyły na to samo źródło.</summary>
    private const string NipBezSmieci = @"
    REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(
        UPPER(CAST(ISNULL(a.adr_NIP, N'') AS nvarchar(60))),
        NCHAR(160), N''), CHAR(9), N''), CHAR(10), N''), CHAR(13), N''), N' ', N''),
        N'-', N''), NCHAR(8211), N''), N'.', N''), N',', N''), N'/', N'')";

    /// <summary>Usuwa przedrostek PL z czyszczonej wersji.</summary>
    private const string NipKrok1 = @"
    CASE WHEN LEFT(x.NipBezSmieci, 2) = N'PL'
         THEN SUBSTRING(x.NipBezSmieci, 3, LEN(x.NipBezSmieci))
         ELSE x.NipBezSmieci END";

    /// <summary>Usuwa powtórzony przedrostek PL (np. `PLPL123...`).</summary>
    private const string NipKrok2 = @"
    CASE WHEN LEFT(p.Nip1, 2) = N'PL'
         THEN SUBSTRING(p.Nip1, 3, LEN(p.Nip1))
         ELSE p.Nip1 END";

    /// <summary>
    /// Postać docelowa NIP-u: same cyfry po wyczyszczeniu i obcięciu przedrostka PL, chyba że
    /// po obcięciu nie zostają same cyfry - wtedy zostaje czyszczony zapis bez zmian.
    /// </summary>
    private const string NipDocelowy = @"
    CASE WHEN LEN(q.Nip2) > 0 AND q.Nip2 NOT LIKE N'%[^0-9]%' THEN q.Nip2
         WHEN LEN(p.Nip1) > 0 AND p.Nip1 NOT LIKE N'%[^0-9]%' THEN p.Nip1
         ELSE x.NipBezSmieci END";

    /// <summary>
    /// NIP zagraniczny: zaczyna się od dwuliterowego kodu kraju innego niż PL (np. `AT`, `DE`)
    /// i zawiera cyfry.
    /// </summary>
    private const string NipObcy = @"
    ( x.NipBezSmieci LIKE N'[A-Z][A-Z]%[0-9]%' AND LEFT(x.NipBezSmieci, 2) <> N'PL' )";

    /// <summary>
    /// Fixed chain of applies. Each step reads the alias of the one before it (x, then p, then q,
    /// then y), so their order cannot change. Every query that uses this must join adr__Ewid as
    /// "a". With a LEFT JOIN and no address row, the NIP becomes an empty string, and NipPo ends up
    /// empty. At most two PL prefixes are removed. Example: " pl-PL 123-456-32-18" is cleaned to
    /// "PLPL1234563218", then becomes "PL1234563218" after the first step and "1234563218" after
    /// the second, which is all digits and becomes NipPo. With three prefixes, "PLPLPL1234563218"
    /// leaves "PL1234563218" after both steps. That is not all digits, and neither is the one-step
    /// result, so NipPo falls back to the whole cleaned string. A value that becomes empty after
    /// stripping, such as "PL" alone, also falls back to the cleaned string, because both digit
    /// checks require a length above zero.
    /// </summary>
    private const string NipApply = @"
CROSS APPLY ( SELECT " + NipBezSmieci + @" AS NipBezSmieci ) x
CROSS APPLY ( SELECT " + NipKrok1 + @" AS Nip1 ) p
CROSS APPLY ( SELECT " + NipKrok2 + @" AS Nip2 ) q
CROSS APPLY ( SELECT " + NipDocelowy + @" AS NipPo ) y";

    // kontrahenci.md, 1. Duplikaty NIP-u. Wykrywanie odbywa się po wyczyszczonym NIP-ie - więc wykrywamy wszystkie znane zapisy, nie tylko te z prefiksem PL.
    public const string DuplikatyNip = @"
;WITH znormalizowane AS (
    SELECT  k.kh_Id,
            k.kh_Symbol,
            a.adr_Nazwa                     AS Nazwa,
            k.kh_Zablokowany,
            -- Ta sama postać docelowa co w DoNormalizacjiNip - obie muszą być liczone
            -- identycznie, inaczej normalizacja i grupowanie duplikatów rozjeżdżają się
            -- na tym samym NIP-ie. Numer zagraniczny normalizacja pomija, więc tu zostaje
            -- oczyszczony z przedrostkiem.
            CASE WHEN " + NipObcy + @" THEN x.NipBezSmieci ELSE y.NipPo END AS NipCyfry,
            CASE WHEN " + NipObcy + @" THEN 1 ELSE 0 END                    AS Obcy
    FROM    kh__Kontrahent k
    LEFT JOIN adr__Ewid a
           ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1
    " + NipApply + @"
    WHERE   ISNULL(k.kh_Jednorazowy, 0) = 0
),
grupy AS (
    SELECT  NipCyfry, COUNT(*) AS Kart
    FROM    znormalizowane
    WHERE   ( Obcy = 0 AND LEN(NipCyfry) = 10 )
       OR   Obcy = 1
    GROUP BY NipCyfry
    HAVING  COUNT(*) > 1
)
SELECT  z.kh_Id             AS KhId,
        z.NipCyfry          AS NIP,
        z.kh_Symbol         AS Symbol,
        z.Nazwa             AS Nazwa,
        z.kh_Zablokowany    AS Zablokowany,
        g.Kart              AS [Kart w grupie],
        dk.Dokumentow       AS [Dokumentów],
        dk.Ostatni          AS [Data ostatniego dokumentu]
FROM    znormalizowane z
JOIN    grupy g ON g.NipCyfry = z.NipCyfry
-- Liczba i data z tego samego zbioru dokumentów, żeby kolumny w tabeli sobie nie przeczyły.
OUTER APPLY (
    SELECT  COUNT(*) AS Dokumentow, MAX(d.dok_DataWyst) AS Ostatni
    FROM    dok__Dokument d
    WHERE   d.dok_PlatnikId = z.kh_Id
) dk
ORDER BY z.NipCyfry, [Dokumentów] DESC, z.kh_Id;";

    /// <summary>
    /// NIP-y, których zapis (PL, myślniki, odstępy) różni się od postaci docelowej -
    /// kontrahenci.md, 2. Numery zagraniczne pominięte.
    /// </summary>
    public const string DoNormalizacjiNip = @"
SELECT  k.kh_Id     AS KhId,
        a.adr_Id    AS AdrId,
        k.kh_Symbol AS Symbol,
        a.adr_Nazwa AS Nazwa,
        a.adr_NIP   AS [NIP przed],
        y.NipPo     AS [NIP po]
FROM    kh__Kontrahent k
JOIN    adr__Ewid a
     ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1
" + NipApply + @"
WHERE   ISNULL(k.kh_Jednorazowy, 0) = 0
  AND   a.adr_NIP IS NOT NULL
  AND   NOT " + NipObcy + @"
  AND   ( CAST(ISNULL(a.adr_NIP, N'') AS nvarchar(60)) <> y.NipPo
       OR DATALENGTH(CAST(ISNULL(a.adr_NIP, N'') AS nvarchar(60))) <> DATALENGTH(y.NipPo) )
ORDER BY k.kh_Symbol;";

    /// <summary>
    /// Adresy do normalizacji: kod pocztowy nie w postaci NN-NNN, pusta miejscowość
    /// albo (przy @przytnijSpacje = 1) nadmiarowe spacje w miejscowości lub ulicy.
    ///  </summary>
    public const string DoNormalizacjiAdresow = @"
SELECT  a.adr_Id            AS AdrId,
        k.kh_Id             AS KhId,
        k.kh_Symbol         AS Symbol,
        a.adr_Nazwa         AS Nazwa,
        a.adr_Kod           AS [Kod przed],
        CASE
            WHEN LEN(REPLACE(REPLACE(ISNULL(a.adr_Kod, ''), '-', ''), ' ', '')) = 5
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
ORDER BY k.kh_Symbol;";

    /// <summary>
    /// Rachunki bankowe kontrahentów do walidacji - kontrahenci.md, 4.
    /// <c>rb_TypObiektu = 1</c> - kontrahent.
    /// </summary>
    public const string RachunkiDoWalidacji = @"
SELECT  r.rb_Id                 AS RbId,
        k.kh_Id                 AS KhId,
        k.kh_Symbol             AS Symbol,
        a.adr_Nazwa             AS Nazwa,
        r.rb_Nazwa              AS [Nazwa rachunku],
        r.rb_Numer              AS Numer,
        ISNULL(NULLIF(r.rb_NumerZnormalizowany, ''),
               REPLACE(REPLACE(ISNULL(r.rb_Numer, ''), ' ', ''), '-', '')) AS [Numer bez separatorów],
        r.rb_IdWaluty           AS Waluta
FROM    rb__RachBankowy r
JOIN    kh__Kontrahent k ON k.kh_Id = r.rb_IdObiektu AND r.rb_TypObiektu = 1
LEFT JOIN adr__Ewid a    ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1
ORDER BY k.kh_Symbol;";

    /// <summary>
    /// Grupy kontrahentów nieprzypisane do żadnego kontrahenta - kontrahenci.md, 5.
    /// <c>NOT EXISTS</c> ze skorelowanym podzapytaniem.
    /// </summary>
    public const string NieuzywaneGrupy = @"
SELECT  g.grk_Id     AS GrkId,
        g.grk_Nazwa  AS Nazwa,
        (SELECT COUNT(*) FROM kh__Kontrahent k WHERE k.kh_IdGrupa = g.grk_Id) AS Kart
FROM    sl_GrupaKh g
WHERE   NOT EXISTS (SELECT 1 FROM kh__Kontrahent k WHERE k.kh_IdGrupa = g.grk_Id)
ORDER BY g.grk_Nazwa;";

    /// <summary>Pełny wiersz grupy do kopii przed usunięciem - prod-plan.md, "z pełną kopią pierwotnego stanu".</summary>
    public const string GrupaPelnyWiersz = @"SELECT * FROM sl_GrupaKh WHERE grk_Id = @id;";
}
