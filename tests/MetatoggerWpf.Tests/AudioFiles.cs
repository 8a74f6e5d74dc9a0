using System.Diagnostics;

namespace Metatogger.Tests;

/// <summary>
/// Short tagged audio files made with ffmpeg in a temporary folder.
/// </summary>
internal sealed class AudioFiles : IDisposable
{
	public string Folder { get; } = Directory.CreateTempSubdirectory("metatogger-audio").FullName;

	public string Make(string name, params string[] metadata) => MakeFrom(name, "sine=frequency=440:duration=3:sample_rate=44100", metadata);

	/// <summary>
	/// A file of the given ffmpeg audio source (lavfi), with tags.
	/// </summary>
	public string MakeFrom(string name, string source, params string[] metadata)
	{
		string path = Path.Combine(Folder, name);
		string codec = Path.GetExtension(name) == ".mp3" ? "-c:a libmp3lame -b:a 128k -id3v2_version 3" : "-c:a libvorbis -q:a 3";
		string tags = string.Join(" ", metadata.Select(m => $"-metadata \"{m}\""));
		var start = new ProcessStartInfo("ffmpeg", $"-nostdin -v error -y -f lavfi -i \"{source}\" -ac 2 {codec} {tags} \"{path}\"")
		{
			RedirectStandardError = true
		};
		using Process process = Process.Start(start)!;
		string error = process.StandardError.ReadToEnd();
		process.WaitForExit();
		if (process.ExitCode != 0)
			throw new InvalidOperationException("ffmpeg failed: " + error);
		return path;
	}

	public void Dispose() => Directory.Delete(Folder, true);
}
