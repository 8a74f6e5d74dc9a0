/*
 * Modal confirmation of a database backup before writing. All labels come from the TrybUi texts.
 * With a found backup it shows the backup's description and age. With a null or not-found backup
 * it switches the frame to the critical style, describes the missing backup and the user's
 * responsibility, and relabels the Yes button. Pokaz returns true only after the Yes button.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Priretia.MigrationAssistant.Core.Execution;
using DevExpress.Xpf.Core;

namespace Priretia.MigrationAssistant.App.Views;

/// <summary>
/// Potwierdzenie kopii bazy przed zapisem — okno, nie komunikat. Bez znalezionej
/// kopii ramka dostaje styl krytyczny, a opis mówi o odpowiedzialności.
/// </summary>
public partial class PotwierdzenieKopiiWindow : ThemedWindow
{
    private PotwierdzenieKopiiWindow(KopiaBazyInfo? kopia, string baza, Priretia.MigrationAssistant.App.ViewModels.TrybUi ui)
    {
        InitializeComponent();
        Title = ui.TytulOknaKopii;
        Nadtytul.Text = ui.NadtytulKopii;
        TytulOkna.Text = ui.TytulKopii;
        ZrodloDanych.Text = ui.ZrodloKopii;
        PrzyciskNie.Content = ui.EtykietaOdmowyKopii;
        PrzyciskTak.Content = ui.EtykietaPotwierdzeniaKopii;

        // A null backup is treated the same as one not found.
        if (kopia is not null && kopia.Znaleziona)
        {
            OpisKopii.Text = ui.OpisZnalezionejKopii(baza);
            SzczegolyKopii.Text = $"{kopia.Opis}{Environment.NewLine}wiek kopii: {Wiek(kopia)}";
        }
        else
        {
            RamkaKopii.Style = (Style)FindResource("NotkaKrytyczna");
            OpisKopii.Text = ui.OpisBrakuKopii(baza);
            SzczegolyKopii.Text = ui.OpisOdpowiedzialnosci;
            // This overrides the confirm label set earlier for the no-backup case.
            PrzyciskTak.Content = ui.EtykietaKopiiPozaHistoria;
        }
    }

    /// <summary>
    /// Pokazuje okno jako modalny dialog i zwraca true tylko po jawnym „Tak";
    /// odmowa i zamknięcie okna dają false.
    /// </summary>
    public static bool Pokaz(Window? wlasciciel, KopiaBazyInfo? kopia, string baza, Priretia.MigrationAssistant.App.ViewModels.TrybUi ui)
    {
        // The constructor reads the ui texts directly, so null is rejected before construction.
        if (ui == null) throw new ArgumentNullException(nameof(ui));
        var okno = new PotwierdzenieKopiiWindow(kopia, baza, ui) { Owner = wlasciciel };
        // Closing by the title bar leaves DialogResult null, which counts as false.
        return okno.ShowDialog() == true;
    }

    private static string Wiek(KopiaBazyInfo kopia)
    {
        if (kopia.Data is null)
        {
            return "nieznany";
        }
        var godzin = kopia.WiekGodzin;
        // Under 48 hours the age is shown in hours, otherwise in days. For example, 30 gives "30.0
        // godz." and 72 gives "3.0 dni", with the current culture's decimal separator.
        return godzin < 48
            ? $"{godzin.ToString("0.0", CultureInfo.CurrentCulture)} godz."
            : $"{(godzin / 24).ToString("0.0", CultureInfo.CurrentCulture)} dni";
    }

    private void Tak_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void Nie_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
