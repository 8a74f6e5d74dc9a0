/*
 * Package-choice screen that redraws its overlay, message bar and "everything owned" marker from a
 * StanZakupu. It redraws on property changes and on changes to the Pozycje collection, listening
 * only while loaded. The retry button is bound to the Wczytaj command. Clicking an offer item
 * either raises PoproszonoOPoziomy for items with price levels, leaving the choice to the host, or
 * asks the state to open the item.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Modele;
using UserControl = System.Windows.Controls.UserControl;

namespace ZensaLor.Ui.Wpf.Ekrany;

/// <summary>
/// Ekran wyboru pakietu: pokazuje ofertę i pozwala ponowić jej wczytanie.
/// </summary>
public partial class EkranZakupu : UserControl
{
    private readonly StanZakupu _stan;

    public EkranZakupu(StanZakupu stan)
    {
        _stan = stan ?? throw new ArgumentNullException(nameof(stan));

        InitializeComponent();
        DataContext = stan;

        PrzyciskPonow.Command = _stan.Wczytaj;

        Loaded += PoWczytaniu;
        Unloaded += PoZwolnieniu;
    }

    private void PoWczytaniu(object sender, RoutedEventArgs e)
    {
        _stan.PropertyChanged += PoZmianieStanu;
        // Any change to the Pozycje list also causes a redraw. Both subscriptions are removed
        // again in PoZwolnieniu.
        _stan.Pozycje.CollectionChanged += PoZmianieListy;
        Odswiez();

        // The scroll position is reset to the top on each load.
        Przewijanie.ScrollToHome();
    }

    private void PoZwolnieniu(object sender, RoutedEventArgs e)
    {
        _stan.PropertyChanged -= PoZmianieStanu;
        _stan.Pozycje.CollectionChanged -= PoZmianieListy;
    }

    private void PoZmianieStanu(object? nadawca, PropertyChangedEventArgs e) => Odswiez();

    private void PoZmianieListy(object? nadawca, NotifyCollectionChangedEventArgs e) => Odswiez();

    /// <summary>
    /// Zgłasza pozycję oferty, która ma poziomy cen - ich wybór otwiera
    /// ten, kto pokazuje ekran zakupu.
    /// </summary>
    public event EventHandler<PozycjaOferty>? PoproszonoOPoziomy;

    private void ZobaczNaStronie_Klik(object sender, RoutedEventArgs e)
    {
        // The clicked element must carry its PozycjaOferty in Tag, otherwise the click is ignored.
        if (sender is not FrameworkElement { Tag: PozycjaOferty pozycja })
        {
            return;
        }

        if (pozycja.MaPoziomy)
        {
            // With no subscriber, a click on an item with levels does nothing, and the state's
            // Otworz is not called.
            PoproszonoOPoziomy?.Invoke(this, pozycja);
            return;
        }

        _stan.Otworz(pozycja);
    }

    private void Odswiez()
    {
        Zaslona.Visibility = _stan.Trwa ? Visibility.Visible : Visibility.Collapsed;

        var maKomunikat = !string.IsNullOrWhiteSpace(_stan.Komunikat);
        PasekKomunikatu.Visibility = maKomunikat ? Visibility.Visible : Visibility.Collapsed;
        // A null message is written as empty text; the bar is hidden anyway, since that case
        // counts as having no message.
        TekstKomunikatu.Text = _stan.Komunikat ?? string.Empty;

        MaWszystko.Visibility = _stan.MaWszystko ? Visibility.Visible : Visibility.Collapsed;
    }
}
