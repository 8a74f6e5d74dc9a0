/*
 * Email-verification screen that copies the address and code boxes into a StanWeryfikacji on every
 * edit and redraws its overlay, code hint and message bar from that state. The buttons are bound
 * to the state's commands, and Enter in either box runs the confirm command when it can execute.
 * While the screen is loaded, every PropertyChanged from the state triggers a full redraw. Loading
 * also focuses the code box and starts the state's preparation through Nawigator.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Mapowanie;
using Geometry = System.Windows.Media.Geometry;
using UserControl = System.Windows.Controls.UserControl;

namespace ZensaLor.Ui.Wpf.Ekrany;

/// <summary>
/// Formularz potwierdzania adresu poczty: prosi o ośmiocyfrowy kod
/// i daje możliwość wysłania kodu ponownie.
/// </summary>
public partial class EkranWeryfikacji : UserControl
{
    private readonly StanWeryfikacji _stan;

    public EkranWeryfikacji(StanWeryfikacji stan)
    {
        // A null state is rejected before InitializeComponent, so no handler ever sees a null
        // _stan.
        _stan = stan ?? throw new ArgumentNullException(nameof(stan));

        InitializeComponent();
        DataContext = stan;

        // The box is filled before the TextChanged handler is attached, so this first fill does
        // not write back into _stan.Email or rebuild the instruction a second time.
        PoleAdresu.Text = stan.Email;

        // The instruction is built once from the starting address and then rebuilt on each address
        // edit.
        OdswiezInstrukcje();
        PoleAdresu.TextChanged += (_, _) =>
        {
            _stan.Email = PoleAdresu.Text;
            OdswiezInstrukcje();
        };
        PoleKodu.TextChanged += (_, _) => _stan.Kod = PoleKodu.Text;

        PoleAdresu.KeyDown += PoNacisnieciuKlawisza;
        PoleKodu.KeyDown += PoNacisnieciuKlawisza;

        PrzyciskPotwierdz.Command = _stan.Potwierdz;
        PrzyciskWyslijPonownie.Command = _stan.WyslijPonownie;

        Loaded += PoWczytaniu;
        Unloaded += PoZwolnieniu;
    }

    private void PoWczytaniu(object sender, RoutedEventArgs e)
    {
        // The subscription lives only between Loaded and Unloaded. The immediate Odswiez picks up
        // any changes made while the screen was not listening.
        _stan.PropertyChanged += PoZmianieStanu;
        Odswiez();

        Keyboard.Focus(PoleKodu);
        // PrzygotujAsync is handed to Nawigator.BezPrzewracaniaHosta instead of being awaited, so
        // this handler returns straight away.
        Nawigator.BezPrzewracaniaHosta(_stan.PrzygotujAsync);
    }

    private void PoZwolnieniu(object sender, RoutedEventArgs e) =>
        _stan.PropertyChanged -= PoZmianieStanu;

    private void PoNacisnieciuKlawisza(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
        {
            return;
        }

        // Enter is marked handled even when the command cannot run, so the key press goes no
        // further.
        e.Handled = true;
        if (_stan.Potwierdz.CanExecute(null))
        {
            _stan.Potwierdz.Execute(null);
        }
    }

    private void PoZmianieStanu(object? nadawca, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // po udanym potwierdzeniu kod znika ze stanu - wyczyść z ekranu ręcznie
        if (e.PropertyName == nameof(StanWeryfikacji.Kod)
            && _stan.Kod.Length == 0
            && PoleKodu.Text.Length > 0)
        {
            PoleKodu.Clear();
        }

        // Every property change, including Kod, ends in a full redraw.
        Odswiez();
    }

    private void OdswiezInstrukcje()
    {
        // An address that is null or only whitespace becomes the phrase "podany adres". Any other
        // address is shown with its surrounding spaces trimmed.
        var adres = string.IsNullOrWhiteSpace(_stan.Email) ? "podany adres" : _stan.Email.Trim();

        Instrukcja.Text =
            $"Wysłaliśmy ośmiocyfrowy kod na {adres}. Wpisz go poniżej, żeby potwierdzić adres" +
            " - bez tego nie da się zalogować na konto.";
    }

    private void Odswiez()
    {
        Zaslona.Visibility = _stan.Trwa ? Visibility.Visible : Visibility.Collapsed;
        // The overlay shows whenever the state reports Trwa. Its text reads the resend wording
        // only while WyslijPonownie.Trwa is true, and otherwise the confirm wording.
        TekstZaslony.Text = _stan.WyslijPonownie.Trwa ? "Wysyłam kod…" : "Potwierdzam adres…";

        var podpowiedz = _stan.PodpowiedzKodu;
        // Only a null hint hides the line. An empty string still leaves it visible, just blank.
        PodpowiedzKodu.Visibility = podpowiedz is null ? Visibility.Collapsed : Visibility.Visible;
        PodpowiedzKodu.Text = podpowiedz ?? string.Empty;

        OdswiezKomunikat();
    }

    private void OdswiezKomunikat()
    {
        if (string.IsNullOrWhiteSpace(_stan.Komunikat))
        {
            PasekKomunikatu.Visibility = Visibility.Collapsed;
            return;
        }

        PasekKomunikatu.Visibility = Visibility.Visible;
        TekstKomunikatu.Text = _stan.Komunikat;

        // Udalo chooses between the success and alarm sets of resource keys for the background,
        // border, icon colour and icon shape.
        var (tlo, obwod, ikona, geometria) = _stan.Udalo
            ? ("Pridefen.OkTlo", "Pridefen.OkObwod", "Pridefen.Ok", "Pridefen.Ikona.Ptaszek")
            : ("Pridefen.AlarmTlo", "Pridefen.AlarmObwod", "Pridefen.Alarm", "Pridefen.Ikona.Alarm");

        // TryFindResource returns null for a missing key, and casting null gives null, so a
        // missing resource clears the property rather than throwing.
        PasekKomunikatu.Background = (Brush)TryFindResource(tlo);
        PasekKomunikatu.BorderBrush = (Brush)TryFindResource(obwod);
        IkonaKomunikatu.Stroke = (Brush)TryFindResource(ikona);
        IkonaKomunikatu.Data = (Geometry)TryFindResource(geometria);
    }
}
