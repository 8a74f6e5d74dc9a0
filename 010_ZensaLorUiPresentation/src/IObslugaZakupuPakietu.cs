using System.Threading;
using System.Threading.Tasks;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Zakup pakietu modułów do licencji.
/// </summary>
public interface IObslugaZakupuPakietu
{
    /// <summary>
    /// Rozpoczyna zakup pakietu o podanym kodzie funkcji i zwraca wynik płatności.
    /// </summary>
    Task<WynikPlatnosci> KupPakietAsync(PozycjaLicencji pozycja, string kodFunkcji, CancellationToken anulowanie);
}
