/*
 * Account-panel actions that build a dialog through BudowaDialogow and show it with IOknoDialogow.
 * The StanKontPracowniczych operation runs inside the dialog's confirm callback, and a local
 * captures the result. Once the dialog returns "tak", Pokaz shows the result's sentence as a
 * notice. PytajIWykonajAsync is the shared ask-then-run path. Releasing a seat can chain into a
 * person-picking dialog, and access editing can switch over to the invitation flow.
 * ConfigureAwait(true) keeps every continuation on the calling context, so later dialogs and
 * notices are opened from it.
 */
#nullable enable

using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Wpf.Dialogi;

namespace ZensaLor.Ui.Wpf.Ekrany;

/// <summary>
/// Akcje panelu kont pracowniczych - zaproszenie, ponowne wysłanie, wstrzymanie
/// i przywrócenie dostępu, usunięcie konta, odpięcie i zwolnienie programu,
/// dopięcie programu, zwolnienie komputera, edycja dostępu i unieważnienie
/// klucza.
/// </summary>
internal sealed class OperacjeKontPracowniczych
{
    private readonly StanKontPracowniczych _stan;
    private readonly IOknoDialogow _okno;

    public OperacjeKontPracowniczych(StanKontPracowniczych stan, IOknoDialogow okno)
    {
        _stan = stan ?? throw new ArgumentNullException(nameof(stan));
        _okno = okno ?? throw new ArgumentNullException(nameof(okno));
    }

    public StanKontPracowniczych Stan => _stan;

    /// <summary>
    /// Co robi ekran po udanym unieważnieniu klucza.
    /// </summary>
    public Func<LicencjaFirmy, Task>? PoUniewaznieniuKlucza { get; set; }

