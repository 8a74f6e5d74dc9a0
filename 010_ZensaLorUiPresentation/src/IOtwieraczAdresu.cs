namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Otwiera adres w domyślnej przeglądarce systemu.
/// </summary>
public interface IOtwieraczAdresu
{
    /// <summary>
    /// Otwiera adres w domyślnej przeglądarce albo zwraca <c>false</c>, gdy się nie udało.
    /// </summary>
    bool Otworz(string adres);
}
