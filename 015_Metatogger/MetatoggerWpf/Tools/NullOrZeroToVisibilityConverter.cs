/*
 * Turns a bound value into a Visibility: blank strings and numeric zero collapse, and every other
 * object shows.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Metatogger.Tools
{
	/// <summary>
	/// Collapsed for null, an empty or blank string, and zero; visible otherwise.
	/// </summary>
	public sealed class NullOrZeroToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only primitive numbers and decimal get the zero test, so a bool false (0) collapses
			// while true shows. A non-primitive IConvertible such as DateTime falls to the last
			// arm and is visible.
			bool empty = value switch
			{
				null => true,
				string text => string.IsNullOrWhiteSpace(text),
				IConvertible number when value.GetType().IsPrimitive || value is decimal => number.ToDouble(culture) == 0,
				_ => false
			};
			return empty ? Visibility.Collapsed : Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
	}
}
