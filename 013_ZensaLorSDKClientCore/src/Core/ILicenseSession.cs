using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// Kontrakt sesji konta klienta w SDK.
    /// </summary>
    public interface ILicenseSession : IDisposable
    {
        /// <summary>Czy klient jest zalogowany.</summary>
        bool IsSignedIn { get; }

        /// <summary>Identyfikator zalogowanego klienta.</summary>
        int? CustomerId { get; }

        /// <summary>Adres e-mail klienta zalogowanego przez sesję.</summary>
        string Email { get; }

        /// <summary>Data wygaśnięcia refresh tokena.</summary>
        DateTime? RefreshTokenExpiresAt { get; }

        /// <summary>Zdarzenie zmiany sesji.</summary>
        event EventHandler<SessionChangedEventArgs> SessionChanged;

        /// <summary>Loguje klienta.</summary>
        Task<SessionResult> LoginAsync(string email, string password, bool rememberMe = true, CancellationToken cancellationToken = default);

        /// <summary>Odtwarza zapisaną sesję.</summary>
        Task<bool> RestoreAsync(CancellationToken cancellationToken = default);

        /// <summary>Zwraca access token bieżącej sesji.</summary>
        Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default);

        /// <summary>Wylogowuje sesję.</summary>
        Task<bool> LogoutAsync(CancellationToken cancellationToken = default);
    }
}
