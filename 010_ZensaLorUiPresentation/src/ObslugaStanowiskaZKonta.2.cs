/*
 * Releases this computer's seat on a license through the devices API, on behalf of the signed-in
 * account. ZwolnijAsync checks the key, then the session token, then computes the fingerprint, and
 * only then calls DeactivateDeviceAsync. A failure at any earlier step returns a refusal without
 * calling the devices API. Every outcome except cancellation is a WynikZwolnienia with a sentence
 * for the user.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Security;
using ZensaLor.Ui.Presentation.Mapowanie;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Adapter <see cref="IOperacjeStanowiska"/> nad <see cref="IUrzadzeniaApi"/>.
///
/// <para>Stanowisko rozpoznaje odcisk sprzętowy komputera
/// (<c>HardwareFingerprint.GetFingerprintHash</c>), chyba że podano własne źródło
/// odcisku.</para>
///
/// <para>Konto idzie z <i>tej</i> sesji — bez tokenu zwolnienie kończy się prośbą
/// o zalogowanie.</para>
/// </summary>
public sealed class ObslugaStanowiskaZKonta : IOperacjeStanowiska
{
    private readonly IUrzadzeniaApi _urzadzenia;
    private readonly ILicenseSession _sesja;
    /// <summary>
    /// Optional fingerprint source; when null, HardwareFingerprint.GetFingerprintHash is used.
    /// </summary>
    private readonly Func<string>? _odcisk;

    public ObslugaStanowiskaZKonta(IUrzadzeniaApi urzadzenia, ILicenseSession sesja, Func<string>? odcisk = null)
    {
        _urzadzenia = urzadzenia ?? throw new ArgumentNullException(nameof(urzadzenia));
        _sesja = sesja ?? throw new ArgumentNullException(nameof(sesja));
        _odcisk = odcisk;
    }

    public async Task<WynikZwolnienia> ZwolnijAsync(string kluczLicencji, CancellationToken anulowanie)
    {
        if (string.IsNullOrWhiteSpace(kluczLicencji))
        {
            return WynikZwolnienia.Odmowa("Nie wiadomo, której licencji dotyczy zwolnienie. Otwórz szczegóły licencji i spróbuj stamtąd.");
        }

        // ConfigureAwait(true) resumes on the caller's context after each await here. Only null or
        // empty tokens are refused at this step.
        string? token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
        if (string.IsNullOrEmpty(token))
        {
            return WynikZwolnienia.Odmowa("Zwolnienie stanowiska dotyczy konta, nie komputera — zaloguj się na konto Pridefen i spróbuj ponownie.");
        }

        string odcisk;
        try
        {
            // An exception from either source becomes a refusal, because without a fingerprint the
            // request cannot name the seat to free.
            odcisk = _odcisk is null ? HardwareFingerprint.GetFingerprintHash() : _odcisk();
        }
        catch (Exception)
        {
            return WynikZwolnienia.Odmowa("Nie udało się rozpoznać tego komputera, więc nie wiemy, które stanowisko zwolnić. Napisz na pomoc@wsparcie.example — zrobimy to po naszej stronie.");
        }

        try
        {
            CustomerApiService.DeviceDeactivationResult wynik = await _urzadzenia
                .DeactivateDeviceAsync(token, kluczLicencji, odcisk, "Zwolnienie z panelu licencji przez właściciela konta")
                .ConfigureAwait(true);

            // The deactivation call takes no cancellation token, so cancellation is checked only
            // after it returns; a cancel requested meanwhile throws even though the request has
            // already completed.
            anulowanie.ThrowIfCancellationRequested();

            if (!wynik.Success)
            {
                // A blank server message is replaced by a fixed sentence asking the user to write
                // for help.
                return WynikZwolnienia.Odmowa(string.IsNullOrWhiteSpace(wynik.Message)
                    ? "Nie udało się zwolnić stanowiska. Napisz na pomoc@wsparcie.example — zwolnimy je po naszej stronie."
                    : wynik.Message);
            }

            // The success sentence is built from the current and maximum activation counts in the
            // server reply.
            return WynikZwolnienia.Powodzenie(ZdaniaStanowiska.Zwolniono(wynik.CurrentActivations, wynik.MaxActivations));
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (ApiException ex)
        {
            // The sentence is chosen from the error code, not from the exception message.
            return WynikZwolnienia.Odmowa(ZdaniaStanowiska.Odmowa(ex.ErrorCode));
        }
        catch (Exception ex)
        {
            return WynikZwolnienia.Odmowa(ZdaniaAwarii.Zdanie("zwalniania stanowiska", ex));
        }
    }
}
