namespace Priretia.MigrationAssistant.Data.GtQueries;

/// <summary>
/// SQL kategorii Słowniki (porządki przed migracją).
/// </summary>
public static class SlownikiSql
{
    /// <summary>
    /// Pozycje słowników własnych z <c>sl_Wlasny</c>, na które nie wskazuje ŻADNE z dziesięciu
    /// pól <c>pw_Dane.pwd_Fk01..10</c>.
    /// </summary>
    public const string NieuzywanePozycjeSlownikow = """
        SELECT  s.sw_Id         AS SwId,
                s.sw_SlownikId  AS [Słownik],
                s.sw_Nazwa      AS Nazwa
        FROM    sl_Wlasny s
        WHERE   NOT EXISTS (
                    SELECT 1 FROM pw_Dane d
                    WHERE s.sw_Id IN (d.pwd_Fk01, d.pwd_Fk02, d.pwd_Fk03, d.pwd_Fk04, d.pwd_Fk05,
                                      d.pwd_Fk06, d.pwd_Fk07, d.pwd_Fk08, d.pwd_Fk09, d.pwd_Fk10)
                )
        ORDER BY s.sw_SlownikId, s.sw_Nazwa;
        """;
    /// <summary>Pozycja słownika — wiersz <b>pełny</b> (<c>SELECT *</c>), jak w
    /// <see cref="KategoriaPelnyWiersz"/>.
    /// </summary>
    public const string PozycjaSlownikaPelnyWiersz =
        "SELECT * FROM sl_Wlasny WHERE sw_Id = @id;";

    /// <summary>
    /// Formy płatności z liczbą form o tej samej nazwie (bez wielkości liter i skrajnych spacji)
    /// oraz liczbą kartotek kontrahentów, które daną formę mają ustawioną.
    /// </summary>
    public const string FormyPlatnosciDuplikaty = """
        SELECT  f.fp_Id      AS FpId,
                f.fp_Nazwa   AS Nazwa,
                f.fp_Termin  AS [Termin dni],
                f.fp_Typ     AS Typ,
                f.fp_Aktywna AS Aktywna,
                f.fp_Glowna  AS Główna,
                COUNT(*) OVER (PARTITION BY UPPER(LTRIM(RTRIM(f.fp_Nazwa)))) AS [Form z nazwą],
                (SELECT COUNT(*) FROM kh__Kontrahent k WHERE k.kh_IdFormaP = f.fp_Id) AS [Kartotek]
        FROM    sl_FormaPlatnosci f
        ORDER BY f.fp_Nazwa;
        """;

    /// <summary>
    /// Kategorie nieużyte w pozycjach dokumentów, rachunkach bankowych ani dokumentach
    /// towarowych.
    /// </summary>
    public const string NieuzywaneKategorie = """
        SELECT  k.kat_Id        AS KatId,
                k.kat_Nazwa     AS Nazwa,
                k.kat_Typ       AS Typ,
                k.kat_Podtytul  AS Podtytuł
        FROM    sl_Kategoria k
        WHERE   NOT EXISTS (SELECT 1 FROM dok_Pozycja p     WHERE p.ob_KategoriaId = k.kat_Id)
          AND   NOT EXISTS (SELECT 1 FROM rb__RachBankowy r WHERE r.rb_IdKategorii = k.kat_Id)
          AND   NOT EXISTS (SELECT 1 FROM tw_Dokument t     WHERE t.tdk_IdKategorii = k.kat_Id)
        ORDER BY k.kat_Typ, k.kat_Nazwa;
        """;

    /// <summary>Kategoria — wiersz <b>pełny</b> (<c>SELECT *</c>).</summary>
    public const string KategoriaPelnyWiersz =
        "SELECT * FROM sl_Kategoria WHERE kat_Id = @id;";

    /// <summary>
    /// Aktywni użytkownicy (<c>uz_Status = 1</c>) z datą ostatniego dokumentu ich pracownika
    /// i liczbą jego dokumentów wystawionych od daty <c>@granica</c>.
    /// </summary>
    public const string UzytkownicyNieaktywni = """
        SELECT  u.uz_Id         AS UzId,
                u.uz_Login      AS Login,
                u.uz_Imie       AS Imię,
                u.uz_Nazwisko   AS Nazwisko,
                u.uz_Status     AS Aktywny,
                u.uz_IdPracownika AS [Id pracownika],
                (SELECT MAX(d.dok_DataWyst) FROM dok__Dokument d
                  WHERE d.dok_PersonelId = u.uz_IdPracownika)                        AS [Ostatni dokument],
                (SELECT COUNT(*) FROM dok__Dokument d
                  WHERE d.dok_PersonelId = u.uz_IdPracownika
                    AND d.dok_DataWyst >= @granica)                                  AS [Dokumentów w okresie]
        FROM    pd_Uzytkownik u
        WHERE   ISNULL(u.uz_Status, 0) = 1
        ORDER BY u.uz_Login;
        """;
}
