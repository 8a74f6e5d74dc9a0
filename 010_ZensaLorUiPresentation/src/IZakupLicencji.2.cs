/*
 * Purchase contract that takes a ZamowienieZakupu order and returns a WynikPlatnosci, with
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation
{
    public interface IZakupLicencji
    {
        Task<WynikPlatnosci> KupAsync(ZamowienieZakupu zamowienie, CancellationToken anulowanie);
    }
}
