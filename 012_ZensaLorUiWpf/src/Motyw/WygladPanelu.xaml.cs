namespace ZensaLor.Ui.Wpf.Motyw;

/// <summary>Wspólne style, ikony i rozmiary motywu (WygladPanelu.xaml).</summary>
public partial class WygladPanelu : System.Windows.ResourceDictionary
{
    public WygladPanelu() => InitializeComponent();
}