    public async Task ZaprosAsync()
    {
        var stan = new StanZaproszenia(_stan);
        // The dialog callback sets wyslano. The follow-up information dialog appears only when the
        // dialog returned "tak" and the callback actually delivered content.
        PytanieKonta? wyslano = null;

        var wybor = await _okno.PokazDialogAsync(
            BudowaDialogow.Zaproszenie(stan, tresc => wyslano = tresc)).ConfigureAwait(true);

        if (wybor == "tak" && wyslano is not null)
        {
            await _okno.PokazDialogAsync(BudowaDialogow.Informacja(wyslano)).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// The question includes _stan.TerminNowegoLinku, the validity term of the new link.
    /// </summary>
    public Task PonowAsync(WierszPracownika pracownik) =>
        PytajIWykonajAsync(
            ZdaniaKontPracowniczych.PonowienieZaproszenia(pracownik, _stan.TerminNowegoLinku),
            () => _stan.PonowZaproszenieAsync(pracownik.Id));

    public async Task PrzywrocAsync(WierszPracownika pracownik)
    {
        // Restoring access runs at once with no confirmation dialog, unlike suspending access.
        var wynik = await _stan.PrzywrocDostepAsync(pracownik.Id).ConfigureAwait(true);
        Pokaz(wynik);
    }

    public Task WstrzymajAsync(WierszPracownika pracownik) =>
        PytajIWykonajAsync(
            ZdaniaKontPracowniczych.WstrzymanieDostepu(pracownik, _stan.Licencja),
            () => _stan.WstrzymajDostepAsync(pracownik.Id));

    /// <summary>Wykonuje usunięcie po potwierdzeniu - <c>true</c> oznacza,
    /// że usunięcie się udało.</summary>
    public Task<bool> UsunAsync(WierszPracownika pracownik) =>
        PytajIWykonajAsync(
            ZdaniaKontPracowniczych.UsuniecieKonta(pracownik, _stan.NazwaLicencji, _stan.Uzyte, _stan.Limit),
            () => _stan.UsunAsync(pracownik.Id));

    public Task OdepnijAsync(WierszPracownika pracownik, int idLicencji)
    {
        // gdy licencji nie ma już na liście, pytanie dostaje samą jej nazwę
        var licencja = _stan.Licencja(idLicencji) ?? new LicencjaFirmy(idLicencji, _stan.NazwaLicencji(idLicencji), null, 0, 0, true, null, null, null, null);

        return PytajIWykonajAsync(
            ZdaniaKontPracowniczych.OdpiecieProgramu(pracownik, licencja),
            () => _stan.OdepnijAsync(pracownik.Id, idLicencji));
    }

    public async Task DodajProgramAsync(WierszPracownika pracownik)
    {
        WynikOperacjiPanelu? wynik = null;

        // The dialog's return value is ignored here. A notice appears only if the save callback
        // ran, because Pokaz skips a null result.
        await _okno.PokazDialogAsync(
            BudowaDialogow.DodanieProgramu(_stan, pracownik, async licencje =>
            {
                wynik = await _stan.PrzypiszAsync(pracownik.Id, licencje).ConfigureAwait(true);
                return true;
            })).ConfigureAwait(true);

        Pokaz(wynik);
    }

    public async Task ZwolnijAsync(LicencjaFirmy licencja, int? idKonta, string kluczLicencji)
    {
        // The question names the employee when an account id is given, that account is known and
        // it holds a seat on this license. In every other case it asks about releasing the user's
        // own computer.
        var pytanie = idKonta is not null && _stan.Pracownik(idKonta.Value) is { } pracownik
            && pracownik.StanowiskoNa(licencja.Id) is { } miejsce
                ? ZdaniaKontPracowniczych.ZwolnienieStanowiskaPracownika(pracownik, miejsce, licencja)
                : ZdaniaKontPracowniczych.ZwolnienieWlasnegoStanowiska(_stan.NazwaKomputera, licencja);

        WynikOperacjiPanelu? wynik = null;

        var wybor = await _okno.PokazDialogAsync(
            BudowaDialogow.Pytanie(pytanie, async () =>
            {
                wynik = await _stan.ZwolnijStanowiskoAsync(
                    licencja.Id, idKonta, kluczLicencji).ConfigureAwait(true);
                return true;
            })).ConfigureAwait(true);

        // Nothing is shown if the dialog was not confirmed or the operation never produced a
        // result.
        if (wybor != "tak" || wynik is null)
        {
            return;
        }

        // When the result asks for a person to be picked, the ids in WyborOsob become picker rows
        // and a second dialog takes over. The first result's sentence is not shown.
        if (wynik.WymagaWyboruOsoby)
        {
            await WybierzIZwolnijAsync(licencja, kluczLicencji,
                OsobyZWyboru(licencja, wynik.WyborOsob)).ConfigureAwait(true);
            return;
        }

        Pokaz(wynik);
    }

    /// <summary>
    /// Zwalnia komputer licencji: przy jednym miejscu do zwolnienia pyta
    /// o nie wprost, przy kilku - kogo zwolnić.
    /// </summary>
    public async Task ZwolnijKomputerAsync(LicencjaFirmy licencja, KomputerLicencji komputer, string kluczLicencji)
    {
        // Tuple elements are positional, so Kto and Opis later fill the picker's Opis and Pracuje
        // slots.
        var miejsca = new List<(int? IdKonta, string Kto, string Opis)>();
        foreach (var miejsce in komputer.Miejsca)
        {
            if (!miejsce.MoznaZwolnic)
            {
                continue;
            }

            // A seat without an account id is the user's own, and it gets a fixed label and
            // description.
            miejsca.Add(miejsce.IdKonta is null
                ? (null, "Twoje stanowisko",
                    "Prośba do Pridefen. Program na Twojej sesji działa do akceptacji.")
                : (miejsce.IdKonta, miejsce.Kto, miejsce.Opis));
        }

        // When no seat on the computer can be released, the method returns without any dialog.
        if (miejsca.Count == 0)
        {
            return;
        }

        if (miejsca.Count == 1)
        {
            // jedno miejsce = jedno potwierdzenie, z imieniem konkretnej osoby
            await ZwolnijAsync(licencja, miejsca[0].IdKonta, kluczLicencji).ConfigureAwait(true);
            return;
        }

        // kilka miejsc - komputer sam nie przesądzi, kogo zwolnić
        await WybierzIZwolnijAsync(licencja, kluczLicencji, miejsca).ConfigureAwait(true);
    }

    /// <summary>
    /// Pyta, kogo zwolnić, i zwalnia stanowisko wybranej osoby.
    /// </summary>
    private async Task WybierzIZwolnijAsync(
        LicencjaFirmy licencja, string kluczLicencji,
        IReadOnlyList<(int? IdKonta, string Opis, string Pracuje)> osoby)
    {
        WynikOperacjiPanelu? wynik = null;

        var wybor = await _okno.PokazDialogAsync(
            BudowaDialogow.WyborOsoby(osoby, async wybrana =>
            {
                // The chosen account id, possibly null for the user's own seat, is passed to
                // ZwolnijStanowiskoAsync.
                wynik = await _stan.ZwolnijStanowiskoAsync(
                    licencja.Id, wybrana, kluczLicencji).ConfigureAwait(true);
                return true;
            })).ConfigureAwait(true);

        // The notice is shown only on "tak"; Pokaz itself skips a null result.
        if (wybor == "tak")
        {
            Pokaz(wynik);
        }
    }

    private IReadOnlyList<(int? IdKonta, string Opis, string Pracuje)> OsobyZWyboru(
        LicencjaFirmy licencja, IReadOnlyList<int> id)
    {
        var osoby = new List<(int? IdKonta, string Opis, string Pracuje)>();
        foreach (var idKonta in id)
        {
            var konto = _stan.Pracownik(idKonta);
            var stanowisko = konto?.StanowiskoNa(licencja.Id);
            // An unknown account is labelled by its id, e.g. 12 gives "Konto pracownika 12". The
            // third text stays empty when there is no seat on this license.
            osoby.Add((idKonta, konto?.Nazwa ?? "Konto pracownika " + idKonta,
                stanowisko is null ? string.Empty :
                    "Aktywowane " + ZdaniaKontPracowniczych.Data(stanowisko.Od)));
        }

        return osoby;
    }

    /// <summary>
    /// Edycja dostępu do licencji; z formularza można też przejść do
    /// zaproszenia nowego pracownika.
    /// </summary>
    public async Task EdytujDostepAsync(LicencjaFirmy licencja)
    {
        WynikOperacjiPanelu? wynik = null;
        var zapros = false;

        // The invite callback sets the flag and closes the dialog with "zapros", and the save
        // callback stores the result.
        var wybor = await _okno.PokazDialogAsync(BudowaDialogow.EdycjaDostepu(_stan,
            licencja, () =>
            {
                zapros = true;
                _okno.ZamknijDialog("zapros");
            },
            async zaznaczeni =>
        {
            // The selection is copied into a new list before it is passed to the state.
            wynik = await _stan.ZapiszDostepAsync(licencja.Id, new List<int>(zaznaczeni)).ConfigureAwait(true);
            return true;
        })).ConfigureAwait(true);

        // The invite flag is checked before the dialog result, so switching to an invitation wins
        // and no save notice is shown.
        if (zapros)
        {
            await ZaprosAsync().ConfigureAwait(true);
            return;
        }

        if (wybor == "tak")
        {
            Pokaz(wynik);
        }
    }

    /// <summary>
    /// Unieważnia klucz po potwierdzeniu, a gdy się udało, woła
    /// <see cref="PoUniewaznieniuKlucza" />.
    /// </summary>
    public async Task UniewaznijKluczAsync(LicencjaFirmy licencja)
    {
        var przeszlo = await PytajIWykonajAsync(
            ZdaniaKontPracowniczych.UniewaznienieKlucza(),
            () => _stan.UniewaznijKluczAsync(licencja.Id)).ConfigureAwait(true);

        // The callback runs only when a handler is set and the revocation was both confirmed and
        // reported as Udalo.
        if (PoUniewaznieniuKlucza is { } po && przeszlo)
        {
            await po(licencja).ConfigureAwait(true);
        }
    }

    private async Task<bool> PytajIWykonajAsync(PytanieKonta pytanie, Func<Task<WynikOperacjiPanelu>> operacja)
    {
        WynikOperacjiPanelu? wynik = null;

        var wybor = await _okno.PokazDialogAsync(
            BudowaDialogow.Pytanie(pytanie, async () =>
            {
                wynik = await operacja().ConfigureAwait(true);
                return true;
            })).ConfigureAwait(true);

        // Any result other than "tak", such as cancel or close, yields false without a notice.
        if (wybor != "tak")
        {
            return false;
        }

        Pokaz(wynik);
        // A null result, meaning the callback never ran, counts as failure.
        return wynik?.Udalo ?? false;
    }

    private void Pokaz(WynikOperacjiPanelu? wynik)
    {
        // A blank sentence shows no notice, even for a successful result.
        if (wynik is null || string.IsNullOrWhiteSpace(wynik.Zdanie))
        {
            return;
        }

        _okno.PokazUwage(wynik.Zdanie, wynik.Udalo);
    }
}
