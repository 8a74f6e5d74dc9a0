/*
 * Keeps a customer's session token pair in memory, can save it through ISessionTokenStore, and
 * hands out access tokens, refreshing them through OdswiezWBramieAsync when they are near expiry.
 * Each public async method that reads or changes the tokens first takes the one-slot semaphore
 * _brama and releases it in finally. This means login, restore, token retrieval, logout and token
 * takeover never interleave. Signed-in state depends only on the refresh token's expiry. _pamietaj
 * decides whether new tokens are written to the store. Session changes are raised through
 * SessionChanged while the gate is still held.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Exceptions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ZensaLor.SDK.Client.Core.Core
{
    public sealed partial class LicenseSession : ILicenseSession, IDisposable, IPrzejecieTokenowSesji
    {
        /// <summary>
        /// Zapas wyprzedzajacy do odswiezenia.
        /// </summary>
        private static readonly TimeSpan ZapasPrzedWygasnieciem = TimeSpan.FromSeconds(90);

        /// <summary>
        /// Najkrotszy odstep miedzy wymianami.
        /// </summary>
        private static readonly TimeSpan MinimalnyOdstepWymian = TimeSpan.FromSeconds(5);

        /// <summary>Po nieudanej odnowie nie ponawiamy wczesniej niz po tym czasie, tym samym tokenem.</summary>
        private static readonly TimeSpan OdstepPoNieudanymOdswiezeniu = TimeSpan.FromSeconds(30);

        private readonly ISessionAuthApi _auth;
        private readonly ISessionTokenStore _store;
        private readonly ILogger _logger;
        /// <summary>
        /// Single-slot gate that serializes every token read and write. Once Dispose has run,
        /// awaiting it throws ObjectDisposedException.
        /// </summary>
        private readonly SemaphoreSlim _brama = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Null while signed out.
        /// </summary>
        private SessionTokens? _tokens;
        /// <summary>
        /// Time of the last token replacement; TrzebaOdswiezyc refuses a new refresh within
        /// MinimalnyOdstepWymian of it.
        /// </summary>
        private DateTime _ostatniaWymiana;
        /// <summary>
        /// GetAccessTokenAsync skips refreshing within OdstepPoNieudanymOdswiezeniu of this time.
        /// Login, restore and token takeover reset it to MinValue.
        /// </summary>
        private DateTime _ostatniaNieudanaProba;
        /// <summary>
        /// True when token changes must be written to the store.
        /// </summary>
        private bool _pamietaj;
        /// <summary>
        /// Makes a second Dispose call do nothing.
        /// </summary>
        private bool _zwolniony;

        public LicenseSession(ISessionAuthApi auth, ISessionTokenStore store, ILogger? logger = null)
        {
            _auth = auth ?? throw new ArgumentNullException(nameof(auth));
            _store = store ?? throw new ArgumentNullException(nameof(store));
            _logger = logger ?? NullLogger.Instance;
        }

        public event EventHandler<SessionChangedEventArgs>? SessionChanged;

        /// <summary>
        /// Uses the refresh token's expiry, so the session still counts as signed in while the
        /// access token has expired but can be refreshed.
        /// </summary>
        public bool IsSignedIn =>
            _tokens != null && _tokens.RefreshTokenExpiresAt > DateTime.UtcNow;

        public int? CustomerId => IsSignedIn ? _tokens!.CustomerId : null;

        public string? Email => IsSignedIn ? _tokens!.Email : null;

        /// <summary>
        /// Unlike CustomerId and Email, this still returns the date after the session has expired.
        /// </summary>
        public DateTime? RefreshTokenExpiresAt => _tokens?.RefreshTokenExpiresAt;

        /// <summary>
        /// Input checks run before taking the gate and return Fail results instead of throwing. The
        /// password is only tested for emptiness, so a whitespace password goes to the server.
        /// Cancellation is rethrown; ApiException and TransportException become Fail results, and
        /// other exceptions propagate after the gate is released.
        /// </summary>
        public async Task<SessionResult> LoginAsync(
            string email, string password, bool rememberMe = true, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return SessionResult.Fail("EMAIL_REQUIRED", "Podaj adres konta.");
            }
            if (string.IsNullOrEmpty(password))
            {
                return SessionResult.Fail("PASSWORD_REQUIRED", "Podaj hasło.");
            }

            await _brama.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var tokeny = await _auth.LoginAsync(email, password, cancellationToken).ConfigureAwait(false);

                _tokens = tokeny;
                _pamietaj = rememberMe;
                _ostatniaNieudanaProba = DateTime.MinValue;

                // Without rememberMe, previously saved tokens are cleared from the store.
                if (rememberMe)
                {
                    await _store.SaveAsync(tokeny, cancellationToken).ConfigureAwait(false);
                }
                else
                {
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
            catch (ApiException proba)
            {
                _logger.LogWarning("Logowanie odrzucone: {Kod}.", proba.ErrorCode);
                return SessionResult.Fail(proba.ErrorCode, proba.Message, proba.ResponseBody);
            }
            catch (TransportException blad)
            {
                _logger.LogWarning(blad, "Logowanie nieudane z powodu łączności.");
                ApiTransport.ZglosBladDatyCertyfikatu(_logger, blad);
                // A certificate time error gets its own code, separate from general transport
                // failures.
                return blad.IsCertificateTimeError
                    ? SessionResult.Fail("TLS_CERT_TIME_INVALID",
                        "Data lub godzina na tym komputerze jest niepoprawna, dlatego nie da się bezpiecznie połączyć z serwerem licencji. Włącz automatyczne ustawianie czasu w Windows (Ustawienia → Czas i język → Synchronizuj teraz) i spróbuj ponownie.")
                    : SessionResult.Fail("TRANSPORT_ERROR", "Nie udało się połączyć z serwerem konta.");
            }
            finally
            {
                _brama.Release();
            }
        }

        /// <summary>
        /// Returns false when nothing is stored, when the refresh token has expired, or when
        /// loading fails for any reason other than cancellation. A restored session counts as
        /// remembered, so later token changes are saved.
        /// </summary>
        public async Task<bool> RestoreAsync(CancellationToken cancellationToken = default)
        {
            await _brama.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var odczytane = await _store.LoadAsync(cancellationToken).ConfigureAwait(false);
                if (odczytane == null || odczytane.RefreshTokenExpiresAt <= DateTime.UtcNow)
                {
                    return false;
                }

                _tokens = odczytane;
                _pamietaj = true;
                _ostatniaNieudanaProba = DateTime.MinValue;
                _logger.LogInformation("Przywrócono sesję klienta {IdKlienta}.", odczytane.CustomerId);
                Zglos(SessionChangeReason.Restored);
                return true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception blad)
            {
                _logger.LogWarning(blad, "Nie udało się przywrócić sesji z zapisanych tokenów.");
                return false;
            }
            finally
            {
                _brama.Release();
            }
        }

        /// <summary>
        /// Returns null with no session or an expired refresh token. It returns the current token
        /// when no refresh is due. After a failed refresh it waits out the back-off and meanwhile
        /// returns the token only if it has not yet expired. Otherwise it refreshes while still
        /// holding the gate.
        /// </summary>
        public async Task<string?> GetAccessTokenAsync(CancellationToken cancellationToken = default)
        {
            await _brama.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var biezace = _tokens;
                if (biezace == null || biezace.RefreshTokenExpiresAt <= DateTime.UtcNow)
                {
                    return null;
                }

                if (!TrzebaOdswiezyc(biezace))
                {
                    return biezace.AccessToken;
                }

                if (DateTime.UtcNow - _ostatniaNieudanaProba < OdstepPoNieudanymOdswiezeniu)
                {
                    return JeszczeWazny(biezace);
                }

                return await OdswiezWBramieAsync(biezace, cancellationToken).ConfigureAwait(false);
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
                // Local state is cleared before the server call, so a failed revocation still
                // signs out locally. The result is true when there was nothing to revoke or the
                // server accepted the logout; the store is cleared and SignedOut is raised either
                // way.
                var biezace = _tokens;
                _tokens = null;
                _pamietaj = false;

                var uniewazniony = biezace == null;
                if (biezace != null)
                {
                    try
                    {
                        await _auth.LogoutAsync(biezace.RefreshToken, cancellationToken).ConfigureAwait(false);
                        uniewazniony = true;
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception blad)
                    {
                        _logger.LogWarning(blad, "Nie udało się unieważnić tokenu na serwerze.");
                    }
                }

                await _store.ClearAsync(cancellationToken).ConfigureAwait(false);
                Zglos(SessionChangeReason.SignedOut);
                return uniewazniony;
            }
            finally
            {
                _brama.Release();
            }
        }

        /// <summary>
        /// Replaces both tokens but keeps CustomerId and Email. The call does nothing when either
        /// token is empty or no session exists. It raises no SessionChanged event. A failed save
        /// logs only the exception type and leaves the new tokens in memory.
        /// </summary>
        public async Task PrzyjmijTokenyAsync(
            string tokenDostepu, string tokenOdswiezania,
            DateTime dostepWazneDo, DateTime odswiezanieWazneDo,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(tokenDostepu) || string.IsNullOrEmpty(tokenOdswiezania))
            {
                return;
            }

            await _brama.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var biezace = _tokens;
                if (biezace == null)
                {
                    return;
                }

                var nowe = new SessionTokens(
                    biezace.CustomerId, biezace.Email,
                    tokenDostepu, tokenOdswiezania,
                    dostepWazneDo, odswiezanieWazneDo);
                _tokens = nowe;
                _ostatniaWymiana = DateTime.UtcNow;
                _ostatniaNieudanaProba = DateTime.MinValue;

                if (_pamietaj)
                {
                    try
                    {
                        await _store.SaveAsync(nowe, cancellationToken).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception blad)
                    {
                        _logger.LogWarning("Nie udało się zapisać tokenów po zmianie hasła: {Blad}", blad.GetType().Name);
                    }
                }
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

            _zwolniony = true;
            _brama.Dispose();
        }

        /// <summary>
        /// Returns stored tokens only when they are unexpired and carry a refresh token different
        /// from the one just used. It returns null otherwise, including on load errors other than
        /// cancellation.
        /// </summary>
        private async Task<SessionTokens?> TokenyInnegoProcesuAsync(SessionTokens uzyte, CancellationToken cancellationToken)
        {
            try
            {
                var odczytane = await _store.LoadAsync(cancellationToken).ConfigureAwait(false);
                if (odczytane == null
                    || odczytane.RefreshTokenExpiresAt <= DateTime.UtcNow
                    || string.Equals(odczytane.RefreshToken, uzyte.RefreshToken, StringComparison.Ordinal))
                {
                    return null;
                }
                return odczytane;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception blad)
            {
                _logger.LogWarning(blad, "Nie udało się ponownie odczytać składu tokenów po odmowie odświeżenia.");
                return null;
            }
        }

        /// <summary>
        /// Same 90 s margin test as TrzebaOdswiezyc, but without the minimum spacing between
        /// exchanges.
        /// </summary>
        private static bool TrzebaOdswiezycZeSkladu(SessionTokens tokeny)
        {
            return tokeny.AccessTokenExpiresAt - ZapasPrzedWygasnieciem <= DateTime.UtcNow;
        }

        /// <summary>
        /// Compares against the real expiry, ignoring the 90 s margin.
        /// </summary>
        private static string? JeszczeWazny(SessionTokens tokeny)
        {
            return tokeny.AccessTokenExpiresAt > DateTime.UtcNow ? tokeny.AccessToken : null;
        }

        /// <summary>
        /// Example: an access token expiring in 60 s falls inside the 90 s margin, so a refresh is
        /// due unless the last exchange was under 5 s ago.
        /// </summary>
        private bool TrzebaOdswiezyc(SessionTokens tokeny)
        {
            if (tokeny.AccessTokenExpiresAt - ZapasPrzedWygasnieciem > DateTime.UtcNow)
            {
                return false;
            }

            return DateTime.UtcNow - _ostatniaWymiana >= MinimalnyOdstepWymian;
        }

        private void Zglos(SessionChangeReason powod)
        {
            // The event carries the current IsSignedIn and Email, so after logout it reports false
            // and null.
            SessionChanged?.Invoke(this, new SessionChangedEventArgs(powod, IsSignedIn, Email));
        }
    }
}
