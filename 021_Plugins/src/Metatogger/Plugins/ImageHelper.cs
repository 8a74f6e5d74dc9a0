/*
 * Reports an image's MIME type by decoding its bytes with WPF and reading the first frame's codec
 * info.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace Metatogger.Plugins
{
	public static class ImageHelper
	{
		public static string GetMimeType(byte[] data)
		{
			var decoder = BitmapDecoder.Create(new MemoryStream(data, 0, data.Length), BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
			return decoder.Frames[0].Decoder.CodecInfo.MimeTypes;
		}
	}
}
