namespace Metatogger;

/// <summary>
/// A value with the text a list shows for it.
/// </summary>
public sealed class Descriptor<T>(T value, string description)
{
	public T Value { get; } = value;

	public string Description { get; } = description;

	public override string ToString() => Description;
}
