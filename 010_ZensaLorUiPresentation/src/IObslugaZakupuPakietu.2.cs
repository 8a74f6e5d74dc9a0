using System.Threading;
using System.Threading.Tasks;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Prowadzi zakup pakietu dokupionego do posiadanej licencji.
    /// </summary>
    public interface IObslugaZakupuPakietu
    {
        /// <summary>
        /// Like ZaplacAsync, but also takes a kodFunkcji string alongside the position.
        /// </summary>
        Task<WynikPlatnosci> KupPakietAsync(PozycjaLicencji pozycja, string kodFunkcji, CancellationToken anulowanie);
    }
}
