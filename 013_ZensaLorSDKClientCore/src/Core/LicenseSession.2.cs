/*
 * Keeps one signed-in session's tokens in memory, persists them through ISessionTokenStore only
 * when "remember me" applies, and hands out access tokens, refreshing them through ISessionAuthApi
 * shortly before they expire. Every public operation that reads or changes the tokens runs under
 * one semaphore, so login, restore, refresh and logout never interleave. RestoreAsync loads saved
 * tokens at startup, and GetAccessTokenAsync refreshes lazily through OdswiezWBramieAsync. Each
 * change of state raises SessionChanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Exceptions;
using Microsoft.Extensions.Logging;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// Implementacja sesji klienta.
    /// </summary>
    public sealed class LicenseSession : ILicenseSession, IDisposable
    {
        // Zapas przed wygasnieciem tokenu dostepowego.
        private static readonly TimeSpan ZapasPrzedWygasnieciem = TimeSpan.FromSeconds(90);

        // Minimalny odstep miedzy kolejnymi wymianami tokenu.
        private static readonly TimeSpan MinimalnyOdstepWymian = TimeSpan.FromSeconds(5);

        private readonly ISessionAuthApi _auth;
        private readonly ISessionTokenStore _store;
        private readonly ILogger _logger;

        /// <summary>
        /// One permit; SemaphoreSlim is not reentrant, so code already holding it must not wait for
        /// it again, which includes SessionChanged handlers that call back into this session and
        /// wait.
        /// </summary>
        private readonly SemaphoreSlim _brama = new SemaphoreSlim(1, 1);

        private SessionTokens? _tokens;
        /// <summary>
        /// Starts at DateTime's default value, so the first refresh is never held back by the
        /// minimum interval.
        /// </summary>
        private DateTime _ostatniaWymiana;
        private bool _pamietaj;
        private bool _zwolniony;

        public LicenseSession(ISessionAuthApi auth, ISessionTokenStore store, ILogger? logger = null)
        {
            _auth = auth ?? throw new ArgumentNullException(nameof(auth));
            _store = store ?? throw new ArgumentNullException(nameof(store));
            _logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
        }

        /// <summary>
        /// Sign-in depends on the refresh token, not the access token; an expired access token with
        /// a live refresh token still counts as signed in.
        /// </summary>
        public bool IsSignedIn => _tokens is { } t && t.RefreshTokenExpiresAt > DateTime.UtcNow;

        public int? CustomerId => IsSignedIn ? _tokens?.CustomerId : null;

        public string? Email => IsSignedIn ? _tokens?.Email : null;

        public DateTime? RefreshTokenExpiresAt => _tokens?.RefreshTokenExpiresAt;

        public event EventHandler<SessionChangedEventArgs>? SessionChanged;

        public async Task<SessionResult> LoginAsync(
            string email, string password, bool rememberMe = true,
            CancellationToken cancellationToken = default)
        {
            // Input is checked before taking the gate, so empty credentials return at once without
            // waiting.
            if (string.IsNullOrWhiteSpace(email))
            {
                return SessionResult.Fail("EMAIL_REQUIRED", "Podaj adres konta.");
            }
            if (string.IsNullOrEmpty(password))
            {
                return SessionResult.Fail("PASSWORD_REQUIRED", "Podaj hasło.");
            }

            // Every path below releases the gate in the finally block, including cancellation.
            await _brama.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var tokeny = await _auth.LoginAsync(email, password, cancellationToken).ConfigureAwait(false);
                _tokens = tokeny;
                _pamietaj = rememberMe;

                if (rememberMe)
                {
                    await _store.SaveAsync(tokeny, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    // Without "remember me", previously saved tokens are removed so a later
                    // RestoreAsync cannot bring back an older session.
                    await _store.ClearAsync(cancellationToken).ConfigureAwait(false);
                }

                _logger.LogInformation("Zalogowano klienta {IdKlienta}.", tokeny.CustomerId);
                Zglos(SessionChangeReason.SignedIn);
                return SessionResult.Ok("Zalogowano.");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (ApiException ex)
            {
                // Server rejections become a failed result with the server's code and body; only
                // cancellation propagates as an exception.
                _logger.LogWarning("Logowanie odrzucone: {Kod}.", ex.ErrorCode);
                return SessionResult.Fail(ex.ErrorCode, ex.Message, ex.ResponseBody);
            }
            catch (TransportException ex)
            {
                _logger.LogWarning(ex, "Logowanie nieudane z powodu łączności.");
                ZensaLor.SDK.Client.Core.Api.ApiTransport.ZglosBladDatyCertyfikatu(_logger, ex);
                // A certificate time error gets its own code and a message telling the user to fix
                // the computer clock; other transport failures get a generic one.
                return ex.IsCertificateTimeError
                    ? SessionResult.Fail(
                        "TLS_CERT_TIME_INVALID",
                        "Data lub godzina na tym komputerze jest niepoprawna, dlatego nie da się "
                            + "bezpiecznie połączyć z serwerem licencji. Włącz automatyczne ustawianie "
                            + "czasu w Windows (Ustawienia → Czas i język → Synchronizuj teraz) i "
                            + "spróbuj ponownie.")
                    : SessionResult.Fail("TRANSPORT_ERROR", "Nie udało się połączyć z serwerem konta.");
            }
            finally
            {
                _brama.Release();
            }
        }

        public async Task<bool> RestoreAsync(CancellationToken cancellationToken = default)
        {
            await _brama.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var zapisane = await _store.LoadAsync(cancellationToken).ConfigureAwait(false);
                // Saved tokens whose refresh token has already expired are ignored; the store is
                // left as it is.
                if (zapisane is null || zapisane.RefreshTokenExpiresAt <= DateTime.UtcNow)
                {
                    return false;
                }
                _tokens = zapisane;
                // Tokens that came from the store are kept there through later refreshes.
                _pamietaj = true;
                _logger.LogInformation("Przywrócono sesję klienta {IdKlienta}.", zapisane.CustomerId);
                Zglos(SessionChangeReason.Restored);
                return true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any failure other than cancellation counts as no restorable session.
                _logger.LogWarning(ex, "Nie udało się przywrócić sesji z zapisanych tokenów.");
                return false;
            }
            finally
            {
                _brama.Release();
            }
        }

        public async Task<string?> GetAccessTokenAsync(CancellationToken cancellationToken = default)
        {
            await _brama.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var tokeny = _tokens;
                // Null means signed out; the caller needs to log in again.
                if (tokeny is null || tokeny.RefreshTokenExpiresAt <= DateTime.UtcNow)
                {
                    return null;
                }

                // Example: access token expiring at 12:00:00; from 11:58:30 on a refresh is
                // attempted, unless one happened less than 5 seconds ago.
                if (!TrzebaOdswiezyc(tokeny))
                {
                    return tokeny.AccessToken;
                }
                // Runs while still holding the gate, so concurrent callers wait for this one
                // refresh instead of starting their own.
                return await OdswiezWBramieAsync(tokeny, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _brama.Release();
            }
        }

        public async Task<bool> LogoutAsync(CancellationToken cancellationToken = default)
        {
            await _brama.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var poprzednie = _tokens;
                // Local state is cleared before the server call, so the session ends locally even
                // if invalidation fails.
                _tokens = null;
                _pamietaj = false;

                // True when there was no session, or when the server accepted the invalidation;
                // false only when that call failed.
                var uniewazniony = poprzednie is null;
                if (poprzednie is not null)
                {
                    try
                    {
                        await _auth.LogoutAsync(poprzednie.RefreshToken, cancellationToken).ConfigureAwait(false);
                        uniewazniony = true;
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Lokalnie i tak wylogowano.
                        _logger.LogWarning(ex, "Nie udało się unieważnić tokenu na serwerze.");
                    }
                }

                // The store is cleared and SignedOut is raised even when there was no session to
                // end.
                await _store.ClearAsync(cancellationToken).ConfigureAwait(false);
                Zglos(SessionChangeReason.SignedOut);
                return uniewazniony;
            }
            finally
            {
                _brama.Release();
            }
        }

        public void Dispose()
        {
            if (_zwolniony)
            {
                return;
            }
            // The flag makes repeated Dispose calls do nothing after the first.
            _zwolniony = true;
            _brama.Dispose();
        }

        /// <summary>
        /// Must be called with the gate already held; only GetAccessTokenAsync calls it, from
        /// inside the gate.
        /// </summary>
        private async Task<string?> OdswiezWBramieAsync(SessionTokens biezace, CancellationToken cancellationToken)
        {
            try
            {
                var nowe = await _auth.RefreshAsync(biezace.RefreshToken, cancellationToken).ConfigureAwait(false);
                _tokens = nowe;
                // Recording the time here is what lets TrzebaOdswiezyc hold back a new refresh for
                // the next 5 seconds.
                _ostatniaWymiana = DateTime.UtcNow;
                if (_pamietaj)
                {
                    await _store.SaveAsync(nowe, cancellationToken).ConfigureAwait(false);
                }

                _logger.LogDebug("Odświeżono token klienta {IdKlienta}.", nowe.CustomerId);
                Zglos(SessionChangeReason.Refreshed);
                return nowe.AccessToken;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (TransportException ex)
            {
                _logger.LogWarning(ex, "Odświeżenie tokenu nieudane z powodu łączności.");
                ZensaLor.SDK.Client.Core.Api.ApiTransport.ZglosBladDatyCertyfikatu(_logger, ex);
                // A connection failure keeps the current tokens, so a later call can try the
                // refresh again.
                return null;
            }
            catch (Exception ex)
            {
                // Serwer odrzucil token - sesja wygasla.
                _logger.LogWarning(ex, "Token odświeżający odrzucony — sesja wygasła.");
                // Any other failure is taken as the refresh token being rejected: the session is
                // dropped and the store cleared.
                _tokens = null;
                _pamietaj = false;
                try
                {
                    await _store.ClearAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (Exception czyscEx)
                {
                    // A failure to clear the store is only logged, so the caller still gets null
                    // and Expired is still raised.
                    _logger.LogWarning(czyscEx, "Nie udało się wyczyścić martwych tokenów.");
                }
                Zglos(SessionChangeReason.Expired);
                return null;
            }
        }

        private bool TrzebaOdswiezyc(SessionTokens tokeny)
        {
            // True once now is within 90 seconds of the access token's expiry, or past it.
            var blizejwygasnieci = (tokeny.AccessTokenExpiresAt - ZapasPrzedWygasnieciem) <= DateTime.UtcNow;
            var minelyOdstep = (DateTime.UtcNow - _ostatniaWymiana) >= MinimalnyOdstepWymian;
            return blizejwygasnieci && minelyOdstep;
        }

        private void Zglos(SessionChangeReason powod)
        {
            // Invoked synchronously on the calling thread while the gate is held; the arguments
            // carry IsSignedIn and Email as they are at that moment.
            SessionChanged?.Invoke(this, new SessionChangedEventArgs(powod, IsSignedIn, Email));
        }
    }
}
