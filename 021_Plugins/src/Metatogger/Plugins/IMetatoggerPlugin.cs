/*
 * Declares what a plugin can read and change on one audio file: tag text fields, a sorted
 * name-to-values map for extra tags, read-only stream details, and calls to clear, add or save
 * tags. An attribute on plugin classes carries a file and extension string.
 */
using System;
using System.Collections.Generic;

namespace MetatOGGer.Plugins {
	public interface IMetatoggerPlugin {

		string Artist { get; set; }
		string Title { get; set; }
		string Album { get; set; }
		string TrackNumber { get; set; }
		string Date { get; set; }
		string Version { get; set; }
		string Performer { get; set; }
		string Copyright { get; set; }
		string License { get; set; }
		string Organization { get; set; }
		string Description { get; set; }
		string Genre { get; set; }
		string Location { get; set; }
		string Contact { get; set; }
		string ISRC { get; set; }
		string Comment { get; set; }
		/// <summary>
		/// Each tag name maps to a list, so one name can hold several values; the map has no
		/// setter.
		/// </summary>
		SortedList<string, List<string>> OtherTags { get; }
		string OutputFileName { get; set; }

		string Codec { get; }
		string Extension { get; }
		string CodecVersion { get; }
		string ChannelsMode { get; }
		double Duration { get; }
		int BitrateNominal { get; }
		int SampleRate { get; }
		byte BitsPerSample { get; }
		void ClearAllOtherTag();
		void SaveTag();
		void AddOtherTag(string name, string content);

	}
	[AttributeUsage(AttributeTargets.Class)]
	public class InputFileAttribute : Attribute {
		string ext;
		string file;
		/// <summary>
		/// The file comes first and the extension second, in the opposite order to the field
		/// declarations.
		/// </summary>
		public InputFileAttribute(string file, string ext) {
			this.file = file;
			this.ext = ext;
		}
		public string Extension {
			get {
				return ext;
			}
		}
		public string File {
			get {
				return file;
			}
		}
	}
}
