namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Czy demo produktu jest dostępne na koncie.
/// </summary>
public enum DostepnoscDemo
{
    /// <summary>Demo jest dostępne.</summary>
    Jest,

    /// <summary>Produkt albo konto nie daje demo.</summary>
    Brak,

    /// <summary>Nie udało się sprawdzić dostępności.</summary>
    Nieznana
}
