using System;
using System.Windows;
using System.Windows.Controls;
using ZensaLor.Ui.Presentation;

namespace ZensaLor.Ui.Wpf.Ekrany;

/// <summary>
/// Ekran poziomów licencji z wyborem poziomu: podgląd ceny w okresie miesięcznym
/// lub rocznym, wybór poziomu i płatność, komunikaty i ponowienie wczytania.
/// </summary>
/// <remarks>
/// Widok jest warstwą prezentacji nad <see cref="StanPoziomow"/>: ładowanie, wybór okresu,
/// wybór poziomu, płatność i obsługa błędów leżą w stanie. Napisy i dostępność przycisków
/// poziomów dostarcza stan (<c>NapisAkcji</c>, <c>MoznaWybrac</c>, <c>PowodNiedostepnosci</c>).
/// </remarks>
public partial class EkranPoziomow : UserControl
{
    private readonly StanPoziomow _stan;

    /// <summary>
    /// Tworzy ekran nad stanem poziomów. Stan staje się <see cref="FrameworkElement.DataContext"/>
    /// ekranu; przycisk ponowienia uruchamia <see cref="StanPoziomow.Wczytaj"/>.
    /// </summary>
    public EkranPoziomow(StanPoziomow stan)
    {
        _stan = stan ?? throw new ArgumentNullException(nameof(stan));
        InitializeComponent();
        DataContext = stan;
        // The retry button runs the state's load command directly.
        PrzyciskPonow.Command = _stan.Wczytaj;
        Wstep.Text = ZensaLor.Ui.Presentation.Mapowanie.ZdaniaZakupu.Wstep(_stan.NazwaProgramu);
        TekstBrakuPoziomow.Text = ZensaLor.Ui.Presentation.Mapowanie.ZdaniaZakupu.BrakPoziomow(_stan.NazwaProgramu);
        Loaded += PoWczytaniu;
        Unloaded += PoZwolnieniu;
    }

    /// <summary>
    /// Subscribed only while loaded and refreshed at once, since state changes made while unloaded
    /// were not observed.
    /// </summary>
    private void PoWczytaniu(object sender, RoutedEventArgs e)
    {
        _stan.PropertyChanged += PoZmianieStanu;
        _stan.Poziomy.CollectionChanged += PoZmianieListy;
        Odswiez();
        Przewijanie.ScrollToHome();
    }

    private void PoZwolnieniu(object sender, RoutedEventArgs e)
    {
        _stan.PropertyChanged -= PoZmianieStanu;
        _stan.Poziomy.CollectionChanged -= PoZmianieListy;
    }

    private void PoZmianieStanu(object? nadawca, System.ComponentModel.PropertyChangedEventArgs e) =>
        Odswiez();

    private void PoZmianieListy(object? nadawca, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) =>
        Odswiez();

    // Napis i dostępność przycisku poziomu liczy stan; widok tylko je przepisuje na przycisk z szablonu.
    private void PrzyciskPoziomu_Wczytany(object sender, RoutedEventArgs e)
    {
        if (sender is not Button przycisk) return;
        if (przycisk.Tag is not ZensaLor.Ui.Presentation.Modele.PoziomOferty poziom) return;

        // Read once when the button loads; Odswiez does not touch these, so they change only when
        // the item is loaded again.
        przycisk.Content = _stan.NapisAkcji(poziom);
        przycisk.IsEnabled = _stan.MoznaWybrac(poziom);

        // Powód blokady obok przycisku — drugi element wiersza szablonu.
        if (przycisk.Parent is StackPanel wiersz && wiersz.Children.Count > 1 && wiersz.Children[1] is TextBlock powod)
        {
            // A null reason collapses the text block, and its text is cleared so no earlier reason
            // stays behind.
            var tekstPowodu = _stan.PowodNiedostepnosci(poziom);
            powod.Visibility = tekstPowodu != null
                ? Visibility.Visible
                : Visibility.Collapsed;
            powod.Text = tekstPowodu ?? string.Empty;
        }
    }

    private void Wybierz_Klik(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement element
            && element.Tag is ZensaLor.Ui.Presentation.Modele.PoziomOferty poziom)
        {
            _stan.Kup.Execute(poziom);
        }
    }

    private void Okres_Wybrany(object sender, RoutedEventArgs e)
    {
        if (_stan == null) return;
        // Any sender other than OkresRoczny means monthly billing.
        _stan.RozliczenieRoczne = sender == OkresRoczny;
    }

    private void Odswiez()
    {
        PrzelacznikOkresu.Visibility = _stan.MaWyborOkresu ? Visibility.Visible : Visibility.Collapsed;
        // The period cannot be switched while something is running.
        PrzelacznikOkresu.IsEnabled = !_stan.Trwa;
        // Setting IsChecked raises Okres_Wybrany, which writes the value just read back into the
        // state.
        OkresRoczny.IsChecked = _stan.RozliczenieRoczne;
        OkresMiesieczny.IsChecked = !_stan.RozliczenieRoczne;

        Zaslona.Visibility = _stan.Trwa ? Visibility.Visible : Visibility.Collapsed;
        // Purchase has its own text; any other busy state is shown as loading.
        TekstZaslony.Text = _stan.Kup.Trwa ? "Przygotowuję płatność…" : "Wczytuję poziomy…";

        var jestKomunikat = !string.IsNullOrWhiteSpace(_stan.Komunikat);
        PasekKomunikatu.Visibility = jestKomunikat ? Visibility.Visible : Visibility.Collapsed;
        TekstKomunikatu.Text = _stan.Komunikat ?? string.Empty;
        // Retry is offered only when a message shows and no tiers are loaded; with tiers present
        // the message stands alone.
        PrzyciskPonow.Visibility = jestKomunikat && _stan.Poziomy.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

        var jestWiadomosc = !string.IsNullOrWhiteSpace(_stan.DobraWiadomosc);
        PasekPowodzenia.Visibility = jestWiadomosc ? Visibility.Visible : Visibility.Collapsed;
        TekstPowodzenia.Text = _stan.DobraWiadomosc ?? string.Empty;

        BrakPoziomow.Visibility = _stan.BrakPoziomow ? Visibility.Visible : Visibility.Collapsed;
    }
}
