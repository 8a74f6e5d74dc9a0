/*
 * Lists the licenses of the signed-in account as LicencjaKonta and lets the user store one of them
 * on this computer. PobierzAsync needs an access token from the session, and WybierzAsync passes
 * the chosen key and NIP to the license client. The two methods are linked through the key: keys
 * that are masked or seen through employee access are blanked when listed, and WybierzAsync
 * refuses a blank key, so such licenses can be shown but not picked here. WybierzAsync reports
 * failures as WynikWyboruLicencji and throws only on cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.Ui.Presentation.Mapowanie;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Licencje konta pobierane przez <c>CustomerApiService</c> jako <see cref="ILicencjeKonta"/>.
    ///
    /// Wymaga <b>zalogowanej sesji</b> – bez tokena dostępu lista nie jest pobierana.
    /// </summary>
    public sealed class LicencjeKontaZApi : ILicencjeKonta
    {
        private readonly CustomerApiService _konto;
        private readonly ILicenseSession _sesja;
        private readonly ILicenseClient _klient;

        // NIP przekazywany przy pobieraniu licencji na ten komputer.
        private readonly string? _nip;

        /// <param name="konto">Klient usług konta.</param>
        /// <param name="sesja">Dostarcza token dostępu.</param>
        /// <param name="klient">Pobiera i zapisuje licencję na tym komputerze.</param>
        /// <param name="nip">NIP przekazywany przy pobieraniu licencji.</param>
        public LicencjeKontaZApi(CustomerApiService konto, ILicenseSession sesja, ILicenseClient klient, string? nip = null)
        {
            _konto = konto ?? throw new ArgumentNullException(nameof(konto));
            _sesja = sesja ?? throw new ArgumentNullException(nameof(sesja));
            _klient = klient ?? throw new ArgumentNullException(nameof(klient));
            // The NIP may be null; it is passed unchanged to every FetchAndCacheLicenseAsync call.
            _nip = nip;
        }

        /// <inheritdoc />
        public async Task<IReadOnlyList<LicencjaKonta>> PobierzAsync(CancellationToken anulowanie = default)
        {
            // With no token, no request is sent and the caller gets an exception whose message is
            // meant for the user.
            var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(token))
                throw new InvalidOperationException("Zaloguj się na konto Pridefen, żeby zobaczyć swoje licencje.");

            var licencje = await _konto.GetMyLicensesAsync(token).ConfigureAwait(false);

            // A null PendingSeatReleases becomes an empty list, so CzekajaceZwolnienia is never
            // null.
            return licencje.Select(l => new LicencjaKonta(
                // Klucz zamaskowany albo widoczny przez dostęp pracownika nie trafia do listy.
                klucz: l.KeyMasked || l.DostepPracownika ? string.Empty : (l.LicenseKey ?? string.Empty),
                nazwaProduktu: l.ProductName,
                symbolProduktu: l.ProductSymbol,
                poziom: l.TierName,
                stan: l.Status,
                waznaDo: l.ValidTo,
                stanowiskaZajete: l.ActiveDevices,
                stanowiskaMax: l.MaxDevices,
                idLicencji: l.LicenseId,
                dostepPracownika: l.DostepPracownika,
                czekajaceZwolnienia: (l.PendingSeatReleases ?? new List<CustomerApiService.StanowiskoDoZwolnienia>())
                    .Select(p => new CzekajaceZwolnienie(p.RequestId, p.DeviceId, p.Hostname, p.SubaccountId, p.RequestedAt))
                    .ToList())).ToList();
        }

        /// <inheritdoc />
        public async Task<WynikWyboruLicencji> WybierzAsync(LicencjaKonta licencja, CancellationToken anulowanie = default)
        {
            // Returns before any request, which also covers licenses whose key was blanked in
            // PobierzAsync.
            if (licencja is null || string.IsNullOrWhiteSpace(licencja.Klucz))
                return WynikWyboruLicencji.Nie("Nie wiadomo, którą licencję wybrać.");

            try
            {
                var wynik = await _klient.FetchAndCacheLicenseAsync(licencja.Klucz, _nip, anulowanie).ConfigureAwait(false);

                // An invalid result is turned into its user sentence by
                // MapowanieStanu.ZdanieStanu.
                if (!wynik.IsValid)
                    return WynikWyboruLicencji.Nie(MapowanieStanu.ZdanieStanu(wynik));

                // A blank product name gives "Licencja wybrana jest zapisana…" so the sentence
                // still reads correctly.
                return WynikWyboruLicencji.Wciagnieta(string.IsNullOrWhiteSpace(licencja.NazwaProduktu)
                    ? "wybrana"
                    : licencja.NazwaProduktu);
            }
            catch (OperationCanceledException)
            {
                // Cancellation leaves the method instead of becoming a refusal.
                throw;
            }
            catch (TransportException ex)
            {
                // TransportException dziedziczy po ApiException, więc jest łapany wcześniej.
                return WynikWyboruLicencji.Nie(ZdaniaAwarii.Lacznosc(ex, null));
            }
            catch (ApiException ex)
            {
                // Other API errors are described from the exception message as an activation
                // refusal.
                return WynikWyboruLicencji.Nie(ZdaniaOdmowy.Aktywacja(ex.Message, null));
            }
            catch (Exception ex)
            {
                // Anything else still returns a result, with the raw exception message put inside
                // the sentence.
                return WynikWyboruLicencji.Nie(
                    "Nie udało się zapisać licencji na tym komputerze (" + ex.Message + ").");
            }
        }
    }
}
