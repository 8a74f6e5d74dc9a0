/*
 * Drives the screens of the licence window. OtworzAsync builds either a dashboard or, when the
 * signed-in account is an employee account, an employee-program screen. Deeper screens are pushed
 * onto OknoPanelu, and their events are wired back into the methods here. A login gate
 * (_bramaLogowania) replaces the whole panel with a login root when there is no signed-in session,
 * and it blocks several public entry points until a sign-in rebuilds the panel. Licence-changing
 * actions mostly end in PoZmianieLicencjiAsync, which reloads the dashboard state, notifies the
 * caller's callback, and then either opens the program's own licence or returns to the dashboard.
 * Async work started from event handlers runs through BezPrzewracaniaHosta, which swallows
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Presentation.Podstawy;
using ZensaLor.Ui.Wpf.Ekrany;
using ZensaLor.Ui.Wpf.Motyw;
using Microsoft.Extensions.Logging;

namespace ZensaLor.Ui.Wpf;

/// <summary>
/// Prowadzi użytkownika po ekranach okna licencji: pulpit, szczegóły licencji,
/// logowanie, konto, zakup i wersja demo.
///
/// `Dispose` zwalnia utworzone stany.
/// </summary>
public sealed partial class Nawigator : IDisposable
{
    /// <summary>
    /// Pulpit siedzi bez przerwy na ekranie, zastępują go tylko ekrany głębiej. Odświeżenie
    /// po zmianie licencji musi więc trafić w pulpit, nie w to, co panel akurat pokazuje.
    /// </summary>
    private StanPulpitu? _stanPulpitu;
    /// <summary>
    /// The dashboard view of the current panel. ZwolnijPulpit clears it together with its state,
    /// and OdswiezPasekKonta does nothing while it is null.
    /// </summary>
    private EkranPulpitu? _pulpit;

    /// <summary>
    /// Licence of the last details screen built by ZbudujSzczegoly, which PokazAktywacjeUrzadzenia
    /// activates. It is cleared whenever the dashboard is discarded.
    /// </summary>
    private PozycjaLicencji? _pokazywanaLicencja;

    /// <summary>
    /// True while the login screen is the panel's root. PokazBrameLogowania sets it and only
    /// PoZalogowaniu clears it; while it is set, the public Pokaz methods that check it return
    /// false instead of opening screens above the gate.
    /// </summary>
    private bool _bramaLogowania;

    /// <summary>
    /// Demo availability, stored only once an answer other than Nieznana arrives. Until then, each
    /// screen that offers the demo asks the registration service again.
    /// </summary>
    private DostepnoscDemo? _demoDostepne;

    /// <summary>
    /// The bool returned by Obserwuj decides, in PoWczytaniuPulpitu, whether to ask about leaving
    /// for the program. The gate feeds it false when the panel is torn down.
    /// </summary>
    private readonly CzuwanieNadLicencjaProgramu _czuwanie = new();

    private readonly OknoPanelu _okno;
    private readonly ILicenseClient _klient;
    private readonly IZrodloLicencji _zrodlo;
    /// <summary>
    /// Passed to WyborEkranuStartowego and StanLicencjiKonta to pick out the program's own licence
    /// among the dashboard entries.
    /// </summary>
    private readonly string? _nazwaWlasnegoProgramu;
    /// <summary>
    /// Sent together with _nazwaBazy and _programInsert to every activation and demo save. It is
    /// also used alone for validation and registration.
    /// </summary>
    private readonly string? _nip;
    private readonly string? _nazwaBazy;
    private readonly string? _programInsert;
    private readonly IObslugaPlatnosci? _platnosc;
    /// <summary>
    /// Without a session, PokazLogowanie returns false, logout and My account do nothing, and no
    /// account licence is pulled.
    /// </summary>
    private readonly ILicenseSession? _sesja;
    /// <summary>
    /// Without a catalogue, the purchase and tier screens are never opened.
    /// </summary>
    private readonly IKatalogOfert? _katalog;
    private readonly IZakupLicencji? _zakup;
    /// <summary>
    /// Registration, password reset and address verification all require this service. Login
    /// screens offer those links only when it is present.
    /// </summary>
    private readonly IKontoApi? _konto;
    private readonly IOtwieraczAdresu _otwieracz = new OtwieraczPrzegladarki();
    private readonly IRejestracjaDemo? _demo;
    private readonly ILicencjeKonta? _licencjeKonta;

    /// <summary>
    /// Nadawany przez wołającego; przekazywany przy wylogowaniu ze stanowiska.
    /// </summary>
    private readonly IRozliczenieFunkcji? _rozliczenie;

    private readonly WariantMotywu? _wariant;
    /// <summary>
    /// State objects created for screens collect here and are disposed only in Dispose, so states
    /// of screens already left stay alive until then. Only the dashboard state is removed early, in
    /// ZwolnijPulpit.
    /// </summary>
    private readonly List<IDisposable> _doZwolnienia = new();

    /// <summary>
    /// Caller's callback, started by ZglosZmianeLicencji without awaiting and with
    /// CancellationToken.None. Its exceptions are swallowed.
    /// </summary>
    private readonly Func<CancellationToken, Task>? _poZmianieLicencji;

    /// <summary>
    /// Last account data that loaded with non-null Dane. It feeds the account strip and the company
    /// name on an employee's file. It is cleared at the gate and after a sign-in that is not an
    /// employee account.
    /// </summary>
    private StanMojegoKonta? _mojeKonto;

    /// <summary>
    /// Result of the employee-account check made at the last panel build or sign-in. It selects the
    /// employee panel and the logout wording, and it hides the employee-accounts tab and the
    /// licence accounts section.
    /// </summary>
    private bool _kontoPracownika;

    /// <summary>
    /// Only okno, klient and zrodlo are required. Every optional dependency left null switches off
    /// the screens and paths that need it, and the stanowisko argument is not stored.
    /// </summary>
    public Nawigator(OknoPanelu okno,
                     ILicenseClient klient,
                     IZrodloLicencji zrodlo,
                     string? nazwaWlasnegoProgramu = null,
                     string? nip = null,
                     string? nazwaBazy = null,
                     string? programInsert = null,
                     IOperacjeStanowiska? stanowisko = null,
                     IObslugaPlatnosci? platnosc = null,
                     ILicenseSession? sesja = null,
                     IKatalogOfert? katalog = null,
                     IZakupLicencji? zakup = null,
                     IKontoApi? konto = null,
                     IRejestracjaDemo? demo = null,
                     IRozliczenieFunkcji? rozliczenie = null,
                     WariantMotywu? wariant = null,
                     ILicencjeKonta? licencjeKonta = null,
                     Func<CancellationToken, Task>? poZmianieLicencji = null)
    {
        _okno = okno ?? throw new ArgumentNullException(nameof(okno));
        _poZmianieLicencji = poZmianieLicencji;
        _klient = klient ?? throw new ArgumentNullException(nameof(klient));
        _zrodlo = zrodlo ?? throw new ArgumentNullException(nameof(zrodlo));
        _nazwaWlasnegoProgramu = nazwaWlasnegoProgramu;
        _nip = nip;
        _nazwaBazy = nazwaBazy;
        _programInsert = programInsert;
        _platnosc = platnosc;
        _sesja = sesja;
        _katalog = katalog;
        _zakup = zakup;
        _konto = konto;
        _demo = demo;
        _licencjeKonta = licencjeKonta;
        _rozliczenie = rozliczenie;
        _wariant = wariant;

        // The window gets its back-reference before any screen exists. The footer's My account
        // request then lands in PokazMojeKonto with kontaPracownicze false.
        _okno.Nawigator = this;
        // Stopka sama nie wie, dokąd poprowadzić, więc polecenie "Moje konto" wpada tu.
        _okno.PoproszonoOMojeKonto += (_, _) => PokazMojeKonto();
    }

    // Wstrzykiwane po zbudowaniu, bo operacje kont licencji powstają wyżej niż to okno.
    public UslugiKontaFirmy? KontoFirmy { get; set; }

    /// <summary>Składa płatność za pakiet, obsługa wyżej niż to okno.</summary>
    public IObslugaZakupuPakietu? ZakupPakietu { get; set; }

    /// <summary>Składa płatność o dokup funkcji, obsługa wyżej niż to okno.</summary>
    public IObslugaZakupuFunkcji? ZakupFunkcji { get; set; }

    /// <summary>
    /// Funkcja do pokazania na ekranie szczegółów przy starcie. Pole jednorazowe: pierwsze
    /// wejście w szczegóły na starcie je zeruje.
    /// </summary>
    public string? KodFunkcjiNaStart { get; set; }

    /// <summary>
    /// Builds the first screen: either the login gate or the full panel pushed with Wejdz.
    /// </summary>
    public async Task OtworzAsync()
    {
        if (_sesja is not null)
        {
            // A failed restore is ignored. The gate below then decides from whatever IsSignedIn
            // the session reports.
            try { await _sesja.RestoreAsync().ConfigureAwait(true); } catch { }
            // Subscribing after the restore means a SessionChanged raised during the restore does
            // not reach PoZmianieSesji.
            _sesja.SessionChanged += PoZmianieSesji;
        }

        // When the gate is closed, the dashboard is never built and login becomes the root.
        if (BramaLogowania.Zamknieta(_sesja is not null, _sesja is { IsSignedIn: true }))
        {
            PokazBrameLogowania();
            return;
        }

        await ZbudujPanelAsync(zastapKorzen: false).ConfigureAwait(true);
    }

    public bool PokazAktywacjeUrzadzenia()
    {
        // Parter nie ma ekranu szczegółu, patrz BramaLogowania, więc tu już nie ma, co pokazywać.
        if (_bramaLogowania) return false;

        // No details screen has been built since the last dashboard rebuild, so there is no
        // licence to activate.
        if (_pokazywanaLicencja is null) return false;

        WejdzWAktywacje(_pokazywanaLicencja);
        return true;
    }

    public bool PokazLogowanie()
    {
        if (_sesja is null) return false;

        WejdzWLogowanie();
        return true;
    }

    public bool PokazZakup()
    {
        if (_bramaLogowania) return false;

        if (_katalog is null) return false;

        WejdzWZakup();
        return true;
    }

    /// <summary>
    /// Builds the root panel. With zastapKorzen true it replaces the existing root through Odswiez
    /// (after sign-in); with false it pushes the first screen with Wejdz.
    /// </summary>
    private async Task ZbudujPanelAsync(bool zastapKorzen)
    {
        // The previous dashboard state is disposed first. Because _stanPulpitu changes, a late
        // Wczytano from the old state is ignored in PoWczytaniuPulpitu.
        ZwolnijPulpit();

        // The employee check runs only when KontoFirmy was injected, and its result is kept for
        // the rest of the panel's life.
        _kontoPracownika = KontoFirmy is not null && await KontoFirmy.CzyKontoPracownikaAsync().ConfigureAwait(true);
        OdswiezKontoWOknie();

        if (_kontoPracownika && KontoFirmy is { } uslugi)
        {
            // The employee panel replaces the dashboard entirely. _stanPulpitu stays null, so
            // OdswiezPulpitAsync, PoZmianieLicencjiAsync and WejdzWZakup do nothing under it.
            ZbudujPanelPracownika(uslugi, zastapKorzen);
            return;
        }

        var stan = new StanPulpitu(_zrodlo, _katalog);
        _stanPulpitu = stan;
        _doZwolnienia.Add(stan);

        // The handler captures this particular state, so PoWczytaniuPulpitu can tell it apart from
        // a newer one.
        stan.Wczytano += (_, _) => PoWczytaniuPulpitu(stan);

        // The first command only selects an entry. The second opens it: demo entries go to the
        // program's tier offer, other entries go to details. The second command is enabled only
        // when a payment handler or a catalogue exists.
        var pulpit = new EkranPulpitu(
            stan,
            new Polecenie(
                (parametr, _) =>
                {
                    if (parametr is PozycjaLicencji pozycja) stan.Wybierz(pozycja);
                    return System.Threading.Tasks.Task.CompletedTask;
                }),
            new Polecenie(
                (parametr, _) =>
                {
                    if (parametr is not PozycjaLicencji pozycja) return System.Threading.Tasks.Task.CompletedTask;
                    if (pozycja.JestDemo)
                        BezPrzewracaniaHosta(() => WejdzWPoziomyProgramuAsync(pozycja));
                    else
                        WejdzWSzczegoly(pozycja, wGlab: true);
                    return System.Threading.Tasks.Task.CompletedTask;
                },
                () => _platnosc is not null || _katalog is not null));

        // Selecting a licence through the state also opens its details, pushed on top of the
        // dashboard.
        stan.WybranoLicencje += (_, pozycja) => WejdzWSzczegoly(pozycja, wGlab: true);

        if (_demo is not null)
        {
            pulpit.PoproszonoODemo += (_, _) => WejdzWDemo();
            // The demo entry appears once availability is known, possibly after the dashboard is
            // already shown.
            OdkryjWejscieDemo(pulpit.PokazWejscieDemo);
        }

        pulpit.PoproszonoOLogowanie += (_, _) => WejdzWLogowanie();
        pulpit.PoproszonoOZakup += (_, _) => WejdzWZakup();
        pulpit.PoproszonoOWylogowanie += (_, _) => BezPrzewracaniaHosta(WylogujAsync);
        _pulpit = pulpit;

        if (zastapKorzen) _okno.Odswiez("Twoje licencje", pulpit);
        else _okno.Wejdz("Twoje licencje", pulpit);

        // This call follows the assignment of _pulpit, because OdswiezPasekKonta returns early
        // while _pulpit is null.
        OdswiezPasekKonta();

        // The initial load must finish before the start screen is chosen, since the choice is made
        // from a copy of the loaded list.
        await stan.WczytajPoczatkowoAsync().ConfigureAwait(true);

        // The pattern is true when there is no session at all or the session is signed in, and
        // false only for an existing signed-out session. For example, _sesja null gives true and
        // IsSignedIn false gives false.
        var wybor = WyborEkranuStartowego.Wybierz(
            Migawka(stan), _nazwaWlasnegoProgramu, jestCzynnaSesjaKonta: _sesja is not { IsSignedIn: false });

        // Bez własnej licencji na stanowisku próbujemy wciągnąć ją z konta, patrz ILicencjeKonta.
        // Bez sesji nie podnosimy go z imienia.
        if (wybor.Ekran != EkranStartowy.WlasnaLicencja
            && await WciagnijLicencjeKontaAsync().ConfigureAwait(true))
        {
            // A licence was pulled from the account, so the dashboard is reloaded, the caller is
            // notified, and the start screen is chosen again from the new list.
            await stan.WczytajPoczatkowoAsync().ConfigureAwait(true);
            ZglosZmianeLicencji();

            wybor = WyborEkranuStartowego.Wybierz(
                Migawka(stan), _nazwaWlasnegoProgramu, jestCzynnaSesjaKonta: _sesja is not { IsSignedIn: false });
        }

        switch (wybor.Ekran)
        {
            case EkranStartowy.WlasnaLicencja:
                // The start feature is consumed here, so a later entry into details does not
                // reopen the same feature.
                var funkcja = KodFunkcjiNaStart;
                KodFunkcjiNaStart = null;
                // WlasnaLicencja comes with the program's own licence in Wlasna. The other screens leave
                // the dashboard as it is.
                WejdzWSzczegoly(wybor.Wlasna!, wGlab: true, kodFunkcji: funkcja);
                break;
            case EkranStartowy.Logowanie:
                // This raises the gate over the dashboard just built, and the gate disposes that
                // dashboard again.
                PokazBrameLogowania();
                break;
        }
    }

    /// <summary>
    /// The flag makes repeated calls harmless, for example a sign-out event arriving right after
    /// WylogujAsync already raised the gate.
    /// </summary>
    private void PokazBrameLogowania()
    {
        if (_bramaLogowania) return;
        _bramaLogowania = true;

        _czuwanie.Obserwuj(false);

        // The dashboard, the cached account data and the window's account strip are all dropped,
        // so nothing from the previous session stays visible behind the login.
        ZwolnijPulpit();
        _mojeKonto = null;
        _okno.UstawKonto(null, null, false);

        // Login becomes the root. WejdzWLogowanie returns null only when there is no session, and
        // then no reason is looked up.
        var logowanie = WejdzWLogowanie(jakoKorzen: true);
        if (logowanie is not null)
            BezPrzewracaniaHosta(() => PokazPowodKontaPracownikaAsync(logowanie));
    }

    /// <summary>
    /// Looks up a reason only for a cached licence whose KluczStanowiska is set. It then validates
    /// online and shows the error code only when WstazkaKontaPracownika accepts it.
    /// </summary>
    private async Task PokazPowodKontaPracownikaAsync(StanLogowania logowanie)
    {
        var licencja = await _klient.GetCachedLicenseAsync().ConfigureAwait(true);

        if (licencja is null || !licencja.KluczStanowiska) return;

        var walidacja = await _klient.ValidateLicenseAsync(_nip).ConfigureAwait(true);
        if (!walidacja.IsValid && WstazkaKontaPracownika.Dotyczy(walidacja.ErrorCode))
            logowanie.PokazPowodKontaPracownika(walidacja.ErrorCode);
    }

    /// <summary>
    /// Opens My account only with KontoFirmy injected, no gate, and a signed-in session. With
    /// kontaPracownicze true it starts on the employee-accounts tab when that tab exists.
    /// </summary>
    public bool PokazMojeKonto(bool kontaPracownicze = false)
    {
        if (KontoFirmy is null || _bramaLogowania || _sesja is not { IsSignedIn: true })
            return false;

        // Raz wyciągnięte zostaje na miejscu, inaczej lecący właśnie dokup zrzuciłby je wyżej i zginął.
        if (_okno.Scena.Content is EkranMojegoKonta na)
        {
            na.PokazZakladke(kontaPracownicze);
            return true;
        }

        var uslugi = KontoFirmy;

        // State loading is started only after the screen is pushed (last lines). Its Wczytano also
        // refreshes the window's account strip.
        var stan = new StanMojegoKonta(uslugi);
        _doZwolnienia.Add(stan);
        stan.Wczytano += (_, _) => OdswiezKontoWOknie(stan);

        var stanKont = default(StanKontPracowniczych);

        var operacje = default(OperacjeKontPracowniczych);

        // An employee account gets no employee-accounts management. operacje stays null, so
        // naKontachPracowniczych is false and no employee file can be opened.
        if (!_kontoPracownika)
        {
            stanKont = new StanKontPracowniczych(uslugi);
            _doZwolnienia.Add(stanKont);
            operacje = new OperacjeKontPracowniczych(stanKont, _okno);

            BezPrzewracaniaHosta(() => stanKont.Wczytaj.WykonajAsync());
        }

        var okno = new Ekrany.EkranMojegoKonta(stan, operacje, _okno,
            naKontachPracowniczych: kontaPracownicze && operacje is not null);

        if (operacje is not null)
            okno.PoproszonoOPracownika += (_, id) => WejdzWPracownika(operacje, id);

        okno.PoproszonoOWylogowanie += (_, _) => BezPrzewracaniaHosta(WylogujAsync);

        _okno.Wejdz("Moje konto", okno);
        BezPrzewracaniaHosta(() => stan.Wczytaj.WykonajAsync());
        return true;
    }

    /// <summary>
    /// Works only while My account is the current screen and carries an accounts view. Otherwise it
    /// returns false without navigating.
    /// </summary>
    internal bool PokazPracownika(int idKonta)
    {
        var widok = (_okno.Scena.Content as EkranMojegoKonta)?.WidokKont;

        if (widok is null) return false;
        WejdzWPracownika(widok.Operacje, idKonta);
        return true;
    }

    private void WejdzWPracownika(OperacjeKontPracowniczych operacje, int idKonta)
    {
        var teczka = new Ekrany.EkranPracownika(operacje, idKonta, _mojeKonto?.NazwaFirmy);

        teczka.Zniknal += (_, _) =>
        {
            // Nie inny ekran stanął przed nami: przyciski zdążyłyby nas stamtąd wykopnąć,
            // gdy użytkownik wracał innym kliknięciem.
            if (ReferenceEquals(_okno.Scena.Content, teczka)) _okno.Wroc();
        };

        _okno.Wejdz(teczka.Nazwa, teczka);
    }

    /// <summary>
    /// Employee variant of the root panel. It has no dashboard state, so a successful activation
    /// notifies the caller directly instead of going through PoZmianieLicencjiAsync, which would do
    /// nothing here.
    /// </summary>
    private void ZbudujPanelPracownika(UslugiKontaFirmy uslugi, bool zastapKorzen)
    {
        var stan = new StanProgramuPracownika(uslugi, _klient, _nip, _nazwaBazy, _programInsert);
        _doZwolnienia.Add(stan);
        stan.Aktywowano += (_, nazwa) =>
        {
            _okno.PokazUwage(
                "Ten komputer jest aktywowany na licencji " + nazwa + ".",
                udalo: true);
            ZglosZmianeLicencji();
        };

        // Each load refreshes the window's account strip from the employee state, with the
        // employee flag set to true.
        stan.Wczytano += (_, _) => _okno.UstawKonto(stan.NazwaOsoby,
            ZdaniaKontPracowniczych.OpisKonta(stan.Email, true, stan.NazwaFirmy), true);

        var ekran = new Ekrany.EkranProgramuPracownika(stan, _okno, _otwieracz);

        // The replace path pops back to the root before replacing it, the same sequence
        // WejdzWLogowanie uses for its root case.
        if (zastapKorzen)
        {
            _okno.WrocNaPulpit();
            _okno.Odswiez("Twoje licencje", ekran);
        }
        else
        {
            _okno.Wejdz("Twoje licencje", ekran);
        }

        BezPrzewracaniaHosta(() => stan.Wczytaj.WykonajAsync());
    }

    /// <summary>
    /// Has three outcomes: no services or not signed in clears the strip; cached or given data
    /// fills it fully; otherwise the session email is shown at once and a background load completes
    /// it.
    /// </summary>
    private void OdswiezKontoWOknie(StanMojegoKonta? wczytane = null)
    {
        if (KontoFirmy is null || _sesja is not { IsSignedIn: true })
        {
            _okno.UstawKonto(null, null, false);
            return;
        }

        // Only a state that actually loaded data replaces the cached one. A failed load keeps the
        // previous data.
        if (wczytane?.Dane is not null) _mojeKonto = wczytane;

        if (_mojeKonto?.Dane is not null)
        {
            _okno.UstawKonto(_mojeKonto.NazwaOsoby,
                ZdaniaKontPracowniczych.OpisKonta(_mojeKonto.Email,
                    _mojeKonto.JestKontemPracownika, _mojeKonto.NazwaFirmy), true);
            return;
        }

        _okno.UstawKonto(_sesja.Email, ZdaniaKontPracowniczych.OpisKonta(null, _kontoPracownika, null), true);

        var wczytaj = KontoFirmy;
        // The temporary state is adopted only if the session is still signed in and the gate was
        // not raised during the load. The recursive call then finds data and returns without
        // starting another load.
        BezPrzewracaniaHosta(async () =>
        {
            var stan = new StanMojegoKonta(wczytaj);
            await stan.Wczytaj.WykonajAsync().ConfigureAwait(true);

            if (stan.Dane is not null && _sesja.IsSignedIn && !_bramaLogowania)
            {
                _mojeKonto = stan;
                OdswiezKontoWOknie(stan);
            }

            stan.Dispose();
        });
    }

    /// <summary>
    /// Adds the accounts section to a details screen. It is skipped for employee accounts,
    /// signed-out sessions, entries without a key, and licences of another program.
    /// </summary>
    private void DolozSekcjeKont(EkranSzczegolow ekran, PozycjaLicencji pozycja, StanSzczegolow stanSzczegolow)
    {
        if (KontoFirmy is null || _kontoPracownika || _sesja is not { IsSignedIn: true } ||
            string.IsNullOrWhiteSpace(pozycja.Klucz) || pozycja.DotyczyInnegoProgramu) return;

        var stan = new StanKontPracowniczych(KontoFirmy);
        _doZwolnienia.Add(stan);

        // Whether this computer occupied the seat is read when the section is built. It decides
        // later whether the invalidated key triggers a re-activation.
        var sekcja = new SekcjaKontLicencji(
            new OperacjeKontPracowniczych(stan, _okno)
            {
                PoUniewaznieniuKlucza = licencja => PoUniewaznieniuKluczaAsync(licencja, stanSzczegolow.StanowiskoZajete),
            },
            pozycja.Klucz, stanSzczegolow.StanowiskoZajete, () => _mojeKonto?.NazwaOsoby);
        ekran.PokazSekcjeKont(sekcja);
        BezPrzewracaniaHosta(() => stan.Wczytaj.WykonajAsync());
    }

    /// <summary>
    /// When this computer held the seat, it is re-activated under the licence's Id. The injected
    /// AktywacjaZKonta is preferred; otherwise an account token is used with the client.
    /// </summary>
    private async Task PoUniewaznieniuKluczaAsync(LicencjaFirmy licencja, bool stanowiskoTutaj)
    {
        if (stanowiskoTutaj && KontoFirmy is { } uslugi)
        {
            bool ok;
            try
            {
                if (uslugi.AktywacjaZKonta is { } aktywuj)
                    ok = (await aktywuj(licencja.Id, CancellationToken.None).ConfigureAwait(true)).Udalo;
                else
                {
                    var token = await uslugi.TokenAsync().ConfigureAwait(true);
                    // An empty token counts as a failure without calling the client. Any exception
                    // from either route also counts as a failure.
                    ok = !string.IsNullOrWhiteSpace(token)
                        && (await _klient.AktywujZKontaAsync(token, licencja.Id, _nip, _nazwaBazy, _programInsert)
                            .ConfigureAwait(true)).Success;
                }
            }
            catch (Exception) { ok = false; }

            if (!ok)
                _okno.PokazUwage(
                    "Klucz licencji unieważniony. Tego komputera nie udało się aktywować ponownie, "
                    + "kliknij „Aktywuj ten komputer”.", udalo: false);
        }

        // The licence state changed in either case, so the dashboard is refreshed even when no
        // re-activation was attempted.
        await PoZmianieLicencjiAsync().ConfigureAwait(true);
    }

    private void PoWczytaniuPulpitu(StanPulpitu stan)
    {
        // A stale dashboard state that finishes loading after a rebuild must not trigger the
        // question.
        if (!ReferenceEquals(stan, _stanPulpitu)) return;

        if (!_czuwanie.Obserwuj(CzuwanieNadLicencjaProgramu.CzyCzynna(stan.Licencje))) return;

        BezPrzewracaniaHosta(ZapytajOPrzejscieDoProgramuAsync);
    }

    private async Task ZapytajOPrzejscieDoProgramuAsync()
    {
        var zostan = await _okno.ZapytajAsync(
            "Licencja aktywna", "Licencja jest aktywna. Czy zamknąć okno licencji i przejść do programu?",
            "Przejdź do programu", false, "Zostań w oknie licencji", true).ConfigureAwait(true);

        // The window is closed only when the question returns true.
        if (zostan) _okno.Close();
    }

    private void ZwolnijPulpit()
    {
        if (_stanPulpitu is null) return;

        // The state is taken out of the list before disposal, so Dispose does not dispose it a
        // second time. The view and shown licence are cleared because they belong to the discarded
        // dashboard.
        _doZwolnienia.Remove(_stanPulpitu);
        _stanPulpitu.Dispose();

        _stanPulpitu = null;
        _pulpit = null;
        _pokazywanaLicencja = null;
    }

    public void Dispose()
    {
        // Only the session subscription is removed. Event handlers attached to screens and states
        // go away with the disposed states.
        if (_sesja is not null) _sesja.SessionChanged -= PoZmianieSesji;
        foreach (var d in _doZwolnienia) d.Dispose();
        _doZwolnienia.Clear();
    }

    /// <summary>
    /// Fire-and-forget runner for event handlers. Because it is async void, the caller resumes at
    /// the first real await, and any exception from the work is swallowed instead of reaching the
    /// dispatcher.
    /// </summary>
    internal static async void BezPrzewracaniaHosta(Func<Task> praca)
    {
        // ConfigureAwait(true) keeps continuations on the captured context, which the UI calls
        // inside the work rely on.
        try { await praca().ConfigureAwait(true); }
        catch (Exception) { }
    }

    /// <summary>
    /// A copy is taken so that a later reload of the state cannot change the list while it is being
    /// inspected.
    /// </summary>
    private static IReadOnlyList<PozycjaLicencji> Migawka(StanPulpitu stan)
    {
        var kopia = new PozycjaLicencji[stan.Licencje.Count];
        stan.Licencje.CopyTo(kopia, 0);
        return kopia;
    }

    /// <summary>
    /// With wGlab the details are pushed on top of the current screen; without it they replace the
    /// current screen. A feature code, when given, is opened on the new screen.
    /// </summary>
    private void WejdzWSzczegoly(PozycjaLicencji pozycja, bool wGlab, string? kodFunkcji = null)
    {
        var ekran = ZbudujSzczegoly(pozycja);
        if (kodFunkcji is not null) ekran.PokazFunkcje(kodFunkcji);

        if (wGlab) _okno.Wejdz(pozycja.NazwaDoPokazania, ekran);
        else _okno.Odswiez(pozycja.NazwaDoPokazania, ekran);
    }

    public bool PokazDemo()
    {
        if (_bramaLogowania) return false;

        if (_demo is null) return false;

        WejdzWDemo();
        return true;
    }

    /// <summary>
    /// Returns true only when a licence was actually pulled. No service, a signed-out session,
    /// nothing to pull, or any exception all give false. The state is disposed on every path by the
    /// using declaration.
    /// </summary>
    private async Task<bool> WciagnijLicencjeKontaAsync()
    {
        if (_licencjeKonta is null || _sesja is not { IsSignedIn: true }) return false;

        using var stan = new StanLicencjiKonta(_licencjeKonta, _nazwaWlasnegoProgramu);
        try
        {
            var licencja = await stan.WciagnijWlasnaAsync().ConfigureAwait(true);
            if (licencja is null) return false;

            _okno.PokazUwage("Licencja " + licencja.NazwaProduktu + " została pobrana z Twojego konta.", true);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private async Task PoWciagnieciuLicencjiAsync(string? klucz)
    {
        await OdswiezPulpitAsync().ConfigureAwait(true);

        if (_stanPulpitu is not null && !string.IsNullOrWhiteSpace(klucz))
        {
            foreach (var pozycja in Migawka(_stanPulpitu))
            {
                if (string.Equals(pozycja.Klucz, klucz, StringComparison.OrdinalIgnoreCase))
                {
                    _okno.WejdzZPulpitu(pozycja.NazwaDoPokazania, ZbudujSzczegoly(pozycja));
                    return;
                }
            }
        }

        await PoZmianieLicencjiAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Reports availability through the given callback: Brak immediately without a demo service, a
    /// stored answer immediately, otherwise a background query.
    /// </summary>
    private void OdkryjWejscieDemo(Action<DostepnoscDemo> pokaz)
    {
        if (_demo is null)
        {
            pokaz(DostepnoscDemo.Brak);
            return;
        }

        if (_demoDostepne is { } znana)
        {
            pokaz(znana);
            return;
        }

        var demo = _demo;
        BezPrzewracaniaHosta(async () =>
        {
            var dostepnosc = await demo.CzyDostepneAsync(CancellationToken.None).ConfigureAwait(true);

            // Nieustalonej odpowiedzi nie zapamiętujemy, następne wejście zapyta ponownie.
            if (dostepnosc != DostepnoscDemo.Nieznana) _demoDostepne = dostepnosc;
            pokaz(dostepnosc);
        });
    }

    /// <summary>
    /// The demo is issued to an account, so a signed-out user gets a message and the login screen
    /// instead of the confirmation.
    /// </summary>
    private void WejdzWDemo()
    {
        if (_demo is null) return;

        if (_sesja is not { IsSignedIn: true })
        {
            _okno.PokazUwage("Wersję demo uruchamiamy na koncie Pridefen. Zaloguj się albo załóż konto.", true);
            WejdzWLogowanie();
            return;
        }

        BezPrzewracaniaHosta(PotwierdzIUruchomDemoAsync);
    }

    /// <summary>
    /// Nothing is issued unless the user confirms. _sesja is non-null here because WejdzWDemo
    /// checked the signed-in state.
    /// </summary>
    private async Task PotwierdzIUruchomDemoAsync()
    {
        var uruchomic = await _okno.ZapytajAsync(
            "Wersja demo",
            "Wersja demo zostanie wydana na konto " + (_sesja!.Email ?? "Pridefen") + " i zapisana na tym komputerze."
            + Environment.NewLine + Environment.NewLine
            + "Demo przysługuje raz na produkt - po jego zakończeniu potrzebna będzie licencja pełna."
            + Environment.NewLine + Environment.NewLine
            + "Uruchomić?",
            "Uruchom demo", false, null, false).ConfigureAwait(true);

        if (!uruchomic) return;

        await UruchomDemoAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// An exception while issuing the demo ends the attempt with a refusal message. The save step
    /// is outside that try, so its exceptions end up in BezPrzewracaniaHosta.
    /// </summary>
    private async Task UruchomDemoAsync()
    {
        if (_demo is null) return;

        WynikDemo wynik;
        try
        {
            wynik = await _demo.UruchomNaKoncieAsync(CancellationToken.None).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            _okno.PokazUwage(ZdaniaDemo.ZOdmowy(ex), false);
            return;
        }

        var zapis = await ZapisDemoNaStanowisku.ZapiszAsync(
            _klient, wynik.KluczLicencji, _nip, _nazwaBazy, _programInsert).ConfigureAwait(true);

        // Handles three outcomes: saved and activated, saved without taking a seat, or issued but
        // not saved. The last one is the only outcome reported as unsuccessful.
        switch (zapis.Sposob)
        {
            case SposobZapisuDemo.Aktywowane:
                _okno.PokazUwage("Demo uruchomione na " + wynik.Dni + " dni. Licencja zapisana na tym komputerze.", true);
                break;
            case SposobZapisuDemo.ZapisaneBezAktywacji:
                _okno.PokazUwage("Demo uruchomione na " + wynik.Dni + " dni i zapisane na tym komputerze. "
                    + "Nie udało się zająć stanowiska: " + zapis.Odmowa
                    + " Możesz spróbować przyciskiem „Aktywuj ten komputer”.", true);
                break;
            default:
                _okno.PokazUwage("Demo zostało wydane na Twoje konto, ale nie udało się zapisać go na tym komputerze: "
                    + zapis.Odmowa + " Wybierz licencję demo na pulpicie.", false);
                break;
        }

        // The dashboard is refreshed whatever the save outcome, so an issued demo shows up on the
        // dashboard.
        await PoZmianieLicencjiAsync().ConfigureAwait(true);
    }

    private void WejdzWZakup()
    {
        // Purchase needs the dashboard state for the list of owned programs, so it is unavailable
        // under the gate and under the employee panel.
        if (_katalog is null || _stanPulpitu is null) return;

        var stan = new StanZakupu(_katalog, _otwieracz, _stanPulpitu.PosiadaneProgramy, _zakup is not null);
        _doZwolnienia.Add(stan);

        var ekran = new EkranZakupu(stan);
        ekran.PoproszonoOPoziomy += (_, pozycja) => WejdzWPoziomy(pozycja);

        _okno.Wejdz("Dokup licencję", ekran);
        BezPrzewracaniaHosta(() => stan.Wczytaj.WykonajAsync());
    }

    private bool CzyZalogowany() => _sesja is { IsSignedIn: true };

    /// <summary>
    /// Opens the tier screen for one offer. posiadana, when given, is the licence the user already
    /// holds for that program.
    /// </summary>
    private void WejdzWPoziomy(PozycjaOferty pozycja, PozycjaLicencji? posiadana = null)
    {
        if (_katalog is null) return;

        var stan = new StanPoziomow(_katalog, pozycja, _zakup, CzyZalogowany, posiadana);
        _doZwolnienia.Add(stan);

        stan.TrzebaSieZalogowac += (_, _) => WejdzWLogowanie();
        // After a purchase, the purchase and tier screens are collapsed from the path before the
        // dashboard is refreshed.
        stan.Kupiono += (_, _) =>
        {
            _okno.PokazUwage(stan.DobraWiadomosc ?? "Licencja kupiona i dodana do konta.", true);
            _okno.ZwinSciezke(CzyEkranZakupu);
            BezPrzewracaniaHosta(PoZakupieAsync);
        };

        _okno.Wejdz(pozycja.NazwaProgramu, new EkranPoziomow(stan));
        BezPrzewracaniaHosta(() => stan.Wczytaj.WykonajAsync());
    }

    /// <summary>
    /// Returns the login state so the gate can attach a reason to it, or null when there is no
    /// session. With jakoKorzen the login replaces the root instead of being pushed.
    /// </summary>
    private StanLogowania? WejdzWLogowanie(bool jakoKorzen = false)
    {
        if (_sesja is null) return null;

        var stan = new StanLogowania(_sesja, _sesja.Email, null);
        _doZwolnienia.Add(stan);

        var ekran = new EkranLogowania(stan);
        stan.Zalogowano += (_, _) => PoZalogowaniu(stan.Email);

        // Links to registration, reset and verification are wired only when the account service
        // exists.
        if (_konto is not null)
        {
            ekran.PoproszonoOKonto += (_, _) => WejdzWRejestracje(stan.Email);
            ekran.PoproszonoOReset += (_, _) => WejdzWReset(stan.Email);
            stan.TrzebaPotwierdzicAdres += (_, przejscie) => WejdzWWeryfikacje(przejscie);
        }

        if (jakoKorzen)
        {
            _okno.WrocNaPulpit();
            _okno.Odswiez("Logowanie", ekran);
            return stan;
        }

        _okno.Wejdz("Logowanie", ekran);
        return stan;
    }

    /// <summary>
    /// Unlike the purchase and demo entries, this entry does not check the gate, so it can open
    /// over the login root.
    /// </summary>
    public bool PokazRejestracje()
    {
        if (_konto is null) return false;

        WejdzWRejestracje(_sesja?.Email);
        return true;
    }

    public bool PokazResetHasla()
    {
        if (_konto is null) return false;

        WejdzWReset(_sesja?.Email);
        return true;
    }

    public bool PokazPotwierdzenieAdresu(string email, bool wyslacKod = false)
    {
        if (_konto is null) return false;

        WejdzWWeryfikacje(new PrzejscieDoPotwierdzenia(email, wyslacKod, null));
        return true;
    }

    private void WejdzWRejestracje(string? email)
    {
        if (_konto is null) return;

        var stan = new StanRejestracji(_konto, email, _nip);
        _doZwolnienia.Add(stan);

        var ekran = new EkranRejestracji(stan, _otwieracz);
        // The success message appears only when registration succeeded, but the move to
        // verification happens on every TrzebaPotwierdzicAdres.
        stan.TrzebaPotwierdzicAdres += (_, przejscie) =>
        {
            if (stan.Udalo) _okno.PokazUwage(stan.Komunikat ?? "Konto założone.", true);
            WejdzWWeryfikacje(przejscie);
        };

        _okno.Wejdz("Nowe konto", ekran);
    }

    private void WejdzWWeryfikacje(PrzejscieDoPotwierdzenia przejscie)
    {
        if (_konto is null) return;

        var stan = new StanWeryfikacji(_konto, przejscie.Email, przejscie.WyslacKodNaWejsciu, przejscie.Komunikat);
        _doZwolnienia.Add(stan);

        stan.Potwierdzono += (_, adres) => PoPotwierdzeniuAdresu(adres);

        _okno.Wejdz("Potwierdź adres", new EkranWeryfikacji(stan));
    }

    private void WejdzWReset(string? email)
    {
        if (_konto is null) return;

        var stan = new StanResetuHasla(_konto, email);
        _doZwolnienia.Add(stan);

        // After a new password, the current screen is replaced by a login prefilled with the
        // address.
        stan.Ustawiono += (_, adres) =>
        {
            _okno.PokazUwage("Nowe hasło ustawione. Zaloguj się nim na konto " + adres + ".", true);
            WrocNaLogowanie(adres);
        };

        _okno.Wejdz("Nowe hasło", new EkranResetuHasla(stan));
    }

    private void PoPotwierdzeniuAdresu(string adres)
    {
        _okno.PokazUwage("Adres " + adres + " potwierdzony. Zaloguj się hasłem, które ustawiłeś przy zakładaniu konta.", true);
        WrocNaLogowanie(adres);
    }

    /// <summary>
    /// Under the gate, a sign-in rebuilds the whole panel in place of the login root. Otherwise the
    /// account screens are collapsed, and the panel is rebuilt only if the account turns out to be
    /// an employee account.
    /// </summary>
    private void PoZalogowaniu(string? adres)
    {
        var powitanie = string.IsNullOrWhiteSpace(adres)
            ? "Zalogowano na konto Pridefen."
            : "Zalogowano jako " + adres.Trim() + ".";

        if (_bramaLogowania)
        {
            _bramaLogowania = false;
            _okno.PokazUwage(powitanie, true);
            BezPrzewracaniaHosta(() => ZbudujPanelAsync(zastapKorzen: true));
            return;
        }

        OdswiezPasekKonta();
        _okno.ZwinSciezke(CzyEkranKonta);
        _okno.PokazUwage(powitanie, true);

        BezPrzewracaniaHosta(async () =>
        {
            var pracownik = KontoFirmy is not null
                && await KontoFirmy.CzyKontoPracownikaAsync().ConfigureAwait(true);

            if (pracownik)
            {
                await ZbudujPanelAsync(zastapKorzen: true).ConfigureAwait(true);
                return;
            }

            // A non-employee sign-in drops cached account data, so the strip reloads it for the
            // new account before licences are refreshed.
            _kontoPracownika = false;
            _mojeKonto = null;
            OdswiezKontoWOknie();
            await PoZmianieLicencjiAsync().ConfigureAwait(true);
        });
    }

    private static bool CzyEkranZakupu(FrameworkElement ekran)
        => ekran is EkranPoziomow or EkranZakupu;

    /// <summary>
    /// After a purchase, the own licence's details are pushed over the current screen when one is
    /// found. Otherwise the current screen stays, unlike in PoZmianieLicencjiAsync.
    /// </summary>
    private async Task PoZakupieAsync()
    {
        await OdswiezPulpitAsync().ConfigureAwait(true);

        if (_stanPulpitu is null) return;

        var wybor = WyborEkranuStartowego.Wybierz(Migawka(_stanPulpitu), _nazwaWlasnegoProgramu, true);
        if (wybor.Ekran == EkranStartowy.WlasnaLicencja)
            WejdzWSzczegoly(wybor.Wlasna!, wGlab: true);
    }

    private static bool CzyEkranKonta(FrameworkElement ekran)
        => ekran is EkranLogowania or EkranRejestracji or EkranWeryfikacji or EkranResetuHasla;

    /// <summary>
    /// Replaces the current screen with a fresh login prefilled with the address. Without a session
    /// or account service it simply goes back one screen.
    /// </summary>
    private void WrocNaLogowanie(string? adres)
    {
        if (_sesja is null || _konto is null)
        {
            _okno.Wroc();
            return;
        }

        var stan = new StanLogowania(_sesja, adres, null);
        _doZwolnienia.Add(stan);

        var ekran = new EkranLogowania(stan);
        stan.Zalogowano += (_, _) => PoZalogowaniu(stan.Email);
        ekran.PoproszonoOKonto += (_, _) => WejdzWRejestracje(stan.Email);
        ekran.PoproszonoOReset += (_, _) => WejdzWReset(stan.Email);
        stan.TrzebaPotwierdzicAdres += (_, przejscie) => WejdzWWeryfikacje(przejscie);

        _okno.Odswiez("Logowanie", ekran);
    }

    /// <summary>
    /// Employee accounts get a plain logout question. Other accounts are told that the licence is
    /// also taken off this computer.
    /// </summary>
    private async Task WylogujAsync()
    {
        if (_sesja is null) return;

        var potwierdzone = await _okno.ZapytajAsync(
            "Wylogowanie",
            _kontoPracownika
                ? ZdaniaWylogowania.PytanieOPotwierdzeniePracownika(_sesja.Email)
                : ZdaniaWylogowania.PytanieOPotwierdzenie(_sesja.Email),
            _kontoPracownika ? "Wyloguj" : "Wyloguj i zdejmij licencję",
            !_kontoPracownika, null, false).ConfigureAwait(true);

        if (!potwierdzone) return;

        var wynik = await WylogowanieZeStanowiska.WykonajAsync(_sesja, _klient, _rozliczenie, null)
            .ConfigureAwait(true);

        _okno.PokazUwage(ZdaniaWylogowania.Podsumowanie(wynik), ZdaniaWylogowania.PoszloWCalosci(wynik));
        // The caller is notified, and the gate is raised whatever the logout result was.
        ZglosZmianeLicencji();
        PokazBrameLogowania();
    }

    /// <summary>
    /// Signed-in changes only refresh the strip, which marshals itself to the UI thread. A sign-out
    /// raises the gate, so it is first moved onto the window's dispatcher.
    /// </summary>
    private void PoZmianieSesji(object? nadawca, SessionChangedEventArgs e)
    {
        if (_sesja is null || _sesja.IsSignedIn)
        {
            OdswiezPasekKonta();
            return;
        }

        if (!_okno.Dispatcher.CheckAccess())
        {
            _okno.Dispatcher.BeginInvoke(new Action(() => PoZmianieSesji(nadawca, e)));
            return;
        }

        PokazBrameLogowania();
    }

    /// <summary>
    /// Shows the session's sign-in state and email on the dashboard. Calls from other threads are
    /// re-posted to the dashboard's dispatcher.
    /// </summary>
    private void OdswiezPasekKonta()
    {
        if (_sesja is null || _pulpit is null) return;

        if (!_pulpit.Dispatcher.CheckAccess())
        {
            _pulpit.Dispatcher.BeginInvoke(new Action(OdswiezPasekKonta));
            return;
        }

        _pulpit.PokazKonto(_sesja.IsSignedIn, _sesja.Email);
    }

    /// <summary>
    /// Activation of this computer on the given licence. Success refreshes the dashboard and moves
    /// to the own licence or back to the dashboard.
    /// </summary>
    private void WejdzWAktywacje(PozycjaLicencji pozycja)
    {
        var stan = new StanAktywacjiUrzadzenia(_klient, pozycja, _zrodlo, _nip, _nazwaBazy, _programInsert);
        _doZwolnienia.Add(stan);

        stan.Aktywowano += (_, _) =>
        {
            _okno.PokazUwage("Ten komputer jest aktywowany na licencji " + pozycja.NazwaDoPokazania + ".", true);
            BezPrzewracaniaHosta(PoZmianieLicencjiAsync);
        };

        _okno.Wejdz("Aktywacja komputera", new EkranAktywacji(stan));
    }

    /// <summary>
    /// Common finish after licence changes. When the start-screen rule finds the program's own
    /// licence, its details are opened from the dashboard; otherwise the panel returns to the
    /// dashboard.
    /// </summary>
    private async Task PoZmianieLicencjiAsync()
    {
        await OdswiezPulpitAsync().ConfigureAwait(true);

        if (_stanPulpitu is null) return;

        var wybor = WyborEkranuStartowego.Wybierz(Migawka(_stanPulpitu), _nazwaWlasnegoProgramu, true);
        if (wybor.Ekran == EkranStartowy.WlasnaLicencja)
        {
            _okno.WejdzZPulpitu(wybor.Wlasna!.NazwaDoPokazania, ZbudujSzczegoly(wybor.Wlasna));
            return;
        }

        _okno.WrocNaPulpit();
    }

    /// <summary>
    /// Builds a details screen and remembers its licence for PokazAktywacjeUrzadzenia. Its state
    /// goes into the disposal list.
    /// </summary>
    private EkranSzczegolow ZbudujSzczegoly(PozycjaLicencji pozycja)
    {
        var stan = new StanSzczegolow(pozycja, _zrodlo, null, _platnosc, ZakupPakietu, ZakupFunkcji)
        {
            KontoPracownika = _kontoPracownika,
        };
        _doZwolnienia.Add(stan);
        _pokazywanaLicencja = pozycja;

        var ekran = new EkranSzczegolow(stan, _otwieracz)
        {
            MoznaKupowac = _katalog is not null && _zakup is not null,
        };

        ekran.PoproszonoOAktywacje += (_, _) => WejdzWAktywacje(stan.Pozycja);
        ekran.PoproszonoOZakupWlasnegoProgramu += (_, _) =>
            BezPrzewracaniaHosta(() => WejdzWPoziomyProgramuAsync(stan.Pozycja));

        if (_demo is not null)
        {
            ekran.PoproszonoODemo += (_, _) => WejdzWDemo();
            OdkryjWejscieDemo(ekran.PokazWejscieDemo);
        }

        // A refresh inside details also refreshes the dashboard and notifies the caller.
        stan.Odswiezono += (_, _) => BezPrzewracaniaHosta(OdswiezPulpitAsync);

        DolozSekcjeKont(ekran, pozycja, stan);
        return ekran;
    }

    /// <summary>
    /// Looks up the program's offer by comparing the offer's Symbol with the licence's program
    /// name, ignoring case. For example, Symbol "ABC" matches program name "abc".
    /// </summary>
    private async Task WejdzWPoziomyProgramuAsync(PozycjaLicencji pozycja)
    {
        if (_katalog is null) return;

        PozycjaOferty? wOfercie = null;
        try
        {
            var oferta = await _katalog.PobierzAsync(CancellationToken.None).ConfigureAwait(true);
            wOfercie = oferta.FirstOrDefault(o =>
                !string.IsNullOrWhiteSpace(o.Symbol)
                && string.Equals(o.Symbol, pozycja.NazwaProgramu, StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception) { }

        // Only an offer that has tiers opens the tier screen. A missing offer, a failed catalogue
        // download, or an offer without tiers falls back to the general purchase screen.
        if (wOfercie is { MaPoziomy: true })
        {
            WejdzWPoziomy(wOfercie, pozycja);
            return;
        }

        WejdzWZakup();
    }

    private async Task OdswiezPulpitAsync()
    {
        // Nothing happens without a dashboard state, so under the employee panel the caller is not
        // notified from here.
        if (_stanPulpitu is null) return;

        await _stanPulpitu.Odswiez.WykonajAsync().ConfigureAwait(true);
        ZglosZmianeLicencji();
    }

    private void ZglosZmianeLicencji()
    {
        // The delegate is read into a local once, and the call is started without waiting for it.
        var poZmianie = _poZmianieLicencji;
        if (poZmianie is null) return;

        BezPrzewracaniaHosta(() => poZmianie(CancellationToken.None));
    }
}
