namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Krok odzyskiwania hasła w widoku.
/// </summary>
public enum KrokResetu
{
    /// <summary>Prośba o adres przy odzyskiwaniu hasła.</summary>
    Adres,

    /// <summary>Ustawienie nowego hasła.</summary>
    NoweHaslo
}
