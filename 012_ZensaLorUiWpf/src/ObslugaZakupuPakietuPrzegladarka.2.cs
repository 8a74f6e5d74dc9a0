/*
 * Buys a feature package for one license entry and runs its payment in the in-app browser dialog.
 * KupPakietAsync checks the key, feature code and access token, fetches the offer, and either
 * takes the only package or lets the user pick one in OknoWyboruPakietu. It then creates a payment
 * session for the chosen price, builds the description from the session with fallbacks to the
 * offer, and shows OknoPlatnosciWPrzegladarce with a check delegate. Both API calls share one
 * refusal mapping through Odmowa. SprawdzAsync runs the check: errors mean keep waiting, and
 * PotwierdzeniePakietu decides the final outcome from the status and the offer's unit.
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

/// <summary>
/// Gospodarz zakupu pakietu funkcji dla pozycji licencji: pobiera ofertę, pozwala wybrać pakiet,
/// gdy jest ich kilka, i otwiera płatność w przeglądarce w środku aplikacji
/// (<see cref="OknoPlatnosciWPrzegladarce"/>). Komunikaty i rozpoznawanie zakończenia są we
/// wspólnym <see cref="PotwierdzeniePakietu"/>.
/// </summary>
public sealed class ObslugaZakupuPakietuPrzegladarka : IObslugaZakupuPakietu
{
    private readonly ITopupApi _api;
    private readonly ILicenseSession _sesja;
    /// <summary>
    /// Optional owner factory, called separately for the selection window and the payment window,
    /// so each gets the owner current at its creation.
    /// </summary>
    private readonly Func<Window> _wlasciciel;
    private readonly WariantMotywu? _wariant;

    public ObslugaZakupuPakietuPrzegladarka(
        ITopupApi api,
        ILicenseSession sesja,
        Func<Window> wlasciciel = null,
        WariantMotywu? wariant = null)
    {
        _api = api ?? throw new ArgumentNullException(nameof(api));
        _sesja = sesja ?? throw new ArgumentNullException(nameof(sesja));
        _wlasciciel = wlasciciel;
        _wariant = wariant;
    }

    public async Task<WynikPlatnosci> KupPakietAsync(
        PozycjaLicencji pozycja, string kodFunkcji, CancellationToken anulowanie)
    {
        if (pozycja is null) throw new ArgumentNullException(nameof(pozycja));

        // A blank key or a blank feature code refuses before any token or network call.
        if (string.IsNullOrWhiteSpace(pozycja.Klucz) || string.IsNullOrWhiteSpace(kodFunkcji))
        {
            return WynikPlatnosci.Odmowa(
                "Nie ma do czego dokupić pakietu — ten program nie ma jeszcze klucza licencji.");
        }

        // ConfigureAwait(true) keeps the continuation on the captured context, so the WPF windows
        // below are created on the calling UI thread.
        var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
        if (string.IsNullOrEmpty(token))
        {
            return WynikPlatnosci.Odmowa(
                "Zakup pakietu wymaga zalogowania na konto Pridefen. Zaloguj się i spróbuj ponownie.");
        }

        TopupOffer oferta;
        try
        {
            // The offer is asked for this key and feature code; API errors go through Odmowa
            // below, transport errors become a connectivity sentence, and other exceptions
            // propagate.
            oferta = await _api.GetOfferAsync(token, pozycja.Klucz, kodFunkcji, anulowanie).ConfigureAwait(true);
        }
        catch (ApiException blad)
        {
            return Odmowa(blad);
        }
        catch (TransportException blad)
        {
            return WynikPlatnosci.Odmowa(ZdaniaAwarii.Lacznosc(blad));
        }

        // The property pattern is true for a null list as well as an empty one; both end with the
        // no-offers result and no session is created.
        if (oferta.Offers is not { Count: > 0 })
        {
            return PotwierdzeniePakietu.BrakOfert();
        }

        // Jedna oferta przechodzi bez okna wyboru.
        TopupOfferItem pakiet;
        // Exactly one package skips the selection dialog; with two or more the user picks.
        if (oferta.Offers.Count == 1)
        {
            pakiet = oferta.Offers[0];
        }
        else
        {
            var okno = new OknoWyboruPakietu(oferta, _wlasciciel?.Invoke(), _wariant);
            okno.ShowDialog();
            pakiet = okno.Wybrany;
        }

        // A null package, for example when the selection dialog closes without a choice, is
        // reported as abandonment, not as a refusal.
        if (pakiet is null)
        {
            return WynikPlatnosci.Porzucenie();
        }

        TopupSession sesjaPlatnosci;
        try
        {
            // The session is created for the chosen package's price id, with the cancellation
            // token passed by name.
            sesjaPlatnosci = await _api.CreateSessionAsync(
                token, pozycja.Klucz, kodFunkcji, pakiet.PriceId, "hosted", anulowanie: anulowanie)
                .ConfigureAwait(true);
        }
        catch (ApiException blad)
        {
            return Odmowa(blad);
        }
        catch (TransportException blad)
        {
            return WynikPlatnosci.Odmowa(ZdaniaAwarii.Lacznosc(blad));
        }

        // Kwota, waluta i ważność z sesji; gdy sesja ich nie podaje — z wybranej oferty.
        var opis = OpisPlatnosci.ZaPakiet(
            pakiet.Name,
            sesjaPlatnosci.Amount > 0m ? sesjaPlatnosci.Amount : pakiet.AmountGrosze,
            string.IsNullOrWhiteSpace(sesjaPlatnosci.Currency) ? pakiet.Currency : sesjaPlatnosci.Currency,
            sesjaPlatnosci.ValidMonths > 0 ? sesjaPlatnosci.ValidMonths : pakiet.ValidMonths);

        // The unit is read once here and captured by the check delegate, which passes it to
        // SprobujRozstrzygnac with every status.
        var jednostka = oferta.Unit;

        var okno2 = new OknoPlatnosciWPrzegladarce(
            SlowaPlatnosci.DlaPakietu(),
            sesjaPlatnosci.CheckoutUrl,
            opis,
            anulowanieSprawdzenia => SprawdzAsync(
                sesjaPlatnosci.SessionId,
                jednostka,
                anulowanieSprawdzenia),
            _wlasciciel?.Invoke(),
            _wariant);

        // ShowDialog blocks until the window closes; its Wynik is the method's result.
        okno2.ShowDialog();
        return okno2.Wynik;
    }

    /// <summary>
    /// Shared by both API calls, so offer and session failures produce the same sentence and
    /// contact flag from PotwierdzeniePakietu.
    /// </summary>
    private static WynikPlatnosci Odmowa(ApiException blad)
    {
        return WynikPlatnosci.Odmowa(
            PotwierdzeniePakietu.ZdanieOdmowyOtwarcia(blad),
            PotwierdzeniePakietu.OdmowaWymagaKontaktu(blad));
    }

    /// <summary>Jedno sprawdzenie: wynik końcowy albo „czekamy dalej" — bez awarii, bez odmowy.</summary>
    private async Task<PostepPlatnosci> SprawdzAsync(
        string sessionId, string jednostka, CancellationToken anulowanie)
    {
        TopupStatus status;
        try
        {
            // The token is fetched on each check since it may expire mid-payment; an empty one
            // gives a waiting message instead of a failure.
            var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
            if (string.IsNullOrEmpty(token))
            {
                // Token wygasł w trakcie płatności — płatność trwa, a pakiet pojawi się po synchronizacji.
                return PostepPlatnosci.Czekamy(
                    "Sesja konta wygasła, więc nie możemy teraz sprawdzić płatności. " +
                    "Zaloguj się ponownie w panelu — pakiet zapisze się sam, " +
                    "a zobaczysz go po synchronizacji.");
            }

            status = await _api.GetStatusAsync(token, sessionId, anulowanie).ConfigureAwait(true);
        }
        catch (TransportException)
        {
            // Transport and API errors during a check pass no message and never become a refusal.
            return PostepPlatnosci.Czekamy(null);
        }
        catch (ApiException)
        {
            return PostepPlatnosci.Czekamy(null);
        }

        // Non-null means the status is final for this unit; null means keep waiting.
        var rozstrzygniecie = PotwierdzeniePakietu.SprobujRozstrzygnac(status, jednostka);
        if (rozstrzygniecie is not null)
        {
            return PostepPlatnosci.Rozstrzygniety(rozstrzygniecie);
        }

        // Zapłacone, ale pakiet jeszcze nie zapisany — czekamy dalej.
        return PostepPlatnosci.Czekamy(status?.IsPaid == true
            ? "Płatność została przyjęta. Kończymy dodawanie pakietu — to zwykle kilka sekund."
            : null);
    }
}
