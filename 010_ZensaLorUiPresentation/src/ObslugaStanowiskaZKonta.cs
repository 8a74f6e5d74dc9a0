using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Security;
using ZensaLor.Ui.Presentation.Mapowanie;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>Sesyjny zwalniacz stanowiska — gałąź <see cref="IOperacjeStanowiska"/> dla zalogowanego właściciela.
    /// Zwalnia <b>to</b> stanowisko, wyliczając jego odcisk sprzętu.</summary>
    /// <remarks>
    /// Używa metody SDK <see cref="IUrzadzeniaApi.DeactivateDeviceAsync"/> z tokenem właściciela konta i odciskiem
    /// sprzętu tego komputera.
    /// </remarks>
    public sealed class ObslugaStanowiskaZKonta : IOperacjeStanowiska
    {
        private readonly IUrzadzeniaApi _urzadzenia;
        private readonly ILicenseSession _sesja;
        private readonly System.Func<string> _odcisk;

        /// <param name="odcisk">Odcisk sprzętu tego komputera. Wstrzykiwalny właśnie po to, by «Zwolnij tylko ten
        /// komputer» dało się przetestować bez wyliczania odcisku prawdziwej maszyny. Gdy brak — używany jest prawdziwy
        /// <see cref="HardwareFingerprint.GetFingerprintHash"/>.</param>
        public ObslugaStanowiskaZKonta(IUrzadzeniaApi urzadzenia, ILicenseSession sesja, System.Func<string> odcisk = null)
        {
            _urzadzenia = urzadzenia ?? throw new System.ArgumentNullException(nameof(urzadzenia));
            _sesja = sesja ?? throw new System.ArgumentNullException(nameof(sesja));
            // Null is kept as is, and each call then computes the real fingerprint. A fingerprint
            // failure therefore shows up on a call, not at construction.
            _odcisk = odcisk;
        }

        /// <inheritdoc />
        public async System.Threading.Tasks.Task<WynikZwolnienia> ZwolnijAsync(string kluczLicencji, System.Threading.CancellationToken anulowanie)
        {
            // Bez klucza nie wiadomo, której licencji dotyczy zwolnienie.
            if (string.IsNullOrWhiteSpace(kluczLicencji))
            {
                return WynikZwolnienia.Odmowa(
                    "Nie wiadomo, której licencji dotyczy zwolnienie. Otwórz szczegóły licencji i spróbuj stamtąd.");
            }

            // The key is checked first, so a missing key never asks the session for a token.
            string token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);

            // Bez sesji właściciela konta nie ma kim zwolnić stanowiska.
            if (string.IsNullOrEmpty(token))
            {
                // A null or empty token means nobody is signed in, so nothing is sent to the
                // server.
                return WynikZwolnienia.Odmowa(
                    "Zwolnienie stanowiska dotyczy konta, nie komputera - zaloguj się na konto Pridefen i spróbuj ponownie.");
            }

            string odcisk;
            // Any exception while computing the fingerprint, including one from the injected
            // delegate, becomes a refusal instead of reaching the UI.
            try
            {
                // Jeżeli zabraknie odcisku, nie wiadomo, które stanowisko zwolnić.
                odcisk = _odcisk == null ? HardwareFingerprint.GetFingerprintHash() : _odcisk();
            }
            catch (System.Exception)
            {
                return WynikZwolnienia.Odmowa(
                    "Nie udało się rozpoznać tego komputera, więc nie wiemy, które stanowisko zwolnić. Napisz na pomoc@pridefen.pl - zrobimy to po naszej stronie.");
            }

            try
            {
                var wynik = await _urzadzenia.DeactivateDeviceAsync(
                    token, kluczLicencji, odcisk, "Zwolnienie z panelu licencji przez właściciela konta").ConfigureAwait(true);
                // The deactivation call receives no cancellation token, so cancellation is noticed
                // only after it returns. By then the server may already have released the seat.
                anulowanie.ThrowIfCancellationRequested();

                if (!wynik.Success)
                {
                    // A non-blank server message is shown word for word. A blank or null one gets
                    // the fallback sentence.
                    return WynikZwolnienia.Odmowa(string.IsNullOrWhiteSpace(wynik.Message)
                        ? "Nie udało się zwolnić stanowiska. Napisz na pomoc@pridefen.pl - zwolnimy je po naszej stronie."
                        : wynik.Message);
                }

                return WynikZwolnienia.Powodzenie(
                    Mapowanie.ZdaniaStanowiska.Zwolniono(wynik.CurrentActivations, wynik.MaxActivations));
            }
            catch (System.OperationCanceledException)
            {
                // This is rethrown so the general catch below does not turn cancellation into a
                // refusal message. This clause must stay before that catch.
                throw;
            }
            catch (ApiException ex)
            {
                // ApiException is caught before the general handler so that the server's error
                // code picks the sentence.
                return WynikZwolnienia.Odmowa(Mapowanie.ZdaniaStanowiska.Odmowa(ex.ErrorCode));
            }
            catch (System.Exception ex)
            {
                return WynikZwolnienia.Odmowa(Mapowanie.ZdaniaAwarii.Zdanie("zwalniania stanowiska", ex));
            }
        }
    }
}
