namespace ZensaLor.Ui.Wpf.Motyw;

/// <summary>Wspólne style, ikony i rozmiary motywu (Style.xaml).</summary>
public partial class Style : System.Windows.ResourceDictionary
{
    public Style() => InitializeComponent();
}
