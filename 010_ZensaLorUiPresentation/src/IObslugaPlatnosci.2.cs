/*
 * A single cancellable operation that pays for a PozycjaLicencji and reports a WynikPlatnosci.
 */
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation
{
    public interface IObslugaPlatnosci
    {
        Task<WynikPlatnosci> ZaplacAsync(PozycjaLicencji pozycja, CancellationToken anulowanie);
    }
}
