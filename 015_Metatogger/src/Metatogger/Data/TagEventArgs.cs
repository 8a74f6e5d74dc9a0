namespace Metatogger.Data
{
	using System;

	/// <summary>
	/// Carries one tag name to event handlers. The tag is fixed at construction.
	/// </summary>
	public class TagEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the tag.
		/// </summary>
		/// <value>
		/// The tag.
		/// </value>
		public string Tag { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="TagEventArgs"/> class.
		/// </summary>
		/// <param name="tag">The tag.</param>
		public TagEventArgs(string tag)
		{
			this.Tag = tag;
		}
	}
}
