/*
 * Runs navigation for a WPF license panel window. Each screen gets its own state object, and that
 * object's events are wired to methods that push, replace or collapse screens in OknoPanelu. Every
 * state object is added to a disposal list that Dispose releases. OtworzAsync is the entry point:
 * it restores the session, subscribes to its changes, and then shows either the login gate or the
 * dashboard built by ZbudujPanelAsync. Most flows that change a license refresh the shared
 * StanPulpitu afterwards, and then let WyborEkranuStartowego decide whether to jump straight into
 * the details of the program's own license. Background work goes through BezPrzewracaniaHosta,
 * which swallows its exceptions.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.Logging;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Presentation.Podstawy;
using ZensaLor.Ui.Wpf.Ekrany;
using ZensaLor.Ui.Wpf.Motyw;

namespace ZensaLor.Ui.Wpf
{
    /// <summary>
    /// Must be used on the window's UI thread. Awaits use ConfigureAwait(true), so continuations
    /// touch screens and fields on the captured context. Only PoZmianieSesji and OdswiezPasekKonta
    /// marshal to the UI thread themselves.
    /// </summary>
    public sealed class Nawigator : IDisposable
    {
        private readonly OknoPanelu _okno;
        private readonly ILicenseClient _klient;
        private readonly IZrodloLicencji _zrodlo;
        private readonly string? _nazwaWlasnegoProgramu;
        private readonly string? _nip;
        private readonly string? _nazwaBazy;
        private readonly string? _programInsert;
        /// <summary>
        /// Created here rather than injected, and shared by the purchase, registration and details
        /// screens.
        /// </summary>
        private readonly IOtwieraczAdresu _otwieracz = new OtwieraczPrzegladarki();
        private readonly IObslugaPlatnosci? _platnosc;
        private readonly ILicenseSession? _sesja;
        private readonly IKatalogOfert? _katalog;
        private readonly IZakupLicencji? _zakup;
        private readonly IKontoApi? _konto;
        private readonly IRejestracjaDemo? _demo;
        private readonly ILicencjeKonta? _licencjeKonta;
        private readonly IRozliczenieFunkcji? _rozliczenie;
        private readonly WariantMotywu? _wariant;
        /// <summary>
        /// Holds every state object created for a screen until Dispose. Only the dashboard state is
        /// removed and disposed earlier, by ZwolnijPulpit.
        /// </summary>
        private readonly List<IDisposable> _doZwolnienia = new();
        /// <summary>
        /// Its Obserwuj result decides whether the "go to program" prompt is shown after a
        /// dashboard load. PokazBrameLogowania feeds it an inactive value so that state is reset
        /// while logged out.
        /// </summary>
        private readonly CzuwanieNadLicencjaProgramu _czuwanie = new();
        /// <summary>
        /// Optional host callback. ZglosZmianeLicencji runs it in the background whenever licenses
        /// may have changed.
        /// </summary>
        private readonly Func<CancellationToken, Task>? _poZmianieLicencji;
        /// <summary>
        /// Null while no dashboard exists, for example behind the login gate. Methods that refresh
        /// or buy return early in that case.
        /// </summary>
        private StanPulpitu? _stanPulpitu;
        private EkranPulpitu? _pulpit;
        /// <summary>
        /// The license whose details screen was built most recently. PokazAktywacjeUrzadzenia uses
        /// it as the activation target.
        /// </summary>
        private PozycjaLicencji? _pokazywanaLicencja;
        /// <summary>
        /// True while only the login flow is reachable. The public Pokaz methods for activation,
        /// purchase and demo return false then.
        /// </summary>
        private bool _bramaLogowania;
        /// <summary>
        /// Cached demo availability. A NieSprawdzono result is never stored, so a later screen asks
        /// the service again.
        /// </summary>
        private DostepnoscDemo? _demoDostepne;

        /// <summary>
        /// Only okno, klient and zrodlo are required. Every other dependency is optional, and a
        /// null one disables the flows that need it: no session means no login or logout, no
        /// catalog means no purchase.
        /// </summary>
        public Nawigator(OknoPanelu okno, ILicenseClient klient, IZrodloLicencji zrodlo,
            string? nazwaWlasnegoProgramu = null, string? nip = null, string? nazwaBazy = null,
            string? programInsert = null, IOperacjeStanowiska? stanowisko = null,
            IObslugaPlatnosci? platnosc = null, ILicenseSession? sesja = null,
            IKatalogOfert? katalog = null, IZakupLicencji? zakup = null, IKontoApi? konto = null,
            IRejestracjaDemo? demo = null, IRozliczenieFunkcji? rozliczenie = null,
            WariantMotywu? wariant = null, ILicencjeKonta? licencjeKonta = null,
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
        }

        /// <summary>
        /// Read each time a details screen is built, so changing it affects only screens created
        /// afterwards.
        /// </summary>
        public IObslugaZakupuPakietu? ZakupPakietu { get; set; }

        /// <summary>
        /// Consumed once. ZbudujPanelAsync passes it to the first details screen it opens and then
        /// clears it, so later rebuilds do not reopen the same function.
        /// </summary>
        public string? KodFunkcjiNaStart { get; set; }

        public async Task OtworzAsync()
        {
            // Restore failures are swallowed so the panel still opens. In that case the session is
            // judged by whatever IsSignedIn reports afterwards.
            if (_sesja is not null)
            {
                try
                {
                    await _sesja.RestoreAsync().ConfigureAwait(true);
                }
                catch (Exception)
                {
                }

                // Subscribed after the restore attempt. Dispose removes this handler.
                _sesja.SessionChanged += PoZmianieSesji;
            }

            // Receives whether a session service exists and whether it is signed in. When it
            // reports closed, the dashboard is never built and the login screen becomes the root.
            if (BramaLogowania.Zamknieta(_sesja != null, _sesja is { IsSignedIn: true }))
            {
                PokazBrameLogowania();
                return;
            }

            await ZbudujPanelAsync(false).ConfigureAwait(true);
        }

        /// <summary>
        /// With zastapKorzen true the dashboard replaces the current root screen (used when leaving
        /// the login gate). With false it is pushed as a new screen. Any previous dashboard state
        /// is disposed first.
        /// </summary>
        private async Task ZbudujPanelAsync(bool zastapKorzen)
        {
            ZwolnijPulpit();

            StanPulpitu stan = new(_zrodlo, _katalog);
            _stanPulpitu = stan;
            _doZwolnienia.Add(stan);
            // The handler captures this particular state, so PoWczytaniuPulpitu can ignore loads
            // from a dashboard that has since been replaced.
            stan.Wczytano += (_, _) => PoWczytaniuPulpitu(stan);

            EkranPulpitu pulpit = new(
                stan,
                new Polecenie((parametr, _) =>
                {
                    if (parametr is PozycjaLicencji wybrana)
                    {
                        stan.Wybierz(wybrana);
                    }

                    return Task.CompletedTask;
                }),
                new Polecenie((parametr, _) =>
                {
                    // Opens a license. Demo positions skip their own details and go to the
                    // program's purchase tiers. The command can execute only when a payment
                    // handler or an offer catalog exists.
                    if (parametr is PozycjaLicencji pozycja)
                    {
                        if (pozycja.JestDemo)
                        {
                            BezPrzewracaniaHosta(() => WejdzWPoziomyProgramuAsync(pozycja));
                            return Task.CompletedTask;
                        }

                        WejdzWSzczegoly(pozycja, wGlab: true);
                    }

                    return Task.CompletedTask;
                }, () => _platnosc != null || _katalog != null));
            // Selection raised by the state itself opens details the same way as the open command.
            stan.WybranoLicencje += (_, pozycja) => WejdzWSzczegoly(pozycja, wGlab: true);
            if (_demo is not null)
            {
                pulpit.PoproszonoODemo += (_, _) => WejdzWDemo();
                OdkryjWejscieDemo(pulpit.PokazWejscieDemo);
            }

            pulpit.PoproszonoOLogowanie += (_, _) => WejdzWLogowanie();
            pulpit.PoproszonoOZakup += (_, _) => WejdzWZakup();
            pulpit.PoproszonoOWylogowanie += (_, _) => BezPrzewracaniaHosta(WylogujAsync);
            _pulpit = pulpit;

            if (zastapKorzen)
            {
                _okno.Odswiez("Twoje licencje", pulpit);
            }
            else
            {
                _okno.Wejdz("Twoje licencje", pulpit);
            }
            // Called only after _pulpit is set, because OdswiezPasekKonta does nothing without a
            // dashboard.
            OdswiezPasekKonta();

            // The first choice is made from the local licenses. Licenses are pulled from the
            // account only when that choice is not already the program's own details. After a
            // successful pull the list is reloaded and the choice is made again. The signed-in
            // flag counts a missing session as signed in.
            await stan.WczytajPoczatkowoAsync().ConfigureAwait(true);
            WyborStartu wybor = WyborEkranuStartowego.Wybierz(
                Migawka(stan), _nazwaWlasnegoProgramu, _sesja == null || _sesja.IsSignedIn);
            if (wybor.Ekran != EkranStartowy.Szczegoly
                && await WciagnijLicencjeKontaAsync().ConfigureAwait(true))
            {
                await stan.WczytajPoczatkowoAsync().ConfigureAwait(true);
                ZglosZmianeLicencji();
                wybor = WyborEkranuStartowego.Wybierz(
                    Migawka(stan), _nazwaWlasnegoProgramu, _sesja == null || _sesja.IsSignedIn);
            }

            // Any other choice leaves the dashboard as the visible screen.
            switch (wybor.Ekran)
            {
                case EkranStartowy.Szczegoly:
                    string? doPokazania = KodFunkcjiNaStart;
                    KodFunkcjiNaStart = null;
                    WejdzWSzczegoly(wybor.Wlasna!, wGlab: true, kodFunkcji: doPokazania);
                    break;
                case EkranStartowy.Logowanie:
                    PokazBrameLogowania();
                    break;
            }
        }

        /// <summary>
        /// Idempotent while the gate is already shown. It drops the dashboard entirely and puts the
        /// login screen at the root, so navigation cannot return to stale licenses.
        /// </summary>
        private void PokazBrameLogowania()
        {
            if (_bramaLogowania)
            {
                return;
            }

            _bramaLogowania = true;
            _czuwanie.Obserwuj(czynna: false);
            ZwolnijPulpit();
            WejdzWLogowanie(jakoKorzen: true);
        }

        private void PoWczytaniuPulpitu(StanPulpitu stan)
        {
            // Stale states are ignored: a disposed dashboard's late load must not trigger the
            // prompt.
            if (!ReferenceEquals(stan, _stanPulpitu))
            {
                return;
            }

            // The prompt appears only when the watcher's Obserwuj returns true for the current
            // activity of the loaded licenses.
            if (!_czuwanie.Obserwuj(CzuwanieNadLicencjaProgramu.CzyCzynna(stan.Licencje)))
            {
                return;
            }

            BezPrzewracaniaHosta(ZapytajOPrzejscieDoProgramuAsync);
        }

        private async Task ZapytajOPrzejscieDoProgramuAsync()
        {
            bool przejdz = await _okno.ZapytajAsync(
                "Licencja aktywna",
                "Licencja jest aktywna. Czy zamknąć okno licencji i przejść do programu?",
                "Przejdź do programu",
                false,
                "Zostań w oknie licencji",
                true).ConfigureAwait(true);
            if (przejdz)
            {
                // Closing the window is the only effect of accepting. Declining leaves all screens
                // as they are.
                _okno.Close();
            }
        }

        private void ZwolnijPulpit()
        {
            if (_stanPulpitu is null)
            {
                return;
            }

            // Removed from the list before disposal so Dispose does not dispose it a second time.
            // The related screen references are cleared with it.
            _doZwolnienia.Remove(_stanPulpitu);
            _stanPulpitu.Dispose();
            _stanPulpitu = null;
            _pulpit = null;
            _pokazywanaLicencja = null;
        }

        /// <summary>
        /// The public Pokaz methods return false when the flow is unavailable, so the caller knows
        /// nothing was shown.
        /// </summary>
        public bool PokazAktywacjeUrzadzenia()
        {
            if (_bramaLogowania || _pokazywanaLicencja is null)
            {
                return false;
            }

            WejdzWAktywacje(_pokazywanaLicencja);
            return true;
        }

        public bool PokazLogowanie()
        {
            if (_sesja is null)
            {
                return false;
            }

            WejdzWLogowanie();
            return true;
        }

        public bool PokazZakup()
        {
            if (_bramaLogowania || _katalog is null)
            {
                return false;
            }

            WejdzWZakup();
            return true;
        }

        /// <summary>
        /// Disposes every state still tracked, including those of screens already left, and then
        /// empties the list so a second call does nothing more.
        /// </summary>
        public void Dispose()
        {
            if (_sesja is not null)
            {
                _sesja.SessionChanged -= PoZmianieSesji;
            }

            foreach (IDisposable element in _doZwolnienia)
            {
                element.Dispose();
            }

            _doZwolnienia.Clear();
        }

        /// <summary>
        /// Starts the work without awaiting it. Every exception is swallowed, including one thrown
        /// synchronously by praca, because that call sits inside the try. Continuations stay on the
        /// captured context.
        /// </summary>
        internal static void BezPrzewracaniaHosta(Func<Task> praca)
        {
            _ = Przygotowane();

            async Task Przygotowane()
            {
                try
                {
                    await praca().ConfigureAwait(true);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Copies the current list into a new array, so a later reload of the state cannot change
        /// what callers iterate or pass on.
        /// </summary>
        private static IReadOnlyList<PozycjaLicencji> Migawka(StanPulpitu stan)
        {
            PozycjaLicencji[] migawka = new PozycjaLicencji[stan.Licencje.Count];
            stan.Licencje.CopyTo(migawka, 0);
            return migawka;
        }

        /// <summary>
        /// wGlab pushes the details screen onto the path. Otherwise it replaces the current screen
        /// under the license's display name.
        /// </summary>
        private void WejdzWSzczegoly(PozycjaLicencji pozycja, bool wGlab, string? kodFunkcji = null)
        {
            EkranSzczegolow szczegoly = ZbudujSzczegoly(pozycja);
            if (kodFunkcji is not null)
            {
                szczegoly.PokazFunkcje(kodFunkcji);
            }
            if (wGlab)
            {
                _okno.Wejdz(pozycja.NazwaDoPokazania, szczegoly);
            }
            else
            {
                _okno.Odswiez(pozycja.NazwaDoPokazania, szczegoly);
            }
        }

        public bool PokazDemo()
        {
            if (_bramaLogowania || _demo is null)
            {
                return false;
            }

            WejdzWDemo();
            return true;
        }

        /// <summary>
        /// Returns true only when a signed-in session and an account-licenses service exist and a
        /// license for this program was actually pulled. Any failure yields false. The temporary
        /// state is always disposed in finally, through its explicit IDisposable implementation.
        /// </summary>
        private async Task<bool> WciagnijLicencjeKontaAsync()
        {
            if (_licencjeKonta is null || _sesja is not { IsSignedIn: true })
            {
                return false;
            }

            StanLicencjiKonta stan = new(_licencjeKonta, _nazwaWlasnegoProgramu);
            try
            {
                LicencjaKonta? wlasna = await stan.WciagnijWlasnaAsync().ConfigureAwait(true);
                if (wlasna is null)
                {
                    return false;
                }

                _okno.PokazUwage($"Licencja {wlasna.NazwaProduktu} została pobrana z Twojego konta.",
                    czyDobra: true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                ((IDisposable)stan).Dispose();
            }
        }

        /// <summary>
        /// After the refresh it opens the license whose key matches, ignoring case, directly from
        /// the dashboard. A blank key or no match falls back to the general post-change flow.
        /// </summary>
        private async Task PoWciagnieciuLicencjiAsync(string klucz)
        {
            await OdswiezPulpitAsync().ConfigureAwait(true);
            if (_stanPulpitu is not null && !string.IsNullOrWhiteSpace(klucz))
            {
                foreach (PozycjaLicencji pozycja in Migawka(_stanPulpitu))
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
        /// Reports availability through the callback. With no demo service it reports unavailable
        /// immediately, and a cached value is used without a call. Otherwise the service is asked
        /// in the background and the callback runs on the UI context once the answer arrives.
        /// </summary>
        private void OdkryjWejscieDemo(Action<DostepnoscDemo> pokaz)
        {
            if (_demo is null)
            {
                pokaz(DostepnoscDemo.Niedostepna);
                return;
            }

            if (_demoDostepne is { } znana)
            {
                pokaz(znana);
                return;
            }

            // Copied to a local so the background lambda uses this instance.
            IRejestracjaDemo demo = _demo;
            BezPrzewracaniaHosta(async () =>
            {
                DostepnoscDemo odczyt = await demo.CzyDostepneAsync(CancellationToken.None)
                    .ConfigureAwait(true);
                if (odczyt != DostepnoscDemo.NieSprawdzono)
                {
                    _demoDostepne = odczyt;
                }

                pokaz(odczyt);
            });
        }

        private void WejdzWDemo()
        {
            if (_demo is null)
            {
                return;
            }

            // Demo is issued to an account, so a session that is missing or signed out is sent to
            // login with an explanatory notice instead.
            if (_sesja is not { IsSignedIn: true })
            {
                _okno.PokazUwage("Wersję demo uruchamiamy na koncie Pridefen. Zaloguj się albo załóż konto.", czyDobra: true);
                WejdzWLogowanie();
                return;
            }

            BezPrzewracaniaHosta(PotwierdzIUruchomDemoAsync);
        }

        private async Task PotwierdzIUruchomDemoAsync()
        {
            // The null-forgiving access relies on WejdzWDemo having already checked that the
            // session is signed in.
            string pytanie = "Wersja demo zostanie wydana na konto " + (_sesja!.Email ?? "Pridefen")
                + " i zapisana na tym komputerze."
                + Environment.NewLine + Environment.NewLine
                + "Demo przysługuje raz na produkt - po jego zakończeniu potrzebna będzie licencja pełna."
                + Environment.NewLine + Environment.NewLine
                + "Uruchomić?";
            bool uruchom = await _okno.ZapytajAsync(
                    "Wersja demo",
                    pytanie,
                    "Uruchom demo",
                    false)
                .ConfigureAwait(true);
            if (!uruchom)
            {
                return;
            }

            await UruchomDemoAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Issuing the demo and saving it locally are separate steps. A failure to issue shows the
        /// refusal and stops. Any save outcome still ends in PoZmianieLicencjiAsync, because the
        /// license already exists on the account.
        /// </summary>
        private async Task UruchomDemoAsync()
        {
            if (_demo is null)
            {
                return;
            }

            WynikDemo wynik;
            try
            {
                wynik = await _demo.UruchomNaKoncieAsync(CancellationToken.None).ConfigureAwait(true);
            }
            catch (Exception blad)
            {
                _okno.PokazUwage(ZdaniaDemo.ZOdmowy(blad), czyDobra: false);
                return;
            }

            WynikZapisuDemo zapis = await ZapisDemoNaStanowisku.ZapiszAsync(
                _klient, wynik.KluczLicencji, _nip, _nazwaBazy, _programInsert).ConfigureAwait(true);
            // Zapisano means saved and seat taken. BrakStanowiska means saved but no seat, and
            // points the user to activation. Any other outcome means not saved on this computer at
            // all.
            switch (zapis.Sposob)
            {
                case SposobZapisuDemo.Zapisano:
                    _okno.PokazUwage($"Demo uruchomione na {wynik.Dni} dni. Licencja zapisana na tym komputerze.",
                        czyDobra: true);
                    break;
                case SposobZapisuDemo.BrakStanowiska:
                    _okno.PokazUwage($"Demo uruchomione na {wynik.Dni} dni i zapisane na tym komputerze. "
                        + $"Nie udało się zająć stanowiska: {zapis.Odmowa} "
                        + "Możesz spróbować przyciskiem „Aktywuj ten komputer”.", czyDobra: true);
                    break;
                default:
                    _okno.PokazUwage("Demo zostało wydane na Twoje konto, ale nie udało się zapisać go na tym komputerze: "
                        + zapis.Odmowa + " Wybierz licencję demo na pulpicie.", czyDobra: false);
                    break;
            }

            await PoZmianieLicencjiAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Needs the dashboard state because the purchase screen receives the programs already
        /// owned. The offer list loads in the background after the screen is shown.
        /// </summary>
        private void WejdzWZakup()
        {
            if (_katalog is null || _stanPulpitu is null)
            {
                return;
            }

            StanZakupu stan = new(_katalog, _otwieracz, _stanPulpitu.PosiadaneProgramy);
            _doZwolnienia.Add(stan);
            EkranZakupu ekran = new(stan);
            ekran.PoproszonoOPoziomy += (_, pozycja) => WejdzWPoziomy(pozycja);
            _okno.Wejdz("Dokup licencję", ekran);

            BezPrzewracaniaHosta(() => stan.Wczytaj.WykonajAsync(null));
        }

        private void WejdzWPoziomy(PozycjaOferty pozycja, PozycjaLicencji? posiadana = null)
        {
            if (_katalog is null)
            {
                return;
            }

            // The demo predicate is evaluated lazily. It is true while a demo service exists and
            // availability is not known to be Niedostepna, so an unknown (null) value counts as
            // available.
            StanPoziomow stan = new(
                _katalog,
                pozycja,
                _zakup,
                () => _demo is not null && _demoDostepne != DostepnoscDemo.Niedostepna,
                posiadana);
            _doZwolnienia.Add(stan);
            stan.TrzebaSieZalogowac += (_, _) => WejdzWLogowanie();
            // After a purchase the notice is shown, all purchase screens are collapsed from the
            // path, and the license list is refreshed in the background.
            stan.Kupiono += (_, _) =>
            {
                _okno.PokazUwage(stan.DobraWiadomosc ?? "Licencja kupiona i dodana do konta.", czyDobra: true);
                _okno.ZwinSciezke(CzyEkranZakupu);
                BezPrzewracaniaHosta(PoZakupieAsync);
            };

            _okno.Wejdz(pozycja.NazwaProgramu, new EkranPoziomow(stan));
            BezPrzewracaniaHosta(() => stan.Wczytaj.WykonajAsync(null));
        }

        /// <summary>
        /// Without a session service nothing happens. The registration, reset and verification
        /// links are wired only when an account API exists. jakoKorzen first returns to the root
        /// and then replaces it, so the login screen becomes the sole screen.
        /// </summary>
        private void WejdzWLogowanie(bool jakoKorzen = false)
        {
            if (_sesja is null)
            {
                return;
            }

            StanLogowania stan = new(_sesja, _sesja.Email);
            _doZwolnienia.Add(stan);

            EkranLogowania ekran = new(stan);
            stan.Zalogowano += (_, _) => PoZalogowaniu(stan.Email);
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
            }
            else
            {
                _okno.Wejdz("Logowanie", ekran);
            }
        }

        public bool PokazRejestracje()
        {
            if (_konto is null)
            {
                return false;
            }

            WejdzWRejestracje(_sesja?.Email);
            return true;
        }

        public bool PokazResetHasla()
        {
            if (_konto is null)
            {
                return false;
            }

            WejdzWReset(_sesja?.Email);
            return true;
        }

        /// <summary>
        /// wyslacKod is passed through so the verification state can send a code on entry.
        /// </summary>
        public bool PokazPotwierdzenieAdresu(string email, bool wyslacKod = false)
        {
            if (_konto is null)
            {
                return false;
            }

            WejdzWWeryfikacje(new PrzejscieDoPotwierdzenia(email, wyslacKod));
            return true;
        }

        private void WejdzWRejestracje(string? email)
        {
            if (_konto is null)
            {
                return;
            }

            StanRejestracji stan = new(_konto, email, _nip);
            _doZwolnienia.Add(stan);
            EkranRejestracji ekran = new(stan, _otwieracz);
            // The success notice is shown only when registration succeeded. Verification opens
            // either way.
            stan.TrzebaPotwierdzicAdres += (_, przejscie) =>
            {
                if (stan.Udalo)
                {
                    _okno.PokazUwage(stan.Komunikat ?? "Konto założone.", czyDobra: true);
                }

                WejdzWWeryfikacje(przejscie);
            };
            _okno.Wejdz("Nowe konto", ekran);
        }

        private void WejdzWWeryfikacje(PrzejscieDoPotwierdzenia przejscie)
        {
            if (_konto is null)
            {
                return;
            }

            StanWeryfikacji stan = new(
                _konto,
                przejscie.Email,
                przejscie.WyslacKodNaWejsciu,
                przejscie.Komunikat);
            _doZwolnienia.Add(stan);
            stan.Potwierdzono += (_, adres) => PoPotwierdzeniuAdresu(adres);
            _okno.Wejdz("Potwierdź adres", new EkranWeryfikacji(stan));
        }

        private void WejdzWReset(string? email)
        {
            if (_konto is null)
            {
                return;
            }

            StanResetuHasla stan = new(_konto, email);
            _doZwolnienia.Add(stan);
            // After a new password is set, the current screen is replaced by a login screen
            // prefilled with that address.
            stan.Ustawiono += (_, adres) =>
            {
                _okno.PokazUwage("Nowe hasło ustawione. Zaloguj się nim na konto " + adres + ".", czyDobra: true);
                WrocNaLogowanie(adres);
            };
            _okno.Wejdz("Nowe hasło", new EkranResetuHasla(stan));
        }

        private void PoPotwierdzeniuAdresu(string adres)
        {
            _okno.PokazUwage("Adres " + adres + " potwierdzony. Zaloguj się hasłem, które ustawiłeś przy zakładaniu konta.",
                czyDobra: true);
            WrocNaLogowanie(adres);
        }

        /// <summary>
        /// In gate mode, a login ends the gate and rebuilds the dashboard as the new root.
        /// Otherwise account screens are collapsed from the path and licenses are refreshed,
        /// because logging in can change which licenses are visible.
        /// </summary>
        private void PoZalogowaniu(string? adres)
        {
            if (_bramaLogowania)
            {
                _bramaLogowania = false;

                _okno.PokazUwage(
                    string.IsNullOrWhiteSpace(adres)
                        ? "Zalogowano na konto Pridefen."
                        : "Zalogowano jako " + adres!.Trim() + ".",
                    czyDobra: true);
                BezPrzewracaniaHosta(() => ZbudujPanelAsync(true));
                return;
            }

            OdswiezPasekKonta();

            _okno.ZwinSciezke(CzyEkranKonta);
            _okno.PokazUwage(
                string.IsNullOrWhiteSpace(adres)
                    ? "Zalogowano na konto Pridefen."
                    : "Zalogowano jako " + adres!.Trim() + ".",
                czyDobra: true);
            BezPrzewracaniaHosta(PoZmianieLicencjiAsync);
        }

        private static bool CzyEkranZakupu(FrameworkElement ekran)
        {
            // Predicate for ZwinSciezke: matches the offer list and tier screens.
            return ekran is EkranPoziomow or EkranZakupu;
        }

        /// <summary>
        /// Passes true as the signed-in flag, since a purchase implies a signed-in account. It
        /// enters the own license's details only when that is the choice; otherwise the current
        /// screen stays.
        /// </summary>
        private async Task PoZakupieAsync()
        {
            await OdswiezPulpitAsync().ConfigureAwait(true);
            if (_stanPulpitu is null)
            {
                return;
            }

            WyborStartu wybor = WyborEkranuStartowego.Wybierz(
                Migawka(_stanPulpitu), _nazwaWlasnegoProgramu, true);
            if (wybor.Ekran == EkranStartowy.Szczegoly)
            {
                WejdzWSzczegoly(wybor.Wlasna!, wGlab: true);
            }
        }

        /// <summary>
        /// Predicate for ZwinSciezke: matches all four account-related screens.
        /// </summary>
        private static bool CzyEkranKonta(FrameworkElement ekran)
        {
            return ekran is EkranLogowania or EkranRejestracji or EkranWeryfikacji or EkranResetuHasla;
        }

        /// <summary>
        /// Without a session or account API it just goes back one screen. Otherwise it replaces the
        /// current screen with a fresh login prefilled with the address. Because _konto is known to
        /// exist here, the account links are wired unconditionally.
        /// </summary>
        private void WrocNaLogowanie(string? adres)
        {
            if (_sesja is null || _konto is null)
            {
                _okno.Wroc();
                return;
            }

            StanLogowania stan = new(_sesja, adres);
            _doZwolnienia.Add(stan);
            EkranLogowania ekran = new(stan);
            stan.Zalogowano += (_, _) => PoZalogowaniu(stan.Email);
            ekran.PoproszonoOKonto += (_, _) => WejdzWRejestracje(stan.Email);
            ekran.PoproszonoOReset += (_, _) => WejdzWReset(stan.Email);
            stan.TrzebaPotwierdzicAdres += (_, przejscie) => WejdzWWeryfikacje(przejscie);
            _okno.Odswiez("Logowanie", ekran);
        }

        /// <summary>
        /// Asks for confirmation first. Declining leaves everything unchanged. The summary notice
        /// is marked positive only when the logout went through in full, and the login gate is
        /// shown whatever the outcome.
        /// </summary>
        private async Task WylogujAsync()
        {
            if (_sesja is null)
            {
                return;
            }

            bool potwierdzone = await _okno.ZapytajAsync(
                    "Wylogowanie",
                    ZdaniaWylogowania.PytanieOPotwierdzenie(_sesja.Email),
                    "Wyloguj i zdejmij licencję",
                    true)
                .ConfigureAwait(true);
            if (!potwierdzone)
            {
                return;
            }

            WynikWylogowania wynik = await WylogowanieZeStanowiska.WykonajAsync(_sesja, _klient, _rozliczenie)
                .ConfigureAwait(true);

            _okno.PokazUwage(ZdaniaWylogowania.Podsumowanie(wynik), czyDobra: ZdaniaWylogowania.PoszloWCalosci(wynik));
            ZglosZmianeLicencji();
            PokazBrameLogowania();
        }

        private void PoZmianieSesji(object? nadawca, SessionChangedEventArgs e)
        {
            // Sign-ins, and a missing session, only refresh the account bar. Only a sign-out
            // forces the gate.
            if (_sesja is null || _sesja.IsSignedIn)
            {
                OdswiezPasekKonta();
                return;
            }

            // The event may be raised off the UI thread, so the call is re-queued on the window's
            // dispatcher before screens are changed.
            if (!_okno.Dispatcher.CheckAccess())
            {
                _okno.Dispatcher.BeginInvoke(new Action(() => PoZmianieSesji(nadawca, e)));
                return;
            }

            PokazBrameLogowania();
        }

        private void OdswiezPasekKonta()
        {
            if (_sesja is null || _pulpit is null)
            {
                return;
            }

            // Re-queues itself on the dashboard's dispatcher when called from another thread, so
            // the account bar is always updated on its own thread.
            if (!_pulpit.Dispatcher.CheckAccess())
            {
                _pulpit.Dispatcher.BeginInvoke(new Action(OdswiezPasekKonta));
                return;
            }

            _pulpit.PokazKonto(_sesja.IsSignedIn, _sesja.Email);
        }

        private void WejdzWAktywacje(PozycjaLicencji pozycja)
        {
            StanAktywacjiUrzadzenia stan = new(_klient, pozycja, _zrodlo, _nip, _nazwaBazy, _programInsert);
            _doZwolnienia.Add(stan);
            // After activation the notice names the license, and the license list is refreshed so
            // the screens reflect the new state.
            stan.Aktywowano += (_, _) =>
            {
                _okno.PokazUwage("Ten komputer jest aktywowany na licencji " + pozycja.NazwaDoPokazania + ".",
                    czyDobra: true);
                BezPrzewracaniaHosta(PoZmianieLicencjiAsync);
            };
            _okno.Wejdz("Aktywacja komputera", new EkranAktywacji(stan));
        }

        /// <summary>
        /// Refreshes the dashboard and then either opens the program's own license details from the
        /// dashboard or returns to the dashboard. This keeps the path consistent after any license
        /// change.
        /// </summary>
        private async Task PoZmianieLicencjiAsync()
        {
            await OdswiezPulpitAsync().ConfigureAwait(true);
            if (_stanPulpitu is null)
            {
                return;
            }

            WyborStartu wybor = WyborEkranuStartowego.Wybierz(Migawka(_stanPulpitu), _nazwaWlasnegoProgramu, true);
            if (wybor.Ekran == EkranStartowy.Szczegoly)
            {
                _okno.WejdzZPulpitu(wybor.Wlasna!.NazwaDoPokazania, ZbudujSzczegoly(wybor.Wlasna));
            }
            else
            {
                _okno.WrocNaPulpit();
            }
        }

        /// <summary>
        /// Also records the license as the current activation target. Buying is offered only when
        /// both the catalog and the purchase service exist. The state's Odswiezono event refreshes
        /// the dashboard in the background.
        /// </summary>
        private EkranSzczegolow ZbudujSzczegoly(PozycjaLicencji pozycja)
        {
            StanSzczegolow stan = new(pozycja, _zrodlo, stanowisko: null, _platnosc, ZakupPakietu);
            _doZwolnienia.Add(stan);
            _pokazywanaLicencja = pozycja;
            EkranSzczegolow szczegoly = new(stan, _otwieracz);
            szczegoly.MoznaKupowac = _katalog is not null && _zakup is not null;
            szczegoly.PoproszonoOAktywacje += (_, _) => WejdzWAktywacje(stan.Pozycja);
            szczegoly.PoproszonoOZakupWlasnegoProgramu += (_, _) =>
                BezPrzewracaniaHosta(() => WejdzWPoziomyProgramuAsync(stan.Pozycja));
            if (_demo is not null)
            {
                szczegoly.PoproszonoODemo += (_, _) => WejdzWDemo();
                OdkryjWejscieDemo(szczegoly.PokazWejscieDemo);
            }
            stan.Odswiezono += (_, _) => BezPrzewracaniaHosta(OdswiezPulpitAsync);
            return szczegoly;
        }

        /// <summary>
        /// Looks for an offer whose Symbol equals the license's program name, ignoring case; "ABC"
        /// matches "abc", and a blank Symbol never matches. A catalog error is ignored. Without a
        /// matching offer that has tiers, it falls back to the general purchase screen.
        /// </summary>
        private async Task WejdzWPoziomyProgramuAsync(PozycjaLicencji pozycja)
        {
            if (_katalog is null)
            {
                return;
            }

            PozycjaOferty? wOfercie = null;
            try
            {
                IReadOnlyList<PozycjaOferty> oferta = await _katalog.PobierzAsync(CancellationToken.None)
                    .ConfigureAwait(true);
                foreach (PozycjaOferty kandydat in oferta)
                {
                    if (!string.IsNullOrWhiteSpace(kandydat.Symbol)
                        && string.Equals(kandydat.Symbol, pozycja.NazwaProgramu,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        wOfercie = kandydat;
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            if (wOfercie is not null && wOfercie.MaPoziomy)
            {
                WejdzWPoziomy(wOfercie, posiadana: pozycja);
            }
            else
            {
                WejdzWZakup();
            }
        }

        /// <summary>
        /// Does nothing without a dashboard. Otherwise it runs the state's refresh command and then
        /// notifies the host.
        /// </summary>
        private async Task OdswiezPulpitAsync()
        {
            if (_stanPulpitu is null)
            {
                return;
            }

            await _stanPulpitu.Odswiez.WykonajAsync(null).ConfigureAwait(true);
            ZglosZmianeLicencji();
        }

        private void ZglosZmianeLicencji()
        {
            // Read into a local before the background lambda captures it.
            Func<CancellationToken, Task>? poZmianie = _poZmianieLicencji;
            if (poZmianie is not null)
            {
                BezPrzewracaniaHosta(() => poZmianie(CancellationToken.None));
            }
        }
    }
}
