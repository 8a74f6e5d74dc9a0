using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Wpf.Kontrolki;
using ZensaLor.Ui.Wpf.Motyw;

namespace ZensaLor.Ui.Wpf;

/// <summary>
/// Okno oczekiwania na płatność: otwiera stronę płatności w przeglądarce systemu i co kilka sekund
/// pyta serwer o stan. Zamyka się samo, gdy sprawdzenie przyniesie wynik ostateczny; po dłuższym
/// czasie bez potwierdzenia przestaje pytać i zostawia „Zapłaciłem - sprawdź teraz”.
/// Zamknięcie przez klienta daje <see cref="WynikPlatnosci.Porzucenie"/>.
/// </summary>
public sealed class OknoPlatnosciWPrzegladarce : Window
{
    private static readonly TimeSpan OdstepSprawdzania = TimeSpan.FromSeconds(4);
    private static readonly TimeSpan CzasCzekania = TimeSpan.FromMinutes(15);

    private readonly SlowaPlatnosci _slowa;
    private readonly Func<CancellationToken, Task<PostepPlatnosci>> _sprawdz;
    private readonly WyborOkresuPlatnosci? _wyborOkresu;
    private readonly IOtwieraczAdresu _otwieracz = new OtwieraczPrzegladarki();
    private readonly CancellationTokenSource _anulowanie = new();
    private readonly TextBlock _naglowekStanu;
    private readonly TextBlock _trescStanu;
    private readonly TextBlock _opis;
    private readonly TextBlock _nota;
    private readonly Button _otworzPonownie;
    private string _adres;
    private bool _sprawdzam;

