/*
 * Talks to a software-update web service. One call reports the running version. The other asks for
 * the latest versions of the application and of the MusicBrainz database and caches them in static
 * properties. SendVersionAsync turns any failure into a trace, while CheckNewVersionAsync returns
 * false on an unexpected or unparsable reply.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lumisoft.IO;
using Lumisoft.WebServices;
using Metatogger.Data;

namespace Metatogger.Business;

public static class ZenlavanServices
{
    /// <summary>
    /// Stays null until CheckNewVersionAsync parses a complete reply.
    /// </summary>
    public static Version? MetatoggerLatestVersion { get; private set; }

    /// <summary>
    /// Stays zero until a check succeeds.
    /// </summary>
    public static int MusicBrainzDatabaseLatestVersion { get; private set; }

    public static async Task SendVersionAsync()
    {
        try
        {
            var builder = new CheckSoftwareUpdateUrlBuilder(Tools.SoftwareName, Tools.SoftwareVersion);

            var responseMessage = await HttpClientService.Instance.GetAsync(builder.GetUri()).ConfigureAwait(false);
            // Turns a non-success HTTP status into an exception so it is traced like a network
            // failure.
            responseMessage.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            ExceptionLogger.Instance.TraceException(ex);
        }
    }

    public static async Task<bool> CheckNewVersionAsync()
    {
        var builder = new CheckSoftwareUpdateUrlBuilder();
        _ = builder.AddSoftware(Tools.SoftwareName, Tools.SoftwareVersion);
        // Both entries go in one request, and the reply is searched for one VersionCheck element
        // per software name.
        _ = builder.AddSoftware("MusicBrainzDatabase", SQLiteMusicBrainzDatabase.Instance.Statistics.Version);

        var xml = await HttpClientService.Instance.GetStringAsync(builder.GetUri()).ConfigureAwait(false);

        if (!xml.Contains("<Zenlavan>"))
            return false;

        try
        {
            var root = System.Xml.Linq.XElement.Parse(xml);

            var metatoggerVersion = root.Elements("VersionCheck")
                .FirstOrDefault(x => x.Element("TestedSoftware")?.Value == Tools.SoftwareName)?
                .Element("LastVersion")?.Value;

            var musicBrainzDatabaseVersion = root.Elements("VersionCheck")
                .FirstOrDefault(x => x.Element("TestedSoftware")?.Value == "MusicBrainzDatabase")?
                .Element("LastVersion")?.Value;

            // A missing entry for either software is handled like malformed XML, so it is logged
            // with the reply and the method returns false.
            if (metatoggerVersion is null || musicBrainzDatabaseVersion is null)
                throw new System.Xml.XmlException("The Metatogger or MusicBrainzDatabase version is not found.");

            MetatoggerLatestVersion = Version.Parse(metatoggerVersion);
            MusicBrainzDatabaseLatestVersion = int.Parse(musicBrainzDatabaseVersion);
        }
        catch (System.Xml.XmlException xmlEx)
        {
            xmlEx.Data.Add("XML", xml);

            ExceptionLogger.Instance.LogException(xmlEx);
            return false;
        }

        // Compares only the application version, so a latest 2.1 against a running 2.0.5 gives
        // true. The database version is cached but never affects the result.
        return MetatoggerLatestVersion > Version.Parse(Tools.SoftwareVersion);
    }
}
