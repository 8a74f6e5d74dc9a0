namespace Priretia.MigrationAssistant.Data.GtQueries;

/// <summary>
/// SQL kategorii Spójność: osierocone dane pól własnych, kontrahenci bez ustalonego rodzaju
/// i znaki niedozwolone w symbolach kartotek.
/// </summary>
public static class SpojnoscSql
{
    /// <summary>
    /// Wartości pól własnych przypięte do <b>nieistniejących</b> kontrahentów
    /// (<c>pwd_TypObiektu = -12</c>) i towarów (<c>-14</c>).
    /// </summary>
    public const string OsieroconeObiekty = """
        SELECT  d.pwd_Id            AS PwdId,
                d.pwd_TypObiektu    AS [Typ obiektu],
                o.gto_Nazwa         AS [Nazwa typu],
                d.pwd_IdObiektu     AS [Id obiektu]
        FROM    pw_Dane d
        LEFT JOIN gt__Obiekt o ON o.gto_Id = d.pwd_TypObiektu
        WHERE  ( d.pwd_TypObiektu = -12
                 AND NOT EXISTS (SELECT 1 FROM kh__Kontrahent k WHERE k.kh_Id = d.pwd_IdObiektu) )
           OR  ( d.pwd_TypObiektu = -14
                 AND NOT EXISTS (SELECT 1 FROM tw__Towar t WHERE t.tw_Id = d.pwd_IdObiektu) )
        ORDER BY d.pwd_TypObiektu, d.pwd_IdObiektu;
        """;
    /// <summary>
    /// Pojedynczy rekord danych pól własnych — wiersz <b>pełny</b> (<c>SELECT *</c>), jak w
    /// <see cref="SlownikiSql.KategoriaPelnyWiersz"/>.
    /// </summary>
    public const string DanePolaWlasnegoPelnyWiersz =
        "SELECT * FROM pw_Dane WHERE pwd_Id = @id;";
    /// <summary>
    /// Kontrahenci nie-jednorazowi o rodzaju 3 albo bez rodzaju (<c>ISNULL(kh_Rodzaj, 3) = 3</c>)
    /// z liczbą dokumentów sprzedaży i zakupu, w których są płatnikiem.
    /// </summary>
    public const string KontrahenciBezTypu = """
        SELECT  k.kh_Id     AS KhId,
                k.kh_Symbol AS Symbol,
                a.adr_Nazwa AS Nazwa,
                k.kh_Rodzaj AS [Rodzaj przed],
                (SELECT COUNT(*) FROM dok__Dokument d
                  WHERE d.dok_PlatnikId = k.kh_Id AND d.dok_Typ IN (2, 4, 21)) AS [Dokumentów sprzedaży],
                (SELECT COUNT(*) FROM dok__Dokument d
                  WHERE d.dok_PlatnikId = k.kh_Id AND d.dok_Typ IN (1, 3, 10)) AS [Dokumentów zakupu]
        FROM    kh__Kontrahent k
        LEFT JOIN adr__Ewid a ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1
        WHERE   ISNULL(k.kh_Jednorazowy, 0) = 0
          AND   ISNULL(k.kh_Rodzaj, 3) = 3
        ORDER BY k.kh_Symbol;
        """;
    /// <summary>
    /// Znaki niedozwolone w symbolach kontrahentów i towarów — wszystko poza literami
    /// (z polskimi), cyframi i znakami <c>. _ / -</c>, porównywane w kolacji
    /// <c>Polish_CI_AS</c>.
    /// </summary>
    public const string ZnakiNiedozwoloneWSymbolach = """
        SELECT  k.kh_Id      AS Id,
                'Kontrahent' AS Kartoteka,
                k.kh_Symbol  AS [Symbol przed],
                a.adr_Nazwa  AS Nazwa
        FROM    kh__Kontrahent k
        LEFT JOIN adr__Ewid a ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1
        WHERE   k.kh_Symbol LIKE '%[^a-zA-Z0-9ĄĆĘŁŃÓŚŹŻąćęłńóśźż._/-]%' COLLATE Polish_CI_AS
        UNION ALL
        SELECT  t.tw_Id      AS Id,
                'Towar'      AS Kartoteka,
                t.tw_Symbol  AS [Symbol przed],
                t.tw_Nazwa   AS Nazwa
        FROM    tw__Towar t
        WHERE   t.tw_Symbol LIKE '%[^a-zA-Z0-9ĄĆĘŁŃÓŚŹŻąćęłńóśźż._/-]%' COLLATE Polish_CI_AS
        ORDER BY Kartoteka, [Symbol przed];
        """;
}
