/*
 * Buys a new license and confirms it by comparing the account's license keys, not by a payment
 * status. KupAsync needs a token and a customer id, reads the account's keys as a baseline,
 * creates a checkout session and shows the in-app payment dialog. Each check rereads the keys, and
 * PotwierdzenieZakupu decides from the before and now lists. When a paid result arrives and a
 * license client was supplied, the new key is fetched into the application before the result is
 * returned. KluczeAsync returns null on any read error other than cancellation, and callers treat
 * that null as "not known yet".
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Wpf.Motyw;

namespace ZensaLor.Ui.Wpf;

/// <summary>
/// Gospodarz zakupu licencji: tworzy sesję w kasie, otwiera stronę płatności w przeglądarce
/// w środku aplikacji (<see cref="OknoPlatnosciWPrzegladarce"/>), a potwierdzenie bierze z konta —
/// z listy kluczy odczytanej przed płatnością i w trakcie jej sprawdzania. Rozstrzygnięcie daje
/// <see cref="PotwierdzenieZakupu"/>.
/// </summary>
public sealed class ObslugaZakupuPrzegladarka : IZakupLicencji
{
    private readonly ICheckoutApi _kasa;
    private readonly CustomerApiService _konto;
    private readonly ILicenseSession _sesja;
    private readonly Func<Window> _wlasciciel;
    private readonly WariantMotywu? _wariant;
    /// <summary>
    /// Optional; when null, a bought key is never fetched into the application.
    /// </summary>
    private readonly ILicenseClient _klient;
    /// <summary>
    /// Passed unchanged to FetchAndCacheLicenseAsync with the new key.
    /// </summary>
    private readonly string _nip;

    /// <summary>
    /// <paramref name="klient"/> i <paramref name="nip"/> są nieobowiązkowe: bez klienta kupiony
    /// klucz nie jest wprowadzany do aplikacji automatycznie.
    /// </summary>
    public ObslugaZakupuPrzegladarka(
        ICheckoutApi kasa,
        CustomerApiService konto,
        ILicenseSession sesja,
        Func<Window> wlasciciel = null,
        WariantMotywu? wariant = null,
        ILicenseClient klient = null,
        string nip = null)
    {
        _kasa = kasa ?? throw new ArgumentNullException(nameof(kasa));
        _konto = konto ?? throw new ArgumentNullException(nameof(konto));
        _sesja = sesja ?? throw new ArgumentNullException(nameof(sesja));
        _wlasciciel = wlasciciel;
        _wariant = wariant;
        _klient = klient;
        _nip = nip;
    }

    public async Task<WynikPlatnosci> KupAsync(ZamowienieZakupu zamowienie, CancellationToken anulowanie)
    {
        if (zamowienie is null) throw new ArgumentNullException(nameof(zamowienie));

        var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
        // Both a token and a customer id are required; the id is nullable and is unwrapped with
        // Value below.
        var idKlienta = _sesja.CustomerId;
        if (string.IsNullOrEmpty(token) || idKlienta is null)
        {
            return WynikPlatnosci.Odmowa(ZdaniaZakupu.WymagaKonta());
        }

        // The baseline is read before the session exists, so any key that appears later can be
        // treated as new; without it the purchase is refused rather than opened.
        var kluczePrzed = await KluczeAsync(token, anulowanie).ConfigureAwait(true);
        if (kluczePrzed is null)
        {
            return WynikPlatnosci.Odmowa(
                "Nie udało się sprawdzić Twoich licencji przed płatnością. Sprawdź połączenie z internetem i spróbuj ponownie.");
        }

        CheckoutSession sesjaPlatnosci;
        try
        {
            sesjaPlatnosci = await _kasa.CreateSessionAsync(
                    token,
                    idKlienta.Value,
                    zamowienie.IdProduktu,
                    zamowienie.Poziom.IdPoziomu,
                    zamowienie.Poziom.RodzajCeny,
                    anulowanie)
                .ConfigureAwait(true);
        }
        catch (ApiException blad)
        {
            // Status 401 or 403 gives the account-required sentence; any other status gives a
            // sentence naming the ordered item.
            return WynikPlatnosci.Odmowa(blad.StatusCode is 401 or 403
                ? ZdaniaZakupu.WymagaKonta()
                : "Nie udało się otworzyć płatności za " + zamowienie.Opis +
                  ". Napisz na pomoc@licencje.example — założymy licencję po naszej stronie.");
        }
        catch (TransportException blad)
        {
            return WynikPlatnosci.Odmowa(ZdaniaAwarii.Lacznosc(blad));
        }

        var okno = new OknoPlatnosciWPrzegladarce(
            SlowaPlatnosci.DlaZakupu(zamowienie.Opis),
            sesjaPlatnosci.CheckoutUrl,
            zamowienie.Opis + " — " + zamowienie.Poziom.CenaZOkresem,
            anulowanieSprawdzenia => SprawdzAsync(kluczePrzed, zamowienie, anulowanieSprawdzenia),
            _wlasciciel?.Invoke(),
            _wariant);

        okno.ShowDialog();
        return okno.Wynik;
    }

    private async Task<PostepPlatnosci> SprawdzAsync(
        IReadOnlyCollection<string> kluczePrzed, ZamowienieZakupu zamowienie, CancellationToken anulowanie)
    {
        // A missing token during a check yields a waiting message; the purchase is not failed.
        var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
        if (string.IsNullOrEmpty(token))
        {
            return PostepPlatnosci.Czekamy(
                "Sesja konta wygasła, więc nie możemy teraz sprawdzić zakupu. " +
                "Zaloguj się ponownie w panelu — licencja i tak powstaje po naszej stronie.");
        }

        // kluczeTeraz can be null after a read error; it is still passed on, and a null decision
        // then shows the read-failure text.
        var kluczeTeraz = await KluczeAsync(token, anulowanie).ConfigureAwait(true);
        var wynik = PotwierdzenieZakupu.SprobujRozstrzygnac(
            kluczePrzed, kluczeTeraz, zamowienie.NazwaProgramu, zamowienie.Poziom.Nazwa);
        if (wynik is null)
        {
            return PostepPlatnosci.Czekamy(kluczeTeraz is null
                ? "Nie udało się teraz odczytać licencji z Twojego konta. Sprawdzamy dalej — jeśli " +
                  "zapłaciłeś, licencja nie przepada."
                : null);
        }

        // Only a paid result fetches the key, and this happens before the decided result is
        // returned.
        if (wynik.Zaplacono)
        {
            await WprowadzKupionyKluczAsync(kluczePrzed, kluczeTeraz, anulowanie).ConfigureAwait(true);
        }

        return PostepPlatnosci.Rozstrzygniety(wynik);
    }

    /// <summary>
    /// Wprowadza nowo kupiony klucz do aplikacji przez klienta licencji
    /// (<see cref="ILicenseClient.FetchAndCacheLicenseAsync"/>). Bez przekazanego klienta albo gdy
    /// nowego klucza jeszcze nie ma — nic nie robi.
    /// </summary>
    private async Task WprowadzKupionyKluczAsync(
        IReadOnlyCollection<string> kluczePrzed, IReadOnlyCollection<string> kluczeTeraz, CancellationToken anulowanie)
    {
        if (_klient is null)
        {
            return;
        }

        // ZnajdzNowyKlucz compares the two lists; a blank result means no new key is visible yet,
        // so nothing is fetched.
        var klucz = PotwierdzenieZakupu.ZnajdzNowyKlucz(kluczePrzed, kluczeTeraz);
        if (string.IsNullOrWhiteSpace(klucz))
        {
            return;
        }

        try
        {
            await _klient.FetchAndCacheLicenseAsync(klucz, _nip, anulowanie).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            // Nieudane wprowadzenie klucza nie zmienia wyniku zakupu.
        }
    }

    /// <summary>Odczyt listy kluczy konta; null przy błędzie odczytu.</summary>
    private async Task<IReadOnlyCollection<string>> KluczeAsync(string token, CancellationToken anulowanie)
    {
        try
        {
            // The account call below takes no token, so cancellation is checked only here, before
            // the request.
            anulowanie.ThrowIfCancellationRequested();

            var licencje = await _konto.GetMyLicensesAsync(token).ConfigureAwait(true);
            // Null entries and blank keys are skipped, so the list can be shorter than the count;
            // an empty list is still non-null and therefore differs from a read failure.
            var klucze = new List<string>(licencje.Count);
            foreach (var licencja in licencje)
            {
                if (licencja is not null && !string.IsNullOrWhiteSpace(licencja.LicenseKey))
                {
                    klucze.Add(licencja.LicenseKey);
                }
            }
            return klucze;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            // Błąd odczytu nie jest rozstrzygnięciem — odczyt ponowi się przy następnym sprawdzeniu.
            return null;
        }
    }
}
