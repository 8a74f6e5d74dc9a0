using System.Collections.Generic;

namespace Priretia.MigrationAssistant.Tasks.Wspolne;

/// <summary>
/// Zapytanie analizy zadania SQL: treść, parametry, kolumna klucza GT i kolumny, z których składa się opis wiersza.
/// </summary>
public sealed class ZapytanieAnalizy
{
    public ZapytanieAnalizy(string sql, object parametry = null, string kluczGidu = null, params string[] doWyszukania)
    {
        Sql = sql;
        Parametry = parametry;
        KluczGidu = kluczGidu;
        DoWyszukania = doWyszukania ?? new string[0];
    }

    public string Sql { get; }

    /// <summary>Obiekt nazwanych parametrów (<c>@nazwa</c>).</summary>
    public object Parametry { get; }

    /// <summary>Kolumna z identyfikatorem rekordu GT — klucz wiersza wyniku.</summary>
    public string KluczGidu { get; }

    /// <summary>Kolumny, po których operator rozpozna i wyszuka rekord; ich wartości tworzą etykietę wiersza.</summary>
    public IReadOnlyList<string> DoWyszukania { get; }

    /// <summary>Zapytanie o liczbę wszystkich rekordów, które analiza przejrzała; brak — liczą się zwrócone wiersze.</summary>
    public string SqlLicznika { get; set; }

    /// <summary>Kolumny potrzebne zadaniu, ukryte w widoku.</summary>
    public IReadOnlyList<string> KolumnyTechniczne { get; set; } = new string[0];
}
