using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Metatogger.Plugins;

namespace Metatogger.Data
{
	/// <summary>
	/// The file formats found in the given assemblies (classes implementing IMetatoggerFileFormat with [FileFormat]), by
	/// extension, and the open-dialog filter they make.
	/// </summary>
	public sealed class FilterBuilder : IEnumerable<FileFormatAttribute>
	{
		private readonly SortedList<string, (FileFormatAttribute Attribute, Type Type)> formats = new(StringComparer.OrdinalIgnoreCase);

		public FilterBuilder(params Assembly[] assemblies)
		{
			foreach (Type type in assemblies.SelectMany(a => a.GetTypes()))
			{
				if (type.IsAbstract || !typeof(IMetatoggerFileFormat).IsAssignableFrom(type))
					continue;

				foreach (FileFormatAttribute attribute in type.GetCustomAttributes<FileFormatAttribute>())
					formats[Normalize(attribute.Extension)] = (attribute, type);
			}
		}

		public int Count => formats.Count;

		/// <summary>
		/// The format class for an extension (".mp3" or "mp3"); null when none.
		/// </summary>
		public Type GetFormat(string extension) =>
			extension != null && formats.TryGetValue(Normalize(extension), out var format) ? format.Type : null;

		/// <summary>
		/// "All supported|*.mp3;*.ogg|MP3 file (*.mp3)|*.mp3|..." for a file dialog.
		/// </summary>
		public string ToDialogFilter(string allSupportedLabel)
		{
			var parts = new List<string> { allSupportedLabel + "|" + string.Join(";", formats.Keys.Select(e => "*" + e)) };
			parts.AddRange(formats.Select(f => $"{f.Value.Attribute.File} (*{f.Key})|*{f.Key}"));
			return string.Join("|", parts);
		}

		public IEnumerator<FileFormatAttribute> GetEnumerator() => formats.Values.Select(f => f.Attribute).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		private static string Normalize(string extension) => extension.StartsWith('.') ? extension.ToLowerInvariant() : "." + extension.ToLowerInvariant();
	}
}
