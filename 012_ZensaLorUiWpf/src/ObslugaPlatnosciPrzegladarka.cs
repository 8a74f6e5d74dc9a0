/*
 * Runs a licence renewal payment from start to finish. It first checks that the licence item has a
 * key and the account has an access token. It then asks the renewal API for a hosted checkout
 * session and shows a modal browser payment window on that session's checkout URL. The window
 * polls SprawdzAsync until the renewal is settled. When the server offers both monthly and yearly
 * periods, the window also gets a period picker from WyborOkresu, which creates a new session and
 * points the polling at the new id. API and transport failures come back as returned refusal
 * results, not exceptions.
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

/// <summary>Obsluga platnosci Przedluz: sesja przedluzenia, website_control w okienku, odczyt statusu.</summary>
public sealed class ObslugaPlatnosciPrzegladarka : IObslugaPlatnosci
{
    private readonly IRenewalApi _api;
    private readonly ILicenseSession _sesja;
    private readonly Func<Window?>? _wlasciciel;
    private readonly WariantMotywu? _wariant;

    /// <summary>
    /// The API and account session are required and checked for null. The owner factory and theme
    /// variant may be null, and null is then passed on to the windows.
    /// </summary>
    public ObslugaPlatnosciPrzegladarka(IRenewalApi api, ILicenseSession sesja, Func<Window?>? wlasciciel = null, WariantMotywu? wariant = null)
    {
        _api = api ?? throw new ArgumentNullException(nameof(api));
        _sesja = sesja ?? throw new ArgumentNullException(nameof(sesja));
        _wlasciciel = wlasciciel;
        _wariant = wariant;
    }

    public async Task<WynikPlatnosci> ZaplacAsync(PozycjaLicencji pozycja, CancellationToken anulowanie)
    {
        if (pozycja is null)
            throw new ArgumentNullException(nameof(pozycja));
        // A missing key is refused here, before any token request or server call.
        if (string.IsNullOrWhiteSpace(pozycja.Klucz))
            return WynikPlatnosci.Odmowa("Nie ma czego przedłużyć - ten program nie ma jeszcze klucza licencji. Wprowadź klucz, a potem wróć do przedłużenia.");

        // ConfigureAwait(true) keeps the code after each await on the captured UI context, which
        // the WPF window created below needs.
        var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
        if (string.IsNullOrEmpty(token))
            return WynikPlatnosci.Odmowa("Przedłużenie wymaga zalogowania na konto Pridefen. Zaloguj się i spróbuj ponownie.");

        EmbeddedRenewalSession sesja;
        try
        {
            sesja = await _api.CreateSessionAsync(token, pozycja.Klucz, "hosted", anulowanie).ConfigureAwait(true);
        }
        catch (ApiException bladApi)
        {
            // An API rejection becomes a user sentence plus a flag saying whether the refusal
            // needs contact. A connection failure below gets only a sentence.
            return WynikPlatnosci.Odmowa(PotwierdzeniePrzedluzenia.ZdanieOdmowyOtwarcia(bladApi), PotwierdzeniePrzedluzenia.OdmowaWymagaKontaktu(bladApi));
        }
        catch (TransportException bladLacznosci)
        {
            return WynikPlatnosci.Odmowa(ZdaniaAwarii.Lacznosc(bladLacznosci, null));
        }

        var opisLicencji = pozycja.NazwaProgramu + " " + pozycja.Poziom;
        // The check lambda captures this local as a variable, not its value. When the period
        // picker reports a new session id, later polls query that session instead of the first
        // one.
        string? sesjaDoSprawdzenia = sesja.SessionId;
        var okno = new OknoPlatnosciWPrzegladarce(
            SlowaPlatnosci.DlaPrzedluzenia(),
            sesja.CheckoutUrl,
            OpisPlatnosci.ZaCoPlacisz(opisLicencji, sesja.Amount, sesja.Currency, sesja.PriceType),
            anulowanieSprawdzenia => SprawdzAsync(sesjaDoSprawdzenia!, anulowanieSprawdzenia),
            _wlasciciel?.Invoke(),
            _wariant,
            wyborOkresu: WyborOkresu(sesja, opisLicencji, pozycja.Klucz!, nowa => sesjaDoSprawdzenia = nowa));
        // ShowDialog blocks until the user closes the window, and only then is the outcome read
        // from okno.Wynik.
        okno.ShowDialog();
        return okno.Wynik;
    }

    /// <summary>Wybor okresu przy przedluzeniu - tylko gdy serwer poda obie ceny. Okienko
    /// wystawia nowa sesje dla wybranego okresu i podaje jej adres; bez tego wyboru nie
    /// pokazujemy i zostaje okres bazowy z licencji.</summary>
    private WyborOkresuPlatnosci? WyborOkresu(EmbeddedRenewalSession sesja, string opisLicencji, string klucz, Action<string> nowaSesja)
    {
        // Only the first monthly and the first yearly entry count. Null entries are skipped and a
        // null list is treated as empty, so [monthly A, monthly B, yearly C] yields A and C.
        RenewalPeriod? miesiac = null, rok = null;
        foreach (var okres in (sesja.AvailablePeriods ?? new System.Collections.Generic.List<RenewalPeriod>()))
        {
            if (okres is null)
                continue;
            if (miesiac is null && OpisPlatnosci.TenSamOkres(okres.PriceType, "monthly"))
                miesiac = okres;
            else if (rok is null && OpisPlatnosci.TenSamOkres(okres.PriceType, "yearly"))
                rok = okres;
        }
        var roczny = OpisPlatnosci.TenSamOkres(sesja.PriceType, "yearly");
        var miesieczny = OpisPlatnosci.TenSamOkres(sesja.PriceType, "monthly");
        // The picker is also withheld when the current session's own price type is neither monthly
        // nor yearly, because roczny decides which option starts selected.
        if (miesiac is null || rok is null || (!roczny && !miesieczny))
            return null;

        return new WyborOkresuPlatnosci(
            OpisPlatnosci.ZaCoPlacisz(opisLicencji, miesiac.Amount, miesiac.Currency, miesiac.PriceType),
            OpisPlatnosci.ZaCoPlacisz(opisLicencji, rok.Amount, rok.Currency, rok.PriceType),
            roczny,
            async (rodzaj, anulowanie) =>
            {
                // Any kind other than yearly maps to the monthly period's server price type.
                var rodzajSerwera = OpisPlatnosci.TenSamOkres(rodzaj, "yearly") ? rok.PriceType : miesiac.PriceType;
                // Each switch asks for a token again. If it is empty, the switch is refused and
                // nowaSesja is not called, so polling stays on the current session.
                var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
                if (string.IsNullOrEmpty(token))
                    return WynikZmianyOkresu.Odmowiono("Przedłużenie wymaga zalogowania na konto Pridefen. Zaloguj się i spróbuj ponownie.");
                try
                {
                    var nowa = await _api.CreateSessionAsync(token, klucz, "hosted", anulowanie, rodzajSerwera).ConfigureAwait(true);
                    // The new id is reported before the checkout URL is returned, so the check
                    // lambda moves to the new session as soon as the switch succeeds.
                    nowaSesja(nowa.SessionId);
                    return WynikZmianyOkresu.Gotowe(nowa.CheckoutUrl);
                }
                catch (ApiException bladApi)
                {
                    return WynikZmianyOkresu.Odmowiono(PotwierdzeniePrzedluzenia.ZdanieOdmowyOtwarcia(bladApi));
                }
                catch (TransportException bladLacznosci)
                {
                    return WynikZmianyOkresu.Odmowiono(ZdaniaAwarii.Lacznosc(bladLacznosci, null));
                }
            });
    }

    /// <summary>
    /// Every failure path returns a waiting state, never a settled one, so a connection error or
    /// API rejection during polling does not end the payment window. An empty token waits with a
    /// message asking the user to log in again.
    /// </summary>
    private async Task<PostepPlatnosci> SprawdzAsync(string sessionId, CancellationToken anulowanie)
    {
        RenewalStatus status;
        try
        {
            var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
            if (string.IsNullOrEmpty(token))
                return PostepPlatnosci.Czekamy("Sesja konta wygasła, więc nie możemy teraz sprawdzić płatności. Zaloguj się ponownie w panelu - przedłużenie zapisze się samo, a termin zobaczysz po synchronizacji.");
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

        // A null result means the renewal is not settled yet. A paid status then shows that the
        // new term is still being saved; anything else waits without a message.
        var wynik = PotwierdzeniePrzedluzenia.SprobujRozstrzygnac(status);
        return wynik is { }
            ? PostepPlatnosci.Rozstrzygniety(wynik)
            : PostepPlatnosci.Czekamy(status?.IsPaid == true ? "Płatność została przyjęta. Kończymy zapisywanie nowego terminu licencji - to zwykle kilka sekund." : null);
    }
}
