/*
 * Second modal confirmation before an irreversible task. It shows the task name, the number of
 * approved records, the task id and whether it writes through the engine or by SQL. It returns
 * true only after the Yes button.
 */
using System;
using System.Globalization;
using System.Windows;
using Priretia.MigrationAssistant.Core.Tasks;
using DevExpress.Xpf.Core;

namespace Priretia.MigrationAssistant.App.Views;

/// <summary>
/// Drugie potwierdzenie przed zadaniem nieodwracalnym: podaje liczbę zmienianych
/// rekordów i sposób zapisu (Sfera albo SQL).
/// </summary>
public partial class PotwierdzenieNieodwracalnegoWindow : ThemedWindow
{
    private PotwierdzenieNieodwracalnegoWindow(TaskDescriptor deskryptor, int rekordow)
    {
        InitializeComponent();
        TytulOkna.Text = deskryptor.Nazwa;
        // "N0" adds the current culture's group separators and no decimals, e.g. 1234 shows as
        // "1,234" under en-US.
        OpisZadania.Text = $"Zadanie zmieni {rekordow.ToString("N0", CultureInfo.CurrentCulture)} zatwierdzonych rekordów i nie da się tego cofnąć skryptem cofającym.";
        Szczegoly.Text = $"{deskryptor.Id} · {(deskryptor.UzywaSfery ? "zapis przez Sferę" : "zapis SQL")}";
        PrzyciskTak.Content = $"Tak, zmień {rekordow.ToString("N0", CultureInfo.CurrentCulture)} rekordów na stałe";
    }

    public static bool Pokaz(Window? wlasciciel, TaskDescriptor deskryptor, int rekordow)
    {
        // The constructor reads the descriptor's fields, so null is rejected first. The record
        // count is not checked.
        if (deskryptor is null) throw new ArgumentNullException(nameof(deskryptor));
        var okno = new PotwierdzenieNieodwracalnegoWindow(deskryptor, rekordow) { Owner = wlasciciel };
        // The No button or closing the window gives false, because only a true DialogResult
        // passes.
        return okno.ShowDialog() == true;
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
