/*
 * Runs a single window that shows one screen at a time from a stack of title and content pairs,
 * with the last entry always on display. Every navigation method changes the stack first and then
 * calls Pokaz. Pokaz puts the top content into Scena, sets the back button's mode from the stack
 * depth, rebuilds the breadcrumb trail and slides the screen in. The same window also hosts an
 * in-window confirmation overlay that completes a Task with the user's answer. It also shows a
 * timed status strip that may be requested from any thread.
 */
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Wpf.Motyw;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ZensaLor.Ui.Wpf;

/// <summary>
/// Panel: okno-stos. Przy wchodzeniu ekrany wjeżdżają od prawej, przy
/// cofaniu od lewej. Nad nimi pasek ze ścieżką (okruszkami), przyciskiem
/// powrotu i przełącznikiem tekstu.
/// </summary>
public partial class OknoPanelu : Window
{
    /// <summary>
    /// One stack level: the title shown in the breadcrumb trail and the element placed into Scena
    /// while this level is on top.
    /// </summary>
    private readonly struct PozycjaNawigacji
    {
        public PozycjaNawigacji(string tytul, FrameworkElement zawartosc)
        {
            Tytul = tytul;
            Zawartosc = zawartosc;
        }

        public string Tytul { get; }

        public FrameworkElement Zawartosc { get; }
    }

    /// <summary>
    /// Navigation stack; index 0 is the first breadcrumb and the last element is the screen
    /// currently shown.
    /// </summary>
    private readonly List<PozycjaNawigacji> _stos = new();

    /// <summary>
    /// Shared by the slide and the fade in Wjedz, so both finish together after 380 ms.
    /// </summary>
    private static readonly Duration CzasWejscia = new(TimeSpan.FromMilliseconds(380));
    private static readonly TimeSpan CzasUwagi = TimeSpan.FromSeconds(7);
    /// <summary>
    /// Horizontal start offset in device-independent pixels; its sign chooses the side the screen
    /// enters from.
    /// </summary>
    private const double Przesuniecie = 20;

    /// <summary>
    /// Hides the status strip once CzasUwagi passes; PokazUwage restarts it, so each new message
    /// gets the full 7 seconds.
    /// </summary>
    private readonly DispatcherTimer _licznikUwagi;
    /// <summary>
    /// Pending answer of the open question; null when no question is waiting.
    /// </summary>
    private TaskCompletionSource<bool>? _odpowiedzNaPytanie;
    /// <summary>
    /// Remembered so the back-button click can decide between closing the window and going back one
    /// level.
    /// </summary>
    private TrybPrzyciskuPowrotu _trybPowrotu;

    /// <param name="wariant">Wariant motywu. Gdy nie podano, brany jest wariant systemowy.</param>
    public OknoPanelu(WariantMotywu? wariant = null)
    {
        InitializeComponent();

        WersjaSdk.Text = OpisWersji();
        // The stack is still empty here, so the button is set for depth 0 before any screen is
        // entered.
        UstawPrzyciskPowrotu(TrybPowrotu.Dla(0));

        _licznikUwagi = new DispatcherTimer { Interval = CzasUwagi };
        _licznikUwagi.Tick += (_, _) => SchowajUwage();

        // Preview phase, so Escape is caught at window level before focused controls see it; it
        // only declines an open question and otherwise passes through.
        PreviewKeyDown += (_, zdarzenie) =>
        {
            if (zdarzenie.Key == System.Windows.Input.Key.Escape
                && ZaslonaPytania.Visibility == Visibility.Visible)
            {
                ZamknijPytanie(false);
                zdarzenie.Handled = true;
            }
        };

        // The theme is applied before the brush lookups below, so they resolve against the chosen
        // variant. Background and Foreground receive the brush found at this moment and are left
        // unchanged when a key is missing.
        MenedzerMotywu.Zastosuj(this, wariant ?? MenedzerMotywu.WariantZSystemu());
        if (TryFindResource("Pridefen.Plotno") is Brush plotno)
            Background = plotno;
        if (TryFindResource("Pridefen.Atrament") is Brush atrament)
            Foreground = atrament;
    }

