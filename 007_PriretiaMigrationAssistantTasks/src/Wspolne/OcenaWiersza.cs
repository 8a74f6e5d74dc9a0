using Priretia.MigrationAssistant.Core.Findings;

namespace Priretia.MigrationAssistant.Tasks.Wspolne;

/// <summary>Ocena jednego wiersza analizy: waga, tekst oceny i czy wiersz startuje zatwierdzony.</summary>
public sealed class OcenaWiersza
{
    private OcenaWiersza(Severity waga, string opis, bool zatwierdzony)
    {
        Waga = waga;
        Opis = opis;
        Zatwierdzony = zatwierdzony;
    }

    public Severity Waga { get; }

    public string Opis { get; }

    /// <summary>Czy wiersz startuje zatwierdzony.</summary>
    public bool Zatwierdzony { get; }

    public static OcenaWiersza Czysty(string opis = null) => new OcenaWiersza(Severity.Czysty, opis, true);

    /// <param name="Przejrzane">Ostrzeżenie już przejrzane — wiersz startuje zatwierdzony; domyślnie odznaczony.</param>
    public static OcenaWiersza Ostrzezenie(string opis, bool Przejrzane = false) => new OcenaWiersza(Severity.Ostrzezenie, opis, Przejrzane);

    public static OcenaWiersza Wykluczony(string opis) => new OcenaWiersza(Severity.Wykluczony, opis, false);
}
