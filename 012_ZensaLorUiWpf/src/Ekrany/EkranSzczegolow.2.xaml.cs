/*
 * Builds and keeps up to date the license details screen. When loaded, it subscribes to the state
 * object's PropertyChanged and runs Zbuduj, which fills the header, ribbon, meters, function rows,
 * seat area, action row and overlay from one license item. Later changes rebuild only what they
 * affect. The host talks to the screen through PokazWejscieDemo, PokazFunkcje and MoznaKupowac,
 * and listens to the three request events. Payment, sync and package buttons run commands from the
 * state object. Mail requests go through the optional opener and fall back to the clipboard, and
 * results appear in a bubble that a timer hides.
 */
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Presentation.Podstawy;
using ZensaLor.Ui.Wpf.Kontrolki;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace ZensaLor.Ui.Wpf.Ekrany;

/// <summary>
/// Pełny ekran szczegółów licencji: stan, wskaźniki, limity per funkcja,
/// stanowisko tego komputera i działania.
///
/// Gdy licencji nie da się przedłużyć, a stan ogłasza drogę dalej
/// (<see cref="StanSzczegolow.DrogaDoWersjiPelnej"/>), wstążka ją dopisuje.
/// </summary>
public partial class EkranSzczegolow : UserControl
{
    /// <summary>
    /// Set once by the constructor and never null afterwards, so every build method reads it
    /// without checks.
    /// </summary>
    private readonly StanSzczegolow _stan;
    /// <summary>
    /// Optional. When it is null, every mail request (quote, seat release, bug report) goes
    /// straight to the clipboard path.
    /// </summary>
    private readonly IOtwieraczAdresu? _otwieracz;
    /// <summary>
    /// Replaced by a new timer each time a bubble is shown, and stopped on unload.
    /// </summary>
    private DispatcherTimer? _licznikChmurki;
    /// <summary>
    /// Maps function code to the frame Grid of its row. Matching ignores case, so
    /// PokazFunkcje("abc") finds a row stored as "ABC". ZbudujLimity clears and refills it, so it
    /// only holds rows that are currently on screen.
    /// </summary>
    private readonly Dictionary<string, FrameworkElement> _wierszeFunkcji =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Dokąd prowadzi przycisk wstążki, gdy nie ma on polecenia.</summary>
    private DrogaWstazki _drogaWstazki = DrogaWstazki.Nigdzie;
    /// <summary>
    /// Set by ZbudujWstazke from the current item's key and read by OdswiezWejscieDemo. It stays
    /// false until the first build, so the demo button is hidden before load even if the host has
    /// already offered demo.
    /// </summary>
    private bool _brakKlucza;

    /// <summary>
    /// Nigdzie makes a click without a command do nothing. Aktywacja makes the click raise
    /// PoproszonoOAktywacje.
    /// </summary>
    private enum DrogaWstazki { Nigdzie, Aktywacja }

    /// <summary>Klient poprosił o licencję próbną.</summary>
    public event EventHandler? PoproszonoODemo;
    /// <summary>Klient poprosił o aktywację tego komputera.</summary>
    public event EventHandler? PoproszonoOAktywacje;

    /// <summary>Klient chce kupić licencję programu.</summary>
    public event EventHandler? PoproszonoOZakupWlasnegoProgramu;
    /// <summary>
    /// Starts as Brak, so the demo button stays hidden until the host calls PokazWejscieDemo.
    /// </summary>
    private DostepnoscDemo _demoDostepne = DostepnoscDemo.Brak;

    /// <summary>
    /// Ustawia dostępność demo podaną przez host i odświeża przycisk demo na wstążce.
    /// </summary>
    public void PokazWejscieDemo(DostepnoscDemo dostepnosc)
    {
        // Can be called before or after load. Visibility still also depends on _brakKlucza from
        // the last build.
        _demoDostepne = dostepnosc;
        // Applies the new value to the already built ribbon at once, without waiting for a
        // rebuild.
        OdswiezWejscieDemo();
    }

    /// <summary>
    /// Called from PokazWejscieDemo and from ZbudujWstazke, so the button reflects whichever of the
    /// two inputs changed last.
    /// </summary>
    private void OdswiezWejscieDemo()
    {
        // Przycisk demo tylko bez klucza i tylko wtedy, gdy demo nie jest wykluczone.
        AkcjaWstazkiDemo.Visibility = _demoDostepne != DostepnoscDemo.Brak && _brakKlucza
            ? Visibility.Visible : Visibility.Collapsed;

        // Only Nieznana gets the text about the server not answering. Every other value gets the
        // standard demo text, including Brak, for which the button is hidden anyway.
        AkcjaWstazkiDemo.ToolTip = _demoDostepne == DostepnoscDemo.Nieznana
            ? "Nie udało się teraz sprawdzić, czy demo jest dostępne - serwer licencji nie odpowiada. " +
              "Możesz spróbować: jeśli demo nie wyjdzie, powiemy dlaczego."
            : "Zakładamy konto i licencję próbną w jednym kroku - bez karty i bez kontaktu z nami.";
    }

    /// <summary>
    /// Czy wstążka pokazuje przycisk zakupu, gdy brak klucza. Przycisk wywołuje
    /// <see cref="PoproszonoOZakupWlasnegoProgramu"/>.
    /// </summary>
    public bool MoznaKupowac { get; set; }

    /// <summary>
    /// The state is required. The opener may be omitted, and then only the clipboard fallbacks are
    /// used.
    /// </summary>
    public EkranSzczegolow(StanSzczegolow stan, IOtwieraczAdresu? otwieracz = null)
    {
        // Throws before InitializeComponent, so no named element is created for a missing state.
        _stan = stan ?? throw new ArgumentNullException(nameof(stan));
        _otwieracz = otwieracz;

        // Must run before the Click handlers below, because it creates the named buttons they
        // attach to.
        InitializeComponent();
        // Lets the XAML bindings resolve against the state object.
        DataContext = stan;

        // The ribbon button is shared. For sync and payment it carries a Command. For activation
        // WstazkaAktywacji clears the Command and sets _drogaWstazki, and this handler does the
        // rest.
        AkcjaWstazki.Click += (_, _) =>
        {
            // Przycisk z poleceniem obsługuje samo polecenie.
            if (AkcjaWstazki.Command != null) return;

            // With Nigdzie the click is ignored.
            if (_drogaWstazki == DrogaWstazki.Aktywacja) PoproszonoOAktywacje?.Invoke(this, EventArgs.Empty);
        };

        AkcjaWstazkiZakup.Click += (_, _) => PoproszonoOZakupWlasnegoProgramu?.Invoke(this, EventArgs.Empty);
        AkcjaWstazkiDemo.Click += (_, _) => PoproszonoODemo?.Invoke(this, EventArgs.Empty);

        // Subscription to the state lives between Loaded and Unloaded. A control that is loaded
        // again subscribes again and rebuilds.
        Loaded += PoWczytaniu;
        Unloaded += PoZwolnieniu;
    }

