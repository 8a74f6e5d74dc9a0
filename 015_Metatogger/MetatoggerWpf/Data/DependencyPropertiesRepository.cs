using System.Windows;

namespace Metatogger.Data
{
	/// <summary>
	/// The dependency properties registered on AudioFile for one tag: its value and whether it changed.
	/// </summary>
	public sealed class DependencyPropertiesRepository(DependencyProperty property, DependencyProperty hasChangedProperty)
	{
		public DependencyProperty Property { get; } = property;

		public DependencyProperty HasChangedProperty { get; } = hasChangedProperty;
	}
}
