namespace Priretia.MigrationAssistant.Data.GtQueries;

/// <summary>
/// SQL raportu pól własnych.
/// </summary>
public static class PolaWlasneSql
{
    /// <summary>
    /// Etykiety 8 pól własnych kontrahentów w porządku 1…8 oraz liczba KONTRAHENTÓW (nie
    /// pól) z niepustą wartością w sąsiedniej kolumnie.
    /// </summary>
    public const string PustePolaKontrahentow = """
        SELECT  1 AS Numer, p.khp_Nazwa1 AS Etykieta, (SELECT COUNT(*) FROM kh__Kontrahent k WHERE ISNULL(k.kh_Pole1, '') <> '') AS Wypełnionych FROM kh_ParametrG p
        UNION ALL SELECT 2, p.khp_Nazwa2, (SELECT COUNT(*) FROM kh__Kontrahent k WHERE ISNULL(k.kh_Pole2, '') <> '') FROM kh_ParametrG p
        UNION ALL SELECT 3, p.khp_Nazwa3, (SELECT COUNT(*) FROM kh__Kontrahent k WHERE ISNULL(k.kh_Pole3, '') <> '') FROM kh_ParametrG p
        UNION ALL SELECT 4, p.khp_Nazwa4, (SELECT COUNT(*) FROM kh__Kontrahent k WHERE ISNULL(k.kh_Pole4, '') <> '') FROM kh_ParametrG p
        UNION ALL SELECT 5, p.khp_Nazwa5, (SELECT COUNT(*) FROM kh__Kontrahent k WHERE ISNULL(k.kh_Pole5, '') <> '') FROM kh_ParametrG p
        UNION ALL SELECT 6, p.khp_Nazwa6, (SELECT COUNT(*) FROM kh__Kontrahent k WHERE ISNULL(k.kh_Pole6, '') <> '') FROM kh_ParametrG p
        UNION ALL SELECT 7, p.khp_Nazwa7, (SELECT COUNT(*) FROM kh__Kontrahent k WHERE ISNULL(k.kh_Pole7, '') <> '') FROM kh_ParametrG p
        UNION ALL SELECT 8, p.khp_Nazwa8, (SELECT COUNT(*) FROM kh__Kontrahent k WHERE ISNULL(k.kh_Pole8, '') <> '') FROM kh_ParametrG p
        ORDER BY Numer;
        """;
    /// <summary>
    /// Zdefiniowane pola własne wszystkich typów obiektów <b>razem z liczbą danych</b>.
    /// <para/>
    /// <b>Liczba danych jest per TYP (pwp_TypObiektu), a nie per pole.</b>
    /// </summary>
    public const string PolaRozszerzoneDoMapowania = """
        SELECT  d.pwp_Id            AS PwpId,
                d.pwp_TypObiektu    AS [Typ obiektu],
                o.gto_Nazwa         AS [Nazwa typu obiektu],
                d.pwp_Nazwa         AS [Nazwa pola],
                d.pwp_Pole          AS [Kolumna wartości],
                d.pwp_Typ           AS [Typ pola],
                d.pwp_Wymagane      AS Wymagane,
                -- UWAGA: to licznik dla CAŁEGO typu obiektu, nie dla tego jednego pola. Wartości pól
                -- własnych GT trzyma w pw_Dane w szerokich kolumnach (pwd_Tekst01, pwd_Kwota01, …),
                -- a pw_Pole.pwp_Pole nazywa kolumnę — policzenie wypełnień pojedynczego pola wymaga
                -- dynamicznego SQL-a po nazwie kolumny. Nazwa kolumny wyniku mówi to wprost, żeby
                -- nikt nie czytał tej liczby jako „ile obiektów wypełniło to pole”.
                (SELECT COUNT(*) FROM pw_Dane w WHERE w.pwd_TypObiektu = d.pwp_TypObiektu) AS [Obiektów z danymi (cały typ)]
        FROM    pw_Pole d
        LEFT JOIN gt__Obiekt o ON o.gto_Id = d.pwp_TypObiektu
        ORDER BY d.pwp_TypObiektu, d.pwp_Pole;
        """;
}