    /// <summary>
    /// Wybór kodu funkcji, do którego okno przewinie po załadowaniu
    /// (albo od razu, jeśli jest już załadowane).
    /// </summary>
    public void PokazFunkcje(string? kodFunkcji)
    {
        // A blank or whitespace code clears the pending request. Otherwise the code is trimmed,
        // e.g. "  ABC " becomes "ABC".
        _kodFunkcjiDoPokazania = string.IsNullOrWhiteSpace(kodFunkcji) ? null : kodFunkcji.Trim();
        // When the screen is not loaded yet, PoWczytaniu performs the scroll later.
        if (IsLoaded) PrzewinDoFunkcji();
    }

    /// <summary>
    /// The pending code is cleared only after a matching row is found. An unknown code stays
    /// pending and is tried again on the next load or PokazFunkcje call.
    /// </summary>
    private string? _kodFunkcjiDoPokazania;

    private void PrzewinDoFunkcji()
    {
        // The lambda below uses this captured copy, not the field at run time.
        var kod = _kodFunkcjiDoPokazania;
        // With nothing pending, no work is queued on the dispatcher.
        if (kod == null) return;

        // Dopiero po ułożeniu — wtedy wiersze mają już swoje położenie.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
        {
            // A code with no row returns early, so the request stays pending.
            if (!_wierszeFunkcji.TryGetValue(kod, out var wiersz)) return;
            _kodFunkcjiDoPokazania = null;

            // The row's position is measured only when the row sits inside the scroll content,
            // because TransformToAncestor needs that ancestor link.
            if (Przewijanie.Content is Visual zawartosc && wiersz.IsDescendantOf(zawartosc))
            {
                // This is the row's top-left corner in content coordinates, i.e. its distance from
                // the top of the scrollable area.
                var polozenie = wiersz.TransformToAncestor(zawartosc).Transform(new Point(0, 0));
                // Leaves 40 px above the row and never goes below zero. Y=25 gives -15, clamped to
                // 0. Y=300.4 gives 260.4, rounded to 260.
                Przewijanie.ScrollToVerticalOffset(Math.Max(0, Math.Round(polozenie.Y - 40)));
            }

            // Krótkie potwierdzenie wzrokowe: ramka wiersza rozbłyska i gaśnie.
            if (wiersz is Grid swiatlo && swiatlo.Children.Count > 1
                                       && swiatlo.Children[1] is Border ramka)
                ramka.BeginAnimation(OpacityProperty, new System.Windows.Media.Animation.DoubleAnimation
                {
                    From = 1, To = 0, Duration = new Duration(TimeSpan.FromMilliseconds(1400)),
                    EasingFunction = new System.Windows.Media.Animation.CubicEase
                      { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }
                });
        }));
    }

    /// <summary>
    /// Order matters: subscribe, build, jump to the top, then queue the pending scroll. The queued
    /// scroll runs after layout, so it overrides ScrollToHome.
    /// </summary>
    private void PoWczytaniu(object sender, RoutedEventArgs e)
    {
        // Paired with the unsubscribe in PoZwolnieniu, so repeated load and unload cycles never
        // leave two handlers attached.
        _stan.PropertyChanged += PoZmianieStanu;
        Zbuduj();
        Przewijanie.ScrollToHome();
        PrzewinDoFunkcji();
    }

    private void PoZwolnieniu(object sender, RoutedEventArgs e)
    {
        // Stops a pending hide tick so it does not fire after unload.
        _licznikChmurki?.Stop();
        _stan.PropertyChanged -= PoZmianieStanu;
    }

    /// <summary>
    /// Only four property names are handled and the rest are ignored. Komunikat shows the bubble,
    /// Trwa updates the overlay, Pozycja rebuilds everything, PotrzebnaWycena rebuilds only the
    /// action row.
    /// </summary>
    private void PoZmianieStanu(object? nadawca, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(StanSzczegolow.Komunikat):
                PokazChmurke();
                break;

            case nameof(StanSzczegolow.Trwa):
                OdswiezZaslone();
                break;

            case nameof(StanSzczegolow.Pozycja):
                Zbuduj();
                break;

            case nameof(StanSzczegolow.PotrzebnaWycena):
                // Uses the current item because only the actions depend on the quote flag.
                ZbudujAkcje(_stan.Pozycja);
                break;
        }
    }

    // ---------------------------------------------------------------- budowa

    private void Zbuduj()
    {
        // Read once, so every part below is built from the same item.
        var pozycja = _stan.Pozycja;
        PastylkaGlowna.Stan = pozycja.Stan;
        PastylkaGlowna.Tekst = pozycja.EtykietaStanu;
        TytulLicencji.Text = _stan.TytulKarty;
        ZdanieStanu.Text = pozycja.Zdanie;

        KolkoWaznosci.Udzial = pozycja.UdzialWaznosci;
        KolkoWaznosci.Liczba = pozycja.DniDoKoncaTekst;
        // TryFindResource returns null for a missing key, which leaves the ring without a colour
        // instead of throwing.
        KolkoWaznosci.Barwa = (Brush)TryFindResource(KartaLicencji.KluczBarwyWaznosci(pozycja));

        // Without a license the pill stays Ok. With one it warns when used seats reach the
        // maximum: 3 of 3 or 4 of 3 warn, 2 of 3 is Ok. A maximum of 0 with 0 used also warns.
        PastylkaStanowisk.Stan = !_stan.MaLicencje ? StanPanelu.Ok
            : pozycja.UrzadzeniaUzyte >= pozycja.UrzadzeniaMax ? StanPanelu.Ostrzezenie : StanPanelu.Ok;
        // The noun form is picked from the three given forms by UrzadzeniaMax and appended to the
        // count text.
        PastylkaStanowisk.Tekst = !_stan.MaLicencje ? "brak licencji"
            : pozycja.UrzadzeniaTekst + " " +
              OdmianaPolska.Forma(pozycja.UrzadzeniaMax, "stanowisko", "stanowiska", "stanowisk");
        NazwaKomputera.Text = _stan.NazwaKomputera + " — ten komputer";

        // The ribbon goes first because it sets _brakKlucza and refreshes the demo button.
        ZbudujWstazke(pozycja);
        ZbudujWskazniki(pozycja);
        ZbudujLimity(pozycja);
        ZbudujMiejsceStanowiska();
        ZbudujAkcje(pozycja);

        // Refreshing the overlay last keeps it visible when a rebuild happens during a running
        // operation.
        OdswiezZaslone();
    }

    /// <summary>
    /// Wstążka na górze ekranu: barwa, ikona i zdanie wg stanu licencji oraz
    /// jedno działanie (synchronizacja, przedłużenie, zakup albo aktywacja).
    /// </summary>
    private void ZbudujWstazke(PozycjaLicencji pozycja)
    {
        // Recomputed on every build, so loading a key hides the demo button on the next rebuild.
        _brakKlucza = string.IsNullOrWhiteSpace(pozycja.Klucz);
        OdswiezWejscieDemo();

        // Stan jeszcze nieznany: wstążka tylko wtedy, gdy ten komputer czeka na aktywację.
        if (pozycja.Stan == StanPanelu.Nieznany)
        {
            // An unknown state shows the ribbon only for activation. The early return skips the
            // button reset below.
            if (_stan.WymagaAktywacjiTegoKomputera) WstazkaAktywacji();
            else Wstazka.Visibility = Visibility.Collapsed;
            return;
        }

        // These resets run before any branch, so a button or activation path left by the previous
        // build cannot remain.
        Wstazka.Visibility = Visibility.Visible;
        AkcjaWstazki.Visibility = Visibility.Collapsed;
        AkcjaWstazkiZakup.Visibility = Visibility.Collapsed;
        _drogaWstazki = DrogaWstazki.Nigdzie;

        // Alarm gets alarm colours and icon, Ostrzezenie gets warning colours with the clock icon,
        // and every other state gets accent colours with the trial icon.
        var (tlo, obwod, barwa, ikona) = pozycja.Stan switch
        {
            StanPanelu.Alarm => ("Pridefen.AlarmTlo", "Pridefen.AlarmObwod", "Pridefen.Alarm", "Pridefen.Ikona.Alarm"),
            StanPanelu.Ostrzezenie => ("Pridefen.OstrzezenieTlo", "Pridefen.OstrzezenieObwod", "Pridefen.Ostrzezenie", "Pridefen.Ikona.Zegar"),
            _ => ("Pridefen.AkcentTlo", "Pridefen.AkcentObwod", "Pridefen.Akcent", "Pridefen.Ikona.Proba"),
        };

        // Brushes and geometry are looked up once. A theme change takes effect only on the next
        // rebuild, and a missing key gives null.
        Wstazka.Background = (Brush)TryFindResource(tlo);
        Wstazka.BorderBrush = (Brush)TryFindResource(obwod);
        IkonaWstazki.Stroke = (Brush)TryFindResource(barwa);
        IkonaWstazki.Data = (System.Windows.Media.Geometry)TryFindResource(ikona);

        // Every state other than Alarm and Ostrzezenie is titled as the demo version.
        TytulWstazki.Text = pozycja.Stan switch
        {
            StanPanelu.Alarm => "Program jest zablokowany",
            StanPanelu.Ostrzezenie => "Licencja wymaga uwagi",
            _ => "Pracujesz na wersji demonstracyjnej",
        };
        // The path branch below may extend this sentence.
        TrescWstazki.Text = pozycja.Zdanie;

        // Bez klucza jedyną drogą jest zakup (jeśli host na niego pozwala).
        if (string.IsNullOrWhiteSpace(pozycja.Klucz))
        {
            // MoznaKupowac is read at build time, so changing it later takes effect on the next
            // Zbuduj.
            AkcjaWstazki.Visibility = Visibility.Collapsed;
            AkcjaWstazkiZakup.Visibility = MoznaKupowac ? Visibility.Visible : Visibility.Collapsed;
            return;
        }

        // Priority: a blocked license that cannot be extended gets sync, otherwise payment gets
        // extend, otherwise the path to the full version is appended. When none applies, the
        // ribbon shows no button.
        if (pozycja.Stan == StanPanelu.Alarm && !pozycja.MoznaPrzedluzyc)
        {
            AkcjaWstazki.Content = "Synchronizuj teraz";
            // Because a Command is set, the constructor's Click handler returns early and only the
            // command runs.
            AkcjaWstazki.Command = _stan.Synchronizuj;
            AkcjaWstazki.Visibility = Visibility.Visible;
        }
        else if (_stan.MoznaPlacic)
        {
            AkcjaWstazki.Content = "Przedłuż licencję";
            AkcjaWstazki.Command = _stan.Zaplac;
            AkcjaWstazki.Visibility = Visibility.Visible;
        }
        else if (_stan.DrogaDoWersjiPelnej != null)
        {
            // The path text is appended after one space, e.g. sentence + " " + path.
            TrescWstazki.Text = pozycja.Zdanie + " " + _stan.DrogaDoWersjiPelnej;
            AkcjaWstazki.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Wstążka dla komputera, który nie jest jeszcze aktywowany: przycisk
    /// wywołuje <see cref="PoproszonoOAktywacje"/>.
    /// </summary>
    private void WstazkaAktywacji()
    {
        // Styled like the default ribbon, but with its own title, text and button.
        Wstazka.Visibility = Visibility.Visible;
        AkcjaWstazkiZakup.Visibility = Visibility.Collapsed;
        // Together with the null Command below, this routes the click to PoproszonoOAktywacje.
        _drogaWstazki = DrogaWstazki.Aktywacja;

        Wstazka.Background = (Brush)TryFindResource("Pridefen.AkcentTlo");
        Wstazka.BorderBrush = (Brush)TryFindResource("Pridefen.AkcentObwod");
        IkonaWstazki.Stroke = (Brush)TryFindResource("Pridefen.Akcent");
        IkonaWstazki.Data = (System.Windows.Media.Geometry)TryFindResource("Pridefen.Ikona.Proba");

        TytulWstazki.Text = "Ten komputer nie jest jeszcze aktywowany";
        TrescWstazki.Text = _stan.ZdanieBrakuAktywacji;
        AkcjaWstazki.Content = "Aktywuj ten komputer";
        // The Command must be cleared, or a command left by an earlier build would run instead of
        // the activation event.
        AkcjaWstazki.Command = null;
        AkcjaWstazki.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Mierniki na czele: praca bez połączenia (gdy jest licencja), funkcja
    /// główna (gdy jest) i zajęte stanowiska.
    /// </summary>
    private void ZbudujWskazniki(PozycjaLicencji pozycja)
    {
        // Cleared on each build so meters do not pile up across rebuilds.
        Wskazniki.Children.Clear();

        // Offline meter, shown only with a license. It is alarm when days offline exceed the
        // limit, warning when the remaining share is below 0.4 (e.g. 0.3), and ok otherwise.
        if (_stan.MaLicencje)
            Wskazniki.Children.Add(Wskaznik(pozycja.UdzialOffline, pozycja.DniOfflineZostaloTekst, "dni",
                pozycja.DniOffline > pozycja.LimitOffline ? "Pridefen.Alarm"
                    : pozycja.UdzialOffline < 0.4 ? "Pridefen.Ostrzezenie" : "Pridefen.Ok",
                "Praca bez połączenia", $"Limit {pozycja.LimitOffline} dni. Ostatnio: {pozycja.OstatniaSyncTekst}."));

        // May be null, and then no function meter is added.
        var glowna = pozycja.FunkcjaGlowna;
        // Token-billed functions with a known percentage use it directly: 85 becomes 0.85. The
        // colour comes from PasekLimitu.KluczBarwy.
        if (glowna is { RozliczanaWTokenach: true, ProcentZuzycia: { } procent })
        {
            var udzial = procent / 100.0;
            Wskazniki.Children.Add(Wskaznik(udzial, ZdaniaFunkcji.ProcentTekst(glowna), "limitu",
                PasekLimitu.KluczBarwy(udzial), glowna.Nazwa, ZdaniaFunkcji.PodpisWskaznika(glowna)));
        }
        else if (glowna != null)
        {
            // Requires Limit to have a value, since Value on an empty Nullable throws. 45 of 50
            // gives 0.9, which shows "90%" in alarm colour. 40 of 50 gives 0.8, a warning.
            var udzial = (double)glowna.Uzyte / glowna.Limit.Value;
            Wskazniki.Children.Add(Wskaznik(udzial, Math.Round(udzial * 100) + "%", "limitu",
                udzial >= 0.9 ? "Pridefen.Alarm" : udzial >= 0.75 ? "Pridefen.Ostrzezenie" : "Pridefen.Ok",
                glowna.Nazwa, $"{glowna.Uzyte} z {glowna.Limit} {glowna.Jednostka}"));
        }

        // A maximum of zero gives a full ring (1) instead of dividing by zero. 2 of 4 gives 0.5.
        var stanowiska = pozycja.UrzadzeniaMax > 0 ? (double)pozycja.UrzadzeniaUzyte / pozycja.UrzadzeniaMax : 1;
        // No license gives the neutral line colour, a full seat count gives alarm, and a share of
        // at least 0.75 gives warning. For example 3 of 4 = 0.75 warns.
        Wskazniki.Children.Add(Wskaznik(stanowiska, pozycja.UrzadzeniaWKolku, string.Empty,
            !_stan.MaLicencje ? "Pridefen.Kreska"
                : pozycja.UrzadzeniaMax > 0 && pozycja.UrzadzeniaUzyte >= pozycja.UrzadzeniaMax ? "Pridefen.Alarm"
                : pozycja.UrzadzeniaMax > 0 && stanowiska >= 0.75 ? "Pridefen.Ostrzezenie" : "Pridefen.Ok",
            "Aktywne urządzenia",
            !_stan.MaLicencje ? "Stanowiska policzymy, gdy licencja bedzie wgrana."
                : pozycja.UrzadzeniaUzyte > 0 ? "Ten komputer zajmuje jedno stanowisko."
                : "Ten komputer nie zajmuje jeszcze stanowiska."));
    }

    /// <summary>
    /// Builds one meter card: ring on the left, title and caption on the right.
    /// </summary>
    private UIElement Wskaznik(double udzial, string liczba, string opis, string barwa, string tytul, string podpis)
    {
        var kolko = new KolkoPostepu
        {
            Udzial = udzial, Liczba = liczba, Opis = opis, Promien = 24, Grubosc = 6,
            RozmiarLiczby = 15,
            VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0)
        };
        // A resource reference, not a one-time lookup, so the ring colour follows theme changes.
        kolko.SetResourceReference(KolkoPostepu.BarwaProperty, barwa);

        var tresc = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        var naglowek = new TextBlock { Text = tytul, FontWeight = FontWeights.Bold };
        naglowek.SetResourceReference(StyleProperty, "Pridefen.Styl.Tekst");
        // Set after the style, as a local value that overrides the style's font size.
        naglowek.FontSize = 13;
        tresc.Children.Add(naglowek);

        var etykieta = new TextBlock { Text = podpis, Margin = new Thickness(0, 2, 0, 0) };
        etykieta.SetResourceReference(StyleProperty, "Pridefen.Styl.TekstTrzeci");
        tresc.Children.Add(etykieta);

        var ladunek = new StackPanel { Orientation = Orientation.Horizontal };
        ladunek.Children.Add(kolko);
        ladunek.Children.Add(tresc);

        var rama = new Border
        {
            Child = ladunek, Padding = new Thickness(14, 12, 14, 12), Margin = new Thickness(0, 0, 12, 0)
        };
        rama.SetResourceReference(StyleProperty, "Pridefen.Styl.Karta");
        return rama;
    }

    /// <summary>
    /// Lista funkcji licencji: każdy rodzaj wiersza budowany jest swoją metodą,
    /// w oprawie zapamiętanej pod kodem funkcji.
    /// </summary>
    private void ZbudujLimity(PozycjaLicencji pozycja)
    {
        // The row list and the code map are cleared together, so the map never points at removed
        // rows.
        ListaLimitow.Children.Clear();
        _wierszeFunkcji.Clear();
        // Tracks whether any row has been added. It drives both the separators and the empty
        // message.
        var pierwszy = true;
        // Rows come from ZdaniaFunkcji.Wiersze, which also receives whether package purchase is
        // available.
        foreach (var wiersz in ZdaniaFunkcji.Wiersze(pozycja, _stan.ZakupPakietuDostepny))
        {
            // A separator goes before every row except the first, so separators only appear
            // between rows.
            if (!pierwszy)
            {
                var sep = new Border
                {
                    BorderThickness = new Thickness(0, 1, 0, 0), Margin = new Thickness(0, 14, 0, 14),
                    SnapsToDevicePixels = true
                };
                sep.SetResourceReference(Border.BorderBrushProperty, "Pridefen.Kreska");
                ListaLimitow.Children.Add(sep);
            }

            // Licznik and Zuzycie have their own builders. Any other kind gets the plain row.
            FrameworkElement wierszEl = wiersz.Rodzaj switch
            {
                RodzajWierszaFunkcji.Licznik => WierszLicznika(wiersz),
                RodzajWierszaFunkcji.Zuzycie => WierszZuzycia(wiersz),
                _ => WierszZwykly(wiersz),
            };

            // The map stores the frame, not the inner row, because the scroll flash expects a Grid
            // with the Border at index 1. With codes that repeat ignoring case, the last row wins.
            var oprawa = Oprawa(wierszEl);
            _wierszeFunkcji[wiersz.Funkcja.Kod] = oprawa;
            ListaLimitow.Children.Add(oprawa);
            pierwszy = false;
        }

        // Brak funkcji to nie brak licencji i nie wolno udawać, że tak jest.
        if (pierwszy)
        {
            // An empty list says something different with and without a license, so that no
            // functions is not mistaken for no license.
            var tekst = new TextBlock
            {
                Text = _stan.MaLicencje
                    ? "Ta licencja nie ma osobnych funkcji — program działa w całości na jej terminie."
                    : "Funkcje pokażemy, gdy licencja będzie wgrana.",
                TextWrapping = TextWrapping.Wrap
            };
            tekst.SetResourceReference(StyleProperty, "Pridefen.Styl.TekstTrzeci");
            ListaLimitow.Children.Add(tekst);
        }
    }

    /// <summary>Wiersz z niewidoczną ramką nad zawartością — rozbłyska przy przewinięciu do funkcji.</summary>
    private static Grid Oprawa(FrameworkElement zawartosc)
    {
        // The negative margin pulls the 4 px border outward around the content. Opacity 0 keeps it
        // hidden until the flash, and since it is not hit-testable, clicks reach the content.
        var ramka = new Border
        {
            Margin = new Thickness(-4),
            BorderThickness = new Thickness(4),
            Opacity = 0,
            IsHitTestVisible = false,
        };
        ramka.SetResourceReference(Border.BorderBrushProperty, "Pridefen.OkObwod");
        ramka.SetResourceReference(Border.CornerRadiusProperty, "Pridefen.Zaokraglenie.Srednie");
        // Child order is relied on: content at index 0, frame at index 1.
        return new Grid { Children = { zawartosc, ramka } };
    }

    /// <summary>
    /// Wraps the plain counter bar and adds the buy button below it only when the row asks for one.
    /// </summary>
    private FrameworkElement WierszLicznika(WierszFunkcji wiersz)
    {
        // Calls the static overload that takes the function itself.
        var pasek = WierszLicznika(wiersz.Funkcja);
        if (!wiersz.PokazDokupPakiet) return pasek;

        var dokup = PrzyciskDokupPakiet(wiersz);
        dokup.HorizontalAlignment = HorizontalAlignment.Right;
        dokup.Margin = new Thickness(0, 10, 0, 0);
        return new StackPanel { Children = { pasek, dokup } };
    }

    /// <summary>Licznik funkcji: pasek z nazwą, zużyciem, limitem i podpisem.</summary>
    private static FrameworkElement WierszLicznika(PozycjaFunkcji funkcja) =>
        new PasekLimitu
        {
            Nazwa = funkcja.Nazwa, Uzyte = funkcja.Uzyte, Limit = funkcja.Limit!.Value,
            Jednostka = funkcja.Jednostka, Podpis = funkcja.Podpis, BrakDanych = funkcja.BrakDanych
        };

    /// <summary>Wiersz funkcji bez licznika: nazwa, termin i ewentualny przycisk zakupu.</summary>
    private static FrameworkElement WierszZwykly(WierszFunkcji wiersz)
    {
        // Text takes the remaining width, and the purchase button takes only the width it needs on
        // the right.
        var siatka = new Grid();
        siatka.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        siatka.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var sekuwencja = new StackPanel();
        sekuwencja.Children.Add(NazwaZPastylka(wiersz));
        // The term sentence is coloured by its weight through Zdanie.
        sekuwencja.Children.Add(Zdanie(wiersz.ZdanieTerminu, wiersz.WagaTerminu, new Thickness(0, 2, 0, 0)));
        siatka.Children.Add(sekuwencja);

        // The button appears only when the row supplies a label. It is built by the same helper as
        // the other purchase buttons.
        if (wiersz.NapisAkcji != null)
        {
            var zakup = PrzyciskZakupu(wiersz.NapisAkcji, glowny: true, wiersz.PodpowiedzZakupu);
            zakup.Margin = new Thickness(16, 0, 0, 0);
            zakup.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetColumn(zakup, 1);
            siatka.Children.Add(zakup);
        }

        return siatka;
    }

    /// <summary>
    /// From top to bottom: name with pill, term sentence, usage header with renewal text, bar,
    /// optional exhaustion sentence, package box, and a footer with explanation and buy button.
    /// </summary>
    private FrameworkElement WierszZuzycia(WierszFunkcji wiersz)
    {
        var funkcja = wiersz.Funkcja;
        var sekuwencja = new StackPanel();

        sekuwencja.Children.Add(NazwaZPastylka(wiersz));
        sekuwencja.Children.Add(Zdanie(wiersz.ZdanieTerminu, wiersz.WagaTerminu, new Thickness(0, 2, 0, 0)));

        var grupa = new Grid { Margin = new Thickness(0, 12, 0, 6) };
        grupa.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grupa.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var nazwa = new TextBlock
        {
            Text = wiersz.NaglowekZuzycia, FontWeight = FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Bottom
        };
        nazwa.SetResourceReference(StyleProperty, "Pridefen.Styl.Tekst");
        grupa.Children.Add(nazwa);

        // Renewal text is added only when it is non-empty, leaving the header alone in its row.
        if (!string.IsNullOrEmpty(wiersz.ZdanieOdnowienia))
        {
            var odnowienie = new TextBlock
            {
                Text = wiersz.ZdanieOdnowienia, Margin = new Thickness(14, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Bottom
            };
            odnowienie.SetResourceReference(StyleProperty, "Pridefen.Styl.TekstTrzeci");
            Grid.SetColumn(odnowienie, 1);
            grupa.Children.Add(odnowienie);
        }

        sekuwencja.Children.Add(grupa);
        // A bar without a name, since the header above already names it. Limit must have a value
        // here.
        sekuwencja.Children.Add(new PasekLimitu
        {
            Uzyte = funkcja.Uzyte, Limit = funkcja.Limit!.Value, BrakDanych = funkcja.BrakDanych
        });

        // Shown only when the row provides an exhaustion sentence.
        if (wiersz.ZdanieWyczerpania != null)
            sekuwencja.Children.Add(Zdanie(wiersz.ZdanieWyczerpania, wiersz.WagaWyczerpania, new Thickness(0, 8, 0, 0)));

        sekuwencja.Children.Add(Pakiet(wiersz));

        // Stopka: wyjaśnienie po lewej, „Dokup pakiet” po prawej.
        var dolny = new Grid { Margin = new Thickness(0, 14, 0, 0) };
        dolny.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        dolny.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var wyjasnienie = Zdanie(wiersz.StopkaZuzycia, WagaTekstu.Zwykla, new Thickness(0, 0, 16, 0));
        wyjasnienie.VerticalAlignment = VerticalAlignment.Center;
        // The width cap makes long explanations wrap instead of crowding the buy button.
        wyjasnienie.MaxWidth = 340;
        wyjasnienie.HorizontalAlignment = HorizontalAlignment.Left;
        dolny.Children.Add(wyjasnienie);

        // Usage rows always show the buy button. It is enabled only when the row allows it.
        var dokup = PrzyciskDokupPakiet(wiersz);
        Grid.SetColumn(dokup, 1);
        dolny.Children.Add(dokup);
        sekuwencja.Children.Add(dolny);

        return sekuwencja;
    }

    /// <summary>Przycisk „Dokup pakiet” — aktywny tylko wtedy, gdy wiersz na to pozwala.</summary>
    private Button PrzyciskDokupPakiet(WierszFunkcji wiersz)
    {
        // PrzyciskZakupu returns the button disabled, with its tooltip still shown.
        var przycisk = PrzyciskZakupu("Dokup pakiet", glowny: wiersz.DokupPakietGlowny, wiersz.PodpowiedzDokupPakietu);
        przycisk.VerticalAlignment = VerticalAlignment.Center;

        if (wiersz.DokupPakietAktywny)
        {
            // Removes the local IsEnabled=false, so the Button's enabled state comes from the
            // command's CanExecute.
            przycisk.ClearValue(IsEnabledProperty);
            przycisk.Command = _stan.DokupPakiet;
            // The function code is the parameter, so one DokupPakiet command serves every row.
            przycisk.CommandParameter = wiersz.Funkcja.Kod;
        }

        return przycisk;
    }

    /// <summary>
    /// Ramka pakietu dodatkowego pod zużyciem funkcji: bez pakietu podpis i zdanie
    /// o jego braku, z pakietem cienki pasek jego zużycia i podpis.
    /// </summary>
    private static FrameworkElement Pakiet(WierszFunkcji wiersz)
    {
        var siatka = new StackPanel();

        var naglowekPakietu = new TextBlock { Text = "Pakiet dodatkowy", VerticalAlignment = VerticalAlignment.Bottom };
        naglowekPakietu.SetResourceReference(StyleProperty, "Pridefen.Styl.Etykieta");

        // Without a package, header and caption share one grid row, with an optional explanation
        // sentence below.
        if (!wiersz.MaPakiet)
        {
            var grupa = new Grid { Margin = new Thickness(0, 0, 0, 6) };
            grupa.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grupa.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grupa.Children.Add(naglowekPakietu);

            var deklaracja = new TextBlock
            {
                Text = wiersz.PodpisPakietu, Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Bottom
            };
            deklaracja.SetResourceReference(StyleProperty, "Pridefen.Styl.TekstTrzeci");
            Grid.SetColumn(deklaracja, 1);
            grupa.Children.Add(deklaracja);
            siatka.Children.Add(grupa);

            if (wiersz.ZdanieBrakuPakietu != null)
                siatka.Children.Add(Zdanie(wiersz.ZdanieBrakuPakietu, WagaTekstu.Zwykla, new Thickness(0)));
        }
        else
        {
            naglowekPakietu.Margin = new Thickness(0, 0, 0, 6);
            siatka.Children.Add(naglowekPakietu);

            // The share is drawn on a thin bar with limit 1000: 0.4567 becomes 457 of 1000, a
            // resolution of a tenth of a percent.
            if (wiersz.UdzialPakietu is { } udzial)
                siatka.Children.Add(new PasekLimitu { Cienki = true, Uzyte = (int)Math.Round(udzial * 1000), Limit = 1000 });

            // A 5 px top gap is added only when the bar above is present.
            siatka.Children.Add(Zdanie(wiersz.PodpisPakietu, wiersz.WagaPakietu, new Thickness(0, wiersz.UdzialPakietu.HasValue ? 5 : 0, 0, 0)));
        }

        var ramka = new Border
        {
            Child = siatka,
            Margin = new Thickness(0, 14, 0, 0),
            Padding = new Thickness(14, 12, 14, 12),
            BorderThickness = new Thickness(1),
        };
        // Theme resources are set as references, so they follow theme changes.
        ramka.SetResourceReference(Border.BackgroundProperty,      "Pridefen.Papier2");
        ramka.SetResourceReference(Border.BorderBrushProperty,     "Pridefen.Kreska");
        ramka.SetResourceReference(Border.CornerRadiusProperty,    "Pridefen.Zaokraglenie.Srednie");
        return ramka;
    }

    /// <summary>Wspólny układ nazwy funkcji i pastylki jej stanu.</summary>
    private static FrameworkElement NazwaZPastylka(WierszFunkcji wiersz)
    {
        // A WrapPanel lets the pill move below the name when width runs short.
        var panel = new WrapPanel();
        var nazwa = new TextBlock
        {
            Text = wiersz.Funkcja.Nazwa, FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center
        };
        nazwa.SetResourceReference(StyleProperty, "Pridefen.Styl.Tekst");
        panel.Children.Add(nazwa);
        panel.Children.Add(new PastylkaStanu
        {
            Stan = wiersz.StanPastylki, Tekst = wiersz.TekstPastylki, VerticalAlignment = VerticalAlignment.Center
        });
        return panel;
    }

    /// <summary>
    /// All secondary sentences share the third-text style. Only warning and alarm weights override
    /// the colour.
    /// </summary>
    private static TextBlock Zdanie(string tekst, WagaTekstu waga, Thickness margines)
    {
        var tekstBlok = new TextBlock { Text = tekst, TextWrapping = TextWrapping.Wrap, Margin = margines };
        tekstBlok.SetResourceReference(StyleProperty, "Pridefen.Styl.TekstTrzeci");

        var klucz = KluczBarwyZdania(waga);
        // For other weights the style's foreground stays in place.
        if (klucz != null) tekstBlok.SetResourceReference(TextBlock.ForegroundProperty, klucz);

        return tekstBlok;
    }

    /// <summary>
    /// Maps a weight to a colour key. Zwykla and any other weight return null, meaning no override.
    /// </summary>
    internal static string? KluczBarwyZdania(WagaTekstu waga) => waga switch
    {
        WagaTekstu.Ostrzezenie => "Pridefen.Ostrzezenie",
        WagaTekstu.Alarm => "Pridefen.Alarm",
        _ => null,
    };

    /// <summary>
    /// Created disabled. Only PrzyciskDokupPakiet enables a button, by clearing that value and
    /// attaching a command.
    /// </summary>
    private static Button PrzyciskZakupu(string napis, bool glowny, string? podpowiedz)
    {
        var przycisk = new Button
        {
            Content = napis, IsEnabled = false, ToolTip = podpowiedz
        };
        // The primary flag picks the stronger button style.
        przycisk.SetResourceReference(StyleProperty, glowny ? "Pridefen.Styl.PrzyciskGlowny" : "Pridefen.Styl.Przycisk");

        // Podpowiedź ma być widoczna także na wyłączonym przycisku.
        ToolTipService.SetShowOnDisabled(przycisk, true);
        return przycisk;
    }

    // ------------------------------------------------ miejsce sprzętu na stanowiska

    /// <summary>
    /// Wyjaśnienie stanowiska i — gdy ten komputer można aktywować — przycisk aktywacji
    /// albo prośby o zwolnienie zajętego stanowiska.
    /// </summary>
    private void ZbudujMiejsceStanowiska()
    {
        // The explanation is refreshed on every build, whether or not a button follows.
        WyjasnienieStanowiska.Text = _stan.WyjasnienieStanowiska;
        // No button unless this computer can be activated. A taken seat offers the release
        // request, otherwise activation is offered.
        MiejsceStanowiska.Content = !_stan.MoznaAktywowacTenKomputer
            ? null
            : _stan.StanowiskoZajete ? PrzyciskProsbyOZwolnienie() : PrzyciskAktywacjiKomputera();
    }

    private UIElement PrzyciskAktywacjiKomputera()
    {
        var przycisk = new Button { Content = "Aktywuj ten komputer" };
        przycisk.SetResourceReference(StyleProperty, "Pridefen.Styl.Przycisk");
        // Raises the same event as the ribbon and action-row activation buttons.
        przycisk.Click += (_, _) => PoproszonoOAktywacje?.Invoke(this, EventArgs.Empty);
        return przycisk;
    }

    private UIElement PrzyciskProsbyOZwolnienie()
    {
        var przycisk = new Button { Content = "Poproś o zwolnienie stanowiska" };
        przycisk.SetResourceReference(StyleProperty, "Pridefen.Styl.Przycisk");
        przycisk.ToolTip = "Otworzy wiadomość do pomoc@serwis-licencji.example z danymi licencji i nazwą tego komputera.";
        przycisk.Click += (_, _) => PoprosOZwolnienie();
        return przycisk;
    }

    /// <summary>
    /// Tries to open the quote message through the opener. When there is no opener or Otworz
    /// returns false, the text goes to the clipboard.
    /// </summary>
    private void PoprosOWycene()
    {
        if (_otwieracz != null && _otwieracz.Otworz(_stan.AdresProsbyOWycene))
        {
            PokazChmurke("Przygotowaliśmy wiadomość do pomoc@serwis-licencji.example — " +
                         "sprawdź ją i wyślij, a wrócimy z wyceną przedłużenia.");
            return;
        }

        // Bez programu pocztowego treść prośby ląduje w schowku.
        DoSchowka(_stan.TrescProsbyOWycene,
            "Nie udało się otworzyć programu pocztowego. Treść prośby jest w schowku — " +
            "wklej ją do wiadomości na pomoc@serwis-licencji.example.");
    }

    /// <summary>
    /// Same pattern as PoprosOWycene, with the seat-release address and text.
    /// </summary>
    private void PoprosOZwolnienie()
    {
        if (_otwieracz != null && _otwieracz.Otworz(_stan.AdresProsbyOZwolnienie))
        {
            PokazChmurke("Przygotowaliśmy wiadomość do pomoc@serwis-licencji.example — " +
                         "sprawdź ją i wyślij, a zwolnimy stanowisko po naszej stronie.");
            return;
        }

        DoSchowka(_stan.TrescProsbyOZwolnienie,
            "Nie udało się otworzyć programu pocztowego. Treść prośby jest w schowku — " +
            "wklej ją do wiadomości na pomoc@serwis-licencji.example.");
    }

    /// <summary>
    /// Rebuilt from scratch each time in fixed order: payment or top-up, write to us, sync, change
    /// level, activation, report bug.
    /// </summary>
    private void ZbudujAkcje(PozycjaLicencji pozycja)
    {
        RzadAkcji.Children.Clear();

        // Payment takes precedence over top-up. Both run the Zaplac command.
        if (_stan.MoznaPlacic)
        {
            var przedluz = Akcja("Przedłuż licencję", "Pridefen.Styl.PrzyciskDuzy");
            przedluz.Command = _stan.Zaplac;
            RzadAkcji.Children.Add(przedluz);
        }
        else if (_stan.MoznaDoplacic)
        {
            var doplat = Akcja("Dopłać kolejny okres", "Pridefen.Styl.Przycisk");
            doplat.Command = _stan.Zaplac;
            doplat.ToolTip = _stan.WyjasnienieDoplaty;
            RzadAkcji.Children.Add(doplat);
        }

        // Shown only when the state needs a quote. This flag also triggers a rebuild of this row
        // on its own.
        if (_stan.PotrzebnaWycena)
        {
            var napiszDoNas = Akcja("Napisz do nas", "Pridefen.Styl.PrzyciskDuzy");
            napiszDoNas.ToolTip = "Otworzy wiadomość do pomoc@serwis-licencji.example z danymi " +
                                  "licencji i powodem, dla którego przedłużenie się nie otworzyło.";
            napiszDoNas.Click += (_, _) => PoprosOWycene();
            RzadAkcji.Children.Add(napiszDoNas);
        }

        var synchronizuj = Akcja("Odśwież i synchronizuj", "Pridefen.Styl.Przycisk");
        synchronizuj.Command = _stan.Synchronizuj;
        RzadAkcji.Children.Add(synchronizuj);

        // Zmiana poziomu jest wyłączona; podpowiedź podaje powód.
        var poziom = Akcja("Zmień poziom", "Pridefen.Styl.Przycisk");
        // Always disabled. The reason is also written to WyjasnieniePoziomu below.
        poziom.IsEnabled = false;
        poziom.ToolTip = _stan.PowodBrakuZmianyPoziomu;
        RzadAkcji.Children.Add(poziom);

        // Shown only when the state allows repeating activation.
        if (_stan.MoznaPowtorzycAktywacje)
        {
            var aktywuj = Akcja("Aktywuj ten komputer", "Pridefen.Styl.Przycisk");
            aktywuj.Click += (_, _) => PoproszonoOAktywacje?.Invoke(this, EventArgs.Empty);
            RzadAkcji.Children.Add(aktywuj);
        }

        var blad = Akcja("Zgłoś błąd", "Pridefen.Styl.Przycisk");
        blad.Click += (_, _) => ZglosBlad();
        RzadAkcji.Children.Add(blad);

        WyjasnieniePoziomu.Text = _stan.PowodBrakuZmianyPoziomu;
        // A null top-up explanation becomes empty text and collapses the block.
        WyjasnienieDoplaty.Text = _stan.WyjasnienieDoplaty ?? string.Empty;
        WyjasnienieDoplaty.Visibility = _stan.WyjasnienieDoplaty == null
            ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Every action button gets the same spacing, and only the style varies.
    /// </summary>
    private Button Akcja(string napis, string styl)
    {
        var przycisk = new Button { Content = napis, Margin = new Thickness(0, 0, 8, 8) };
        przycisk.SetResourceReference(StyleProperty, styl);
        return przycisk;
    }

    private void ZglosBlad()
    {
        // The bug-report address may be null. In that case the opener is skipped and the clipboard
        // path runs.
        var adres = _stan.AdresZgloszeniaBledu;

        if (_otwieracz != null && adres != null && _otwieracz.Otworz(adres))
        {
            PokazChmurke("Przygotowaliśmy wiadomość do pomoc@serwis-licencji.example — opisz problem u góry i wyślij.");
            return;
        }

        // Nie udało się otworzyć wiadomości — zgłoszenie trafia do schowka.
        DoSchowka(_stan.ZgloszenieDoSchowka, _stan.ZdanieDrogiAwaryjnej);
    }

    /// <summary>
    /// The confirmation appears only after a successful copy. Any exception from Clipboard.SetText
    /// shows the busy-clipboard message instead.
    /// </summary>
    private void DoSchowka(string tekst, string potwierdzenie)
    {
        try
        {
            Clipboard.SetText(tekst);
            PokazChmurke(potwierdzenie);
        }
        catch (Exception)
        {
            PokazChmurke("Nie udało się skopiować — schowek jest zajęty przez inny program.");
        }
    }

    // ----------------------------------------------------------------- chmurka

    private void PokazChmurke(string? tekst = null)
    {
        // Called without text, it shows the state's message, which is how Komunikat changes
        // arrive. An explicit text takes its place.
        var napis = tekst ?? _stan.Komunikat;
        // An empty or whitespace message hides the bubble, so clearing Komunikat also hides it.
        if (string.IsNullOrWhiteSpace(napis))
        {
            Chmurka.Visibility = Visibility.Collapsed;
            return;
        }

        TekstChmurki.Text = napis;
        // Alarm colour is used only for a state message not marked good. Explicit texts always use
        // the neutral colour.
        Chmurka.Background = (Brush)TryFindResource(tekst == null && !_stan.KomunikatJestDobry
            ? "Pridefen.Alarm" : "Pridefen.Atrament");

        Chmurka.Visibility = Visibility.Visible;
        // Fades in over 200 ms on every show, including replacing a visible message.
        Chmurka.BeginAnimation(OpacityProperty, new System.Windows.Media.Animation.DoubleAnimation
        {
            From = 0, To = 1, Duration = new Duration(TimeSpan.FromMilliseconds(200))
        });

        // Stopping the old timer gives each new message its full 5 seconds, so an earlier tick
        // cannot hide it early.
        _licznikChmurki?.Stop();
        _licznikChmurki = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
        // The handler stops its own timer, so the bubble is hidden once per show.
        _licznikChmurki.Tick += (_, _) => { _licznikChmurki.Stop(); Chmurka.Visibility = Visibility.Collapsed; };
        _licznikChmurki.Start();
    }

    private void OdswiezZaslone()
    {
        // The overlay simply follows Trwa, and its text is reset on each refresh.
        var widoczna = _stan.Trwa;
        Zaslona.Visibility = widoczna ? Visibility.Visible : Visibility.Collapsed;
        TekstZaslony.Text = "Łączę się z serwerem licencji…";
    }
}
