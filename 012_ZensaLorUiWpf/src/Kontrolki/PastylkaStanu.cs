using System.Windows;
using System.Windows.Controls;
using ZensaLor.Ui.Presentation;

namespace ZensaLor.Ui.Wpf.Kontrolki;

/// <summary>Pastylka stanu: krótki napis w zaokrąglonej ramce w barwie stanu (tło, obwód i tekst z motywu).</summary>
public sealed class PastylkaStanu : Border
{
    public static readonly DependencyProperty StanProperty = DependencyProperty.Register(
        nameof(Stan), typeof(StanPanelu), typeof(PastylkaStanu),
        new PropertyMetadata(StanPanelu.Aktywna, (d, _) => ((PastylkaStanu)d).Odswiez()));

    public static readonly DependencyProperty TekstProperty = DependencyProperty.Register(
        nameof(Tekst), typeof(string), typeof(PastylkaStanu),
        new PropertyMetadata(string.Empty, (d, e) => ((PastylkaStanu)d)._napis.Text = (string?)e.NewValue ?? string.Empty));

    private readonly TextBlock _napis = new() { FontSize = 12, FontWeight = FontWeights.SemiBold };

    public PastylkaStanu()
    {
        BorderThickness = new Thickness(1);
        Padding = new Thickness(8, 2, 8, 2);
        CornerRadius = new CornerRadius(10);
        Child = _napis;
        Odswiez();
    }

    public StanPanelu Stan
    {
        get => (StanPanelu)GetValue(StanProperty);
        set => SetValue(StanProperty, value);
    }

    public string Tekst
    {
        get => (string)GetValue(TekstProperty);
        set => SetValue(TekstProperty, value);
    }

    /// <summary>Klucz pędzla motywu dla stanu, np. „Pridefen.Alarm”; z dopiskiem „Tlo” albo „Obwod” dla tła i ramki.</summary>
    internal static string KluczBarwy(StanPanelu stan) => stan switch
    {
        StanPanelu.Ostrzezenie => "Pridefen.Ostrzezenie",
        StanPanelu.Zablokowana => "Pridefen.Alarm",
        StanPanelu.Demo => "Pridefen.Akcent",
        StanPanelu.Spokoj => "Pridefen.Spokoj",
        _ => "Pridefen.Ok",
    };

    private void Odswiez()
    {
        var klucz = KluczBarwy(Stan);
        SetResourceReference(BackgroundProperty, klucz + "Tlo");
        SetResourceReference(BorderBrushProperty, klucz + "Obwod");
        _napis.SetResourceReference(TextBlock.ForegroundProperty, klucz);
    }
}
