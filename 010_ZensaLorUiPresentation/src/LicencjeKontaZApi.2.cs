/*
 * Connects the license screens to the customer account API. PobierzAsync reads the signed-in
 * account's licenses straight from the backend with the session's access token and maps them to
 * LicencjaKonta. WybierzAsync downloads, caches and validates one chosen license through the
 * license client. A missing token is thrown as an exception, while every selection failure except
 * cancellation becomes a WynikWyboruLicencji carrying a sentence for the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation.Mapowanie;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Adapter <see cref="ILicencjeKonta"/> nad <c>CustomerApiService</c>.
///
/// <para>Lista licencji konta idzie świeżo z backendu, z tokenem bieżącej sesji.
/// Wybór licencji zapisuje ją przez <c>FetchAndCacheLicenseAsync</c>; nieudane
/// pobranie kończy się zdaniem dla użytkownika, a nie wyjątkiem.</para>
/// </summary>
public sealed class LicencjeKontaZApi : ILicencjeKonta
{
    private readonly CustomerApiService _konto;
    private readonly ILicenseSession _sesja;
    private readonly ILicenseClient _klient;
    private readonly string? _nip;

    public LicencjeKontaZApi(CustomerApiService konto, ILicenseSession sesja, ILicenseClient klient, string? nip = null)
    {
        _konto = konto ?? throw new ArgumentNullException(nameof(konto));
        _sesja = sesja ?? throw new ArgumentNullException(nameof(sesja));
        _klient = klient ?? throw new ArgumentNullException(nameof(klient));
        // Optional; passed unchanged to every FetchAndCacheLicenseAsync call, and null when none
        // was supplied.
        _nip = nip;
    }

    public async Task<IReadOnlyList<LicencjaKonta>> PobierzAsync(CancellationToken anulowanie = default)
    {
        string? token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(false);
        // Blank and missing tokens both end here, with a message meant to be shown as is.
        if (string.IsNullOrWhiteSpace(token))
        {
            throw new InvalidOperationException("Zaloguj się na konto Pridefen, żeby zobaczyć swoje licencje.");
        }

        // Świeże z backendu, nie z cache.
        IEnumerable<CustomerApiService.CustomerLicenseDto> dane = await _konto.GetMyLicensesAsync(token).ConfigureAwait(false);

        // A missing key becomes an empty string because LicencjaKonta rejects null; such an entry
        // then fails in WybierzAsync with the "unknown license" sentence instead of breaking the
        // whole list.
        return dane.Select(l => new LicencjaKonta(
            l.LicenseKey ?? string.Empty,
            l.ProductName,
            l.ProductSymbol,
            l.TierName,
            l.Status,
            l.ValidTo,
            l.ActiveDevices,
            l.MaxDevices)).ToList();
    }

    /// <returns>Wynik z <c>Udalo</c>, gdy plik został zapisany i zweryfikowany.</returns>
    public async Task<WynikWyboruLicencji> WybierzAsync(LicencjaKonta licencja, CancellationToken anulowanie = default)
    {
        if (licencja is null || string.IsNullOrWhiteSpace(licencja.Klucz))
        {
            return WynikWyboruLicencji.Nie("Nie wiadomo, którą licencję wybrać.");
        }

        try
        {
            // An invalid ValidationResult is not thrown; MapowanieStanu turns it into the failure
            // sentence.
            ValidationResult wynik = await _klient.FetchAndCacheLicenseAsync(licencja.Klucz, _nip, anulowanie).ConfigureAwait(false);
            if (!wynik.IsValid)
            {
                return WynikWyboruLicencji.Nie(MapowanieStanu.ZdanieStanu(wynik));
            }

            // A blank product name is replaced by a fixed word, so the success sentence still
            // reads whole.
            return WynikWyboruLicencji.Wciagnieta(string.IsNullOrWhiteSpace(licencja.NazwaProduktu)
                ? "wybrana"
                : licencja.NazwaProduktu);
        }
        catch (OperationCanceledException)
        {
            // Anulowanie (np. zamknięcie okna) nie jest awarią sieci.
            throw;
        }
        catch (TransportException ex)
        {
            return WynikWyboruLicencji.Nie(ZdaniaAwarii.Lacznosc(ex, null));
        }
        catch (ApiException ex)
        {
            return WynikWyboruLicencji.Nie(ZdaniaOdmowy.Aktywacja(ex.Message, null));
        }
        catch (Exception ex)
        {
            return WynikWyboruLicencji.Nie($"Nie udało się zapisać licencji na tym komputerze ({ex.Message}).");
        }
    }
}
