using System;
using System.IO;

namespace Lumisoft
{
	/// <summary>
	/// Just a FileSystemEventArgs wrapper that remembers when it was created
	/// and what its live time is.
	/// </summary>
	public class TimedFileSystemEvent
	{
		/// <summary>
		/// Set the date and the event that we remember
		/// </summary>
		/// <param name="e"></param>
		/// <param name="msLifeTime"></param>
		public TimedFileSystemEvent(FileSystemEventArgs e, int msLifeTime)
		{
			this.EventArgs = e;
			// Lifetime is in milliseconds and counted from construction, not from when the file
			// event happened.
			this.LifeTime = msLifeTime;
		}

		/// <summary>
		/// Remembers the file system args this was created for.
		/// </summary>
		public FileSystemEventArgs EventArgs { get; }

		/// <summary>
		/// Remembers when this event was created.
		/// </summary>
		private readonly DateTime dateTime = DateTime.Now;

		/// <summary>
		/// Remembers the life time for the event that we wrap
		/// </summary>
		public int LifeTime { get; }

		/// <summary>
		/// Determines if the event is still alive based on the life age.
		/// </summary>
		public bool IsAlive => this.dateTime.AddMilliseconds(LifeTime) > DateTime.Now;
	}
}
