/*
 * Hosts a stack of pages in a WPF window and shows the top one with a short slide-and-fade,
 * rebuilding the breadcrumbs and the back button on each change. Every navigation method edits the
 * private list first and then calls Pokaz, which puts the top entry on the stage; breadcrumb links
 * call back into WrocDoPoziomu with their own index. Two overlays sit above the stage, a yes/no
 * question and a general dialog, and each reports its answer through its own TaskCompletionSource,
 * which completes when the overlay closes or, with false or null, when a newer one replaces it. A
 * notice bar at the bottom fades in and hides after a timer or a click. PokazUwage and UstawKonto
 * re-post themselves to the dispatcher when called off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Wpf.Dialogi;
using ZensaLor.Ui.Wpf.Motyw;

namespace ZensaLor.Ui.Wpf;

/// <summary>
/// Okno panelu i jego stos stronic. Samo okno jest powłoką: nagłówek z przyciskiem
/// powrotu, okruszkami i kontem, scena ze stronicą, stopka z wersją. Wejście na
/// stronicę wjeżdża z prawej, powrót wjeżdża z lewej, <c>380 ms</c>, <c>CubicEase</c>.
/// Nad sceną leżą pasek uwagi, zasłona pytania i zasłona dialogu.
/// </summary>
public partial class OknoPanelu : Window, IOknoDialogow
{
    /// <summary>
    /// Horizontal distance, in device-independent units, from which an entering page slides into
    /// place; Wjedz negates it for backward moves.
    /// </summary>
    private const double Przesuniecie = 20.0;

    /// <summary>
    /// Shared by the slide and the fade in Wjedz, so both animations finish together.
    /// </summary>
    private static readonly Duration CzasWejscia = new(TimeSpan.FromMilliseconds(380));

    /// <summary>Czas, po którym uwaga sama znika.</summary>
    private static readonly TimeSpan CzasUwagi = TimeSpan.FromSeconds(7);

    /// <summary>wynik bieżącego dialogu</summary>
    private TaskCompletionSource<string?>? _wynikDialogu;

    /// <summary>bieżący dialog</summary>
    private DialogPanelu? _dialog;

    /// <summary>
    /// Restarted by every PokazUwage and stopped by SchowajUwage, so only the newest notice's seven
    /// seconds count.
    /// </summary>
    private readonly DispatcherTimer _licznikUwagi;

    /// <summary>
    /// Pending answer of the visible question; null while no question is shown.
    /// </summary>
    private TaskCompletionSource<bool>? _odpowiedzNaPytanie;

    /// <summary>
    /// Kept from the last UstawPrzyciskPowrotu call so the click handler knows whether to close the
    /// window or step back.
    /// </summary>
    private TrybPrzyciskuPowrotu _trybPowrotu;

    internal Nawigator? Nawigator { get; set; }

    /// <summary>
    /// Reads null when no Nawigator is set; a write made without a Nawigator is dropped.
    /// </summary>
    public UslugiKontaFirmy? KontoFirmy
    {
        get => Nawigator?.KontoFirmy;
        set
        {
            if (Nawigator is { } nawigator)
                nawigator.KontoFirmy = value;
        }
    }

    /// <summary>
    /// Raised by the account button's click handler; nothing happens when no handler is attached.
    /// </summary>
    internal event EventHandler? PoproszonoOMojeKonto;

    /// <summary>Opis wersji panelu i biblioteki Core z metadanych zestawów.</summary>
    private static string OpisWersji()
    {
        // Any exception while reading assembly metadata gives an empty footer instead of breaking
        // window construction.
        try
        {
            var panel = Wersja(typeof(OknoPanelu).Assembly);
            var core = Wersja(typeof(SDK.Client.Core.Core.ILicenseClient).Assembly);
            // Example: panel "1.4.0" with core null gives "Panel 1.4.0"; both null gives an empty
            // string, so the footer stays blank.
            return (panel, core) switch
            {
                (null, null) => string.Empty,
                (_, null) => $"Panel {panel}",
                (null, _) => $"Core {core}",
                _ => $"Panel {panel}  ·  Core {core}",
            };
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Prefers the informational version, falls back to the first three parts of the assembly
    /// version, and returns null when neither has text.
    /// </summary>
    private static string? Wersja(Assembly zestaw)
    {
        var atrybut = zestaw.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
            .OfType<AssemblyInformationalVersionAttribute>().FirstOrDefault();
        var tekst = atrybut?.InformationalVersion;
        if (string.IsNullOrWhiteSpace(tekst))
            tekst = zestaw.GetName().Version?.ToString(3);
        if (string.IsNullOrWhiteSpace(tekst))
            return null;
        // Cuts build metadata after '+', so "2.1.0+abc" becomes "2.1.0"; a '+' in the first
        // position is kept because plus must be greater than 0.
        var plus = tekst.IndexOf('+');
        return (plus > 0 ? tekst[..plus] : tekst).Trim();
    }

    /// <summary>stos stronic: tytuł i zawartość każdej; wierzchołek jest na scenie</summary>
    private readonly List<PozycjaNawigacji> _stos = new();

    /// <param name="wariant">
    /// Jawnie wybrany motyw; bez niego działa motyw wybrany z systemu.
    /// </param>
    public OknoPanelu(WariantMotywu? wariant = null)
    {
        // Must come first, since the named elements used below exist only after it.
        InitializeComponent();

        WersjaSdk.Text = OpisWersji();

        // Starts in the mode for an empty stack, so the button works before any page has been
        // entered.
        UstawPrzyciskPowrotu(TrybPowrotu.Dla(0));

        // SchowajUwage stops the timer itself, so the tick fires once per notice.
        _licznikUwagi = new DispatcherTimer { Interval = CzasUwagi };
        _licznikUwagi.Tick += (_, _) => SchowajUwage();

        // Escape w pytaniu odpowiada „nie”; w dialogu zamyka go bez wyniku, o ile dialog na to pozwala.
        PreviewKeyDown += (_, zdarzenie) =>
        {
            // The question is checked first, so if both overlays were visible, Escape answers the
            // question and leaves the dialog alone.
            if (zdarzenie.Key == Key.Escape && ZaslonaPytania.Visibility == Visibility.Visible)
            {
                ZamknijPytanie(false);
                zdarzenie.Handled = true;
            }
            else if (zdarzenie.Key == Key.Escape && ZaslonaDialogu.Visibility == Visibility.Visible)
            {
                // Without a dialog object the default is to close. Handled is set even when the
                // dialog refuses, so Escape does not reach the page underneath.
                if (_dialog?.EscapeZamyka ?? true)
                    ZamknijDialog(null);
                zdarzenie.Handled = true;
            }
        };

        // ramka dialogu nie wychodzi poza wysokość okna
        SizeChanged += (_, _) => DopasujWysokoscDialogu();

        // The theme is applied before the brushes are looked up, so the lookups see the chosen
        // variant; a missing key leaves the window's default.
        MenedzerMotywu.Zastosuj(this, wariant ?? MenedzerMotywu.WariantZSystemu());
        if (TryFindResource("Pridefen.Plotno") is Brush tlo)
            Background = tlo;
        if (TryFindResource("Pridefen.Atrament") is Brush barwaTekstu)
            Foreground = barwaTekstu;
    }

    /// <summary>
    /// Wchodzi na nową stronicę; poprzednia zostaje na stosie pod nią.
    /// </summary>
    public void Wejdz(string tytul, FrameworkElement zawartosc)
    {
        if (zawartosc is null) throw new ArgumentNullException(nameof(zawartosc));
        // Pushes the entry and shows it sliding in from the right; the page below stays on the
        // stack unchanged.
        _stos.Add(new PozycjaNawigacji(tytul, zawartosc));
        Pokaz(wstecz: false);
    }

    /// <summary>Zastępuje wierzchołek stosu; przy pustym stosie wchodzi na stronicę.</summary>
    public void Odswiez(string tytul, FrameworkElement zawartosc)
    {
        if (zawartosc is null) throw new ArgumentNullException(nameof(zawartosc));
        // An empty stack has no top to replace, so this delegates to Wejdz.
        if (_stos.Count == 0)
        {
            Wejdz(tytul, zawartosc);
            return;
        }

        // The old top page is dropped without a backward animation; the new one still slides in
        // from the right.
        _stos[^1] = new PozycjaNawigacji(tytul, zawartosc);
        Pokaz(wstecz: false);
    }

    /// <summary>Zdejmuje wierzchołek; przy jednej stronicy nic nie robi.</summary>
    public void Wroc()
    {
        // The root page is never popped, so once filled the stack keeps at least one entry.
        if (_stos.Count <= 1)
            return;
        _stos.RemoveAt(_stos.Count - 1);
        Pokaz(wstecz: true);
    }

    public void WrocDoPoziomu(int indeks)
    {
        // StosNawigacji works out the count from the stack size and the target index; zero means
        // no change and no animation.
        var ile = StosNawigacji.IleZdjacDoPoziomu(_stos.Count, indeks);
        if (ile == 0)
            return;
        // Removes from the end, so the lower levels keep their order.
        _stos.RemoveRange(_stos.Count - ile, ile);
        Pokaz(wstecz: true);
    }

    /// <summary>Wraca do pulpitu i wchodzi z niego na nową stronicę.</summary>
    public void WejdzZPulpitu(string tytul, FrameworkElement zawartosc)
    {
        if (zawartosc is null) throw new ArgumentNullException(nameof(zawartosc));
        // Pages above the root are trimmed before the push, yet the new page is shown as a forward
        // step and slides in from the right.
        var ile = StosNawigacji.IleZdjacPonadKorzeniem(_stos.Count);
        if (ile > 0)
            _stos.RemoveRange(_stos.Count - ile, ile);
        _stos.Add(new PozycjaNawigacji(tytul, zawartosc));
        Pokaz(wstecz: false);
    }

    public void WrocNaPulpit()
    {
        var ile = StosNawigacji.IleZdjacPonadKorzeniem(_stos.Count);
        // Nothing to remove means nothing is redrawn.
        if (ile == 0)
            return;
        _stos.RemoveRange(_stos.Count - ile, ile);
        Pokaz(wstecz: true);
    }

    /// <summary>Zdejmuje ze stosu stronice wskazane przez <paramref name="pasuje"/>.</summary>
    public void ZwinSciezke(Predicate<FrameworkElement> pasuje)
    {
        if (pasuje is null) throw new ArgumentNullException(nameof(pasuje));
        // The predicate sees only each page's element, not its title; the count from StosNawigacji
        // is then removed from the top of the stack.
        var ile = StosNawigacji.IleZdjac(_stos, (PozycjaNawigacji pozycja) => pasuje(pozycja.Zawartosc));
        if (ile == 0)
            return;
        _stos.RemoveRange(_stos.Count - ile, ile);
        Pokaz(wstecz: true);
    }

    public async Task<bool> ZapytajAsync(string tytul, string pytanie, string napisPotwierdzenia, bool niszczaca = false, string? napisOdmowy = null, bool potwierdzenieDomyslne = false)
    {
        // An earlier unanswered question resolves as false before the new one takes over, so its
        // awaiter is not left waiting.
        _odpowiedzNaPytanie?.TrySetResult(false);
        var czeka = new TaskCompletionSource<bool>();
        _odpowiedzNaPytanie = czeka;

        TytulPytania.Text = tytul ?? string.Empty;
        TrescPytania.Text = pytanie ?? string.Empty;
        // Fallback labels: a null confirmation label becomes "Potwierdź", and a blank or null
        // refusal label becomes "Anuluj".
        PrzyciskPotwierdzPytanie.Content = napisPotwierdzenia ?? "Potwierdź";
        // potwierdzenie operacji niszczącej dostaje styl niszczący
        PrzyciskPotwierdzPytanie.SetResourceReference(StyleProperty,
            niszczaca ? "Pridefen.Styl.PrzyciskNiszczacy" : "Pridefen.Styl.PrzyciskGlowny");
        PrzyciskAnulujPytanie.Content = string.IsNullOrWhiteSpace(napisOdmowy) ? "Anuluj" : napisOdmowy;

        // operacja niszcząca nigdy nie jest domyślna
        var domyslneNaTak = potwierdzenieDomyslne && !niszczaca;
        PrzyciskPotwierdzPytanie.IsDefault = domyslneNaTak;

        ZaslonaPytania.Visibility = Visibility.Visible;
        // Focus goes to the default choice; for a destructive question it always lands on the
        // refusal button.
        if (domyslneNaTak)
            PrzyciskPotwierdzPytanie.Focus();
        else
            PrzyciskAnulujPytanie.Focus();
        // Completes only from ZamknijPytanie, or with false when a newer ZapytajAsync replaces
        // this question.
        return await czeka.Task;
    }

    internal void UstawKonto(string? nazwa, string? opis, bool mojeKonto)
    {
        // Callable from any thread; off the UI thread it re-posts itself and returns at once, so
        // the update happens later.
        if (!CheckAccess())
        {
            Dispatcher.BeginInvoke(() => UstawKonto(nazwa, opis, mojeKonto));
            return;
        }

        // A blank name hides the whole account block; a blank description hides only its own line.
        BlokKonta.Visibility = string.IsNullOrWhiteSpace(nazwa) ? Visibility.Collapsed : Visibility.Visible;
        NazwaKonta.Text = nazwa ?? string.Empty;
        OpisKonta.Text = opis ?? string.Empty;
        OpisKonta.Visibility = string.IsNullOrWhiteSpace(opis) ? Visibility.Collapsed : Visibility.Visible;
        PrzyciskMojeKonto.Visibility = mojeKonto ? Visibility.Visible : Visibility.Collapsed;
    }

    private void PrzyciskMojeKonto_Klik(object nadawca, RoutedEventArgs e) =>
        PoproszonoOMojeKonto?.Invoke(this, EventArgs.Empty);

    internal Task<string?> PokazDialogAsync(DialogPanelu dialog)
    {
        if (dialog is null) throw new ArgumentNullException(nameof(dialog));

        // A dialog still open is resolved with null, and its buttons are cleared below before the
        // new ones are built.
        _wynikDialogu?.TrySetResult(null);
        var wynik = new TaskCompletionSource<string?>();
        _wynikDialogu = wynik;
        // Kept as the current-dialog identity that click handlers compare against.
        _dialog = dialog;

        TytulDialogu.Text = dialog.Tytul;
        SrodekDialogu.Content = dialog.Srodek;
        PrzyciskiDialogu.Children.Clear();
        Button? domyslny = null;
        foreach (var przycisk in dialog.Przyciski)
        {
            var kontrolka = new Button
            {
                Content = przycisk.Napis,
                MinWidth = 110,
                Margin = new Thickness(10, 0, 0, 0),
            };
            // A resource reference rather than a one-time lookup, so the style follows later theme
            // changes.
            kontrolka.SetResourceReference(StyleProperty, przycisk.Styl);
            // Stored on the model so KliknietoWDialoguAsync can disable every button while an
            // action runs.
            przycisk.Kontrolka = kontrolka;
            var biezacy = przycisk;
            // The handler captures this dialog object, so a click that belongs to a replaced
            // dialog is ignored by the identity check.
            kontrolka.Click += async (_, _) => await KliknietoWDialoguAsync(dialog, biezacy).ConfigureAwait(true);
            PrzyciskiDialogu.Children.Add(kontrolka);
            // The first button is the default unless a later button's Id equals dialog.Domyslny.
            // Example: buttons A, B, C with Domyslny B give A, then B, and C leaves B in place.
            if (domyslny is null || przycisk.Id == dialog.Domyslny)
                domyslny = kontrolka;
        }

        ZaslonaDialogu.Visibility = Visibility.Visible;
        // Called after the overlay is made visible, because DopasujWysokoscDialogu does nothing
        // while it is collapsed.
        DopasujWysokoscDialogu();
        // Deferred to Input priority so the dialog content can take focus first; the default
        // button gets focus only if the content did not.
        Dispatcher.BeginInvoke(() =>
        {
            if (!SrodekDialogu.IsKeyboardFocusWithin)
                domyslny?.Focus();
        }, DispatcherPriority.Input);
        // Completes with a button Id, with null on Escape or when replaced, or with whatever is
        // passed to ZamknijDialog.
        return wynik.Task;
    }

    internal void ZamknijDialog(string? wynik)
    {
        // Content and buttons are removed before the result is delivered.
        ZaslonaDialogu.Visibility = Visibility.Collapsed;
        SrodekDialogu.Content = null;
        PrzyciskiDialogu.Children.Clear();
        // The field is cleared before completing, so a continuation that opens another dialog sets
        // state that this method does not overwrite afterwards.
        var czeka = _wynikDialogu;
        _wynikDialogu = null;
        _dialog = null;
        czeka?.TrySetResult(wynik);
    }

    /// <summary>
    /// Both interface members forward to the internal methods of the same name.
    /// </summary>
    Task<string?> IOknoDialogow.PokazDialogAsync(DialogPanelu dialog) => PokazDialogAsync(dialog);

    void IOknoDialogow.ZamknijDialog(string? wynik) => ZamknijDialog(wynik);

    /// <summary>
    /// Przycisk bez akcji zamyka dialog od razu. Przycisk z akcją na czas jej trwania
    /// wyłącza wszystkie przyciski dialogu i zamyka go, gdy akcja odpowie „tak”.
    /// </summary>
    private async Task KliknietoWDialoguAsync(DialogPanelu dialog, PrzyciskDialogu przycisk)
    {
        // Ignores clicks on a dialog that is no longer current.
        if (!ReferenceEquals(dialog, _dialog))
            return;
        if (przycisk.Akcja is null)
        {
            ZamknijDialog(przycisk.Id);
            return;
        }

        // Records each button's enabled state before disabling it, so afterwards every button
        // returns to its own earlier state.
        var czynne = new List<(Button Kontrolka, bool Wlaczony)>();
        foreach (var pozycja in dialog.Przyciski)
        {
            if (pozycja.Kontrolka is { } kontrolka)
            {
                czynne.Add((kontrolka, kontrolka.IsEnabled));
                kontrolka.IsEnabled = false;
            }
        }

        var zamknij = false;
        try
        {
            // ConfigureAwait(true) resumes on the UI thread, so the buttons can be touched after
            // the await.
            zamknij = await przycisk.Akcja().ConfigureAwait(true);
        }
        catch (Exception)
        {
            // On failure zamknij stays false, so the dialog stays open and an error notice is
            // shown.
            PokazUwage("Nie udało się wykonać operacji. Spróbuj ponownie za chwilę.", udalo: false);
        }
        finally
        {
            // przycisk oznaczony jako wygaszony zostaje wyłączony
            foreach (var (kontrolka, wlaczony) in czynne)
            {
                // A button whose Tag is "wygaszony" stays disabled after the action; the rest
                // return to their recorded state.
                if (kontrolka.Tag as string != "wygaszony")
                    kontrolka.IsEnabled = wlaczony;
            }
        }

        // Checks identity again, because the dialog may have been closed or replaced while the
        // action ran.
        if (zamknij && ReferenceEquals(dialog, _dialog))
            ZamknijDialog(przycisk.Id);
    }

    private void DopasujWysokoscDialogu()
    {
        if (ZaslonaDialogu.Visibility != Visibility.Visible)
            return;
        // Example: a root 600 high with a top and bottom margin of 40 each gives MaxHeight 520;
        // 200 or less removes the limit entirely.
        var dostepna = Korzen.ActualHeight - RamkaDialogu.Margin.Top - RamkaDialogu.Margin.Bottom;
        RamkaDialogu.MaxHeight = dostepna > 200 ? dostepna : double.PositiveInfinity;
    }

    private void PrzyciskPotwierdzPytanie_Klik(object nadawca, RoutedEventArgs e) => ZamknijPytanie(true);

    private void PrzyciskAnulujPytanie_Klik(object nadawca, RoutedEventArgs e) => ZamknijPytanie(false);

    private void ZamknijPytanie(bool potwierdzone)
    {
        // Same order as ZamknijDialog: the overlay is hidden and the field cleared before the
        // awaiter is resumed.
        ZaslonaPytania.Visibility = Visibility.Collapsed;
        var czeka = _odpowiedzNaPytanie;
        _odpowiedzNaPytanie = null;
        czeka?.TrySetResult(potwierdzone);
    }

    /// <summary>Jednoliniowa uwaga na dole okna; znika sama po <see cref="CzasUwagi"/> albo po kliknięciu.</summary>
    public void PokazUwage(string tekst, bool udalo = true)
    {
        // Blank text is ignored and leaves any current notice as it is.
        if (string.IsNullOrWhiteSpace(tekst))
            return;
        if (!CheckAccess())
        {
            Dispatcher.BeginInvoke(() => PokazUwage(tekst, udalo));
            return;
        }

        TekstUwagi.Text = tekst;
        var tlo = udalo ? "Pridefen.OkTlo" : "Pridefen.AlarmTlo";
        var obwod = udalo ? "Pridefen.OkObwod" : "Pridefen.AlarmObwod";
        var barwa = udalo ? "Pridefen.Ok" : "Pridefen.Alarm";
        var ikona = udalo ? "Pridefen.Ikona.Ptaszek" : "Pridefen.Ikona.Alarm";
        // A missing resource key gives a null brush or geometry.
        PasekUwagi.Background = TryFindResource(tlo) as Brush;
        PasekUwagi.BorderBrush = TryFindResource(obwod) as Brush;
        IkonaUwagi.Stroke = TryFindResource(barwa) as Brush;
        IkonaUwagi.Data = TryFindResource(ikona) as Geometry;
        PasekUwagi.Visibility = Visibility.Visible;
        // Animates from the current opacity, so a new notice during a fade-out rises from where it
        // is.
        PasekUwagi.BeginAnimation(OpacityProperty,
            new DoubleAnimation { To = 1, Duration = new Duration(TimeSpan.FromMilliseconds(200)) });

        // każda nowa uwaga liczy czas od nowa
        _licznikUwagi.Stop();
        _licznikUwagi.Start();
    }

    private void SchowajUwage()
    {
        // Stopping here keeps a pending tick from hiding again a notice closed by a click; the bar
        // collapses only after the fade ends.
        _licznikUwagi.Stop();
        var zanikanie = new DoubleAnimation { To = 0, Duration = new Duration(TimeSpan.FromMilliseconds(220)) };
        zanikanie.Completed += (_, _) => PasekUwagi.Visibility = Visibility.Collapsed;
        PasekUwagi.BeginAnimation(OpacityProperty, zanikanie);
    }

    private void PasekUwagi_Klik(object sender, MouseButtonEventArgs e) => SchowajUwage();

    /// <summary>
    /// Pokazuje wierzchołek stosu, ustawia przycisk powrotu i odbudowuje okruszki:
    /// wcześniejsze stronice są odnośnikami, bieżąca jest pogrubiona.
    /// </summary>
    private void Pokaz(bool wstecz)
    {
        // Expects a non-empty stack; _stos[^1] throws on an empty list.
        var wierzcholek = _stos[^1];
        Scena.Content = wierzcholek.Zawartosc;
        // The back button's mode is derived only from the stack depth.
        UstawPrzyciskPowrotu(TrybPowrotu.Dla(_stos.Count));

        // Breadcrumbs are rebuilt from scratch; a separator goes before every entry except the
        // first, and only the last is plain bold text.
        Okruszki.Inlines.Clear();
        for (var i = 0; i < _stos.Count; i++)
        {
            if (i > 0)
                Okruszki.Inlines.Add(new Run("  ›  ") { Foreground = TryFindResource("Pridefen.KreskaMocna") as Brush });
            if (i == _stos.Count - 1)
                Okruszki.Inlines.Add(new Run(_stos[i].Tytul)
                {
                    FontWeight = FontWeights.Bold,
                    Foreground = TryFindResource("Pridefen.Atrament") as Brush,
                });
            else
                Okruszki.Inlines.Add(OkruszekDoKlikniecia(_stos[i].Tytul, i));
        }

        // The animation starts after the content is set, so the new page is the one that slides.
        Wjedz(wierzcholek.Zawartosc, wstecz);
    }

    private Hyperlink OkruszekDoKlikniecia(string tytul, int indeks)
    {
        var spokojny = TryFindResource("Pridefen.Atrament3") as Brush;
        var podKursorem = TryFindResource("Pridefen.Akcent") as Brush;
        var odnosnik = new Hyperlink(new Run(tytul))
        {
            Foreground = spokojny,
            TextDecorations = null,
            Cursor = Cursors.Hand,
            ToolTip = "Wróć do: " + tytul,
        };
        // Screen readers get the same text as the tooltip.
        AutomationProperties.SetName(odnosnik, "Wróć do: " + tytul);
        odnosnik.MouseEnter += (_, _) => { odnosnik.Foreground = podKursorem; odnosnik.TextDecorations = TextDecorations.Underline; };
        odnosnik.MouseLeave += (_, _) => { odnosnik.Foreground = spokojny; odnosnik.TextDecorations = null; };
        // The captured index makes a click on entry i go back to that level through WrocDoPoziomu.
        odnosnik.Click += (_, _) => WrocDoPoziomu(indeks);
        return odnosnik;
    }

    private static void Wjedz(FrameworkElement ekran, bool wstecz)
    {
        // Forward starts at +20 (from the right) and back at −20 (from the left); opacity is set
        // to 0 first, so the page does not show before the fade.
        var przemieszczenie = new TranslateTransform(wstecz ? -Przesuniecie : Przesuniecie, 0);
        ekran.RenderTransform = przemieszczenie;
        ekran.Opacity = 0;
        var wygaszanie = new CubicEase { EasingMode = EasingMode.EaseOut };
        przemieszczenie.BeginAnimation(TranslateTransform.XProperty,
            new DoubleAnimation { To = 0, Duration = CzasWejscia, EasingFunction = wygaszanie });
        ekran.BeginAnimation(OpacityProperty,
            new DoubleAnimation { To = 1, Duration = CzasWejscia, EasingFunction = wygaszanie });
    }

    /// <summary>
    /// Jeden przycisk powrotu; to, co robi i jak wygląda, zależy wyłącznie od trybu
    /// (<see cref="TrybPowrotu"/>): krzyżyk zamyka okno, strzałka wraca o stronicę.
    /// </summary>
    private void UstawPrzyciskPowrotu(TrybPrzyciskuPowrotu tryb)
    {
        _trybPowrotu = tryb;
        var krzyzyk = tryb == TrybPrzyciskuPowrotu.Zamknij;
        var podpis = TrybPowrotu.Opis(tryb);
        // Always enabled; the mode alone decides whether a click closes the window or steps back.
        PrzyciskPowrotu.IsEnabled = true;
        PrzyciskPowrotu.ToolTip = podpis;
        AutomationProperties.SetName(PrzyciskPowrotu, podpis);
        var ikona = new Path
        {
            Data = TryFindResource(krzyzyk ? "Pridefen.Ikona.Zamknij" : "Pridefen.Ikona.Powrot") as Geometry,
            StrokeThickness = 2.2,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            StrokeLineJoin = PenLineJoin.Round,
            Stretch = Stretch.Uniform,
            Width = krzyzyk ? 15 : 19,
            Height = krzyzyk ? 15 : 19,
        };
        // The stroke follows theme changes through the resource reference, while the geometry is
        // looked up once.
        ikona.SetResourceReference(Shape.StrokeProperty, "Pridefen.Atrament");
        PrzyciskPowrotu.Content = ikona;
    }

    private void PrzyciskPowrotu_Klik(object sender, RoutedEventArgs e)
    {
        // In close mode the window closes and the stack is left as it is.
        if (_trybPowrotu == TrybPrzyciskuPowrotu.Zamknij)
        {
            Close();
            return;
        }

        Wroc();
    }

    private void PrzelacznikTekstu_Zmiana(object sender, RoutedEventArgs e)
    {
        // 1.25 when checked, otherwise 1.0; the animation starts from the current scale, so a
        // quick re-toggle reverses smoothly.
        var skala = PrzelacznikTekstu.IsChecked == true ? 1.25 : 1.0;
        var animacja = new DoubleAnimation
        {
            To = skala,
            Duration = new Duration(TimeSpan.FromMilliseconds(220)),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
        };
        SkalaPanelu.BeginAnimation(ScaleTransform.ScaleXProperty, animacja);
        SkalaPanelu.BeginAnimation(ScaleTransform.ScaleYProperty, animacja);
    }

    /// <summary>
    /// Pairs a breadcrumb title with its page; immutable, so replacing the top means storing a new
    /// entry.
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
}
