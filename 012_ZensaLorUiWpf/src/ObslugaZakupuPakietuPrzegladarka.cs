/*
 * Sells a top-up package for a consumable program function. KupPakietAsync fetches the package
 * offer for the licence key and function code, lets the buyer pick a package, creates a hosted
 * checkout session for its price id and shows a modal browser payment window that polls
 * SprawdzAsync until the purchase settles. A single access token, fetched up front, is used for
 * both the offer call and the session call. There is no period picker, so the polled session id
 * never changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Wpf.Motyw;

namespace ZensaLor.Ui.Wpf;

/// <summary>Obsluga dokupienia pakietu wyczerpywanej funkcji programu:
/// oferta, wybor rozmiaru, platnosc hosted, okienko website_control, odczyt statusu.
/// Wymaga klucza i sesji konta.</summary>
public sealed class ObslugaZakupuPakietuPrzegladarka : IObslugaZakupuPakietu
{
    private readonly ITopupApi _api;
    private readonly ILicenseSession _sesja;
    private readonly Func<Window?>? _wlasciciel;
    private readonly WariantMotywu? _wariant;

    public ObslugaZakupuPakietuPrzegladarka(ITopupApi api, ILicenseSession sesja, Func<Window?>? wlasciciel = null, WariantMotywu? wariant = null)
    {
        _api = api ?? throw new ArgumentNullException(nameof(api));
        _sesja = sesja ?? throw new ArgumentNullException(nameof(sesja));
        _wlasciciel = wlasciciel;
        _wariant = wariant;
    }

    public async Task<WynikPlatnosci> KupPakietAsync(PozycjaLicencji pozycja, string kodFunkcji, CancellationToken anulowanie)
    {
        if (pozycja is null)
            throw new ArgumentNullException(nameof(pozycja));
        // A blank key or function code is refused before any token request or server call.
        if (string.IsNullOrWhiteSpace(pozycja.Klucz) || string.IsNullOrWhiteSpace(kodFunkcji))
            return WynikPlatnosci.Odmowa("Nie ma do czego dokupić pakietu - ten program nie ma jeszcze klucza licencji.");

        var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
        if (string.IsNullOrEmpty(token))
            return WynikPlatnosci.Odmowa("Zakup pakietu wymaga zalogowania na konto Pridefen. Zaloguj się i spróbuj ponownie.");

        TopupOffer oferta;
        try
        {
            // Offer failures are turned into refusals in the same way as session failures below,
            // with Odmowa adding the contact flag for API rejections.
            oferta = await _api.GetOfferAsync(token, pozycja.Klucz!, kodFunkcji, anulowanie).ConfigureAwait(true);
        }
        catch (ApiException bladApi)
        {
            return Odmowa(bladApi);
        }
        catch (TransportException bladLacznosci)
        {
            return WynikPlatnosci.Odmowa(ZdaniaAwarii.Lacznosc(bladLacznosci, null));
        }

        var pakiety = oferta.Offers;
        // A missing or empty offer list ends with PotwierdzeniePakietu.BrakOfert(), and no session
        // is created.
        if (pakiety is null || pakiety.Count == 0)
            return PotwierdzeniePakietu.BrakOfert();

        TopupOfferItem? pakiet;
        // With exactly one package the selection dialog is skipped. With several,
        // OknoWyboruPakietu is shown modally and its Wybrany value is used.
        if (pakiety.Count == 1)
        {
            pakiet = pakiety[0];
        }
        else
        {
            var okienko = new OknoWyboruPakietu(oferta, _wlasciciel?.Invoke(), _wariant);
            okienko.ShowDialog();
            pakiet = okienko.Wybrany;
        }
        // A null selection returns Porzucenie rather than a refusal, and no checkout session is
        // created.
        if (pakiet is null)
            return WynikPlatnosci.Porzucenie();

        TopupSession sesjaPlatnosci;
        try
        {
            sesjaPlatnosci = await _api.CreateSessionAsync(token, pozycja.Klucz!, kodFunkcji, pakiet.PriceId, "hosted", anulowanie).ConfigureAwait(true);
        }
        catch (ApiException bladApi)
        {
            return Odmowa(bladApi);
        }
        catch (TransportException bladLacznosci)
        {
            return WynikPlatnosci.Odmowa(ZdaniaAwarii.Lacznosc(bladLacznosci, null));
        }

        // Session values take priority when present: an amount above 0, a non-blank currency and
        // ValidMonths above 0. Otherwise the chosen package's values are used. For example, a
        // session ValidMonths of 0 with a package value of 12 describes 12 months.
        var opisPakietu = OpisPlatnosci.ZaPakiet(
            pakiet.Name,
            sesjaPlatnosci.Amount > 0m ? sesjaPlatnosci.Amount : pakiet.AmountGrosze,
            string.IsNullOrWhiteSpace(sesjaPlatnosci.Currency) ? pakiet.Currency : sesjaPlatnosci.Currency,
            sesjaPlatnosci.ValidMonths > 0 ? sesjaPlatnosci.ValidMonths : pakiet.ValidMonths);
        // The offer's unit is passed with every status check to
        // PotwierdzeniePakietu.SprobujRozstrzygnac.
        var jednostka = oferta.Unit;
        var okno = new OknoPlatnosciWPrzegladarce(
            SlowaPlatnosci.DlaPakietu(),
            sesjaPlatnosci.CheckoutUrl,
            opisPakietu,
            anulowanieSprawdzenia => SprawdzAsync(sesjaPlatnosci.SessionId!, jednostka, anulowanieSprawdzenia),
            _wlasciciel?.Invoke(),
            _wariant);
        okno.ShowDialog();
        return okno.Wynik;
    }

    private static WynikPlatnosci Odmowa(ApiException blad) =>
        WynikPlatnosci.Odmowa(PotwierdzeniePakietu.ZdanieOdmowyOtwarcia(blad), PotwierdzeniePakietu.OdmowaWymagaKontaktu(blad));

    /// <summary>
    /// Transport and API failures return a plain waiting state, and an empty token waits with a
    /// message asking the user to log in again, so the payment window keeps polling. A paid status
    /// that is not yet resolved adds a message that the package is still being added.
    /// </summary>
    private async Task<PostepPlatnosci> SprawdzAsync(string sessionId, string jednostka, CancellationToken anulowanie)
    {
        TopupStatus status;
        try
        {
            var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
            if (string.IsNullOrEmpty(token))
                return PostepPlatnosci.Czekamy("Sesja konta wygasła, więc nie możemy teraz sprawdzić płatności. Zaloguj się ponownie w panelu - pakiet zapisze się sam, a zobaczysz go po synchronizacji.");
            status = await _api.GetStatusAsync(token, sessionId, anulowanie).ConfigureAwait(true);
        }
        catch (TransportException)
        {
            return PostepPlatnosci.Czekamy();
        }
        catch (ApiException)
        {
            return PostepPlatnosci.Czekamy();
        }

        var wynik = PotwierdzeniePakietu.SprobujRozstrzygnac(status, jednostka);
        return wynik is { }
            ? PostepPlatnosci.Rozstrzygniety(wynik)
            : PostepPlatnosci.Czekamy(status?.IsPaid == true ? "Płatność została przyjęta. Kończymy dodawanie pakietu - to zwykle kilka sekund." : null);
    }
}
