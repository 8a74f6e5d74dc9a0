using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Exceptions;
using Microsoft.Extensions.Logging;

namespace ZensaLor.SDK.Client.Core.Core
{
    // Odświeżenie tokenów sesji - metoda z LicenseSession.2.cs (starsza wersja klasy, poza
    // kompilacją), złączona z pomocnikami nowszej wersji: pauza po nieudanej próbie i ponowny
    // odczyt składu, gdy serwer odrzuci token odświeżający.
    public sealed partial class LicenseSession
    {
        /// <summary>
        /// Must be called while holding _brama.
        /// </summary>
        private async Task<string?> OdswiezWBramieAsync(SessionTokens biezace, CancellationToken cancellationToken)
        {
            try
            {
                var nowe = await _auth.RefreshAsync(biezace.RefreshToken, cancellationToken).ConfigureAwait(false);
                _tokens = nowe;
                _ostatniaWymiana = DateTime.UtcNow;
                _ostatniaNieudanaProba = DateTime.MinValue;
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
                // Transport failure keeps the tokens; the pause in GetAccessTokenAsync holds off a
                // retry, and the current access token is used while it is still valid.
                _logger.LogWarning(ex, "Odświeżenie tokenu nieudane z powodu łączności.");
                ZensaLor.SDK.Client.Core.Api.ApiTransport.ZglosBladDatyCertyfikatu(_logger, ex);
                _ostatniaNieudanaProba = DateTime.UtcNow;
                return JeszczeWazny(biezace);
            }
            catch (Exception ex)
            {
                // Another process may have used this refresh token first and stored the new pair.
                var zeSkladu = await TokenyInnegoProcesuAsync(biezace, cancellationToken).ConfigureAwait(false);
                if (zeSkladu != null)
                {
                    _tokens = zeSkladu;
                    _ostatniaWymiana = DateTime.UtcNow;
                    _ostatniaNieudanaProba = DateTime.MinValue;
                    _logger.LogDebug("Przyjęto tokeny odświeżone przez inny proces dla klienta {IdKlienta}.", zeSkladu.CustomerId);
                    Zglos(SessionChangeReason.Refreshed);
                    return TrzebaOdswiezycZeSkladu(zeSkladu)
                        ? await OdswiezWBramieAsync(zeSkladu, cancellationToken).ConfigureAwait(false)
                        : zeSkladu.AccessToken;
                }

                // Serwer odrzucil token - sesja wygasla.
                _logger.LogWarning(ex, "Token odświeżający odrzucony — sesja wygasła.");
                // Any non-transport failure drops the session and clears storage.
                _tokens = null;
                _pamietaj = false;
                try
                {
                    await _store.ClearAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (Exception czyscEx)
                {
                    _logger.LogWarning(czyscEx, "Nie udało się wyczyścić martwych tokenów.");
                }
                Zglos(SessionChangeReason.Expired);
                return null;
            }
        }
    }
}
