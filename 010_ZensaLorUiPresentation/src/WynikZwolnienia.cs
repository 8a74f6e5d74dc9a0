namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Raport po decyzji użytkownika "Zwolnij" — niezależny od <see cref="WynikWyboruLicencji"/>,
/// bo tam sukces znaczy <b>zapisany plik</b>, a tu <b>wolne stanowisko</b>.
/// </summary>
public sealed class WynikZwolnienia
{
    /// <summary>
    /// Instances come only from the two factories, so the flag always matches the factory the
    /// caller chose.
    /// </summary>
    private WynikZwolnienia(bool udalo, string komunikat)
    {
        Udalo = udalo;
        Komunikat = komunikat;
    }

    public bool Udalo { get; }

    public string Komunikat { get; }

    public static WynikZwolnienia Powodzenie(string komunikat) => new(true, komunikat);

    public static WynikZwolnienia Odmowa(string komunikat) => new(false, komunikat);
}
