using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Kontrakt danych własnego konta: odczyt, zmiana danych i zmiana hasła.
    /// </summary>
    /// <remarks>
    /// Token idzie jawnie z wołania i nie jest zapamiętywany.
    /// </remarks>
    public interface IMojeKontoApi
    {
        Task<WynikOperacjiKonta<DaneKonta>> PobierzDaneAsync(string tokenKonta, CancellationToken anulowanie = default);

        /// <summary>
        /// Returns the same DaneKonta type as the read call, the account as it stands after the
        /// change.
        /// </summary>
        Task<WynikOperacjiKonta<DaneKonta>> ZmienDaneAsync(string tokenKonta, ZmianaDanychKonta zmiana, CancellationToken anulowanie = default);

        /// <summary>
        /// The current password must be sent along with the new one.
        /// </summary>
        Task<WynikOperacjiKonta<WynikZmianyHasla>> ZmienHasloAsync(string tokenKonta, string obecneHaslo, string noweHaslo, CancellationToken anulowanie = default);
    }
}
