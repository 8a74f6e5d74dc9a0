using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Priretia.MigrationAssistant.App.ViewModels;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;

namespace Priretia.MigrationAssistant.App.Views;

/// <summary>
/// Kolor wagi znaleziska. Z ustawionym <see cref="Tlo"/> zwraca odcień tła
/// (<c>OkTlo</c>, <c>OstrzezenieTlo</c>, <c>KrytycznyTlo</c>), bez niego kolor pierwszoplanowy.
/// </summary>
public sealed class WagaNaKolorConverter : IValueConverter
{
    /// <summary>
    /// Set from XAML; false selects the foreground keys, true the background keys of the same
    /// severity.
    /// </summary>
    public bool Tlo { get; set; }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // A null or non-Severity value is coloured as Ok rather than failing the binding.
        var waga = value is Severity podana ? podana : Severity.Czysty;
        return waga switch
        {
            Severity.Ostrzezenie => Pedzel(Tlo ? "OstrzezenieTlo" : "Ostrzezenie"),
            Severity.Wykluczony => Pedzel(Tlo ? "KrytycznyTlo" : "Krytyczny"),
            _ => Pedzel(Tlo ? "OkTlo" : "Ok"),
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();

    /// <summary>
    /// A missing resource key falls back to gray, so a typo in a key name shows gray instead of
    /// throwing.
    /// </summary>
    private static Brush Pedzel(string klucz)
        => Application.Current.TryFindResource(klucz) as Brush ?? Brushes.Gray;
}

/// <summary>
/// Kolor paska zdarzenia w logu według poziomu. Wszystko poza Info, Warning i Error
/// (np. kod SQL) dostaje osobny, neutralny odcień.
/// </summary>
public sealed class PoziomNaKolorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Anything that is not a LogPoziom, including null, gets the neutral Sql colour.
        var poziom = value is LogPoziom podany ? podany : LogPoziom.Operacja;
        return poziom switch
        {
            LogPoziom.Inf => Pedzel("Ok"),
            LogPoziom.Wrn => Pedzel("Ostrzezenie"),
            LogPoziom.Err => Pedzel("Krytyczny"),
            _ => Pedzel("Sql"),
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();

    private static Brush Pedzel(string klucz)
        => Application.Current.TryFindResource(klucz) as Brush ?? Brushes.Gray;
}

/// <summary>Kolor stanu pozycji planu; nieuruchomione pozycje są przygaszone.</summary>
public sealed class StanPlanuNaKolorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Null or a foreign type is treated as WKolejce, which lands in the dimmed default branch.
        var stan = value is PlanItemState podany ? podany : PlanItemState.WKolejce;
        return stan switch
        {
            PlanItemState.Gotowe => Pedzel("Ok"),
            PlanItemState.Biezace => Pedzel("Akcent"),
            PlanItemState.DoDecyzji => Pedzel("Ostrzezenie"),
            PlanItemState.Blad => Pedzel("Krytyczny"),
            _ => Pedzel("Przygaszony"),
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();

    private static Brush Pedzel(string klucz)
        => Application.Current.TryFindResource(klucz) as Brush ?? Brushes.Gray;
}

/// <summary>Odwraca wartość logiczną; wartość, która nie jest <c>true</c>, daje <c>true</c>.
/// Włącza np. przycisk, gdy coś *nie* trwa.</summary>
public sealed class OdwrotnoscBoolConverter : IValueConverter
{
    /// <summary>
    /// Null and non-bool values give true, so a missing flag leaves a bound button enabled.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => !(value is bool zaszla && zaszla);

    /// <summary>
    /// Symmetric with Convert, which lets a TwoWay binding (such as the Windows-auth checkbox over
    /// AutentykacjaSql) write the inverted value back.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => !(value is bool zaszla && zaszla);
}

/// <summary>Kolor stanu logowania do SQL.</summary>
public sealed class StanNaPedzelKonwerter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Unknown or null state shows as not checked, in the muted colour.
        var stan = value is StanLogowania ? (StanLogowania)value : StanLogowania.Neutralny;
        return stan switch
        {
            StanLogowania.Dobry => Pedzel("Brush.Ink"),
            StanLogowania.Ostrzezenie => Pedzel("Brush.Warning"),
            StanLogowania.Blad => Pedzel("Brush.Danger"),
            _ => Pedzel("Brush.Muted"),
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();

    private static Brush Pedzel(string klucz)
        => Application.Current.TryFindResource(klucz) as Brush ?? Brushes.Gray;
}
