using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Kupuje licencję na wybrany poziom programu.
/// </summary>
public interface IZakupLicencji
{
    /// <summary>Składa zamówienie i zwraca wynik płatności.</summary>
    Task<WynikPlatnosci> KupAsync(ZamowienieZakupu zamowienie, CancellationToken anulowanie);
}
