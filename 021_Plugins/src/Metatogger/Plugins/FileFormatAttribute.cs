using System;

namespace Metatogger.Plugins
{
	/// <summary>
	/// Represents the format of the Metatogger plugin.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class FileFormatAttribute : Attribute
	{
		public FileFormatAttribute(string file, string extension)
		{
			File = file;
			// Extensions are stored lower-case so lookups match regardless of how the attribute
			// was written; a null extension throws here.
			Extension = extension.ToLowerInvariant();
		}

		public string Extension { get; private set; }

		public string File { get; private set; }
	}
}
