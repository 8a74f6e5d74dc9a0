using System.Collections.ObjectModel;
using System.IO;
using Metatogger.Data;

namespace Metatogger.Tools
{
	/// <summary>
	/// Covers shown by the cover tool: picture files dropped on it. (Searching the cover database comes with the tools work.)
	/// </summary>
	public sealed class CoverToolPresenter(ICoverToolView view)
	{
		public ObservableCollection<Cover> Covers { get; } = [];

		public ICoverToolView View { get; } = view;

		/// <summary>
		/// Replaces the covers with the pictures among the given files.
		/// </summary>
		public void GetCovers(string[] paths)
		{
			Covers.Clear();
			foreach (string path in paths ?? [])
			{
				if (!File.Exists(path))
					continue;
				Cover cover = Cover.FromFile(path);
				if (cover.IsValid)
					Covers.Add(cover);
			}
		}
	}
}
