/*
 * Renders the details of one licence held in a StanSzczegolow state object as a screen built
 * almost entirely in code. The sections are a header with status pills and a validity ring, a
 * ribbon for non-active states, indicator cards, feature rows, purchasable module rows, a
 * workstation area and a row of action buttons. Zbuduj rebuilds everything on Loaded and whenever
 * Pozycja changes, while narrower PropertyChanged notifications rebuild only the affected section.
 * Buttons either bind to commands exposed by the state or raise the Poproszono… events for the
 * host to handle. Built rows are kept in two dictionaries keyed by code, so PokazFunkcje can
 * scroll to a row after layout and flash its highlight border.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Wpf.Kontrolki;

namespace ZensaLor.Ui.Wpf.Ekrany
{
    public partial class EkranSzczegolow : UserControl
    {
        /// <summary>
        /// Used only inside tooltip and toast text; the actual mail links come from the state's
        /// Adres… properties.
        /// </summary>
        private const string AdresPomocy = "pomoc@licencje.example";

        /// <summary>
        /// Supplies all data and commands and is also the DataContext, so XAML bindings and
        /// code-built rows read the same instance.
        /// </summary>
        private readonly StanSzczegolow _stan;
        /// <summary>
        /// Optional; when it is null, every mail request goes straight to the clipboard fallback.
        /// </summary>
        private readonly IOtwieraczAdresu _otwieracz;
        /// <summary>
        /// Hides the toast; a new timer replaces it for each toast, so only the latest countdown
        /// applies.
        /// </summary>
        private DispatcherTimer _licznikChmurki;
        /// <summary>
        /// Decides what the main ribbon button does when it has no Command; only WstazkaAktywacji
        /// sets it to Aktywacja.
        /// </summary>
        private DrogaWstazki _drogaWstazki;
        /// <summary>
        /// True when the current licence has no key; the demo entry can be shown only then.
        /// </summary>
        private bool _brakKlucza;
        /// <summary>
        /// Code still waiting to be scrolled to; it stays set across rebuilds until a matching row
        /// is found.
        /// </summary>
        private string _kodFunkcjiDoPokazania;
        /// <summary>
        /// Wrapped out-of-offer sentence, used as a fallback scroll target when the requested code
        /// has no row.
        /// </summary>
        private FrameworkElement _zdaniePozaOferta;
        /// <summary>
        /// Starts at Brak, which keeps the demo button hidden until PokazWejscieDemo reports
        /// another availability.
        /// </summary>
        private DostepnoscDemo _demoDostepne = DostepnoscDemo.Brak;

        /// <summary>
        /// Feature rows keyed by feature code, case-insensitive so "abc" and "ABC" find the same
        /// row; ZbudujLimity clears and refills it.
        /// </summary>
        private readonly Dictionary<string, FrameworkElement> _wierszeFunkcji =
            new Dictionary<string, FrameworkElement>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Module rows keyed by module code, with the same case-insensitive lookup; ZbudujModuly
        /// clears and refills it.
        /// </summary>
        private readonly Dictionary<string, FrameworkElement> _wierszeModulow =
            new Dictionary<string, FrameworkElement>(StringComparer.OrdinalIgnoreCase);

        public EkranSzczegolow(StanSzczegolow stan, IOtwieraczAdresu otwieracz = null)
        {
            // A null state throws before InitializeComponent runs, so the control never exists
            // without one.
            _stan = stan ?? throw new ArgumentNullException(nameof(stan));
            _otwieracz = otwieracz;
            InitializeComponent();
            DataContext = stan;

            // The main ribbon button has two roles. When a Command is assigned (sync or pay), WPF
            // runs that command and this handler returns. With a null Command and the Aktywacja
            // path, it raises PoproszonoOAktywacje. With the Nigdzie path and no command, a click
            // does nothing.
            AkcjaWstazki.Click += (_, _) =>
            {
                if (AkcjaWstazki.Command != null)
                {
                    return;
                }
                if (_drogaWstazki == DrogaWstazki.Aktywacja)
                {
                    PoproszonoOAktywacje?.Invoke(this, EventArgs.Empty);
                }
            };
            AkcjaWstazkiZakup.Click += (_, _) => PoproszonoOZakupWlasnegoProgramu?.Invoke(this, EventArgs.Empty);
            AkcjaWstazkiDemo.Click += (_, _) => PoproszonoODemo?.Invoke(this, EventArgs.Empty);

            // Subscribing to the state in Loaded and Unloaded ties the PropertyChanged handler to
            // the control's presence in the visual tree.
            Loaded += PoWczytaniu;
            Unloaded += PoZwolnieniu;
        }

        /// <summary>
        /// Raised by the activation ribbon, the workstation activation button and the Aktywuj
        /// action; the host carries out the activation.
        /// </summary>
        public event EventHandler PoproszonoOAktywacje;

        /// <summary>
        /// Raised by the ribbon purchase button, which is shown only for a licence without a key
        /// when MoznaKupowac is true.
        /// </summary>
        public event EventHandler PoproszonoOZakupWlasnegoProgramu;

        public event EventHandler PoproszonoODemo;

        /// <summary>
        /// Read only while the ribbon is built, so a change takes effect at the next rebuild.
        /// </summary>
        public bool MoznaKupowac { get; set; }

        /// <summary>
        /// Null when the placeholder is empty or holds an element of another type.
        /// </summary>
        internal SekcjaKontLicencji SekcjaKont
        {
            get
            {
                return MiejsceKontPracowniczych.Content as SekcjaKontLicencji;
            }
        }

        public void PokazWejscieDemo(DostepnoscDemo dostepnosc)
        {
            // Visibility still depends on _brakKlucza from the last build; before the first build
            // that flag is false, so the button stays hidden until Zbuduj runs and calls
            // OdswiezWejscieDemo again.
            _demoDostepne = dostepnosc;
            OdswiezWejscieDemo();
        }

        private void OdswiezWejscieDemo()
        {
            // Visible only when availability is anything but Brak and the licence has no key; for
            // example, Nieznana with an empty key shows the button with the uncertain tooltip.
            AkcjaWstazkiDemo.Visibility = _demoDostepne != DostepnoscDemo.Brak && _brakKlucza
                ? Visibility.Visible
                : Visibility.Collapsed;
            // Nieznana gets the text saying the licence server did not answer; every other value
            // gets the standard one-step trial text.
            AkcjaWstazkiDemo.ToolTip = _demoDostepne == DostepnoscDemo.Nieznana
                ? "Nie udało się teraz sprawdzić, czy demo jest dostępne - serwer licencji nie odpowiada. Możesz spróbować: jeśli demo nie wyjdzie, powiemy dlaczego."
                : "Zakładamy konto i licencję próbną w jednym kroku - bez karty i bez kontaktu z nami.";
        }

        private void PoWczytaniu(object sender, RoutedEventArgs e)
        {
            // The order matters. The handler is subscribed before the build, the build fills the
            // row dictionaries, the view scrolls to the top, and then any pending scroll is queued
            // to run after layout.
            _stan.PropertyChanged += PoZmianieStanu;
            Zbuduj();
            Przewijanie.ScrollToHome();
            PrzewinDoFunkcji();
            // The module offer load is started with no cancellation and passed to
            // Nawigator.BezPrzewracaniaHosta instead of being awaited here; its result arrives
            // later as a ModulyDoKupienia notification.
            Nawigator.BezPrzewracaniaHosta(() => _stan.WczytajOferteModulowAsync(CancellationToken.None));
        }

        private void PoZwolnieniu(object sender, RoutedEventArgs e)
        {
            // Stopping the timer keeps its Tick from touching the toast after unload.
            _licznikChmurki?.Stop();
            _stan.PropertyChanged -= PoZmianieStanu;
        }

        private void PoZmianieStanu(object nadawca, PropertyChangedEventArgs e)
        {
            // Each property name maps to the smallest rebuild that covers it, and any name not
            // listed is ignored. Komunikat shows a toast with the state's own message.
            switch (e.PropertyName)
            {
                case "Komunikat":
                    PokazChmurke();
                    break;
                case "Trwa":
                    OdswiezZaslone();
                    break;
                case "Pozycja":
                    Zbuduj();
                    break;
                case "PotrzebnaWycena":
                    ZbudujAkcje(_stan.Pozycja);
                    break;
                // A new module offer changes the feature rows, whose buy buttons depend on
                // MoznaKupicModul, and the module rows. A pending scroll target may exist now, so
                // the scroll is retried.
                case "ModulyDoKupienia":
                    ZbudujLimity(_stan.Pozycja);
                    ZbudujModuly();
                    PrzewinDoFunkcji();
                    break;
                case "RozliczenieRoczne":
                    ZbudujModuly();
                    break;
            }
        }

        private void Zbuduj()
        {
            // Full rebuild: every section clears its children first, so repeated calls do not
            // accumulate elements.
            PozycjaLicencji pozycja = _stan.Pozycja;

            PastylkaGlowna.Stan = pozycja.Stan;
            PastylkaGlowna.Tekst = pozycja.EtykietaStanu;
            TytulLicencji.Text = _stan.TytulKarty;
            ZdanieStanu.Text = pozycja.Zdanie;

            KolkoWaznosci.Udzial = pozycja.UdzialWaznosci;
            KolkoWaznosci.Liczba = pozycja.DniDoKoncaTekst;
            // TryFindResource looks the brush up once, so this colour does not follow later
            // resource changes the way SetResourceReference does.
            KolkoWaznosci.Barwa = (Brush)TryFindResource(KartaLicencji.KluczBarwyWaznosci(pozycja));

            // Warning when seats are used up, e.g. 3 of 3 or 4 of 3; without a licence the pill
            // stays calm.
            PastylkaStanowisk.Stan = !_stan.MaLicencje
                ? StanPanelu.Spokoj
                : pozycja.UrzadzeniaUzyte >= pozycja.UrzadzeniaMax
                    ? StanPanelu.Ostrzezenie
                    : StanPanelu.Spokoj;
            PastylkaStanowisk.Tekst = !_stan.MaLicencje
                ? "brak licencji"
                : pozycja.UrzadzeniaTekst + " " + OdmianaPolska.Forma(pozycja.UrzadzeniaMax, "stanowisko", "stanowiska", "stanowisk");
            NazwaKomputera.Text = _stan.NazwaKomputera + " - ten komputer";

            // The ribbon is built first because it sets _brakKlucza, which the demo entry reads.
            ZbudujWstazke(pozycja);
            ZbudujWskazniki(pozycja);
            ZbudujLimity(pozycja);
            ZbudujModuly();
            ZbudujMiejsceStanowiska();
            ZbudujAkcje(pozycja);
            OdswiezZaslone();
        }

        private void ZbudujWstazke(PozycjaLicencji pozycja)
        {
            _brakKlucza = string.IsNullOrWhiteSpace(pozycja.Klucz);
            OdswiezWejscieDemo();

            // An active licence shows no ribbon unless this computer still needs activation. That
            // case gets the activation ribbon and skips every step below.
            if (pozycja.Stan == StanPanelu.Aktywna)
            {
                if (_stan.WymagaAktywacjiTegoKomputera)
                {
                    WstazkaAktywacji();
                    return;
                }
                Wstazka.Visibility = Visibility.Collapsed;
                return;
            }

            Wstazka.Visibility = Visibility.Visible;
            // Both buttons are hidden and the path is reset to Nigdzie before choosing, so an
            // activation ribbon from an earlier build cannot carry over.
            AkcjaWstazki.Visibility = Visibility.Collapsed;
            AkcjaWstazkiZakup.Visibility = Visibility.Collapsed;
            _drogaWstazki = DrogaWstazki.Nigdzie;

            // The four resource keys are for the background, border, icon stroke and icon
            // geometry. Any state besides Ostrzezenie and Zablokowana, here or in the title below,
            // gets the accent look and the demo wording.
            var (tlo, obwod, barwa, ikona) = pozycja.Stan switch
            {
                StanPanelu.Ostrzezenie => ("Pridefen.OstrzezenieTlo", "Pridefen.OstrzezenieObwod", "Pridefen.Ostrzezenie", "Pridefen.Ikona.Zegar"),
                StanPanelu.Zablokowana => ("Pridefen.AlarmTlo", "Pridefen.AlarmObwod", "Pridefen.Alarm", "Pridefen.Ikona.Alarm"),
                _ => ("Pridefen.AkcentTlo", "Pridefen.AkcentObwod", "Pridefen.Akcent", "Pridefen.Ikona.Proba"),
            };

            Wstazka.Background = (Brush)TryFindResource(tlo);
            Wstazka.BorderBrush = (Brush)TryFindResource(obwod);
            IkonaWstazki.Stroke = (Brush)TryFindResource(barwa);
            IkonaWstazki.Data = (Geometry)TryFindResource(ikona);

            TytulWstazki.Text = pozycja.Stan switch
            {
                StanPanelu.Ostrzezenie => "Licencja wymaga uwagi",
                StanPanelu.Zablokowana => "Program jest zablokowany",
                _ => "Pracujesz na wersji demonstracyjnej",
            };
            TrescWstazki.Text = pozycja.Zdanie;

            // With no key, the only possible button is the purchase button, governed by
            // MoznaKupowac.
            if (string.IsNullOrWhiteSpace(pozycja.Klucz))
            {
                AkcjaWstazki.Visibility = Visibility.Collapsed;
                AkcjaWstazkiZakup.Visibility = MoznaKupowac ? Visibility.Visible : Visibility.Collapsed;
                return;
            }

            // A blocked licence that cannot be extended gets the sync command; the checks run in
            // order, so this takes priority over payment.
            if (pozycja.Stan == StanPanelu.Zablokowana && !pozycja.MoznaPrzedluzyc)
            {
                AkcjaWstazki.Content = "Synchronizuj teraz";
                AkcjaWstazki.Command = _stan.Synchronizuj;
                AkcjaWstazki.Visibility = Visibility.Visible;
                return;
            }

            // A payable licence gets the pay command under the extend label.
            if (_stan.MoznaPlacic)
            {
                AkcjaWstazki.Content = "Przedłuż licencję";
                AkcjaWstazki.Command = _stan.Zaplac;
                AkcjaWstazki.Visibility = Visibility.Visible;
                return;
            }

            // When none of the earlier branches applied, the path-to-full-version sentence is
            // appended to the ribbon text and no button shows.
            if (_stan.DrogaDoWersjiPelnej != null)
            {
                TrescWstazki.Text = pozycja.Zdanie + " " + _stan.DrogaDoWersjiPelnej;
                AkcjaWstazki.Visibility = Visibility.Collapsed;
            }
        }

        private void WstazkaAktywacji()
        {
            Wstazka.Visibility = Visibility.Visible;
            AkcjaWstazkiZakup.Visibility = Visibility.Collapsed;
            _drogaWstazki = DrogaWstazki.Aktywacja;

            Wstazka.Background = (Brush)TryFindResource("Pridefen.AkcentTlo");
            Wstazka.BorderBrush = (Brush)TryFindResource("Pridefen.AkcentObwod");
            IkonaWstazki.Stroke = (Brush)TryFindResource("Pridefen.Akcent");
            IkonaWstazki.Data = (Geometry)TryFindResource("Pridefen.Ikona.Proba");

            TytulWstazki.Text = "Ten komputer nie jest jeszcze aktywowany";
            TrescWstazki.Text = _stan.ZdanieBrakuAktywacji;

            AkcjaWstazki.Content = "Aktywuj ten komputer";
            // A null Command is what makes the Click handler raise PoproszonoOAktywacje instead of
            // running a stale command.
            AkcjaWstazki.Command = null;
            AkcjaWstazki.Visibility = Visibility.Visible;
        }

        private void ZbudujWskazniki(PozycjaLicencji pozycja)
        {
            // Builds up to three cards: offline time (only with a licence), the main feature (when
            // there is one) and devices (always).
            Wskazniki.Children.Clear();

            if (_stan.MaLicencje)
            {
                // Exceeding the offline limit is an alarm regardless of share; for example, 31
                // days against a limit of 30 is an alarm. Otherwise a UdzialOffline of 0.35 gives
                // a warning and 0.5 gives ok.
                string barwaOffline = pozycja.DniOffline > pozycja.LimitOffline
                    ? "Pridefen.Alarm"
                    : pozycja.UdzialOffline < 0.4 ? "Pridefen.Ostrzezenie" : "Pridefen.Ok";
                Wskazniki.Children.Add(Wskaznik(
                    pozycja.UdzialOffline,
                    pozycja.DniOfflineZostaloTekst,
                    "dni",
                    barwaOffline,
                    "Praca bez połączenia",
                    "Limit " + pozycja.LimitOffline + " dni. Ostatnio: " + pozycja.OstatniaSyncTekst + "."));
            }

            PozycjaFunkcji funkcja = pozycja.FunkcjaGlowna;
            // A token-billed feature with a known percentage turns that percentage into a 0–1
            // share, e.g. 62 becomes 0.62, and takes its colour from PasekLimitu.KluczBarwy.
            if (funkcja != null && funkcja.RozliczanaWTokenach && funkcja.ProcentZuzycia.HasValue)
            {
                double udzial = funkcja.ProcentZuzycia.Value / 100d;
                Wskazniki.Children.Add(Wskaznik(
                    udzial,
                    ZdaniaFunkcji.ProcentTekst(funkcja),
                    "limitu",
                    PasekLimitu.KluczBarwy(udzial, false),
                    funkcja.Nazwa,
                    ZdaniaFunkcji.PodpisWskaznika(funkcja)));
            }
            else if (funkcja != null)
            {
                // Any other feature uses used/limit. For example, 45 of 50 is 0.9, an alarm, with
                // the label "90%"; 38 of 50 is 0.76, a warning; 20 of 50 is 0.4, ok.
                double udzial = (double)funkcja.Uzyte / funkcja.Limit.Value;
                string barwa = udzial >= 0.9 ? "Pridefen.Alarm" : udzial >= 0.75 ? "Pridefen.Ostrzezenie" : "Pridefen.Ok";
                Wskazniki.Children.Add(Wskaznik(
                    udzial,
                    Math.Round(udzial * 100d) + "%",
                    "limitu",
                    barwa,
                    funkcja.Nazwa,
                    funkcja.Uzyte + " z " + funkcja.Limit + " " + funkcja.Jednostka));
            }

            // With UrzadzeniaMax of 0, the ring is drawn full and the colour is ok; the
            // saStanowiska checks keep the division from running. With seats, 3 of 4 is 0.75, a
            // warning.
            bool saStanowiska = pozycja.UrzadzeniaMax > 0;
            string barwaUrzadzen = !_stan.MaLicencje
                ? "Pridefen.Kreska"
                : saStanowiska && pozycja.UrzadzeniaUzyte >= pozycja.UrzadzeniaMax
                    ? "Pridefen.Alarm"
                    : saStanowiska && (double)pozycja.UrzadzeniaUzyte / pozycja.UrzadzeniaMax >= 0.75
                        ? "Pridefen.Ostrzezenie"
                        : "Pridefen.Ok";
            // Without a licence the caption is the "later" sentence; otherwise it depends only on
            // whether UrzadzeniaUzyte is above zero.
            string podpisUrzadzen = !_stan.MaLicencje
                ? "Stanowiska policzymy, gdy licencja bedzie wgrana."
                : pozycja.UrzadzeniaUzyte > 0
                    ? "Ten komputer zajmuje jedno stanowisko."
                    : "Ten komputer nie zajmuje jeszcze stanowiska.";
            Wskazniki.Children.Add(Wskaznik(
                saStanowiska ? (double)pozycja.UrzadzeniaUzyte / pozycja.UrzadzeniaMax : 1d,
                pozycja.UrzadzeniaWKolku,
                string.Empty,
                barwaUrzadzen,
                "Aktywne urządzenia",
                podpisUrzadzen));
        }

        private UIElement Wskaznik(double udzial, string liczba, string opis, string barwa, string tytul, string podpis)
        {
            // Each card holds a small progress ring beside a title and a caption. Colours and
            // styles use SetResourceReference, so they follow resource changes like
            // DynamicResource.
            var kolko = new KolkoPostepu
            {
                Udzial = udzial,
                Liczba = liczba,
                Opis = opis,
                Promien = 24,
                Grubosc = 6,
                RozmiarLiczby = 15,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 12, 0),
            };
            kolko.SetResourceReference(KolkoPostepu.BarwaProperty, barwa);

            var opisy = new StackPanel { VerticalAlignment = VerticalAlignment.Center };

            var naglowek = new TextBlock { Text = tytul, FontWeight = FontWeights.Bold };
            naglowek.SetResourceReference(StyleProperty, "Pridefen.Styl.Tekst");
            // FontSize is a local value, so it overrides any size the referenced style sets.
            naglowek.FontSize = 13;
            opisy.Children.Add(naglowek);

            var podpisTekst = new TextBlock { Text = podpis, Margin = new Thickness(0, 2, 0, 0) };
            podpisTekst.SetResourceReference(StyleProperty, "Pridefen.Styl.TekstTrzeci");
            opisy.Children.Add(podpisTekst);

            var rzad = new StackPanel { Orientation = Orientation.Horizontal };
            rzad.Children.Add(kolko);
            rzad.Children.Add(opisy);

            var karta = new Border
            {
                Child = rzad,
                Padding = new Thickness(14, 12, 14, 12),
            };
            karta.SetResourceReference(StyleProperty, "Pridefen.Styl.Karta");
            karta.Margin = new Thickness(0, 0, 12, 0);
            return karta;
        }

        internal void PokazSekcjeKont(FrameworkElement sekcja)
        {
            // The placeholder becomes visible on first use, and this control has no path that
            // hides it again.
            MiejsceKontPracowniczych.Content = sekcja;
            MiejsceKontPracowniczych.Visibility = Visibility.Visible;
        }

        public void PokazFunkcje(string kodFunkcji)
        {
            // A blank or whitespace code clears the request; otherwise the code is trimmed and
            // also stored in the state as FunkcjaNaStart.
            _kodFunkcjiDoPokazania = string.IsNullOrWhiteSpace(kodFunkcji) ? null : kodFunkcji.Trim();
            _stan.FunkcjaNaStart = _kodFunkcjiDoPokazania;
            // Before load, PoWczytaniu performs the scroll, so only an already loaded control
            // scrolls here.
            if (IsLoaded)
            {
                PrzewinDoFunkcji();
            }
        }

        private void PrzewinDoFunkcji()
        {
            string kod = _kodFunkcjiDoPokazania;
            if (kod == null)
            {
                return;
            }

            // Loaded priority runs the lookup after the rows built in the same pass have been laid
            // out, so their positions are measurable.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                // Lookup order: feature rows, then module rows only when the state has
                // ModulNaStart, then the out-of-offer sentence. If nothing matches, the code stays
                // pending for the next rebuild.
                if (!_wierszeFunkcji.TryGetValue(kod, out FrameworkElement wiersz)
                    && (_stan.ModulNaStart == null || !_wierszeModulow.TryGetValue(kod, out wiersz)))
                {
                    if (_zdaniePozaOferta == null)
                    {
                        return;
                    }
                    wiersz = _zdaniePozaOferta;
                }

                // The request is cleared only once a target is found, so only the first successful
                // attempt scrolls and flashes.
                _kodFunkcjiDoPokazania = null;

                if (Przewijanie.Content is Visual tresc && wiersz.IsDescendantOf(tresc))
                {
                    // Position of the row's top-left corner within the scroll content, leaving 40
                    // units of headroom and clamped at 0. A row at y=25 scrolls to 0, and one at
                    // y=300 scrolls to 260.
                    double y = wiersz.TransformToAncestor(tresc).Transform(new Point(0, 0)).Y;
                    Przewijanie.ScrollToVerticalOffset(Math.Max(0, Math.Round(y - 40)));
                }

                // This relies on Oprawa's layout: child 0 is the content and child 1 the highlight
                // border. Fading its opacity from 1 to 0 over 1.4 s makes the flash; other
                // elements are not animated.
                if (wiersz is Grid oprawa && oprawa.Children.Count > 1 && oprawa.Children[1] is Border obwodka)
                {
                    var wygaszanie = new DoubleAnimation
                    {
                        From = 1,
                        To = 0,
                        Duration = new Duration(TimeSpan.FromMilliseconds(1400)),
                        EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
                    };
                    obwodka.BeginAnimation(OpacityProperty, wygaszanie);
                }
            }));
        }

        private void ZbudujLimity(PozycjaLicencji pozycja)
        {
            ListaLimitow.Children.Clear();
            _wierszeFunkcji.Clear();

            bool pierwszy = true;
            // The module-purchase predicate is passed only when feature purchase is available;
            // otherwise ZdaniaFunkcji.Wiersze receives null.
            Func<string, bool> moznaKupicModul = _stan.ZakupFunkcjiDostepny ? new Func<string, bool>(_stan.MoznaKupicModul) : null;
            foreach (WierszFunkcji wiersz in ZdaniaFunkcji.Wiersze(pozycja, _stan.ZakupPakietuDostepny, moznaKupicModul))
            {
                if (!pierwszy)
                {
                    ListaLimitow.Children.Add(Separator());
                }

                // Licznik builds a counter bar, Zuzycie a usage block with a pack section, and any
                // other kind a plain row.
                FrameworkElement tresc = wiersz.Rodzaj switch
                {
                    RodzajWierszaFunkcji.Licznik => WierszLicznika(wiersz),
                    RodzajWierszaFunkcji.Zuzycie => WierszZuzycia(wiersz),
                    _ => WierszZwykly(wiersz),
                };

                Grid oprawa = Oprawa(tresc);
                // Assignment by indexer means a duplicate code keeps the later row for scrolling,
                // while both rows stay on screen.
                _wierszeFunkcji[wiersz.Funkcja.Kod] = oprawa;
                ListaLimitow.Children.Add(oprawa);
                pierwszy = false;
            }

            // If no row was added, a placeholder explains why; its wording depends on whether a
            // licence exists.
            if (pierwszy)
            {
                var brak = new TextBlock
                {
                    Text = !_stan.MaLicencje
                        ? "Funkcje pokażemy, gdy licencja będzie wgrana."
                        : "Ta licencja nie ma osobnych funkcji - program działa w całości na jej terminie.",
                    TextWrapping = TextWrapping.Wrap,
                };
                brak.SetResourceReference(StyleProperty, "Pridefen.Styl.TekstTrzeci");
                ListaLimitow.Children.Add(brak);
            }
        }

        private static Border Separator()
        {
            // A 1-unit top border with 14 units of space above and below, snapped to device pixels
            // so it stays crisp.
            var kreska = new Border
            {
                BorderThickness = new Thickness(0, 1, 0, 0),
                Margin = new Thickness(0, 14, 0, 14),
                SnapsToDevicePixels = true,
            };
            kreska.SetResourceReference(Border.BorderBrushProperty, "Pridefen.Kreska");
            return kreska;
        }

        private void ZbudujModuly()
        {
            ListaModulow.Children.Clear();
            _wierszeModulow.Clear();
            // The fallback target is cleared with the rows, so a scroll never lands on an element
            // no longer on screen.
            _zdaniePozaOferta = null;

            IReadOnlyList<WierszModulu> wiersze = _stan.WierszeModulow;
            string zdaniePozaOferta = _stan.ZdanieModuluPozaOferta;
            // The whole panel hides only when there are no module rows and no out-of-offer
            // sentence.
            if (wiersze.Count == 0 && zdaniePozaOferta == null)
            {
                PanelModulow.Visibility = Visibility.Collapsed;
                return;
            }

            PanelModulow.Visibility = Visibility.Visible;
            PrzelacznikOkresuModulow.Visibility = _stan.MaWyborOkresu ? Visibility.Visible : Visibility.Collapsed;
            // The two radio buttons mirror the state's billing period.
            OkresModulowRoczny.IsChecked = _stan.RozliczenieRoczne;
            OkresModulowMiesieczny.IsChecked = !_stan.RozliczenieRoczne;

            bool pierwszy = true;
            // The out-of-offer sentence goes first and is wrapped by Oprawa so it can be flashed
            // as a scroll target.
            if (zdaniePozaOferta != null)
            {
                var zdanie = new TextBlock { Text = zdaniePozaOferta, TextWrapping = TextWrapping.Wrap };
                zdanie.SetResourceReference(StyleProperty, "Pridefen.Styl.Tekst");
                _zdaniePozaOferta = Oprawa(zdanie);
                ListaModulow.Children.Add(_zdaniePozaOferta);
                pierwszy = false;
            }

            foreach (WierszModulu wiersz in wiersze)
            {
                if (!pierwszy)
                {
                    ListaModulow.Children.Add(Separator());
                }

                Grid oprawa = Oprawa(WierszModulu(wiersz));
                _wierszeModulow[wiersz.Modul.Kod] = oprawa;
                ListaModulow.Children.Add(oprawa);
                pierwszy = false;
            }
        }

        private FrameworkElement WierszModulu(WierszModulu wiersz)
        {
            // The left column stretches for name, pill and sentences, and the auto-width right
            // column holds the price above the button.
            var siatka = new Grid();
            siatka.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            siatka.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var opisy = new StackPanel();
            var naglowek = new WrapPanel();
            var nazwa = new TextBlock
            {
                Text = wiersz.Modul.Nazwa,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            nazwa.SetResourceReference(StyleProperty, "Pridefen.Styl.Tekst");
            naglowek.Children.Add(nazwa);
            naglowek.Children.Add(new PastylkaStanu
            {
                Stan = wiersz.StanPastylki,
                Tekst = wiersz.TekstPastylki,
                VerticalAlignment = VerticalAlignment.Center,
            });
            opisy.Children.Add(naglowek);

            if (wiersz.Modul.Opis != null)
            {
                // The description line appears only when the module has one, while the term
                // sentence is always added.
                opisy.Children.Add(Zdanie(wiersz.Modul.Opis, WagaTekstu.Zwykla, new Thickness(0, 2, 0, 0)));
            }
            opisy.Children.Add(Zdanie(wiersz.ZdanieTerminu, WagaTekstu.Zwykla, new Thickness(0, 2, 0, 0)));
            siatka.Children.Add(opisy);

            var zakup = new StackPanel
            {
                Margin = new Thickness(16, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Top,
            };
            var cena = new TextBlock
            {
                Text = wiersz.Cena,
                FontWeight = FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 0, 6),
            };
            cena.SetResourceReference(StyleProperty, "Pridefen.Styl.Tekst");
            zakup.Children.Add(cena);

            Button przycisk = PrzyciskZakupu(wiersz.NapisPrzycisku, wiersz.Podpowiedz);
            przycisk.HorizontalAlignment = HorizontalAlignment.Right;
            // PrzyciskZakupu creates the button disabled. For an active row, ClearValue removes
            // that local false, so the command's CanExecute governs enabling, with the module code
            // as the DokupModul parameter.
            if (wiersz.PrzyciskAktywny)
            {
                przycisk.SetResourceReference(StyleProperty, "Pridefen.Styl.PrzyciskGlowny");
                przycisk.ClearValue(IsEnabledProperty);
                przycisk.Command = _stan.DokupModul;
                przycisk.CommandParameter = wiersz.Modul.Kod;
            }
            zakup.Children.Add(przycisk);

            Grid.SetColumn(zakup, 1);
            siatka.Children.Add(zakup);
            return siatka;
        }

        private void OkresModulow_Wybrany(object sender, RoutedEventArgs e)
        {
            // Returns early when there is no state to write to.
            if (_stan == null)
            {
                return;
            }
            // Yearly when the sender is the yearly radio button, monthly for any other sender.
            _stan.RozliczenieRoczne = sender == OkresModulowRoczny;
        }

        private static Grid Oprawa(FrameworkElement zawartosc)
        {
            // The highlight border overhangs the content by 4 units on each side, starts invisible
            // and ignores hit tests, so clicks reach the row beneath.
            var obwodka = new Border
            {
                Margin = new Thickness(-4),
                BorderThickness = new Thickness(4),
                Opacity = 0,
                IsHitTestVisible = false,
            };
            obwodka.SetResourceReference(Border.BorderBrushProperty, "Pridefen.OkObwod");
            obwodka.SetResourceReference(Border.CornerRadiusProperty, "Pridefen.Zaokraglenie.Srednie");

            var oprawa = new Grid();
            oprawa.Children.Add(zawartosc);
            // It must be added second, because PrzewinDoFunkcji finds it at index 1.
            oprawa.Children.Add(obwodka);
            return oprawa;
        }

        private FrameworkElement WierszLicznika(WierszFunkcji wiersz)
        {
            FrameworkElement pasek = WierszLicznika(wiersz.Funkcja);
            // Without the buy-pack option the bare counter bar is returned, with no wrapping
            // panel.
            if (!wiersz.PokazDokupPakiet)
            {
                return pasek;
            }

            Button dokup = PrzyciskDokupPakiet(wiersz);
            dokup.HorizontalAlignment = HorizontalAlignment.Right;
            dokup.Margin = new Thickness(0, 10, 0, 0);

            var calosc = new StackPanel();
            calosc.Children.Add(pasek);
            calosc.Children.Add(dokup);
            return calosc;
        }

        /// <summary>
        /// Builds only the bar; it reads Limit.Value, so the feature is expected to have a limit.
        /// </summary>
        private static FrameworkElement WierszLicznika(PozycjaFunkcji funkcja)
        {
            return new PasekLimitu
            {
                Nazwa = funkcja.Nazwa,
                Uzyte = funkcja.Uzyte,
                Limit = funkcja.Limit.Value,
                Jednostka = funkcja.Jednostka,
                Podpis = funkcja.Podpis,
                BrakDanych = funkcja.BrakDanych,
            };
        }

        private FrameworkElement WierszZwykly(WierszFunkcji wiersz)
        {
            var siatka = new Grid();
            siatka.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            siatka.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var opisy = new StackPanel();
            opisy.Children.Add(NazwaZPastylka(wiersz));
            opisy.Children.Add(Zdanie(wiersz.ZdanieTerminu, wiersz.WagaTerminu, new Thickness(0, 2, 0, 0)));
            siatka.Children.Add(opisy);

            // The action button appears only when the row has a label. Enabling follows the same
            // rule as module rows, with the feature code as the DokupModul parameter.
            if (wiersz.NapisAkcji != null)
            {
                Button przycisk = PrzyciskZakupu(wiersz.NapisAkcji, wiersz.PodpowiedzZakupu);
                przycisk.Margin = new Thickness(16, 0, 0, 0);
                przycisk.VerticalAlignment = VerticalAlignment.Top;
                if (wiersz.AkcjaAktywna)
                {
                    przycisk.SetResourceReference(StyleProperty, "Pridefen.Styl.PrzyciskGlowny");
                    przycisk.ClearValue(IsEnabledProperty);
                    przycisk.Command = _stan.DokupModul;
                    przycisk.CommandParameter = wiersz.Funkcja.Kod;
                }
                Grid.SetColumn(przycisk, 1);
                siatka.Children.Add(przycisk);
            }

            return siatka;
        }

        private FrameworkElement WierszZuzycia(WierszFunkcji wiersz)
        {
            // Stacks, top to bottom: name and pill, term sentence, usage header, bar, optional
            // exhaustion sentence, pack frame and footer with the buy-pack button.
            PozycjaFunkcji funkcja = wiersz.Funkcja;

            var calosc = new StackPanel();
            calosc.Children.Add(NazwaZPastylka(wiersz));
            calosc.Children.Add(Zdanie(wiersz.ZdanieTerminu, wiersz.WagaTerminu, new Thickness(0, 2, 0, 0)));

            var naglowek = new Grid { Margin = new Thickness(0, 12, 0, 6) };
            naglowek.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            naglowek.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var naglowekZuzycia = new TextBlock
            {
                Text = wiersz.NaglowekZuzycia,
                FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Bottom,
            };
            naglowekZuzycia.SetResourceReference(StyleProperty, "Pridefen.Styl.Tekst");
            naglowek.Children.Add(naglowekZuzycia);

            // The renewal sentence takes the auto-width column only when it is non-empty.
            if (!string.IsNullOrEmpty(wiersz.ZdanieOdnowienia))
            {
                var odnowienie = new TextBlock
                {
                    Text = wiersz.ZdanieOdnowienia,
                    Margin = new Thickness(14, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Bottom,
                };
                odnowienie.SetResourceReference(StyleProperty, "Pridefen.Styl.TekstTrzeci");
                Grid.SetColumn(odnowienie, 1);
                naglowek.Children.Add(odnowienie);
            }
            calosc.Children.Add(naglowek);

            calosc.Children.Add(new PasekLimitu
            {
                Uzyte = funkcja.Uzyte,
                Limit = funkcja.Limit.Value,
                BrakDanych = funkcja.BrakDanych,
            });

            // Null means no exhaustion sentence is shown.
            if (wiersz.ZdanieWyczerpania != null)
            {
                calosc.Children.Add(Zdanie(wiersz.ZdanieWyczerpania, wiersz.WagaWyczerpania, new Thickness(0, 8, 0, 0)));
            }

            calosc.Children.Add(Pakiet(wiersz));

            var stopka = new Grid { Margin = new Thickness(0, 14, 0, 0) };
            stopka.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            stopka.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            TextBlock zdanieStopki = Zdanie(wiersz.StopkaZuzycia, WagaTekstu.Zwykla, new Thickness(0, 0, 16, 0));
            zdanieStopki.VerticalAlignment = VerticalAlignment.Center;
            // The width cap keeps a long footer from crowding the buy-pack button in the right
            // column.
            zdanieStopki.MaxWidth = 340;
            zdanieStopki.HorizontalAlignment = HorizontalAlignment.Left;
            stopka.Children.Add(zdanieStopki);

            Button dokup = PrzyciskDokupPakiet(wiersz);
            Grid.SetColumn(dokup, 1);
            stopka.Children.Add(dokup);

            calosc.Children.Add(stopka);
            return calosc;
        }

        private Button PrzyciskDokupPakiet(WierszFunkcji wiersz)
        {
            Button przycisk = PrzyciskZakupu("Dokup pakiet", wiersz.PodpowiedzDokupPakietu);
            przycisk.VerticalAlignment = VerticalAlignment.Center;
            // An active button is enabled through the DokupPakiet command, but it takes the
            // primary style only when DokupPakietGlowny is also true.
            if (wiersz.DokupPakietAktywny)
            {
                if (wiersz.DokupPakietGlowny)
                {
                    przycisk.SetResourceReference(StyleProperty, "Pridefen.Styl.PrzyciskGlowny");
                }
                przycisk.ClearValue(IsEnabledProperty);
                przycisk.Command = _stan.DokupPakiet;
                przycisk.CommandParameter = wiersz.Funkcja.Kod;
            }
            return przycisk;
        }

        private static FrameworkElement Pakiet(WierszFunkcji wiersz)
        {
            var zawartosc = new StackPanel();
            var etykieta = new TextBlock
            {
                Text = "Pakiet dodatkowy",
                VerticalAlignment = VerticalAlignment.Bottom,
            };
            etykieta.SetResourceReference(StyleProperty, "Pridefen.Styl.Etykieta");

            // With no pack, the label and caption sit side by side, with an optional missing-pack
            // sentence below; with a pack, the label sits above an optional thin bar and the
            // caption.
            if (!wiersz.MaPakiet)
            {
                var naglowek = new Grid { Margin = new Thickness(0, 0, 0, 6) };
                naglowek.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                naglowek.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                naglowek.Children.Add(etykieta);

                var podpis = new TextBlock
                {
                    Text = wiersz.PodpisPakietu,
                    Margin = new Thickness(8, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Bottom,
                };
                podpis.SetResourceReference(StyleProperty, "Pridefen.Styl.TekstTrzeci");
                Grid.SetColumn(podpis, 1);
                naglowek.Children.Add(podpis);
                zawartosc.Children.Add(naglowek);

                if (wiersz.ZdanieBrakuPakietu != null)
                {
                    zawartosc.Children.Add(Zdanie(wiersz.ZdanieBrakuPakietu, WagaTekstu.Zwykla, new Thickness(0)));
                }
            }
            else
            {
                etykieta.Margin = new Thickness(0, 0, 0, 6);
                zawartosc.Children.Add(etykieta);

                if (wiersz.UdzialPakietu.HasValue)
                {
                    // The share is mapped onto a 0–1000 bar to keep 0.1% steps, e.g. 0.374 becomes
                    // 374 of 1000.
                    zawartosc.Children.Add(new PasekLimitu
                    {
                        Cienki = true,
                        Uzyte = (int)Math.Round(wiersz.UdzialPakietu.Value * 1000d),
                        Limit = 1000,
                    });
                }

                zawartosc.Children.Add(Zdanie(
                    wiersz.PodpisPakietu,
                    wiersz.WagaPakietu,
                    new Thickness(0, wiersz.UdzialPakietu.HasValue ? 5 : 0, 0, 0)));
            }

            var ramka = new Border
            {
                Child = zawartosc,
                Margin = new Thickness(0, 14, 0, 0),
                Padding = new Thickness(14, 12, 14, 12),
                BorderThickness = new Thickness(1),
            };
            ramka.SetResourceReference(Border.BackgroundProperty, "Pridefen.Papier2");
            ramka.SetResourceReference(Border.BorderBrushProperty, "Pridefen.Kreska");
            ramka.SetResourceReference(Border.CornerRadiusProperty, "Pridefen.Zaokraglenie.Srednie");
            return ramka;
        }

        private static FrameworkElement NazwaZPastylka(WierszFunkcji wiersz)
        {
            var rzad = new WrapPanel();
            var nazwa = new TextBlock
            {
                Text = wiersz.Funkcja.Nazwa,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            nazwa.SetResourceReference(StyleProperty, "Pridefen.Styl.Tekst");
            rzad.Children.Add(nazwa);
            rzad.Children.Add(new PastylkaStanu
            {
                Stan = wiersz.StanPastylki,
                Tekst = wiersz.TekstPastylki,
                VerticalAlignment = VerticalAlignment.Center,
            });
            return rzad;
        }

        private static TextBlock Zdanie(string tekst, WagaTekstu waga, Thickness margines)
        {
            var zdanie = new TextBlock
            {
                Text = tekst,
                TextWrapping = TextWrapping.Wrap,
                Margin = margines,
            };
            // Every sentence starts with the tertiary style; only warning and alarm weights
            // override its foreground.
            zdanie.SetResourceReference(StyleProperty, "Pridefen.Styl.TekstTrzeci");

            string barwa = KluczBarwyZdania(waga);
            if (barwa != null)
            {
                zdanie.SetResourceReference(TextBlock.ForegroundProperty, barwa);
            }
            return zdanie;
        }

        /// <summary>
        /// Null for normal weight and for any value other than Ostrzezenie or Alarm, so callers
        /// keep the style's colour.
        /// </summary>
        internal static string KluczBarwyZdania(WagaTekstu waga)
        {
            return waga switch
            {
                WagaTekstu.Ostrzezenie => "Pridefen.Ostrzezenie",
                WagaTekstu.Alarm => "Pridefen.Alarm",
                _ => null,
            };
        }

        private static Button PrzyciskZakupu(string napis, string podpowiedz)
        {
            var przycisk = new Button
            {
                Content = napis,
                IsEnabled = false,
                ToolTip = podpowiedz,
            };
            przycisk.SetResourceReference(StyleProperty, "Pridefen.Styl.Przycisk");
            // The tooltip shows even while the button is disabled, so its explanation stays
            // readable.
            ToolTipService.SetShowOnDisabled(przycisk, true);
            return przycisk;
        }

        private void ZbudujMiejsceStanowiska()
        {
            WyjasnienieStanowiska.Text = _stan.WyjasnienieStanowiska;
            // No button when this computer cannot be activated; otherwise a taken workstation gets
            // the release request and a free one gets activation.
            MiejsceStanowiska.Content = !_stan.MoznaAktywowacTenKomputer
                ? null
                : _stan.StanowiskoZajete
                    ? PrzyciskProsbyOZwolnienie()
                    : PrzyciskAktywacjiKomputera();
        }

        private UIElement PrzyciskAktywacjiKomputera()
        {
            var przycisk = new Button { Content = "Aktywuj ten komputer" };
            przycisk.SetResourceReference(StyleProperty, "Pridefen.Styl.Przycisk");
            przycisk.Click += (_, _) => PoproszonoOAktywacje?.Invoke(this, EventArgs.Empty);
            return przycisk;
        }

        private UIElement PrzyciskProsbyOZwolnienie()
        {
            var przycisk = new Button { Content = "Poproś o zwolnienie stanowiska" };
            przycisk.SetResourceReference(StyleProperty, "Pridefen.Styl.Przycisk");
            przycisk.ToolTip = "Otworzy wiadomość do " + AdresPomocy + " z danymi licencji i nazwą tego komputera.";
            przycisk.Click += (_, _) => PoprosOZwolnienie();
            return przycisk;
        }

        private void PoprosOWycene()
        {
            // The mail window is tried first; if there is no opener or Otworz returns false, the
            // request text goes to the clipboard with instructions.
            if (_otwieracz != null && _otwieracz.Otworz(_stan.AdresProsbyOWycene))
            {
                PokazChmurke("Przygotowaliśmy wiadomość do " + AdresPomocy + " - sprawdź ją i wyślij, a wrócimy z wyceną przedłużenia.");
                return;
            }
            DoSchowka(_stan.TrescProsbyOWycene, "Nie udało się otworzyć programu pocztowego. Treść prośby jest w schowku - wklej ją do wiadomości na " + AdresPomocy + ".");
        }

        private void PoprosOZwolnienie()
        {
            if (_otwieracz != null && _otwieracz.Otworz(_stan.AdresProsbyOZwolnienie))
            {
                PokazChmurke("Przygotowaliśmy wiadomość do " + AdresPomocy + " - sprawdź ją i wyślij, a zwolnimy stanowisko po naszej stronie.");
                return;
            }
            DoSchowka(_stan.TrescProsbyOZwolnienie, "Nie udało się otworzyć programu pocztowego. Treść prośby jest w schowku - wklej ją do wiadomości na " + AdresPomocy + ".");
        }

        private void ZbudujAkcje(PozycjaLicencji pozycja)
        {
            // Pay and top-up are mutually exclusive, with pay taking priority. Sync, the
            // always-disabled level change and bug report are always present, and the quote and
            // activation buttons depend on state flags.
            RzadAkcji.Children.Clear();

            if (_stan.MoznaPlacic)
            {
                Button przedluz = Akcja("Przedłuż licencję", "Pridefen.Styl.PrzyciskDuzy");
                przedluz.Command = _stan.Zaplac;
                RzadAkcji.Children.Add(przedluz);
            }
            else if (_stan.MoznaDoplacic)
            {
                Button doplac = Akcja("Dopłać kolejny okres", "Pridefen.Styl.Przycisk");
                doplac.Command = _stan.Zaplac;
                doplac.ToolTip = _stan.WyjasnienieDoplaty;
                RzadAkcji.Children.Add(doplac);
            }

            if (_stan.PotrzebnaWycena)
            {
                Button napisz = Akcja("Napisz do nas", "Pridefen.Styl.PrzyciskDuzy");
                napisz.ToolTip = "Otworzy wiadomość do " + AdresPomocy + " z danymi licencji i powodem, dla którego przedłużenie się nie otworzyło.";
                napisz.Click += (_, _) => PoprosOWycene();
                RzadAkcji.Children.Add(napisz);
            }

            Button synchronizuj = Akcja("Odśwież i synchronizuj", "Pridefen.Styl.Przycisk");
            synchronizuj.Command = _stan.Synchronizuj;
            RzadAkcji.Children.Add(synchronizuj);

            Button zmienPoziom = Akcja("Zmień poziom", "Pridefen.Styl.Przycisk");
            // Always disabled; its tooltip and the sentence below give the reason from the state.
            zmienPoziom.IsEnabled = false;
            zmienPoziom.ToolTip = _stan.PowodBrakuZmianyPoziomu;
            RzadAkcji.Children.Add(zmienPoziom);

            if (_stan.MoznaPowtorzycAktywacje)
            {
                Button aktywuj = Akcja("Aktywuj ten komputer", "Pridefen.Styl.Przycisk");
                aktywuj.Click += (_, _) => PoproszonoOAktywacje?.Invoke(this, EventArgs.Empty);
                RzadAkcji.Children.Add(aktywuj);
            }

            Button zglos = Akcja("Zgłoś błąd", "Pridefen.Styl.Przycisk");
            zglos.Click += (_, _) => ZglosBlad();
            RzadAkcji.Children.Add(zglos);

            WyjasnieniePoziomu.Text = _stan.PowodBrakuZmianyPoziomu;
            WyjasnienieDoplaty.Text = _stan.WyjasnienieDoplaty ?? string.Empty;
            // The top-up explanation is collapsed when the state has none.
            WyjasnienieDoplaty.Visibility = _stan.WyjasnienieDoplaty == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private Button Akcja(string napis, string styl)
        {
            var przycisk = new Button
            {
                Content = napis,
                Margin = new Thickness(0, 0, 8, 8),
            };
            przycisk.SetResourceReference(StyleProperty, styl);
            return przycisk;
        }

        private void ZglosBlad()
        {
            string adres = _stan.AdresZgloszeniaBledu;
            // A null address skips the mail attempt and goes straight to the clipboard fallback.
            if (_otwieracz != null && adres != null && _otwieracz.Otworz(adres))
            {
                PokazChmurke("Przygotowaliśmy wiadomość do " + AdresPomocy + " - opisz problem u góry i wyślij.");
                return;
            }
            DoSchowka(_stan.ZgloszenieDoSchowka, _stan.ZdanieDrogiAwaryjnej);
        }

        private void DoSchowka(string tekst, string potwierdzenie)
        {
            // Any exception from the clipboard call is reported as a busy clipboard instead of
            // propagating.
            try
            {
                Clipboard.SetText(tekst);
                PokazChmurke(potwierdzenie);
            }
            catch (Exception)
            {
                PokazChmurke("Nie udało się skopiować - schowek jest zajęty przez inny program.");
            }
        }

        private void PokazChmurke(string tekst = null)
        {
            // A null argument means showing the state's Komunikat, and a blank result hides the
            // toast.
            string tresc = tekst ?? _stan.Komunikat;
            if (string.IsNullOrWhiteSpace(tresc))
            {
                Chmurka.Visibility = Visibility.Collapsed;
                return;
            }

            TekstChmurki.Text = tresc;
            // The alarm colour applies only to the state's own message when it is not flagged
            // good; texts passed in always use the ink colour.
            Chmurka.Background = (Brush)TryFindResource(tekst == null && !_stan.KomunikatJestDobry ? "Pridefen.Alarm" : "Pridefen.Atrament");
            Chmurka.Visibility = Visibility.Visible;
            Chmurka.BeginAnimation(OpacityProperty, new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromMilliseconds(200)),
            });

            // The previous timer is stopped first, so an earlier toast's countdown cannot hide
            // this one early.
            _licznikChmurki?.Stop();
            _licznikChmurki = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            _licznikChmurki.Tick += (_, _) =>
            {
                _licznikChmurki.Stop();
                Chmurka.Visibility = Visibility.Collapsed;
            };
            _licznikChmurki.Start();
        }

        private void OdswiezZaslone()
        {
            // The overlay follows the state's Trwa flag, and its text is reset on every refresh.
            Zaslona.Visibility = _stan.Trwa ? Visibility.Visible : Visibility.Collapsed;
            TekstZaslony.Text = "Łączę się z serwerem licencji…";
        }

        /// <summary>
        /// Action for the main ribbon button when it has no Command: Nigdzie does nothing, and
        /// Aktywacja raises PoproszonoOAktywacje.
        /// </summary>
        private enum DrogaWstazki
        {
            Nigdzie = 0,
            Aktywacja = 1,
        }
    }
}
