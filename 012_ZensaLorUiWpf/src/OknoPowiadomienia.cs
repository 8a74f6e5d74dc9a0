using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Wpf.Kontrolki;
using ZensaLor.Ui.Wpf.Motyw;

namespace ZensaLor.Ui.Wpf;

/// <summary>
/// Powiadomienie o licencji w prawym dolnym rogu ekranu: znak, tytuł, treść, termin, przycisk akcji
/// (otwiera panel) i przycisk schowania. Bez czekania na kliknięcie chowa się samo po kilku sekundach.
/// </summary>
public sealed class OknoPowiadomienia : Window
{
    public OknoPowiadomienia(StanPowiadomienia stan, WariantMotywu? wariant)
    {
        if (stan is null) throw new ArgumentNullException(nameof(stan));
        Okienko.Przygotuj(this, stan.Tytul, null, wariant, 380);
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        ShowActivated = false;
        Topmost = true;
        WindowStartupLocation = WindowStartupLocation.Manual;
        BorderThickness = new Thickness(1);
        SetResourceReference(BorderBrushProperty, stan.Pilne ? "Pridefen.AlarmObwod" : "Pridefen.Kreska");

        var znak = new Path { Width = 20, Height = 20, Stretch = System.Windows.Media.Stretch.Uniform, StrokeThickness = 2,
                              VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 2, 12, 0) };
        znak.SetResourceReference(Path.DataProperty, stan.Znak == ZnakPowiadomienia.Zegar ? "Pridefen.Ikona.Zegar" : "Pridefen.Ikona.Alarm");
        znak.SetResourceReference(Shape.StrokeProperty, stan.Pilne ? "Pridefen.Alarm" : "Pridefen.Akcent");

        var tresc = new StackPanel();
        tresc.Children.Add(Budulec.Tekst(stan.Tytul, "Pridefen.Styl.Naglowek3"));
        if (stan.Termin is not null)
            tresc.Children.Add(Budulec.Tekst(stan.EtykietaTerminu + ": " + stan.Termin, "Pridefen.Styl.TekstTrzeci", margines: new Thickness(0, 2, 0, 0)));
        tresc.Children.Add(Budulec.Tekst(stan.Tresc, "Pridefen.Styl.TekstDrugi", margines: new Thickness(0, 6, 0, 0)));

        var przyciski = new List<UIElement>();
        if (stan.AkcjaOtwieraPanel)
        {
            przyciski.Add(Budulec.Przycisk(stan.EtykietaAkcji, "Pridefen.Styl.PrzyciskMalyGlowny", () =>
            {
                PoproszonoOPanel?.Invoke(this, EventArgs.Empty);
                Close();
            }));
        }
        przyciski.Add(Budulec.Przycisk(stan.EtykietaZamkniecia,
            stan.ZamkniecieJestGlowne ? "Pridefen.Styl.PrzyciskMalyGlowny" : "Pridefen.Styl.PrzyciskMaly", Close));
        var rzad = Budulec.Rzad(przyciski.ToArray());
        rzad.Margin = new Thickness(0, 12, 0, 0);
        tresc.Children.Add(rzad);

        var uklad = new DockPanel { Margin = new Thickness(16) };
        DockPanel.SetDock(znak, Dock.Left);
        uklad.Children.Add(znak);
        uklad.Children.Add(tresc);
        Content = uklad;

        Loaded += (_, _) =>
        {
            var obszar = SystemParameters.WorkArea;
            Left = obszar.Right - ActualWidth - 16;
            Top = obszar.Bottom - ActualHeight - 16;
            if (stan.SekundDoSchowania is int sekundy)
            {
                var zegar = new DispatcherTimer { Interval = TimeSpan.FromSeconds(sekundy) };
                zegar.Tick += (_, _) => { zegar.Stop(); Close(); };
                zegar.Start();
            }
        };
    }

    /// <summary>Klient chce otworzyć panel licencji z tego powiadomienia.</summary>
    public event EventHandler? PoproszonoOPanel;
}

/// <summary>Wspólne przygotowanie małych okien panelu: tytuł, właściciel, motyw, szerokość.</summary>
internal static class Okienko
{
    public static void Przygotuj(Window okno, string tytul, Window? wlasciciel, WariantMotywu? wariant, double szerokosc)
    {
        okno.Title = tytul;
        okno.Width = szerokosc;
        okno.SizeToContent = SizeToContent.Height;
        okno.ResizeMode = ResizeMode.NoResize;
        okno.WindowStartupLocation = wlasciciel is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
        if (wlasciciel is not null && wlasciciel.IsLoaded) okno.Owner = wlasciciel;
        MenedzerMotywu.Zastosuj(okno, wariant ?? MenedzerMotywu.WariantZSystemu());
        okno.SetResourceReference(Control.BackgroundProperty, "Pridefen.Plotno");
        okno.SetResourceReference(Control.ForegroundProperty, "Pridefen.Atrament");
    }
}
