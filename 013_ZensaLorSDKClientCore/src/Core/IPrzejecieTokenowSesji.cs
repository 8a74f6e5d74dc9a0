using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>Przejęcie tokenów sesji wystawionych poza SDK.</summary>
    public interface IPrzejecieTokenowSesji
    {
        /// <summary>Zapisuje podane tokeny jako bieżącą sesję.</summary>
        Task PrzyjmijTokenyAsync(
            string tokenDostepu,
            string tokenOdswiezania,
            System.DateTime dostepWazneDo,
            System.DateTime odswiezanieWazneDo,
            CancellationToken cancellationToken = default);
    }
}
