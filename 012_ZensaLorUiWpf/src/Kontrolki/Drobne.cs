using System.Windows;
using System.Windows.Controls;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Wpf.Kontrolki;

/// <summary>Stan pola formularza: dołączona flaga błędu, która barwi ramkę pola pędzlem alarmu.</summary>
public static class StanPola
{
    public static readonly DependencyProperty BladProperty = DependencyProperty.RegisterAttached(
        "Blad", typeof(bool), typeof(StanPola), new PropertyMetadata(false, PoZmianie));

    public static bool GetBlad(DependencyObject element) => (bool)element.GetValue(BladProperty);

    public static void SetBlad(DependencyObject element, bool wartosc) => element.SetValue(BladProperty, wartosc);

    private static void PoZmianie(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Control pole) return;
        if ((bool)e.NewValue) pole.SetResourceReference(Control.BorderBrushProperty, "Pridefen.Alarm");
        else pole.ClearValue(Control.BorderBrushProperty);
    }
}

/// <summary>Barwy karty licencji.</summary>
public static class KartaLicencji
{
    /// <summary>Klucz pędzla kółka ważności: barwa stanu licencji, a bez licencji kreska.</summary>
    public static string KluczBarwyWaznosci(PozycjaLicencji pozycja) =>
        !pozycja.MaLicencje ? "Pridefen.Kreska" : PastylkaStanu.KluczBarwy(pozycja.Stan);
}

/// <summary>Wskaźnik pracy w tle: nieokreślony pasek postępu.</summary>
public sealed class BusyIndicator : ContentControl
{
    public BusyIndicator()
    {
        HorizontalAlignment = HorizontalAlignment.Center;
        VerticalAlignment = VerticalAlignment.Center;
        Content = new ProgressBar { IsIndeterminate = true, Width = 180, Height = 4 };
    }
}

/// <summary>Drobne rozszerzenia budulca.</summary>
public static class RozszerzeniaBudulca
{
    /// <summary>Ustawia coś na elemencie w miejscu tworzenia i zwraca ten sam element.</summary>
    public static T Tuz<T>(this T element, Action<T> ustaw)
    {
        ustaw(element);
        return element;
    }
}
