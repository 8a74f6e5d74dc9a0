using System;
using System.Windows;
using Priretia.MigrationAssistant.App.Bootstrap;
using Priretia.MigrationAssistant.App.ViewModels;
using DevExpress.Xpf.Core;

namespace Priretia.MigrationAssistant.App.Views;

/// <summary>
/// Wybór trybu pracy: klient albo serwisant. Przycisk serwisanta jest ukryty,
/// a każdy wybór przechodzi przez <see cref="DostepnoscTrybu.Dozwolony"/>.
/// </summary>
public partial class WyborTrybuWindow : ThemedWindow
{
    private TrybPracy _wybrany;

    private WyborTrybuWindow(TrybPracy proponowany)
    {
        InitializeComponent();
        // The proposed mode is filtered through DostepnoscTrybu even before any click, so a
        // disallowed stored mode is never returned unfiltered.
        _wybrany = DostepnoscTrybu.Dozwolony(proponowany);
        // The service-mode button stays hidden, so normally only Klient can be chosen by click.
        PrzyciskSerwisant.Visibility = Visibility.Collapsed;

        Loaded += (_, _) => PrzyciskKlient.Focus();
    }

    /// <summary>
    /// Pokazuje modalny dialog i oddaje odpowiedź; zamknięcie przez [X] zostaje
    /// przy proponowanym trybie. Pole „Nie pytaj" decyduje o ponownym pytaniu.
    /// </summary>
    public static WyborTrybu Pokaz(Window? wlasciciel, WyborTrybu zapamietany)
    {
        if (zapamietany is null) throw new ArgumentNullException(nameof(zapamietany));
        var proponowany = zapamietany.Tryb;
        var okno = new WyborTrybuWindow(proponowany);
        if (wlasciciel is not null)
        {
            okno.Owner = wlasciciel;
            okno.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        // Closing with [X] keeps the proposed mode; it is filtered again below either way.
        var wynik = okno.ShowDialog() == true ? okno._wybrany : proponowany;
        return new WyborTrybu(
            DostepnoscTrybu.Dozwolony(wynik),
            !okno.NiePytaj.IsChecked.GetValueOrDefault(),
            zapamietany.PanelPlanuRozwiniety);
    }

    private void Serwisant_Click(object sender, RoutedEventArgs e) => Zakoncz(TrybPracy.Serwisant);

    private void Klient_Click(object sender, RoutedEventArgs e) => Zakoncz(TrybPracy.Klient);

    private void Zakoncz(TrybPracy tryb)
    {
        _wybrany = DostepnoscTrybu.Dozwolony(tryb);
        DialogResult = true;
        Close();
    }
}
