using System.Collections.Generic;

namespace Metatogger.Data
{
	/// <summary>
	/// Sent by AudioFile.SaveChanges when a file was renamed, moved, copied or linked; caches that are keyed by path follow it.
	/// </summary>
	public sealed class AudioFileFullPathChanged(string oldPath, string newPath, FileProcess fileProcess)
	{
		public string OldPath { get; } = oldPath;
		public string NewPath { get; } = newPath;
		public FileProcess FileProcess { get; } = fileProcess;
	}

	/// <summary>
	/// Sent when tags were set on files, so the grid shows their columns.
	/// </summary>
	public sealed class AudioFileTagsChanged(IEnumerable<string> tags)
	{
		public IEnumerable<string> Tags { get; } = tags;
	}

	/// <summary>
	/// Sent with the first value of each tag of the current file, for whoever takes them as keywords.
	/// </summary>
	public sealed class AudioFileTagsPushed(Dictionary<string, string> tags)
	{
		public Dictionary<string, string> Tags { get; } = tags;
	}
}
