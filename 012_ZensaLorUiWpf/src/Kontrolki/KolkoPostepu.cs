/*
 * Draws a ring-shaped progress indicator as three stacked children of one grid: a full track
 * ellipse, an arc path, and a centred number with an optional caption. All seven dependency
 * properties share one change callback that calls Przerysuj. Przerysuj recomputes size, stroke,
 * texts and arc geometry from the current values, and the constructor calls it once so the
 * defaults are drawn.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ZensaLor.Ui.Wpf.Kontrolki;

/// <summary>
/// Kółko postępu: tor, łuk odpowiadający udziałowi (0–1, od godziny 12 zgodnie ze wskazówkami zegara)
/// i liczba z krótkim opisem w środku.
/// </summary>
public sealed class KolkoPostepu : Grid
{
    public static readonly DependencyProperty UdzialProperty = Rejestruj(nameof(Udzial), typeof(double), 0d);
    public static readonly DependencyProperty LiczbaProperty = Rejestruj(nameof(Liczba), typeof(string), string.Empty);
    public static readonly DependencyProperty OpisProperty = Rejestruj(nameof(Opis), typeof(string), string.Empty);
    public static readonly DependencyProperty PromienProperty = Rejestruj(nameof(Promien), typeof(double), 40d);
    public static readonly DependencyProperty GruboscProperty = Rejestruj(nameof(Grubosc), typeof(double), 8d);
    public static readonly DependencyProperty RozmiarLiczbyProperty = Rejestruj(nameof(RozmiarLiczby), typeof(double), 22d);
    public static readonly DependencyProperty BarwaProperty = Rejestruj(nameof(Barwa), typeof(Brush), null);

    private readonly Ellipse _tor = new();
    private readonly Path _luk = new() { StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round };
    private readonly TextBlock _liczba = new() { FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center };
    private readonly TextBlock _opis = new() { FontSize = 11, HorizontalAlignment = HorizontalAlignment.Center };

    public KolkoPostepu()
    {
        _tor.SetResourceReference(Shape.StrokeProperty, "Pridefen.Kreska");
        _liczba.SetResourceReference(TextBlock.ForegroundProperty, "Pridefen.Atrament");
        _opis.SetResourceReference(TextBlock.ForegroundProperty, "Pridefen.Atrament3");
        var srodek = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        srodek.Children.Add(_liczba);
        srodek.Children.Add(_opis);
        Children.Add(_tor);
        Children.Add(_luk);
        Children.Add(srodek);
        Przerysuj();
    }

    public double Udzial { get => (double)GetValue(UdzialProperty); set => SetValue(UdzialProperty, value); }
    public string Liczba { get => (string)GetValue(LiczbaProperty); set => SetValue(LiczbaProperty, value); }
    public string Opis { get => (string)GetValue(OpisProperty); set => SetValue(OpisProperty, value); }
    public double Promien { get => (double)GetValue(PromienProperty); set => SetValue(PromienProperty, value); }
    public double Grubosc { get => (double)GetValue(GruboscProperty); set => SetValue(GruboscProperty, value); }
    public double RozmiarLiczby { get => (double)GetValue(RozmiarLiczbyProperty); set => SetValue(RozmiarLiczbyProperty, value); }
    public Brush? Barwa { get => (Brush?)GetValue(BarwaProperty); set => SetValue(BarwaProperty, value); }

    /// <summary>
    /// Every property registered here redraws the whole control on any change, whichever property
    /// changed.
    /// </summary>
    private static DependencyProperty Rejestruj(string nazwa, Type typ, object? domyslna) =>
        DependencyProperty.Register(nazwa, typ, typeof(KolkoPostepu),
            new PropertyMetadata(domyslna, (d, _) => ((KolkoPostepu)d).Przerysuj()));

    private void Przerysuj()
    {
        double r = Promien, g = Grubosc, bok = 2 * r;
        // The control's size is fixed at twice the radius, so the default radius of 40 gives 80 by
        // 80.
        Width = Height = bok;
        _tor.StrokeThickness = _luk.StrokeThickness = g;
        _luk.Stroke = Barwa;
        _liczba.Text = Liczba ?? string.Empty;
        _liczba.FontSize = RozmiarLiczby;
        _opis.Text = Opis ?? string.Empty;
        // The caption collapses when empty, leaving the number alone at the vertical centre.
        _opis.Visibility = string.IsNullOrEmpty(Opis) ? Visibility.Collapsed : Visibility.Visible;

        // The arc runs on the middle of the stroke; a full share is drawn as a closed ring.
        double udzial = Math.Clamp(double.IsNaN(Udzial) ? 0 : Udzial, 0, 1);
        // The arc is drawn on the middle of the stroke. With radius 40 and thickness 8, rs is 36,
        // so the outer edge of the stroke touches the bounds, and the start point (40, 4) is the
        // top of that circle.
        double rs = r - g / 2;
        var start = new Point(r, g / 2);
        // A share at or above 0.9999 is drawn as a full circle, because an arc whose end point
        // equals its start point draws nothing.
        if (udzial >= 0.9999)
        {
            _luk.Data = new EllipseGeometry(new Point(r, r), rs, rs);
            return;
        }
        double kat = udzial * 2 * Math.PI;
        // The angle is measured clockwise from 12 o'clock. With a share of 0.25, kat is π/2 and
        // the end point is (r + rs, r), the rightmost point of the circle.
        var koniec = new Point(r + rs * Math.Sin(kat), r - rs * Math.Cos(kat));
        var figura = new PathFigure { StartPoint = start, IsClosed = false };
        // The large-arc flag is set above half a turn, so a share of 0.75 sweeps the long way
        // clockwise instead of taking the short 90-degree arc to the same point.
        figura.Segments.Add(new ArcSegment(koniec, new Size(rs, rs), 0, udzial > 0.5, SweepDirection.Clockwise, true));
        // A share of zero, including NaN clamped to zero, leaves the path with no geometry, so
        // only the track shows.
        _luk.Data = udzial <= 0 ? null : new PathGeometry(new[] { figura });
    }
}
