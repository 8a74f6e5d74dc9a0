/*
 * Maps lower-case extensions such as ".mpg" to one of two built-in formats, Windows Media or MPEG,
 * each a display name plus its extension list.
 */
using Microsoft.VisualBasic;
using System;

namespace Editor
{
	public class MediaTypes
	{
		public struct Format
		{
			public string Name;
			public string[] Extensions;
		}

		public Format[] Formats;

		public MediaTypes()
		{
			Formats = new Format[2];
			Formats[0] = new Format();
			Formats[0].Name = "Windows Media Format";
			Formats[0].Extensions = new string[2] {".wmv", ".asf"};

			Formats[1] = new Format();
			Formats[1].Name = "MPEG Format";
			Formats[1].Extensions = new string[2] { ".mpg", ".mpeg" };
		}

		public Format FindFormat(string Extension)
		{
			for (int i = 0; i <= Information.UBound(Formats, 1); i++)
			{
				// Matching ignores case, as CreateHandler does, and expects the leading dot, e.g. ".wmv".
				if (Array.IndexOf(Formats[i].Extensions, Strings.LCase(Extension)) > -1)
				{
					return Formats[i];
				}
			}
			// On a miss a default Format is returned, with null Name and Extensions.
			Format NewFormat = new Format();
			return NewFormat;
		}

		public bool ExtSupported(Format SelectedFormat, string Extension)
		{
			// Array.IndexOf throws on a null array, so a Format from a failed FindFormat must not
			// be passed here.
			if (Array.IndexOf(SelectedFormat.Extensions, Strings.LCase(Extension)) > -1)
			{
				return true;
			}
			return false;
		}

	}
}
