/*
 * Sells an add-on module for a licensed program. PobierzOferteAsync fetches the modules offered
 * for the licence key. KupModulAsync picks the requested price period, creates a hosted checkout
 * session, describes it with Opis and shows a modal browser payment window that polls SprawdzAsync
 * until the purchase settles. When the module offers both a monthly and a yearly period and both
 * are available, WyborOkresu lets the window switch period: it creates a new session and redirects
 * the polling to that session's id. During a purchase, API and transport failures become refusal
 * results instead of exceptions.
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

/// <summary>Obsluga zakupu modulu programu: oferta, sesja hosted, okienko website_control,
/// odczyt statusu.</summary>
public sealed class ObslugaZakupuFunkcjiPrzegladarka : IObslugaZakupuFunkcji
{
    private readonly IFeaturePurchaseApi _api;
    private readonly ILicenseSession _sesja;
    private readonly Func<Window?>? _wlasciciel;
    private readonly WariantMotywu? _wariant;

    /// <summary>
    /// The API and account session are required. The owner factory and theme variant may be null,
    /// and null is then passed on to the payment window.
    /// </summary>
    public ObslugaZakupuFunkcjiPrzegladarka(IFeaturePurchaseApi api, ILicenseSession sesja, Func<Window?>? wlasciciel = null, WariantMotywu? wariant = null)
    {
        _api = api ?? throw new ArgumentNullException(nameof(api));
        _sesja = sesja ?? throw new ArgumentNullException(nameof(sesja));
        _wlasciciel = wlasciciel;
        _wariant = wariant;
    }

    public async Task<System.Collections.Generic.IReadOnlyList<ModulDoKupienia>> PobierzOferteAsync(PozycjaLicencji pozycja, CancellationToken anulowanie)
    {
        if (pozycja is null)
            throw new ArgumentNullException(nameof(pozycja));
        // Without a key there is nothing to offer, so an empty list is returned without contacting
        // the server.
        if (string.IsNullOrWhiteSpace(pozycja.Klucz))
            return System.Array.Empty<ModulDoKupienia>();

        var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
        // Unlike the purchase path, a missing token here throws instead of returning a result. API
        // or transport exceptions from GetOfferAsync are not caught either.
        if (string.IsNullOrEmpty(token))
            throw new InvalidOperationException("Brak sesji konta Pridefen - oferta modułów bez zapytania serwera.");

        return ZdaniaModulow.Moduly(await _api.GetOfferAsync(token, pozycja.Klucz!, anulowanie).ConfigureAwait(true));
    }

    public async Task<WynikPlatnosci> KupModulAsync(PozycjaLicencji pozycja, ModulDoKupienia modul, string rodzajCeny, CancellationToken anulowanie)
    {
        if (pozycja is null)
            throw new ArgumentNullException(nameof(pozycja));
        if (modul is null)
            throw new ArgumentNullException(nameof(modul));
        // If the requested price kind is not offered, modul.OkresDla(true) is used instead. When
        // both are null, the purchase is refused with the no-key sentence.
        var okres = modul.Okres(rodzajCeny) ?? modul.OkresDla(true);
        if (string.IsNullOrWhiteSpace(pozycja.Klucz) || okres is null)
            return WynikPlatnosci.Odmowa("Ten program nie ma jeszcze klucza licencji, więc nie ma do czego dokupić modułu.");

        var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
        if (string.IsNullOrEmpty(token))
            return WynikPlatnosci.Odmowa("Zakup modułu wymaga zalogowania na konto Pridefen. Zaloguj się i spróbuj ponownie.");

        FeatureSession sesja;
        try
        {
            // The session is created with the chosen period's own price kind, which can differ
            // from rodzajCeny after the fallback above.
            sesja = await _api.CreateSessionAsync(token, pozycja.Klucz!, modul.Kod, okres.RodzajCeny, "hosted", anulowanie).ConfigureAwait(true);
        }
        catch (ApiException bladApi)
        {
            return Odmowa(bladApi);
        }
        catch (TransportException bladLacznosci)
        {
            return WynikPlatnosci.Odmowa(ZdaniaAwarii.Lacznosc(bladLacznosci, null));
        }

        // Opis okienka to produkt tej konkretnej sesji (kwota i okres z jej odpowiedzi, gdy jest).
        var opis = Opis(modul, okres, sesja);
        // The check lambda captures this local as a variable, so once the period picker reports a
        // new session id, later polls query that session.
        string? sesjaDoSprawdzenia = sesja.SessionId;
        var okno = new OknoPlatnosciWPrzegladarce(
            SlowaPlatnosci.DlaModulu(),
            sesja.CheckoutUrl,
            opis,
            anulowanieSprawdzenia => SprawdzAsync(sesjaDoSprawdzenia!, modul.Nazwa, anulowanieSprawdzenia),
            _wlasciciel?.Invoke(),
            _wariant,
            wyborOkresu: WyborOkresu(pozycja.Klucz!, modul, sesja, nowa => sesjaDoSprawdzenia = nowa));
        // ShowDialog blocks until the window closes, and only then is okno.Wynik read.
        okno.ShowDialog();
        return okno.Wynik;
    }

    private static string Opis(ModulDoKupienia modul, OkresModulu okres, FeatureSession sesja)
    {
        var nazwa = modul.Nazwa;
        // Each value comes from the session response when present and from the offer period
        // otherwise. A fallback happens for an amount of 0 or less, a blank currency or price
        // type, or a null validity date. For example, a session Amount of 0 with an offer
        // KwotaWGroszach of 4900 describes 4900.
        var kwota = sesja.Amount > 0m ? sesja.Amount : okres.KwotaWGroszach;
        var waluta = string.IsNullOrWhiteSpace(sesja.Currency) ? okres.Waluta : sesja.Currency!;
        // rodzaj platnosci i termin waznosci z odpowiedzi sesji, a gdy ich brak - z okresu z oferty
        var rodzaj = string.IsNullOrWhiteSpace(sesja.PriceType) ? okres.RodzajCeny : sesja.PriceType!;
        var pozaWaznoscia = sesja.ValidToAfterPurchase ?? okres.WaznyDoPoZakupie;
        return OpisPlatnosci.ZaModul(nazwa, kwota, waluta, rodzaj, pozaWaznoscia);
    }

    /// <summary>Wybor okresu modulu - oba okresy zaoferowane i dostepne.
    /// Wybranie drugiego okresu wystawia nowa sesje (cena w jej odpowiedzi autorytatywna)
    /// i okienko przechodzi na sprawdzanie jej identyfikatora.</summary>
    private WyborOkresuPlatnosci? WyborOkresu(string klucz, ModulDoKupienia modul, FeatureSession sesja, Action<string> nowaSesja)
    {
        var miesiac = modul.Okres("monthly");
        var rok = modul.Okres("yearly");
        // Both periods must exist and be marked available. Otherwise no picker is shown and the
        // buyer keeps the period of the session already created.
        if (miesiac is null || rok is null || !miesiac.Dostepny || !rok.Dostepny)
            return null;
        var roczny = OpisPlatnosci.TenSamOkres(sesja.PriceType, "yearly");
        var miesieczny = OpisPlatnosci.TenSamOkres(sesja.PriceType, "monthly");
        // The session's own price type must be monthly or yearly, so that one option can start
        // selected.
        if (!roczny && !miesieczny)
            return null;

        return new WyborOkresuPlatnosci(
            zdanieMiesiac: miesieczny ? Opis(modul, miesiac, sesja) : OpisPlatnosci.ZaModul(modul.Nazwa, miesiac.KwotaWGroszach, miesiac.Waluta, miesiac.RodzajCeny, miesiac.WaznyDoPoZakupie),
            zdanieRok: roczny ? Opis(modul, rok, sesja) : OpisPlatnosci.ZaModul(modul.Nazwa, rok.KwotaWGroszach, rok.Waluta, rok.RodzajCeny, rok.WaznyDoPoZakupie),
            rocznyNaStart: roczny,
            zalozSesje: async (rodzaj, anulowanie) =>
            {
                // Any kind other than yearly maps to the monthly period's price kind.
                var rodzajSerwera = OpisPlatnosci.TenSamOkres(rodzaj, "yearly") ? rok.RodzajCeny : miesiac.RodzajCeny;
                var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
                if (string.IsNullOrEmpty(token))
                    return WynikZmianyOkresu.Odmowiono("Zakup modułu wymaga zalogowania na konto Pridefen. Zaloguj się i spróbuj ponownie.");
                try
                {
                    var nowa = await _api.CreateSessionAsync(token, klucz, modul.Kod, rodzajSerwera, "hosted", anulowanie).ConfigureAwait(true);
                    // The new id is reported before the checkout URL is returned, so later checks
                    // query the new session. A refused switch never calls nowaSesja, which leaves
                    // the old id in place.
                    nowaSesja(nowa.SessionId);
                    return WynikZmianyOkresu.Gotowe(nowa.CheckoutUrl);
                }
                catch (ApiException bladApi)
                {
                    // A refused switch carries only the sentence, without the contact flag that
                    // Odmowa adds for the first session.
                    return WynikZmianyOkresu.Odmowiono(PotwierdzenieFunkcji.ZdanieOdmowyOtwarcia(bladApi));
                }
                catch (TransportException bladLacznosci)
                {
                    return WynikZmianyOkresu.Odmowiono(ZdaniaAwarii.Lacznosc(bladLacznosci, null));
                }
            });
    }

    private static WynikPlatnosci Odmowa(ApiException blad) =>
        WynikPlatnosci.Odmowa(PotwierdzenieFunkcji.ZdanieOdmowyOtwarcia(blad), PotwierdzenieFunkcji.OdmowaWymagaKontaktu(blad));

    /// <summary>
    /// Transport and API failures and an empty token all return a waiting state, so the window
    /// keeps polling. The module name is passed to PotwierdzenieFunkcji.SprobujRozstrzygnac
    /// together with the status.
    /// </summary>
    private async Task<PostepPlatnosci> SprawdzAsync(string sessionId, string nazwaModulu, CancellationToken anulowanie)
    {
        FeatureStatus status;
        try
        {
            var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
            if (string.IsNullOrEmpty(token))
                return PostepPlatnosci.Czekamy("Sesja konta wygasła, więc teraz nie sprawdzimy płatności. Zaloguj się ponownie w panelu. Moduł nadamy sami, zobaczysz go po synchronizacji.");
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

        // A null result means the purchase is not settled yet. A paid status then shows that the
        // module is still being granted; otherwise the window waits without a message.
        var wynik = PotwierdzenieFunkcji.SprobujRozstrzygnac(status, nazwaModulu);
        return wynik is { }
            ? PostepPlatnosci.Rozstrzygniety(wynik)
            : PostepPlatnosci.Czekamy(status?.IsPaid == true ? "Płatność przyjęliśmy. Kończymy nadawanie modułu, to zwykle kilka sekund." : null);
    }
}
