namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Mówi, czy i jak klucz demo z serwera trafił do programu.
/// </summary>
public enum SposobZapisuDemo
{
    /// <summary>Klucz zapisany i aktywowany.</summary>
    Aktywowane,

    /// <summary>Klucz zapisany bez aktywacji.</summary>
    ZapisaneBezAktywacji,

    /// <summary>Klucz nie został zapisany.</summary>
    NieZapisane
}
