/*
 * A format plugin implements this interface: read-only audio properties, cover art access, and tag
 * operations for reading from a path, adding, clearing and saving tags.
 */
using System.Collections.Generic;

namespace Metatogger.Plugins
{
	public interface IMetatoggerFileFormat {
		Dictionary<string, List<string>> GetAllTags();
		
		string Codec { get; }

		string CodecVersion { get; }

		byte Channels { get; }

		float Duration { get; }

		int Bitrate { get; }

		int SampleRate { get; }

		byte BitsPerSample { get; }

		bool HasCoverSupport { get; }

		byte[] CoverArt { get; set; }

		void ClearArts();

		int ArtsCount { get; }

		void ReadTags(string path);

		void ClearTags();

		void SaveTags();

		void AddTag(string name, string content);
	}
}
