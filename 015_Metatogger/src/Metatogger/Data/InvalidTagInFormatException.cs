namespace Metatogger.Data
{
	using System;
	using System.Collections.Generic;
	using Properties;

	/// <summary>
	/// The message joins the tags with ", " and names file.OutputFilename and file.Codec. A null
	/// file or tag list throws in the base call before the properties are set.
	/// </summary>
	public class InvalidTagInFormatException : Exception
	{
		/// <summary>
		/// Gets the file.
		/// </summary>
		/// <value>
		/// The file.
		/// </value>
		public AudioFile File { get; }

		/// <summary>
		/// Gets the invalid tags.
		/// </summary>
		/// <value>
		/// The invalid tags.
		/// </value>
		public IEnumerable<string> InvalidTags { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidTagInFormatException"/> class.
		/// </summary>
		/// <param name="file">The file.</param>
		/// <param name="invalidTags">The invalid tags.</param>
		public InvalidTagInFormatException(AudioFile file, IEnumerable<string> invalidTags) : base(string.Format(ResourceStrings.InvalidTagInFormat, string.Join(", ", invalidTags), file.OutputFilename, file.Codec))
		{
			File = file;
			InvalidTags = invalidTags;
		}
	}
}