    /// <summary>
    /// Opis wersji panelu i rdzenia SDK do stopki. Pusty, gdy żadnej nie da się ustalić.
    /// </summary>
    private static string OpisWersji()
    {
        // Any exception while reading assembly metadata just leaves the footer empty.
        try
        {
            string? panel = Wersja(typeof(OknoPanelu).Assembly);
            string? rdzen = Wersja(typeof(ZensaLor.SDK.Client.Core.Core.ILicenseClient).Assembly);

            // Each part is included only when known; with both known the result reads e.g. "Panel
            // 1.4.2  ·  Core 2.0.1".
            if (panel is null && rdzen is null)
                return string.Empty;
            if (rdzen is null)
                return "Panel " + panel;
            if (panel is null)
                return "Core " + rdzen;

            return "Panel " + panel + "  ·  Core " + rdzen;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Wersja informacyjna zestawu bez metadanych po „+”, a gdy jej brak,
    /// trzy człony numeru wersji.
    /// </summary>
    private static string? Wersja(Assembly zestaw)
    {
        string? wersja = zestaw
            .GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
            .OfType<AssemblyInformationalVersionAttribute>()
            .FirstOrDefault()?.InformationalVersion;

        if (string.IsNullOrWhiteSpace(wersja))
            wersja = zestaw.GetName().Version?.ToString(3);

        if (string.IsNullOrWhiteSpace(wersja))
            return null;

        // "1.4.2+abc" becomes "1.4.2". A '+' at index 0 fails the plus > 0 test, so that string is
        // kept whole.
        int plus = wersja!.IndexOf('+');
        return (plus > 0 ? wersja.Substring(0, plus) : wersja).Trim();
    }

    /// <summary>Wchodzi na nowy ekran. Wszyscy przodkowie zostają na stosie.</summary>
    public void Wejdz(string tytul, FrameworkElement zawartosc)
    {
        if (zawartosc is null)
            throw new ArgumentNullException(nameof(zawartosc));

        // Pushing keeps all earlier levels, so Wroc and the breadcrumbs can return to them.
        _stos.Add(new PozycjaNawigacji(tytul, zawartosc));
        Pokaz(wstecz: false);
    }

    /// <summary>
    /// Wymienia zawartość bieżącego poziomu bez wchodzenia. Dla ekranu, który sam
    /// przebudowuje widok po zmianie danych: powrót powinien wracać do niego,
    /// a nie przez niego przechodzić.
    /// </summary>
    public void Odswiez(string tytul, FrameworkElement zawartosc)
    {
        if (zawartosc is null)
            throw new ArgumentNullException(nameof(zawartosc));

        // With nothing to replace, refreshing behaves exactly like entering the first screen.
        if (_stos.Count == 0)
        {
            Wejdz(tytul, zawartosc);
            return;
        }

        // Overwrites the top entry in place, so the depth and the back target stay the same while
        // title and content change.
        _stos[_stos.Count - 1] = new PozycjaNawigacji(tytul, zawartosc);
        Pokaz(wstecz: false);
    }

    /// <summary>Cofa się o jeden poziom. Na najwyższym nie robi nic.</summary>
    public void Wroc()
    {
        // The bottom level is never popped, so the stack keeps at least one entry and Pokaz always
        // has a screen to show.
        if (_stos.Count <= 1)
            return;

        _stos.RemoveAt(_stos.Count - 1);
        Pokaz(wstecz: true);
    }

    /// <summary>Cofa się do wskazanego poziomu okruszków (0 = Pulpit).</summary>
    public void WrocDoPoziomu(int indeks)
    {
        // The number of levels to remove comes from StosNawigacji. Zero means nothing changes, and
        // then no animation or rebuild happens.
        int zdjac = StosNawigacji.IleZdjacDoPoziomu(_stos.Count, indeks);
        if (zdjac == 0)
            return;

        // Removes from the top of the stack, so the levels below the target and the target itself
        // stay as they were.
        _stos.RemoveRange(_stos.Count - zdjac, zdjac);
        Pokaz(wstecz: true);
    }

    /// <summary>
    /// Wchodzi na ekran bezpośrednio z Pulpitu, zdejmując ze stosu wszystkie
    /// ekrany ponad nim. Przycisk Wstecz wraca wtedy na Pulpit.
    /// </summary>
    public void WejdzZPulpitu(string tytul, FrameworkElement zawartosc)
    {
        if (zawartosc is null)
            throw new ArgumentNullException(nameof(zawartosc));

        // Trims the stack down to its root as counted by StosNawigacji before pushing, so the new
        // screen sits directly above that root.
        int zdjac = StosNawigacji.IleZdjacPonadKorzeniem(_stos.Count);
        if (zdjac > 0)
            _stos.RemoveRange(_stos.Count - zdjac, zdjac);

        _stos.Add(new PozycjaNawigacji(tytul, zawartosc));
        Pokaz(wstecz: false);
    }

    /// <summary>
    /// Wraca prosto na Pulpit, zrzucając wszystkie ekrany ponad nim.
    /// Na samym Pulpicie nic nie robi.
    /// </summary>
    public void WrocNaPulpit()
    {
        int zdjac = StosNawigacji.IleZdjacPonadKorzeniem(_stos.Count);
        if (zdjac == 0)
            return;

        _stos.RemoveRange(_stos.Count - zdjac, zdjac);
        Pokaz(wstecz: true);
    }

    /// <summary>
    /// Cofa stos do ekranu, którego zawartość spełnia <paramref name="pasuje"/>.
    /// Gdy żaden nie spełnia warunku, stos zostaje bez zmian.
    /// </summary>
    public void ZwinSciezke(Predicate<FrameworkElement> pasuje)
    {
        if (pasuje is null)
            throw new ArgumentNullException(nameof(pasuje));

        // The predicate is wrapped so StosNawigacji sees whole entries while the caller only tests
        // the content element.
        int zdjac = StosNawigacji.IleZdjac(_stos, pozycja => pasuje(pozycja.Zawartosc));
        if (zdjac == 0)
            return;

        _stos.RemoveRange(_stos.Count - zdjac, zdjac);
        Pokaz(wstecz: true);
    }

    /// <summary>
    /// Zadaje pytanie na zasłonie wewnątrz okna. Poprzednie niezakończone
    /// pytanie kończy się odmową.
    ///
    /// <paramref name="niszczaca"/>: potwierdzenie dostaje styl przycisku niszczącego
    /// i nigdy nie jest przyciskiem domyślnym.
    ///
    /// <paramref name="napisOdmowy"/>: własna etykieta odmowy; pusta daje „Anuluj”.
    ///
    /// <paramref name="potwierdzenieDomyslne"/>: Enter potwierdza i fokus trafia na
    /// potwierdzenie; w przeciwnym razie fokus trafia na odmowę.
    /// </summary>
    public Task<bool> ZapytajAsync(
        string tytul,
        string pytanie,
        string napisPotwierdzenia,
        bool niszczaca = false,
        string? napisOdmowy = null,
        bool potwierdzenieDomyslne = false)
    {
        // A still-open earlier question is answered "no" first, so its awaiting caller is never
        // left hanging.
        _odpowiedzNaPytanie?.TrySetResult(false);

        var odpowiedz = new TaskCompletionSource<bool>();
        _odpowiedzNaPytanie = odpowiedz;

        TytulPytania.Text = tytul ?? string.Empty;
        TrescPytania.Text = pytanie ?? string.Empty;
        PrzyciskPotwierdzPytanie.Content = napisPotwierdzenia ?? "Potwierdź";
        // A resource reference rather than a one-time lookup, so the button style follows later
        // theme changes.
        PrzyciskPotwierdzPytanie.SetResourceReference(
            StyleProperty,
            niszczaca ? "Pridefen.Styl.PrzyciskNiszczacy" : "Pridefen.Styl.PrzyciskGlowny");
        PrzyciskAnulujPytanie.Content = string.IsNullOrWhiteSpace(napisOdmowy)
            ? "Anuluj"
            : napisOdmowy;

        // Akcja niszcząca nigdy nie jest wykonywana samym Enterem.
        bool domyslkaNaPotwierdzeniu = potwierdzenieDomyslne && !niszczaca;
        // With IsDefault false, Enter does not press this button; a destructive question therefore
        // always leaves Enter off the confirm button.
        PrzyciskPotwierdzPytanie.IsDefault = domyslkaNaPotwierdzeniu;

        ZaslonaPytania.Visibility = Visibility.Visible;
        // Initial focus follows the Enter default, so a destructive question starts with focus on
        // the decline button.
        if (domyslkaNaPotwierdzeniu)
            PrzyciskPotwierdzPytanie.Focus();
        else
            PrzyciskAnulujPytanie.Focus();
        return odpowiedz.Task;
    }

    private void PrzyciskPotwierdzPytanie_Klik(object nadawca, RoutedEventArgs e)
    {
        ZamknijPytanie(true);
    }

    private void PrzyciskAnulujPytanie_Klik(object nadawca, RoutedEventArgs e)
    {
        ZamknijPytanie(false);
    }

    private void ZamknijPytanie(bool potwierdzone)
    {
        // The field is cleared before the task completes. A continuation that runs inline and
        // opens a new question therefore keeps its new TaskCompletionSource.
        ZaslonaPytania.Visibility = Visibility.Collapsed;
        var odpowiedz = _odpowiedzNaPytanie;
        _odpowiedzNaPytanie = null;
        odpowiedz?.TrySetResult(potwierdzone);
    }

    /// <summary>
    /// Pokazuje krótką uwagę o powodzeniu albo alarmie. Może być wywołana
    /// z dowolnego wątku.
    /// </summary>
    public void PokazUwage(string tekst, bool udalo = true)
    {
        // Blank text is ignored and leaves any current strip as it is.
        if (string.IsNullOrWhiteSpace(tekst))
            return;

        if (!CheckAccess())
        {
            // Queues the same call onto the window's dispatcher thread, where the UI elements
            // below may be touched; the caller returns at once.
            Dispatcher.BeginInvoke(new Action(() => PokazUwage(tekst, udalo)));
            return;
        }

        TekstUwagi.Text = tekst;
        // Four resource keys are chosen together, so background, border, icon stroke and icon
        // shape always match one outcome.
        string klucz, obrysKlucz, brzegKlucz, widocznoscKlucz;
        if (udalo)
        {
            klucz = "Pridefen.OkTlo";
            obrysKlucz = "Pridefen.Ikona.Ptaszek";
            brzegKlucz = "Pridefen.OkObwod";
            widocznoscKlucz = "Pridefen.Ok";
        }
        else
        {
            klucz = "Pridefen.AlarmTlo";
            obrysKlucz = "Pridefen.Ikona.Alarm";
            brzegKlucz = "Pridefen.AlarmObwod";
            widocznoscKlucz = "Pridefen.Alarm";
        }
        PasekUwagi.Background = TryFindResource(klucz) as System.Windows.Media.Brush;
        PasekUwagi.BorderBrush = TryFindResource(brzegKlucz) as System.Windows.Media.Brush;
        IkonaUwagi.Stroke = TryFindResource(widocznoscKlucz) as System.Windows.Media.Brush;
        IkonaUwagi.Data = TryFindResource(obrysKlucz) as System.Windows.Media.Geometry;

        PasekUwagi.Visibility = Visibility.Visible;
        // No From value, so the fade starts at the current opacity and replaces any fade-out still
        // running.
        PasekUwagi.BeginAnimation(OpacityProperty, new DoubleAnimation
        {
            To = 1,
            Duration = new Duration(TimeSpan.FromMilliseconds(200)),
        });

        // Stop then Start restarts the countdown, so a second message within 7 seconds still stays
        // up for the full time.
        _licznikUwagi.Stop();
        _licznikUwagi.Start();
    }

    private void SchowajUwage()
    {
        // Stopped here so the timer does not tick again after a click has already hidden the
        // strip.
        _licznikUwagi.Stop();
        var animacja = new DoubleAnimation
        {
            To = 0,
            Duration = new Duration(TimeSpan.FromMilliseconds(220)),
        };
        // Collapsed only after the fade ends, so the strip fades out visibly instead of vanishing
        // at once.
        animacja.Completed += (_, _) => PasekUwagi.Visibility = Visibility.Collapsed;
        PasekUwagi.BeginAnimation(OpacityProperty, animacja);
    }

    private void PasekUwagi_Klik(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        SchowajUwage();
    }

    /// <summary>
    /// Expects a non-empty stack and reads the top entry as the screen to show.
    /// </summary>
    private void Pokaz(bool wstecz)
    {
        var biezaca = _stos[_stos.Count - 1];
        Scena.Content = biezaca.Zawartosc;
        UstawPrzyciskPowrotu(TrybPowrotu.Dla(_stos.Count));

        // The trail is rebuilt from scratch on every navigation. For titles A, B, C it shows "A  ›
        // B  ›  C", with A and B as links to levels 0 and 1 and C in bold.
        Okruszki.Inlines.Clear();
        for (int i = 0; i < _stos.Count; i++)
        {
            if (i > 0)
            {
                Okruszki.Inlines.Add(new System.Windows.Documents.Run("  ›  ")
                {
                    Foreground = TryFindResource("Pridefen.KreskaMocna") as System.Windows.Media.Brush,
                });
            }

            if (i == _stos.Count - 1)
            {
                Okruszki.Inlines.Add(new System.Windows.Documents.Run(_stos[i].Tytul)
                {
                    FontWeight = FontWeights.Bold,
                    Foreground = TryFindResource("Pridefen.Atrament") as System.Windows.Media.Brush,
                });
            }
            else
            {
                Okruszki.Inlines.Add(OkruszekDoKlikniecia(_stos[i].Tytul, i));
            }
        }

        Wjedz(biezaca.Zawartosc, wstecz);
    }

    /// <summary>
    /// Element ścieżki, który cofa do swojego poziomu. Najechanie myszą
    /// podświetla go i podkreśla, bo bez tego wygląda jak zwykły tekst.
    /// </summary>
    private System.Windows.Documents.Hyperlink OkruszekDoKlikniecia(string tytul, int indeks)
    {
        // Both brushes are looked up once when the link is built; Pokaz rebuilds the links on
        // every navigation anyway.
        var spokojny = TryFindResource("Pridefen.Atrament3") as Brush;
        var podKursorem = TryFindResource("Pridefen.Akcent") as Brush;

        var odnosnik = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run(tytul))
        {
            Foreground = spokojny,
            TextDecorations = null,
            Cursor = System.Windows.Input.Cursors.Hand,
            ToolTip = $"Wróć do: {tytul}",
        };
        // Gives screen readers the same "go back to" text as the tooltip.
        System.Windows.Automation.AutomationProperties.SetName(odnosnik, $"Wróć do: {tytul}");

        odnosnik.MouseEnter += (_, _) =>
        {
            odnosnik.Foreground = podKursorem;
            odnosnik.TextDecorations = System.Windows.TextDecorations.Underline;
        };
        odnosnik.MouseLeave += (_, _) =>
        {
            odnosnik.Foreground = spokojny;
            odnosnik.TextDecorations = null;
        };
        // The level index is captured when the link is built. This stays valid because links are
        // rebuilt whenever the stack changes.
        odnosnik.Click += (_, _) => WrocDoPoziomu(indeks);

        return odnosnik;
    }

    /// <summary>
    /// Screens entered forward start 20 px to the right, screens reached by going back start 20 px
    /// to the left. Each slides to 0 while fading from 0 to 1.
    /// </summary>
    private static void Wjedz(FrameworkElement ekran, bool wstecz)
    {
        // A new transform each time, so any slide still running on the previous transform cannot
        // affect this one.
        var przesuniecie = new TranslateTransform(wstecz ? -Przesuniecie : Przesuniecie, 0);
        ekran.RenderTransform = przesuniecie;
        ekran.Opacity = 0;

        var krzywa = new CubicEase { EasingMode = EasingMode.EaseOut };

        przesuniecie.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation
        {
            To = 0,
            Duration = CzasWejscia,
            EasingFunction = krzywa,
        });

        ekran.BeginAnimation(OpacityProperty, new DoubleAnimation
        {
            To = 1,
            Duration = CzasWejscia,
            EasingFunction = krzywa,
        });
    }

