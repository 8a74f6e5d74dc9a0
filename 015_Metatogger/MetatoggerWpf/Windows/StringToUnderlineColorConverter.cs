using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Metatogger.Windows
{
	/// <summary>
	/// The visual chip: underlines a cell value with a colour drawn from the value, so equal values share a colour.
	/// </summary>
	public sealed class StringToUnderlineColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is not string text || string.IsNullOrWhiteSpace(text))
				return null;

			// A stable hash (string.GetHashCode changes between runs) picks the hue.
			uint hash = 2166136261;
			foreach (char c in text.ToUpperInvariant())
				hash = (hash ^ c) * 16777619;

			var pen = new Pen(new SolidColorBrush(FromHue(hash % 360)), 3);
			pen.Freeze();
			var decorations = new TextDecorationCollection { new TextDecoration(TextDecorationLocation.Underline, pen, 1, TextDecorationUnit.FontRecommended, TextDecorationUnit.Pixel) };
			decorations.Freeze();
			return decorations;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

		private static Color FromHue(double hue)
		{
			double x = 1 - Math.Abs(hue / 60 % 2 - 1);
			(double r, double g, double b) = (int)(hue / 60) switch
			{
				0 => (1d, x, 0d), 1 => (x, 1d, 0d), 2 => (0d, 1d, x), 3 => (0d, x, 1d), 4 => (x, 0d, 1d), _ => (1d, 0d, x)
			};
			return Color.FromRgb((byte)(r * 200), (byte)(g * 200), (byte)(b * 200));
		}
	}
}
