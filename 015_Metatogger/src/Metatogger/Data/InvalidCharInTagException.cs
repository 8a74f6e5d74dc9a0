namespace Metatogger.Data
{
	using System;
	using System.Collections.Generic;
	using Properties;

	/// <summary>
	/// The message is built in the base call from the joined tags (", "), file.OutputFilename and
	/// the joined chars (" "). A null file or sequence throws before any property is set.
	/// </summary>
	public class InvalidCharInTagException : Exception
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
		/// Gets the invalid chars.
		/// </summary>
		/// <value>
		/// The invalid chars.
		/// </value>
		public IEnumerable<char> InvalidChars { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidCharInTagException"/> class.
		/// </summary>
		/// <param name="file">The file.</param>
		/// <param name="invalidTags">The invalid tags.</param>
		/// <param name="invalidChars">The invalid chars.</param>
		public InvalidCharInTagException(AudioFile file, IEnumerable<string> invalidTags, IEnumerable<char> invalidChars)
			: base(string.Format(ResourceStrings.InvalidCharInTag, string.Join(", ", invalidTags), file.OutputFilename, string.Join(" ", invalidChars)))
		{
			File = file;
			// The sequences are stored as given, so a lazy sequence is enumerated again by each
			// reader.
			InvalidTags = invalidTags;
			InvalidChars = invalidChars;
		}
	}
}
