using System.Collections.Generic;
using System.IO;
using System.Linq;
using Metatogger.Data;

namespace Metatogger.Windows
{
	public partial class OutputWindowPresenter
	{
		/// <summary>
		/// The files to open from the given paths: the audio files of a folder (by the known formats), the files of a
		/// session (.xms, whose columns are passed back) or of a playlist (.m3u, .m3u8), and audio files. A path that is
		/// none of these is reported in exceptions.
		/// </summary>
		private static HashSet<AudioFileState> GetAudioFileStates(string[] paths, OpenItemsProcess op, SearchOption so, List<Exception> exceptions, ref ColumnSettings[] columns)
		{
			var states = new HashSet<AudioFileState>();
			FilterBuilder filters = AudioFileCollection.Instance.Filters;

			foreach (string path in paths)
			{
				if (Directory.Exists(path))
				{
					try
					{
						foreach (string file in Directory.EnumerateFiles(path, "*", so).Where(f => filters.GetFormat(Path.GetExtension(f)) != null))
							states.Add(new AudioFileState(file));
					}
					catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
					{
						exceptions.Add(ex);
					}
					continue;
				}

				switch (Path.GetExtension(path).ToLowerInvariant())
				{
					case ".xms":
						states.UnionWith(DeserializeApplicationState(path, ref columns, exceptions));
						break;
					case ".m3u":
					case ".m3u8":
						states.UnionWith(DeserializePlaylist(path, exceptions).Select(p => new AudioFileState(p)));
						break;
					default:
						if (filters.GetFormat(Path.GetExtension(path)) != null && File.Exists(path))
							states.Add(new AudioFileState(path));
						else
							exceptions.Add(new FileNotFoundException($"{Path.GetFileName(path)} is not a file that can be opened.", path));
						break;
				}
			}

			return states;
		}
	}
}
