/*
 * Looks up an audio fingerprint and its duration on the AcoustID web service and returns the
 * parsed XML reply. Returns null when the reply lacks an ok status or cannot be parsed.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using Lumisoft.IO;
using Metatogger.Data;

namespace Metatogger.Business;

public static class AcoustidServices
{
    public static async Task<XElement?> SearchFromFingerprintAsync(double seconds, string fingerprint)
    {
        // Rounds the duration up, so 241.2 seconds is sent as 242.
        var time = (int) Math.Ceiling(seconds);
        var url  = new Uri($"https://api.acoustid.org/v2/lookup?client=YOUR_ACOUSTID_CLIENT_KEY&meta=recordings&format=xml&duration={time}&fingerprint={fingerprint}");

        var xml = await HttpClientService.Instance.GetStringAsync(url).ConfigureAwait(false);

        // Waits after every request, so sequential lookups stay at least 350 ms apart.
        await Task.Delay(350 /* less than 3 requests per second */).ConfigureAwait(false);

        if (!xml.Contains("<status>ok</status>"))
            return null;

        try
        {
            return XElement.Parse(xml);
        }
        catch (System.Xml.XmlException xmlEx)
        {
            // Attaches the raw reply to the exception so the logged report shows what failed to
            // parse.
            xmlEx.Data.Add("XML", xml);

            ExceptionLogger.Instance.LogException(xmlEx);
            return null;
        }
    }
}
