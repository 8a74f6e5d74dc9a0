/*
 * Starts a license renewal for one license entry and shows its payment page in an in-app browser
 * dialog, returning the result that dialog ends with. ZaplacAsync refuses early when there is no
 * key or no access token, asks the renewal API for a session, and turns API and transport failures
 * into refusals. It then gives the window the checkout URL, a description and a status-check
 * delegate bound to the new session id. SprawdzAsync is that delegate: transport and API errors
 * become "keep waiting", and a final outcome is reported only when PotwierdzeniePrzedluzenia can
 * decide one from the status.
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
/// Gospodarz pozycji „przedłuż licencję": tworzy sesję przedłużenia na serwerze i otwiera ją
/// w przeglądarce w środku aplikacji (<see cref="OknoPlatnosciWPrzegladarce"/>). Komunikaty i
/// rozpoznawanie zakończenia siedzą we wspólnym <see cref="PotwierdzeniePrzedluzenia"/>.
/// </summary>
public sealed class ObslugaPlatnosciPrzegladarka : IObslugaPlatnosci
{
    private readonly IRenewalApi _api;
    private readonly ILicenseSession _sesja;
    /// <summary>
    /// Optional owner factory, called once per payment when the window is built, so it can return
    /// whichever window is current at that moment; without it the window gets a null owner.
    /// </summary>
    private readonly Func<Window> _wlasciciel;
    /// <summary>
    /// Optional theme variant, forwarded to the window unchanged.
    /// </summary>
    private readonly WariantMotywu? _wariant;

    public ObslugaPlatnosciPrzegladarka(
        IRenewalApi api,
        ILicenseSession sesja,
        Func<Window> wlasciciel = null,
        WariantMotywu? wariant = null)
    {
        _api = api ?? throw new ArgumentNullException(nameof(api));
        _sesja = sesja ?? throw new ArgumentNullException(nameof(sesja));
        _wlasciciel = wlasciciel;
        _wariant = wariant;
    }

    public async Task<WynikPlatnosci> ZaplacAsync(PozycjaLicencji pozycja, CancellationToken anulowanie)
    {
        if (pozycja is null) throw new ArgumentNullException(nameof(pozycja));

        // Przedłużyć można tylko pozycję mającą klucz.
        if (string.IsNullOrWhiteSpace(pozycja.Klucz))
        {
            return WynikPlatnosci.Odmowa(
                "Nie ma czego przedłużyć — ten program nie ma jeszcze klucza licencji. Wprowadź klucz, a potem wróć do przedłużenia.");
        }

        // ConfigureAwait(true) resumes on the captured context, so when called from the UI thread
        // the window below is created and shown there, as WPF requires.
        var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
        // A null or empty token stops here, before any call to the renewal API.
        if (string.IsNullOrEmpty(token))
        {
            return WynikPlatnosci.Odmowa(
                "Przedłużenie wymaga zalogowania na konto Pridefen. Zaloguj się i spróbuj ponownie.");
        }

        EmbeddedRenewalSession sesjaPlatnosci;
        try
        {
            // Only ApiException and TransportException are turned into refusals; any other
            // exception propagates to the caller.
            sesjaPlatnosci = await _api.CreateSessionAsync(token, pozycja.Klucz, "hosted", anulowanie)
                .ConfigureAwait(true);
        }
        catch (ApiException blad)
        {
            return WynikPlatnosci.Odmowa(
                PotwierdzeniePrzedluzenia.ZdanieOdmowyOtwarcia(blad),
                PotwierdzeniePrzedluzenia.OdmowaWymagaKontaktu(blad));
        }
        catch (TransportException blad)
        {
            return WynikPlatnosci.Odmowa(ZdaniaAwarii.Lacznosc(blad));
        }

        // The description joins program name and level with one space (name "X", level "Pro" gives
        // "X Pro") and adds amount, currency and price type from the session.
        var okno = new OknoPlatnosciWPrzegladarce(
            SlowaPlatnosci.DlaPrzedluzenia(),
            sesjaPlatnosci.CheckoutUrl,
            OpisPlatnosci.ZaCoPlacisz(pozycja.NazwaProgramu + " " + pozycja.Poziom,
                sesjaPlatnosci.Amount, sesjaPlatnosci.Currency, sesjaPlatnosci.PriceType),
            anulowanieSprawdzenia => SprawdzAsync(sesjaPlatnosci.SessionId, anulowanieSprawdzenia),
            _wlasciciel?.Invoke(),
            _wariant);

        // ShowDialog blocks until the window closes, so Wynik is read only after the window has
        // settled its result.
        okno.ShowDialog();
        return okno.Wynik;
    }

    /// <summary>Jedno sprawdzenie: wynik końcowy albo „czekamy dalej" — bez awarii, bez odmowy.</summary>
    private async Task<PostepPlatnosci> SprawdzAsync(string sessionId, CancellationToken anulowanie)
    {
        RenewalStatus status;
        try
        {
            // The token is fetched again on each check because it can expire while the user is
            // paying; an empty one yields a waiting message, not a refusal.
            var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
            if (string.IsNullOrEmpty(token))
            {
                // Token wygasł w trakcie płatności — płatność trwa, a termin potwierdzi się po synchronizacji.
                return PostepPlatnosci.Czekamy(
                    "Sesja konta wygasła, więc nie możemy teraz sprawdzić płatności. " +
                    "Zaloguj się ponownie w panelu — przedłużenie zapisze się samo, " +
                    "a termin zobaczysz po synchronizacji.");
            }

            status = await _api.GetStatusAsync(token, sessionId, anulowanie).ConfigureAwait(true);
        }
        catch (TransportException)
        {
            // Transport and API errors during a check pass no message and never end the payment as
            // a failure.
            return PostepPlatnosci.Czekamy(null);
        }
        catch (ApiException)
        {
            return PostepPlatnosci.Czekamy(null);
        }

        // A non-null value means the status is final; null means keep waiting.
        var rozstrzygniecie = PotwierdzeniePrzedluzenia.SprobujRozstrzygnac(status);
        if (rozstrzygniecie is not null)
        {
            return PostepPlatnosci.Rozstrzygniety(rozstrzygniecie);
        }

        // Zapłacone, ale licencja jeszcze nie zapisana — czekamy dalej.
        return PostepPlatnosci.Czekamy(status?.IsPaid == true
            ? "Płatność została przyjęta. Kończymy zapisywanie nowego terminu licencji — to zwykle kilka sekund."
            : null);
    }
}
