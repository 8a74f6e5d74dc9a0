using System.IO;
using System.Windows.Media.Imaging;

namespace Metatogger.Data
{
	/// <summary>
	/// A cover picture: one found in the cover database (artist, release, URL, size), or image data from a tag or a file.
	/// </summary>
	public sealed class Cover
	{
		public Cover(string artist, string release, string url, int width, int height)
		{
			Artist = artist;
			Release = release;
			Url = url;
			Width = width;
			Height = height;
			IsValid = true;
		}

		public Cover(byte[] data)
		{
			Data = data;

			try
			{
				BitmapFrame frame = BitmapDecoder.Create(new MemoryStream(data), BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
				Width = frame.PixelWidth;
				Height = frame.PixelHeight;
				IsValid = true;
			}
			catch (Exception ex) when (ex is NotSupportedException or FileFormatException or ArgumentException)
			{
				IsValid = false;
			}
		}

		public string Artist { get; }
		public string Release { get; }
		public string Url { get; }
		public int Width { get; }
		public int Height { get; }
		public byte[] Data { get; }

		/// <summary>
		/// False when the data is no picture that can be decoded.
		/// </summary>
		public bool IsValid { get; }

		public static Cover FromFile(string path) => new(File.ReadAllBytes(path));

		public static void SaveCoverTo(Cover cover, string path)
		{
			if (cover.Data == null)
				throw new InvalidOperationException($"The cover {cover.Url} has not been downloaded.");

			File.WriteAllBytes(path, cover.Data);
		}
	}
}
