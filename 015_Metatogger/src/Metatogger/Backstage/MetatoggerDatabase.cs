/*
 * Pairs a maintainable database with the temporary archive path and the download location used to
 * fetch it. It picks one of two fixed pairs from the database's runtime type.
 */
using System.IO;
using Metatogger.Data;

namespace Metatogger.Backstage
{
    public class MetatoggerDatabase
    {
        public string TempFilename { get; private set; }
        public IMaintainableDatabase Database { get; private set; }
        public string DownloadUrl { get; private set; }
        /// <summary>
        /// Only IsUpdated has a public setter; the other three properties are fixed when the object
        /// is constructed.
        /// </summary>
        public bool IsUpdated { get; set; }

        public MetatoggerDatabase(IMaintainableDatabase imd)
        {
            Database = imd;

            // Any other implementation, such as DiscogsDatabase, takes the else branch and gets
            // the covers archive name and location.
            if (imd is MusicBrainzDatabase)
            {
                TempFilename = Path.Combine(Path.GetTempPath(), "Metatogger.db.7z");
                DownloadUrl = "http://downloads.example/download/metatogger/metatogger_database_ngs2.7z";
            }
            else
            {
                TempFilename = Path.Combine(Path.GetTempPath(), "MetatoggerCovers.db.7z");
                DownloadUrl = "http://downloads.example/download/metatogger/metatogger_covers_database.7z";
            }

        }
    }
}
