/*
 * Fetches song lyrics in two steps: it queries the lyrics.wikia.com API for an XML record that
 * holds a page URL, then downloads that page and scrapes the text out of its HTML with
 * ExtractLyrics. GetSongAsync returns null when no lyrics are available, returns "Instrumental"
 * for instrumental tracks, and throws on some unexpected responses.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace Metatogger.Business
{
	public static class LyricWikiServices
	{
		/// <summary>
		/// Returns the text between the first "&amp;#" after the lyricbox marker and the next HTML
		/// comment, or null if any of the three markers is missing.
		/// </summary>
		private static string ExtractLyrics(string s)
		{
			// the section containing the lyrics
			const string sectionHeader = "class='lyricbox'";

			var start = s.IndexOf(sectionHeader, 0, StringComparison.Ordinal);

			if (start == -1)
				return null;

			// the lyrics follow the section header
			var lyricsStart = s.IndexOf("&#", start, StringComparison.Ordinal);

			if (lyricsStart == -1)
				return null;

			// lyrics are followed by an html comment
			var lyricsEnd = s.IndexOf("<!--", lyricsStart, StringComparison.Ordinal);

			if (lyricsEnd == -1)
				return null;

			// isolate the lyrics
			// be sure to include <br />'s, which are present in place of linebreaks
			var lyricsRaw = s.Substring(lyricsStart, lyricsEnd - lyricsStart);

			// The first decode turns the entity-encoded text into markup so the br and i tags can
			// be replaced, and the final decode handles any entities still left.
			var lyricsDecoded = WebUtility.HtmlDecode(lyricsRaw).Replace("<br />", Environment.NewLine);

			// remove <i> and </i>
			var tmp = lyricsDecoded.Replace("<i>", null).Replace("</i>", null);

			return WebUtility.HtmlDecode(tmp).Trim();
		}

		public static async Task<string> GetSongAsync(string artist, string title)
		{
            // first get the URL
		    var uriTemplate = new UriTemplate(@"/api.php?action=lyrics&artist={0}&song={1}&fmt=xml&func=getSong");

            var uri = uriTemplate.BindByPosition(new Uri(@"http://lyrics.wikia.com"),
                artist.ToLowerInvariant().Replace('’', '\''), title.ToLowerInvariant().Replace('’', '\''));

			string s;
			using (var web = new WebClient())
			{
			    web.Encoding = Encoding.UTF8;

				s = await web.DownloadStringTaskAsync(uri);
			}

			// A "Not found" answer, or a reply that lacks url or lyrics elements, counts as no
			// result rather than an error.
			if (s.Contains(@"<lyrics>Not found</lyrics>") || !s.Contains(@"<url>") || !s.Contains(@"<lyrics>"))
				return null;

			XElement xe;

			try
			{
				xe = XElement.Parse(s);
			}
			catch (XmlException ex)
			{
				Logger.Instance.LogException(new Exception(s, ex));

				return null;
			}

			var url = xe.Element(@"url").Value;
			var songHeader = xe.Element(@"lyrics").Value;

            if (songHeader.Equals("Instrumental", StringComparison.OrdinalIgnoreCase))
                return "Instrumental";

            if (url == @"http://lyrics.wikia.com")
				throw new Exception(songHeader);

			if (url.Contains("action=edit") || !url.Remove(0, 7).Contains(@":"))
				return null;

			using (var web = new WebClient())
			{
			    web.Encoding = Encoding.UTF8;

				try
				{
					s = await web.DownloadStringTaskAsync(url);
				    var lyrics = ExtractLyrics(s);
                    if (lyrics != null && lyrics.Contains(@"Unfortunately, we are not licensed to display the full lyrics for this song at the moment."))
						return null;

				    return lyrics;
				}
				catch (WebException ex)
				{
					// A missing response, 404 or 410 means no lyrics, and other HTTP errors
					// propagate.
					var resp = (HttpWebResponse) ex.Response;

					if (resp == null || resp.StatusCode == HttpStatusCode.NotFound || resp.StatusCode == HttpStatusCode.Gone)
						return null;

					throw;
				}
			}
		}
	}
}