    public OknoPlatnosciWPrzegladarce(SlowaPlatnosci slowa, string adres, string opis,
        Func<CancellationToken, Task<PostepPlatnosci>> sprawdz, Window? wlasciciel, WariantMotywu? wariant,
        WyborOkresuPlatnosci? wyborOkresu = null)
    {
        _slowa = slowa ?? throw new ArgumentNullException(nameof(slowa));
        _sprawdz = sprawdz ?? throw new ArgumentNullException(nameof(sprawdz));
        _adres = adres;
        _wyborOkresu = wyborOkresu;
        Okienko.Przygotuj(this, slowa.Tytul, wlasciciel, wariant, 520);

        var stos = new StackPanel { Margin = new Thickness(24) };
        stos.Children.Add(Budulec.Tekst(slowa.Naglowek, "Pridefen.Styl.Naglowek2"));
        stos.Children.Add(Budulec.Tekst(slowa.Wstep, "Pridefen.Styl.TekstDrugi", margines: new Thickness(0, 8, 0, 0)));
        _opis = Budulec.Tekst(opis, "Pridefen.Styl.Tekst", pogrubiony: true, margines: new Thickness(0, 12, 0, 0));
        stos.Children.Add(_opis);
        if (wyborOkresu is not null) stos.Children.Add(PrzelacznikOkresu(wyborOkresu));
        _naglowekStanu = Budulec.Tekst(slowa.NaglowekCzekania, "Pridefen.Styl.Naglowek3", margines: new Thickness(0, 16, 0, 0));
        _trescStanu = Budulec.Tekst(slowa.TrescCzekania, "Pridefen.Styl.TekstDrugi", margines: new Thickness(0, 4, 0, 0));
        _nota = Budulec.Tekst(string.Empty, "Pridefen.Styl.TekstTrzeci", margines: new Thickness(0, 8, 0, 0));
        stos.Children.Add(_naglowekStanu);
        stos.Children.Add(_trescStanu);
        stos.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 4, Margin = new Thickness(0, 12, 0, 0) });
        stos.Children.Add(_nota);

        _otworzPonownie = Budulec.Przycisk("Otwórz płatność ponownie", "Pridefen.Styl.Przycisk", () => OtworzStrone());
        var sprawdzTeraz = Budulec.Przycisk("Zapłaciłem - sprawdź teraz", "Pridefen.Styl.PrzyciskGlowny", () => _ = SprawdzAsync());
        var anuluj = Budulec.Przycisk("Anuluj", "Pridefen.Styl.PrzyciskOdnosnik", Close);
        var przyciski = Budulec.Rzad(sprawdzTeraz, _otworzPonownie, anuluj);
        przyciski.Margin = new Thickness(0, 20, 0, 0);
        stos.Children.Add(przyciski);
        Content = stos;

        Loaded += async (_, _) =>
        {
            OtworzStrone();
            await CzekajAsync();
        };
    }

    /// <summary>Wynik płatności; dopóki nic nie rozstrzygnięto - porzucenie.</summary>
    public WynikPlatnosci Wynik { get; private set; } = WynikPlatnosci.Porzucenie();

    private UIElement PrzelacznikOkresu(WyborOkresuPlatnosci wybor)
    {
        var miesiac = new RadioButton { Content = wybor.ZdanieMiesiac, GroupName = "Okres", IsChecked = !wybor.RocznyNaStart };
        var rok = new RadioButton { Content = wybor.ZdanieRok, GroupName = "Okres", IsChecked = wybor.RocznyNaStart, Margin = new Thickness(0, 4, 0, 0) };
        miesiac.Checked += async (_, _) => await ZmienOkresAsync("monthly", wybor.ZdanieMiesiac);
        rok.Checked += async (_, _) => await ZmienOkresAsync("yearly", wybor.ZdanieRok);
        var stos = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };
        stos.Children.Add(miesiac);
        stos.Children.Add(rok);
        return stos;
    }

    /// <summary>Nowa sesja na wybrany okres: nowy adres płatności, otwarty od razu w przeglądarce.</summary>
    private async Task ZmienOkresAsync(string rodzaj, string opis)
    {
        if (_wyborOkresu is null || !IsLoaded) return;
        WynikZmianyOkresu wynik;
        try
        {
            wynik = await _wyborOkresu.ZalozSesje(rodzaj, _anulowanie.Token);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        if (wynik.Adres is null)
        {
            _nota.Text = wynik.Odmowa ?? string.Empty;
            return;
        }
        _adres = wynik.Adres;
        _opis.Text = opis;
        OtworzStrone();
    }

    private void OtworzStrone()
    {
        bool otwarto = _otwieracz.Otworz(_adres);
        _nota.Text = otwarto ? string.Empty : _slowa.BladPrzegladarki;
    }

    /// <summary>Sprawdza co kilka sekund, aż do wyniku, zamknięcia okna albo upływu czasu czekania.</summary>
    private async Task CzekajAsync()
    {
        var koniec = DateTime.UtcNow + CzasCzekania;
        try
        {
            while (DateTime.UtcNow < koniec)
            {
                await Task.Delay(OdstepSprawdzania, _anulowanie.Token);
                if (await SprawdzAsync()) return;
            }
        }
        catch (OperationCanceledException)
        {
            return;
        }
        _naglowekStanu.Text = _slowa.NaglowekBrakuPotwierdzenia;
        _trescStanu.Text = _slowa.TrescBrakuPotwierdzenia;
    }

    /// <summary>Jedno sprawdzenie; przy wyniku ostatecznym zapisuje go i zamyka okno.</summary>
    private async Task<bool> SprawdzAsync()
    {
        if (_sprawdzam || _anulowanie.IsCancellationRequested) return false;
        _sprawdzam = true;
        try
        {
            var postep = await _sprawdz(_anulowanie.Token);
            if (postep.Wynik is not null)
            {
                Wynik = postep.Wynik;
                Close();
                return true;
            }
            if (!string.IsNullOrEmpty(postep.Nota)) _nota.Text = postep.Nota;
            return false;
        }
        catch (OperationCanceledException)
        {
            return false;
        }
        finally
        {
            _sprawdzam = false;
        }
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        _anulowanie.Cancel();
        base.OnClosing(e);
    }
}
