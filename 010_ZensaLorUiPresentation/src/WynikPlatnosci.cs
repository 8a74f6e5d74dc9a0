namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Wynik okna płatności: zapłacono, odmowa albo porzucenie.
/// </summary>
public sealed class WynikPlatnosci
{
    /// <summary>
    /// Only the factories construct this, so paid and abandoned are never both true. Both false
    /// means a refusal.
    /// </summary>
    private WynikPlatnosci(bool zaplacono, bool porzucono, string komunikat, bool wymagaKontaktu = false)
    {
        Zaplacono = zaplacono;
        Porzucono = porzucono;
        Komunikat = komunikat;
        WymagaKontaktu = wymagaKontaktu;
    }

    public bool Zaplacono { get; }

    public bool Porzucono { get; }

    /// <summary>
    /// Komunikat dla użytkownika; przy porzuceniu pusty.
    /// </summary>
    public string Komunikat { get; }

    /// <summary>
    /// <c>true</c> tylko dla odmowy, przy której użytkownik powinien się z nami skontaktować.
    /// </summary>
    public bool WymagaKontaktu { get; }

    public static WynikPlatnosci Powodzenie(string komunikat)
        => new(zaplacono: true, porzucono: false, komunikat: komunikat);

    public static WynikPlatnosci Odmowa(string komunikat, bool wymagaKontaktu = false)
        => new(zaplacono: false, porzucono: false, komunikat: komunikat, wymagaKontaktu: wymagaKontaktu);

    /// <summary>
    /// An abandonment carries an empty message, so callers should check Porzucono rather than the
    /// message.
    /// </summary>
    public static WynikPlatnosci Porzucenie() => new(zaplacono: false, porzucono: true, komunikat: string.Empty);
}
