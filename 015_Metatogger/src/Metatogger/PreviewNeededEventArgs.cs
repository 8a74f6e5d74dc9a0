using System;

namespace MetatOGGer
{
	/// <summary>
	/// Carries the file whose preview is needed.
	/// </summary>
	public class PreviewNeededEventArgs : EventArgs
	{
		private FileProcess file;
		/// <summary>
		/// Gets the file.
		/// </summary>
		/// <value>The file.</value>
		public FileProcess File { get { return file; } }
		/// <summary>
		/// Initializes a new instance of the <see cref="PreviewNeededEventArgs"/> class.
		/// </summary>
		/// <param name="file">The file.</param>
		public PreviewNeededEventArgs(FileProcess file)
		{
			// The file may be null; nothing here checks it.
			this.file = file;
		}
	}
}
