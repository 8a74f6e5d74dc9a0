using System.Buffers.Binary;
using System.IO;

namespace Metatogger.Data
{
	/// <summary>
	/// A cover picture: one found in the cover database (artist, release, URL, size), or image data from a tag or a file,
	/// whose size is read from its header (JPEG, PNG, GIF, BMP).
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
			(Width, Height) = ReadSize(data);
			IsValid = Width > 0 && Height > 0;
		}

		public string Artist { get; }
		public string Release { get; }
		public string Url { get; }
		public int Width { get; }
		public int Height { get; }
		public byte[] Data { get; }

		/// <summary>
		/// False when the data is no picture of a known kind.
		/// </summary>
		public bool IsValid { get; }

		public override string ToString() => Url == null ? $"{Width} × {Height}" : $"{Artist} – {Release} ({Width} × {Height})";

		public static Cover FromFile(string path) => new(File.ReadAllBytes(path));

		public static void SaveCoverTo(Cover cover, string path)
		{
			if (cover.Data == null)
				throw new InvalidOperationException($"The cover {cover.Url} has not been downloaded.");

			File.WriteAllBytes(path, cover.Data);
		}

		private static (int Width, int Height) ReadSize(ReadOnlySpan<byte> data)
		{
			if (data.Length >= 24 && data[..8].SequenceEqual((ReadOnlySpan<byte>)[0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A]))
				return (BinaryPrimitives.ReadInt32BigEndian(data[16..]), BinaryPrimitives.ReadInt32BigEndian(data[20..]));

			if (data.Length >= 10 && data[0] == 'G' && data[1] == 'I' && data[2] == 'F')
				return (BinaryPrimitives.ReadUInt16LittleEndian(data[6..]), BinaryPrimitives.ReadUInt16LittleEndian(data[8..]));

			if (data.Length >= 26 && data[0] == 'B' && data[1] == 'M')
				return (BinaryPrimitives.ReadInt32LittleEndian(data[18..]), Math.Abs(BinaryPrimitives.ReadInt32LittleEndian(data[22..])));

			if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				// Segments up to a start-of-frame marker (C0-CF but C4, C8, CC), which holds the size.
				int i = 2;
				while (i + 9 < data.Length && data[i] == 0xFF)
				{
					byte marker = data[i + 1];
					int length = BinaryPrimitives.ReadUInt16BigEndian(data[(i + 2)..]);
					if (marker is >= 0xC0 and <= 0xCF and not 0xC4 and not 0xC8 and not 0xCC)
						return (BinaryPrimitives.ReadUInt16BigEndian(data[(i + 7)..]), BinaryPrimitives.ReadUInt16BigEndian(data[(i + 5)..]));
					i += 2 + length;
				}
			}

			return (0, 0);
		}
	}
}
