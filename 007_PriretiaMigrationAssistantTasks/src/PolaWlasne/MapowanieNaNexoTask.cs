/*
 * Lists every custom-field definition from pw_Pole and proposes a nexo feature for each by its
 * field-type code. The data count on each row covers the whole object type, so all fields of one
 * type share the same number. Ocen first warns about types with no data at all, then warns about
 * code 6, and otherwise labels the row with CechaNexo's proposal. Pokazac hides the no-data types
 * while PomijajBezDanych is on. Liczba reads each count or code as an integer and treats missing
 * values as 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.PolaWlasne;

public sealed class MapowanieNaNexoParams : ITaskParameters
{
    /// <summary>
    /// On by default, so no-data types stay hidden unless this is cleared; their rating is still
    /// computed.
    /// </summary>
    [Param("Pomiń typy obiektów bez żadnych danych",
        Podpowiedz = "np. cały typ „Pracownik”, jeśli nikt nie wypełnił ani jednego pola",
        Kolejnosc = 10)]
    public bool PomijajBezDanych { get; set; } = true;

    public ValidationResult Waliduj() => ValidationResult.Ok;
}

/// <summary>
/// Pola własne GT i propozycja odpowiników w ewidencji opartej o nexo.
///
/// Zadanie analizowe: nic w bazie nie zmienia. To jest mapa do rozmowy —
/// które kolumny <c>pw_Pole</c> są używane, a które można w ogóle pominąć.
/// </summary>
[MigrationTask(Id = "polawlasne.mapowanie-na-nexo", Nazwa = "Mapowanie pól własnych na nexo", Kategoria = TaskCategory.PolaWlasne,
    Resources = TaskResources.Sql, Ryzyko = TaskRisk.BezZapisu, Odwracalne = false, Podstawowe = false,
    Wplyw = WplywNaMigracje.Higiena)]
public sealed class MapowanieNaNexoTask : ZadanieSqloweBase<MapowanieNaNexoParams>
{
    protected override string Akcja(MapowanieNaNexoParams p) => "do mapowania";

    /// <summary>
    /// The LEFT JOIN keeps fields whose object type has no gt__Obiekt row; for those, the type name
    /// comes back null. Rows are ordered by type, then by value column, and PwpId is the key.
    /// </summary>
    protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, MapowanieNaNexoParams p) =>
        new(
            """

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
            """,
            null, "PwpId", new[] { "Nazwa typu obiektu", "Nazwa pola" })
        {
            // Both columns hold raw numeric codes. Typ pola must stay in the row because Ocen
            // reads it.
            KolumnyTechniczne = new[] { "Typ obiektu", "Typ pola" },
        };

    // Pole typu SQL nie ma odpowiednika w nexo —
    // to trzeba powiedzieć tu, a nie odkryć przy budowie ewidencji.
    protected override OcenaWiersza Ocen(IDictionary<string, object?> wiersz, MapowanieNaNexoParams p)
    {
        // Because the count is per type, a field nobody filled still passes as having data if any
        // object of its type has data.
        int obiektow = Liczba(wiersz, "Obiektów z danymi (cały typ)");
        int typPola = Liczba(wiersz, "Typ pola");

        // This check comes before the type-code check. So a code-6 field in a type with no data
        // gets this unreviewed warning, not the SQL-field one.
        if (obiektow == 0)
            return OcenaWiersza.Ostrzezenie("typ obiektu bez żadnych danych", Przejrzane: false);

        // Unlike the no-data case, this warning is marked as already reviewed.
        if (typPola == 6)
            return OcenaWiersza.Ostrzezenie("pole SQL — brak odpowiednika", Przejrzane: true);

        return OcenaWiersza.Czysty(CechaNexo(typPola));
    }

    // Opcjonalnie nie pokazujemy typów bez żadnych danych — tych nie ma po co mapować.
    protected override bool Pokazac(IDictionary<string, object?> wiersz, OcenaWiersza ocena,
        MapowanieNaNexoParams p) => !p.PomijajBezDanych ||
                                    Liczba(wiersz, "Obiektów z danymi (cały typ)") > 0;

    // Typ pola GT → cecha w nexo (źródło: pw_Pole, kolumna pwp_Typ).
    private static string CechaNexo(int typPola) => typPola switch
    {
        1 => "cecha: data",
        2 => "cecha: liczba",
        3 => "cecha: tekst",
        4 => "cecha: kwota",
        5 => "cecha: słownik",
        7 => "cecha: flaga",
        _ => "cecha: do ustalenia",
    };

    /// <summary>
    /// Missing column or null value gives 0; otherwise invariant-culture integer conversion.
    /// </summary>
    private static int Liczba(IDictionary<string, object?> wiersz, string kolumna)
    {
        if (!wiersz.TryGetValue(kolumna, out var wartosc) || wartosc == null)
            return 0;
        return Convert.ToInt32(wartosc, CultureInfo.InvariantCulture);
    }
}
