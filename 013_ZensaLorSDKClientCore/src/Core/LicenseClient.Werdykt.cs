/*
 * WerdyktLicencjiAsync takes the license saved on this workstation and has the server validate its
 * key with this machine's fingerprint. The outcome maps to a ValidationResult in one of three
 * ways. An accepted key is saved and reported online. An unreachable or failing server gives the
 * offline verdict built from the saved copy. A refusal gives an invalid result. When
 * CzyKluczStanowiskaNieczynny accepts the refusal and the license has AktywacjaZKonta,
 * AktywujPonownieZKontaAsync makes one reactivation from the account instead. The two methods
 * share _probaAktywacjiZKonta, which is guarded by _zamekProbyAktywacji and keyed by the key's
 * SkrotKlucza, and ZapomnijProbe clears it after every success.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.SDK.Client.Core.Core
{
    // Rdzeń walidacji: licencja z pamięci stanowiska sprawdzona na serwerze, praca bez połączenia
    // w granicach dni offline, ponowna aktywacja klucza stanowiska z konta.
    public partial class LicenseClient
    {
        private async Task<ValidationResult> WerdyktLicencjiAsync(string? nip, CancellationToken cancellationToken)
        {
            LicenseInfo? licencja = await _cache.GetLicenseAsync().ConfigureAwait(false);
            if (licencja == null || string.IsNullOrWhiteSpace(licencja.LicenseKey))
            {
                return new ValidationResult
                {
                    IsValid = false,
                    Status = LicenseStatus.Invalid,
                    ErrorCode = "NO_LICENSE",
                    ErrorMessage = "Na tym stanowisku nie ma licencji tego programu.",
                    RequiresSynchronization = false
                };
            }

            // The NIP comes from the argument first, then the saved license, then _ostatniNip. For
            // example, with nip null and licencja.Nip "123", "123" is sent.
            string? nipWalidacji = !string.IsNullOrWhiteSpace(nip) ? nip : !string.IsNullOrWhiteSpace(licencja.Nip) ? licencja.Nip : _ostatniNip;
            string skrot = SkrotKlucza(licencja.LicenseKey);

            string kod;
            string? opis;
            int? status = null;
            try
            {
                LicenseInfo swieza = await _licenseApi.ValidateLicenseAsync(licencja.LicenseKey, nipWalidacji, BuildFingerprint(), cancellationToken).ConfigureAwait(false);
                // ZachowajDaneKlucza runs before SaveLicenseAsync, so whatever it takes from the
                // saved copy is part of what gets saved.
                ZachowajDaneKlucza(swieza, licencja);
                await _cache.SaveLicenseAsync(swieza).ConfigureAwait(false);
                // Once the server accepts this key, a remembered failed reactivation for it is
                // cleared, so a later outage gets a fresh attempt.
                ZapomnijProbe(skrot);
                return BuildOnlineResult(swieza);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is passed on to the caller instead of becoming an offline or
                // refused verdict.
                throw;
            }
            catch (TransportException ex)
            {
                _logger.LogWarning("Serwer licencji nie odpowiedzial ({Kod}) - werdykt z pamieci stanowiska", ex.ErrorCode);
                ValidationResult offline = BuildOfflineResult(licencja, null);
                // ServerNieodpowiedzial is set only on this transport path. The 5xx path below
                // returns the offline verdict without it.
                offline.ServerNieodpowiedzial = true;
                return offline;
            }
            catch (ApiException ex) when (!LicenseStatusMapper.DotyczyLicencji(ex.ErrorCode) && (ex.StatusCode == null || ex.StatusCode >= 500))
            {
                // Awaria serwera to nie odmowa licencji: obowiązuje praca bez połączenia.
                _logger.LogWarning("Serwer licencji zwrocil blad {Status} ({Kod}) - werdykt z pamieci stanowiska", ex.StatusCode, ex.ErrorCode);
                // The filter sends to offline mode only ApiExceptions whose code does not concern
                // the license and whose status is missing or at least 500, such as a 503. Any
                // other ApiException, such as a 403, falls to the LicenseException catch, because
                // that catch reads StatusCode through an ApiException cast.
                return BuildOfflineResult(licencja, null);
            }
            catch (LicenseException ex)
            {
                // A null ErrorCode becomes VALIDATION_FAILED. status stays null unless the
                // exception is an ApiException.
                kod = ex.ErrorCode ?? "VALIDATION_FAILED";
                opis = ex.Message;
                status = (ex as ApiException)?.StatusCode;
            }

            // Reactivation needs both the check and a stored AktywacjaZKonta. Otherwise the
            // refusal below is returned.
            if (CzyKluczStanowiskaNieczynny(licencja, kod, status) && licencja.AktywacjaZKonta != null)
            {
                return await AktywujPonownieZKontaAsync(licencja, skrot, kod, opis, cancellationToken).ConfigureAwait(false);
            }

            _logger.LogWarning("Serwer licencji odmowil walidacji: {Kod}", kod);
            // The refused license stays attached. RequiresSynchronization is true only for
            // SYNC_REQUIRED, compared case-insensitively.
            return new ValidationResult
            {
                IsValid = false,
                Status = LicenseStatusMapper.FromErrorCode(kod),
                License = licencja,
                ErrorCode = kod,
                ErrorMessage = opis,
                RequiresSynchronization = string.Equals(kod, "SYNC_REQUIRED", StringComparison.OrdinalIgnoreCase),
                OfflineMaxDays = LicensePolicy.ResolveOfflineMaxDays(licencja, _options.FallbackOfflineMaxDays)
            };
        }

        /// <summary>
        /// Klucz stanowiska przestał działać (np. po zwolnieniu stanowiska): jedna próba aktywacji
        /// z konta na ten klucz; odmowa jest zapamiętana, żeby nie pytać serwera przy każdej walidacji.
        /// </summary>
        private async Task<ValidationResult> AktywujPonownieZKontaAsync(LicenseInfo licencja, string skrot, string kod, string? opis, CancellationToken cancellationToken)
        {
            (string SkrotKlucza, string Kod, string? Opis)? proba;
            // Only the snapshot is taken under the lock. The awaits that follow run outside it.
            lock (_zamekProbyAktywacji)
            {
                proba = _probaAktywacjiZKonta;
            }

            // A remembered refusal for the same key hash is returned without any server call. A
            // different key gets a new attempt.
            if (proba != null && proba.Value.SkrotKlucza == skrot)
            {
                return OdmowaKontaPracownika(licencja, proba.Value.Kod, proba.Value.Opis);
            }

            Func<CancellationToken, Task<string?>>? zrodlo = ZrodloTokenuKonta;
            // With no token source or a blank token, the result is LOGIN_REQUIRED. It is not
            // remembered, so a later call after logging in tries again.
            string? token = zrodlo == null ? null : await zrodlo(cancellationToken).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(token))
            {
                return OdmowaKontaPracownika(licencja, "LOGIN_REQUIRED", null);
            }

            ActivationResult wynik;
            try
            {
                wynik = await AktywujZKontaBezKontroliCzasuAsync(token!, licencja.AktywacjaZKonta!, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (TransportException)
            {
                // A transport failure reports the original validation code and is not remembered,
                // so the next validation retries.
                return OdmowaKontaPracownika(licencja, kod, opis);
            }
            catch (LicenseException ex)
            {
                // A server refusal is remembered through ZapamietajOdmowe. A null code becomes
                // ACTIVATION_FAILED.
                return ZapamietajOdmowe(licencja, skrot, ex.ErrorCode ?? "ACTIVATION_FAILED", ex.Message);
            }

            if (!wynik.Success)
            {
                return ZapamietajOdmowe(licencja, skrot, wynik.ErrorCode ?? "ACTIVATION_FAILED", wynik.Message);
            }

            ZapomnijProbe(skrot);
            // If the activation result carries no license, the cache is read again. A license
            // whose LastSyncAt is DateTime.MinValue is treated as not synchronized and gives the
            // refusal with the original validation code.
            LicenseInfo? nowa = wynik.License ?? await _cache.GetLicenseAsync().ConfigureAwait(false);
            return nowa != null && nowa.LastSyncAt != DateTime.MinValue
                ? BuildOnlineResult(nowa)
                : OdmowaKontaPracownika(licencja, kod, opis);
        }
    }
}
