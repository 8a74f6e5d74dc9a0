/*
 * Fetches song lyrics in two web requests: an XML API lookup by lowercased artist and title yields
 * a lyrics page URL, whose HTML is then scraped for the text. A shared counter, incremented
 * atomically after each completed request, tallies calls and can be read or reset.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Metatogger.Business
{
	/// <summary>
	/// https://lyrics.fandom.com/api.php?action=help
	/// </summary>
	public static class LyricsFandomServices
	{
		private static int counter = 0;
		public static int WebserviceCallsCount => counter;

		public static int ResetWebserviceCallsCount()
		{
			// Returns the count before zeroing in one atomic step, so no increment falls between
			// read and reset.
			return Interlocked.Exchange(ref counter, 0);
		}

		private static string ExtractLyrics(string s)
		{
			// Takes the text from the first HTML entity after the lyricbox div up to the
			// lyricsbreak div, or null if any marker is missing; decoding twice turns entities
			// into markup for line breaks and italics, then decodes what remains.
			int i = s.IndexOf("<div class='lyricbox'>", 0, StringComparison.Ordinal);
			if (i == -1) return null;
			i = s.IndexOf("&#", i, StringComparison.Ordinal);
			if (i == -1) return null;
			int j = s.IndexOf("<div class='lyricsbreak'>", i, StringComparison.Ordinal);
			if (j == -1) return null;
			string encoded = s.Substring(i, j - i);
			string encoded2 = WebUtility.HtmlDecode(encoded).Replace("<br />", Environment.NewLine);
			string l = encoded2.Replace("<i>", null).Replace("</i>", null);
			return WebUtility.HtmlDecode(l).Trim();
		}

		public static async Task<string> GetSongAsync(string artist, string title)
		{
			// The curly apostrophe U+2019 becomes a straight one before escaping.
			string artistEncoded = Uri.EscapeDataString(artist.ToLowerInvariant().Replace('\u2019', '\''));
			string titleEncoded = Uri.EscapeDataString(title.ToLowerInvariant().Replace('\u2019', '\''));
			Uri url = new Uri($@"https://lyrics.fandom.com/api.php?action=lyrics&artist={artistEncoded}&song={titleEncoded}&fmt=xml&func=getSong");
			string xml = await Lumisoft.IO.HttpClientService.Instance.GetStringAsync(url).ConfigureAwait(false);
			Interlocked.Increment(ref counter);
			if (xml.Contains("<lyrics>Not found</lyrics>") || !xml.Contains("<url>") || !xml.Contains("<lyrics>")) return null;
			XElement x;
			try
			{
				x = XElement.Parse(xml);
			}
			catch (System.Xml.XmlException ex)
			{
				Logger.Instance.LogException(new Exception(xml, ex), false);
				return null;
			}
			string urlLyrics = x.Element("url").Value;
			string lyricsShort = x.Element("lyrics").Value;
			if (string.Equals(lyricsShort, "Instrumental", StringComparison.OrdinalIgnoreCase)) return "Instrumental";
			// experimental
			if (urlLyrics == @"https://lyrics.fandom.com") throw new Exception(lyricsShort);
			if (urlLyrics.Contains("action=edit") || !urlLyrics.Remove(0, 7).Contains(":")) return null; // no lyrics or "url = https://lyrics.fandom.com/wiki/Special:SpecialPages?special_catout"
			string res = await Lumisoft.IO.HttpClientService.Instance.GetStringAsync(new Uri(urlLyrics)).ConfigureAwait(false);
			Interlocked.Increment(ref counter);
			string lyrics = ExtractLyrics(res);
			// A page showing the licensing notice counts as having no lyrics.
			if ((lyrics != null) && lyrics.Contains("Unfortunately, we are not licensed to display the full lyrics for this song at the moment.")) return null;
			return lyrics;
		}
	}
}
