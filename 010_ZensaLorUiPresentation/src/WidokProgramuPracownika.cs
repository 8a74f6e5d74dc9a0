namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Co pokazuje ekran programu pracownika.
/// </summary>
public enum WidokProgramuPracownika
{
    /// <summary>Licencje konta do zajęcia stanowiska na tym komputerze.</summary>
    AktywacjaStanowiska,

    /// <summary>Licencja, która już pracuje na tym stanowisku.</summary>
    Wlasciwia,

    /// <summary>Konto nie ma licencji do aktywacji - instrukcja, co dalej.</summary>
    Instrukcja
}
