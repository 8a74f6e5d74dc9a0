using System.Collections.Generic;

namespace Metatogger.Data
{
	/// <summary>
	/// A session (.xms, and the recovery file): the open files with their edits and the grid columns.
	/// </summary>
	public sealed class ApplicationState
	{
		public List<AudioFileState> AudioFilesState { get; set; } = [];

		public ColumnSettings[] Columns { get; set; }
	}
}
