namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Raport po decyzji użytkownika "Użyj tej licencji".
///
/// <para>Sukces znaczy tu <i>zapisany i zweryfikowany plik</i>, a nie licencję
/// aktywną — licencję trzeba jeszcze aktywować, żeby zajęła stanowisko.</para>
/// </summary>
public sealed class WynikWyboruLicencji
{
    private WynikWyboruLicencji(bool udalo, string zdanie)
    {
        Udalo = udalo;
        Zdanie = zdanie;
    }

    /// <summary>Czy plik licencji jest teraz zapisany na tym komputerze.</summary>
    public bool Udalo { get; }

    /// <summary>
    /// Zdanie dla użytkownika — przy porażce wyjaśnia jej powód.
    /// </summary>
    public string Zdanie { get; }

    /// <summary>
    /// The product name is inserted as given. A success always carries the reminder that activation
    /// is still needed to take a seat.
    /// </summary>
    public static WynikWyboruLicencji Wciagnieta(string nazwaProduktu)
        => new(true, "Licencja " + nazwaProduktu + " jest zapisana na tym komputerze. Aktywuj go, żeby zajął stanowisko.");

    public static WynikWyboruLicencji Nie(string zdanie) => new(false, zdanie);
}
