using System.Windows;
using System.Windows.Controls;

namespace ZensaLor.Ui.Wpf.Kontrolki;

/// <summary>
/// Pasek limitu: nazwa i „użyte z limitu”, tor z wypełnieniem w barwie progu, podpis pod spodem.
/// Bez danych tor zostaje szary, a liczby zastępuje „brak danych”.
/// </summary>
public sealed class PasekLimitu : StackPanel
{
    private readonly DockPanel _naglowek = new() { Margin = new Thickness(0, 0, 0, 6) };
    private readonly TextBlock _nazwa = new() { FontWeight = FontWeights.SemiBold };
    private readonly TextBlock _liczby = new();
    private readonly Grid _tor = new();
    private readonly Border _tlo = new();
    private readonly Border _wypelnienie = new() { HorizontalAlignment = HorizontalAlignment.Left };
    private readonly TextBlock _podpis = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };
    private string _nazwaTekst = string.Empty, _podpisTekst = string.Empty, _jednostka = string.Empty;
    private int _uzyte, _limit;
    private bool _brakDanych, _cienki;

    public PasekLimitu()
    {
        _nazwa.SetResourceReference(StyleProperty, "Pridefen.Styl.Tekst");
        _liczby.SetResourceReference(StyleProperty, "Pridefen.Styl.TekstDrugi");
        _podpis.SetResourceReference(StyleProperty, "Pridefen.Styl.TekstTrzeci");
        _tlo.SetResourceReference(Border.BackgroundProperty, "Pridefen.Papier3");
        DockPanel.SetDock(_liczby, Dock.Right);
        _naglowek.Children.Add(_liczby);
        _naglowek.Children.Add(_nazwa);
        _tor.Children.Add(_tlo);
        _tor.Children.Add(_wypelnienie);
        _tor.SizeChanged += (_, _) => Odswiez();
        Children.Add(_naglowek);
        Children.Add(_tor);
        Children.Add(_podpis);
        Odswiez();
    }

    public string Nazwa { get => _nazwaTekst; set { _nazwaTekst = value ?? string.Empty; Odswiez(); } }
    public string Podpis { get => _podpisTekst; set { _podpisTekst = value ?? string.Empty; Odswiez(); } }
    public string Jednostka { get => _jednostka; set { _jednostka = value ?? string.Empty; Odswiez(); } }
    public int Uzyte { get => _uzyte; set { _uzyte = value; Odswiez(); } }
    public int Limit { get => _limit; set { _limit = value; Odswiez(); } }
    public bool BrakDanych { get => _brakDanych; set { _brakDanych = value; Odswiez(); } }
    public bool Cienki { get => _cienki; set { _cienki = value; Odswiez(); } }

    /// <summary>Klucz pędzla dla udziału: od 0,9 alarm, od 0,75 ostrzeżenie, niżej „ok”; bez danych kreska.</summary>
    public static string KluczBarwy(double udzial, bool brakDanych = false) =>
        brakDanych ? "Pridefen.Kreska"
        : udzial >= 0.9 ? "Pridefen.Alarm"
        : udzial >= 0.75 ? "Pridefen.Ostrzezenie"
        : "Pridefen.Ok";

    private void Odswiez()
    {
        double udzial = _limit > 0 ? Math.Clamp((double)_uzyte / _limit, 0, 1) : 0;
        double wysokosc = _cienki ? 4 : 8;
        _tor.Height = wysokosc;
        _tlo.CornerRadius = _wypelnienie.CornerRadius = new CornerRadius(wysokosc / 2);
        _wypelnienie.Width = _brakDanych ? 0 : _tor.ActualWidth * udzial;
        _wypelnienie.SetResourceReference(Border.BackgroundProperty, KluczBarwy(udzial, _brakDanych));
        _nazwa.Text = _nazwaTekst;
        _liczby.Text = _brakDanych ? "brak danych" : $"{_uzyte} z {_limit} {_jednostka}".TrimEnd();
        _naglowek.Visibility = string.IsNullOrEmpty(_nazwaTekst) ? Visibility.Collapsed : Visibility.Visible;
        _podpis.Text = _podpisTekst;
        _podpis.Visibility = string.IsNullOrEmpty(_podpisTekst) ? Visibility.Collapsed : Visibility.Visible;
    }
}