    /// <summary>
    /// Updates the remembered mode, the tooltip, the accessible name and the icon together, so they
    /// always describe what a click will do.
    /// </summary>
    private void UstawPrzyciskPowrotu(TrybPrzyciskuPowrotu tryb)
    {
        _trybPowrotu = tryb;
        bool zamykajacy = tryb == TrybPrzyciskuPowrotu.Zamyka;
        string opis = TrybPowrotu.Opis(tryb);

        // The button stays enabled at every depth; at depth 0 it may be set to close the window,
        // so there is always something to press.
        PrzyciskPowrotu.IsEnabled = true;
        PrzyciskPowrotu.ToolTip = opis;
        System.Windows.Automation.AutomationProperties.SetName(PrzyciskPowrotu, opis);

        // Krzyżyk przy zamykaniu, strzałka w lewo przy cofaniu.
        var ikona = new System.Windows.Shapes.Path
        {
            Data = TryFindResource(zamykajacy ? "Pridefen.Ikona.Zamknij" : "Pridefen.Ikona.Powrot") as Geometry,
            StrokeThickness = 2.2,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            StrokeLineJoin = PenLineJoin.Round,
            Stretch = Stretch.Uniform,
            Width = zamykajacy ? 15 : 19,
            Height = zamykajacy ? 15 : 19,
        };
        // A resource reference, so the icon colour follows theme changes without rebuilding the
        // button.
        ikona.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty, "Pridefen.Atrament");
        PrzyciskPowrotu.Content = ikona;
    }

    private void PrzyciskPowrotu_Klik(object sender, RoutedEventArgs e)
    {
        // W trybie zamykania zamyka okno, w przeciwnym razie cofa o poziom.
        if (_trybPowrotu == TrybPrzyciskuPowrotu.Zamyka)
        {
            Close();
            return;
        }

        Wroc();
    }

    private void PrzelacznikTekstu_Zmiana(object sender, RoutedEventArgs e)
    {
        // Scales the whole panel to 125 % when the switch is checked and back to 100 % otherwise.
        double skala = PrzelacznikTekstu.IsChecked == true ? 1.25 : 1.0;
        var animacja = new DoubleAnimation
        {
            To = skala,
            Duration = new Duration(TimeSpan.FromMilliseconds(220)),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
        };
        // The same animation drives both axes, so width and height scale together and keep the
        // proportions.
        SkalaPanelu.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, animacja);
        SkalaPanelu.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, animacja);
    }
}
