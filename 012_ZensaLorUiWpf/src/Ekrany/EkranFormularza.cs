/*
 * Supplies the shared frame for code-built form screens: a left-aligned column inside a scroll
 * viewer, with a covering border in the same grid cell. Subclasses add fields through Tekstowe,
 * Haslo and Wybor, each of which can register a hint callback, then call DodajPrzyciski to place
 * buttons and the message slot. While the control is loaded, every PropertyChanged of the state
 * calls Odswiez. Odswiez shows the cover while Trwa is true, re-evaluates every hint callback and
 * redraws the message. Subclasses override Odswiez to update their own parts after calling the
 * base.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Wpf.Kontrolki;

namespace ZensaLor.Ui.Wpf.Ekrany;

/// <summary>
/// Wspólny szkielet ekranów-formularzy zbudowanych w kodzie (rejestracja, reset hasła, aktywacja):
/// kolumna pól, podpowiedzi pod polami, pasek komunikatu i zasłona w czasie pracy.
/// Stan ekranu (z 010) jest jego DataContext; pola są związane z właściwościami stanu.
/// </summary>
public abstract class EkranFormularza : UserControl
{
    private readonly INotifyPropertyChanged _stan;
    private readonly Border _zaslona;
    private readonly TextBlock _tekstZaslony;
    private readonly ContentControl _komunikat = new();
    /// <summary>
    /// Holds one entry per hint: the field whose border is flagged, the text block under it, and
    /// the callback that returns the hint text or null when the field has no error.
    /// </summary>
    private readonly List<(Control Pole, TextBlock Podpowiedz, Func<string?> Tresc)> _podpowiedzi = new();

    protected EkranFormularza(INotifyPropertyChanged stan, string tekstZaslony)
    {
        _stan = stan ?? throw new ArgumentNullException(nameof(stan));
        DataContext = stan;
        Kolumna = new StackPanel { Margin = new Thickness(24), MaxWidth = 560, HorizontalAlignment = HorizontalAlignment.Left };
        _tekstZaslony = Budulec.Tekst(tekstZaslony, "Pridefen.Styl.Naglowek3");
        _tekstZaslony.HorizontalAlignment = HorizontalAlignment.Center;
        _tekstZaslony.VerticalAlignment = VerticalAlignment.Center;
        // The cover starts collapsed. Because it is added to the grid after the scroll viewer, it
        // draws over the form when Odswiez makes it visible.
        _zaslona = new Border { Child = _tekstZaslony, Visibility = Visibility.Collapsed };
        _zaslona.SetResourceReference(Border.BackgroundProperty, "Pridefen.Zaslona");
        var siatka = new Grid();
        siatka.Children.Add(new ScrollViewer { Content = Kolumna, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        siatka.Children.Add(_zaslona);
        Content = siatka;
        // The handler is attached on Loaded and removed on Unloaded, so an unloaded screen does
        // not react to the state. The first Odswiez syncs the view with whatever the state already
        // held before loading.
        Loaded += (_, _) => { _stan.PropertyChanged += PoZmianie; Odswiez(); };
        Unloaded += (_, _) => _stan.PropertyChanged -= PoZmianie;
    }

    protected StackPanel Kolumna { get; }

    /// <summary>Czy stan właśnie pracuje (zasłona).</summary>
    protected abstract bool Trwa { get; }

    /// <summary>Komunikat ostatniej operacji i czy się udała.</summary>
    protected abstract (string? Tresc, bool Udalo) Komunikat { get; }

    /// <summary>Pole tekstowe związane dwustronnie z właściwością stanu.</summary>
    protected TextBox Tekstowe(string etykieta, string wlasciwosc, Func<string?>? podpowiedz = null, Action? poWyjsciu = null)
    {
        var pole = Budulec.PoleTekstu(string.Empty, nazwaDostepnosci: etykieta);
        // UpdateSourceTrigger.PropertyChanged writes every keystroke to the state, so hints and
        // command availability follow the text without waiting for the field to lose focus.
        pole.SetBinding(TextBox.TextProperty, new Binding(wlasciwosc) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        if (poWyjsciu is not null) pole.LostFocus += (_, _) => poWyjsciu();
        Dodaj(etykieta, pole, podpowiedz);
        return pole;
    }

    /// <summary>Pole hasła; hasło trafia do stanu przy każdej zmianie (PasswordBox nie daje się wiązać).</summary>
    protected PasswordBox Haslo(string etykieta, Action<string> ustaw, Func<string?>? podpowiedz = null, Action? poWyjsciu = null)
    {
        var pole = Budulec.PoleHasla(etykieta);
        // The whole password string is passed to the state through the ustaw callback on every
        // change.
        pole.PasswordChanged += (_, _) => ustaw(pole.Password);
        if (poWyjsciu is not null) pole.LostFocus += (_, _) => poWyjsciu();
        Dodaj(etykieta, pole, podpowiedz);
        return pole;
    }

    /// <summary>Pole wyboru związane z właściwością logiczną stanu.</summary>
    protected CheckBox Wybor(string napis, string wlasciwosc, Func<string?>? podpowiedz = null)
    {
        var pole = new CheckBox { Content = napis, Margin = new Thickness(0, 8, 0, 0) };
        pole.SetResourceReference(StyleProperty, "Pridefen.Styl.Przelacznik");
        pole.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding(wlasciwosc) { Mode = BindingMode.TwoWay });
        Kolumna.Children.Add(pole);
        // Unlike Tekstowe, a checkbox gets no labelled wrapper, so its hint goes straight into the
        // column below it.
        if (podpowiedz is not null) Kolumna.Children.Add(Podpowiedz(pole, podpowiedz));
        return pole;
    }

    protected Button Przycisk(string napis, ICommand polecenie, string styl = "Pridefen.Styl.PrzyciskGlowny")
    {
        var przycisk = Budulec.Przycisk(napis, styl);
        przycisk.Command = polecenie;
        return przycisk;
    }

    /// <summary>Dokłada rząd przycisków i pod nim miejsce na komunikat.</summary>
    protected void DodajPrzyciski(params UIElement[] przyciski)
    {
        var rzad = Budulec.Rzad(przyciski);
        rzad.Margin = new Thickness(0, 16, 0, 12);
        Kolumna.Children.Add(rzad);
        // The message slot is added only here. A screen that never calls DodajPrzyciski still has
        // its message set by Odswiez, but the message never appears.
        Kolumna.Children.Add(_komunikat);
    }

    /// <summary>Enter w polu uruchamia polecenie, o ile wolno.</summary>
    protected static void EnterWykonuje(UIElement pole, ICommand polecenie) =>
        pole.KeyDown += (_, e) =>
        {
            if (e.Key != Key.Enter) return;
            // Enter is marked handled even when the command cannot run, so the key has no other
            // effect in that field.
            e.Handled = true;
            if (polecenie.CanExecute(null)) polecenie.Execute(null);
        };

    protected virtual void Odswiez()
    {
        _zaslona.Visibility = Trwa ? Visibility.Visible : Visibility.Collapsed;
        foreach (var (pole, tekst, tresc) in _podpowiedzi)
        {
            var zdanie = tresc();
            tekst.Text = zdanie ?? string.Empty;
            // A null hint hides the text and clears the error flag. An empty string still counts
            // as an error: it flags the border and shows an empty line.
            tekst.Visibility = zdanie is null ? Visibility.Collapsed : Visibility.Visible;
            StanPola.SetBlad(pole, zdanie is not null);
        }
        var (komunikat, udalo) = Komunikat;
        // A blank or whitespace message removes the note. Otherwise a successful result shows as a
        // plain note and a failure as an alarm.
        _komunikat.Content = string.IsNullOrWhiteSpace(komunikat)
            ? null
            : Budulec.Uwaga(komunikat, udalo ? RodzajUwagi.Zwykla : RodzajUwagi.Alarm);
    }

    private void PoZmianie(object? nadawca, PropertyChangedEventArgs e) => Odswiez();

    private void Dodaj(string etykieta, Control pole, Func<string?>? podpowiedz)
    {
        var stos = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
        stos.Children.Add(Budulec.Etykieta(etykieta, new Thickness(0, 0, 0, 4)));
        stos.Children.Add(pole);
        if (podpowiedz is not null) stos.Children.Add(Podpowiedz(pole, podpowiedz));
        Kolumna.Children.Add(stos);
    }

    private TextBlock Podpowiedz(Control pole, Func<string?> tresc)
    {
        // The hint is created collapsed and registered in _podpowiedzi, and it stays hidden until
        // Odswiez gets a non-null hint for it.
        var tekst = Budulec.Tekst(string.Empty, "Pridefen.Styl.Etykieta", margines: new Thickness(0, 4, 0, 0));
        tekst.SetResourceReference(TextBlock.ForegroundProperty, "Pridefen.Alarm");
        tekst.Visibility = Visibility.Collapsed;
        _podpowiedzi.Add((pole, tekst, tresc));
        return tekst;
    }
}
