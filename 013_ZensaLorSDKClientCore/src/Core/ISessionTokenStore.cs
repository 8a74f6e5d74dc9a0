using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// Skład tokenów sesji konta (zapamiętane logowanie).
    /// </summary>
    public interface ISessionTokenStore
    {
        /// <summary>Zapisuje tokeny sesji.</summary>
        Task SaveAsync(SessionTokens tokens, CancellationToken cancellationToken = default);

        /// <summary>Odczytuje zapisane tokeny; <c>null</c>, gdy nic nie zapisano.</summary>
        Task<SessionTokens?> LoadAsync(CancellationToken cancellationToken = default);

        /// <summary>Usuwa zapisane tokeny.</summary>
        Task ClearAsync(CancellationToken cancellationToken = default);
    }
}
