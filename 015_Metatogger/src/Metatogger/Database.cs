/*
 * Opens a SQLite album database, reads its stored totals and date from the t_stat table, and
 * searches albums by any mix of artist, album name and track title. OpenDatabase must run before
 * Search or ProviderVersion, since both use the connection it creates; reopening resets the totals
 * and closes the previous connection first. For each combination with at least one non-null
 * argument, Search picks one of fourteen SQL texts, one exact and one LIKE form per combination.
 * It then binds the three parameters and passes each returned row to an AlbumCollection. The
 * number of albums found is kept in FoundedAlbums for the caller.
 */
using System;
using System.Reflection;
using System.Data.SQLite;
using MetatOGGer.Properties;

namespace MetatOGGer
{
    public class Database
    {
        /// <summary>
        /// Created by OpenDatabase and replaced on each later call; null until the first open.
        /// </summary>
        SQLiteConnection connection = null;

        /// <summary>
        /// Taken from the c_date column of the t_album row in t_stat when the database is opened.
        /// </summary>
        DateTime date;
        /// <summary>
        /// Album count of the last Search, kept as 0 when that search returned null.
        /// </summary>
        int foundedAlbums = 0;
        /// <summary>
        /// These three totals come from t_stat at open time. OpenDatabase zeroes them before it
        /// closes a previous connection.
        /// </summary>
        int totalTracks = 0;
        int totalAlbums = 0;
        int totalArtists = 0;

        /// <summary>
        /// Gives the SQLite version reported by the open connection, or an empty string before the
        /// first OpenDatabase.
        /// </summary>
        public string ServerVersion
        {
            get
            {
                if (connection != null)
                {
                    return connection.ServerVersion;
                }
                else
                {
                    return String.Empty;
                }
            }
        }
        public string ProviderVersion
        {
            // Reports the version of the assembly that defines the connection's type. It needs
            // OpenDatabase to have run, because it calls GetType on the connection.
            get { return Assembly.GetAssembly(connection.GetType()).GetName().Version.ToString(); }
        }

        public DateTime Date { get { return date; } }
        public int FoundedAlbums { get { return foundedAlbums; } }
        public int TotalTracks { get { return totalTracks; } }
        public int TotalAlbums { get { return totalAlbums; } }
        public int TotalArtists { get { return totalArtists; } }

        public void OpenDatabase(string path)
        {
            // The saved path is cleared before the new file is opened. If any later step throws,
            // DatabasePath stays empty rather than still naming the old file.
            if (connection != null)
            {
                totalAlbums = totalArtists = totalTracks = 0;
                Settings.Default.DatabasePath = String.Empty;
                connection.Close();
            }

            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
            // The page size and the file path both go through the connection string; the path is
            // used as the data source.
            builder.PageSize = 4096;
            builder.DataSource = path;
            connection = new SQLiteConnection(builder.ToString());
            connection.Open();

            // One command is reused, and only its text changes for each t_stat lookup. SQLite
            // returns integers boxed as Int64, so the value is unboxed to Int64 first and then
            // narrowed; unboxing straight to Int32 would throw. If a t_stat row is missing,
            // ExecuteScalar yields null and the cast throws.
            SQLiteCommand command = new SQLiteCommand("SELECT c_stat FROM t_stat WHERE c_name = 't_album'", connection);

            totalAlbums = (Int32)(Int64)command.ExecuteScalar();

            command.CommandText = "SELECT c_stat FROM t_stat WHERE c_name = 't_track'";
            totalTracks = (Int32)(Int64)command.ExecuteScalar();

            command.CommandText = "SELECT c_stat FROM t_stat WHERE c_name = 't_artist'";
            totalArtists = (Int32)(Int64)command.ExecuteScalar();

            command.CommandText = "SELECT c_date FROM t_stat WHERE c_name = 't_album'";
            // The date is stored as text and parsed with the current culture's rules. Only the
            // t_album row's date is read.
            date = DateTime.Parse((string)command.ExecuteScalar());

            // The path is saved only after every lookup has succeeded.
            Settings.Default.DatabasePath = path;
        }

        /// <summary>
        /// Searchs for an album in the cddbsql.
        /// </summary>
        /// <param name="artist">The name of the artist. If null then the artist is not included in the search.</param>
        /// <param name="title">The name of the title. If null then the title is not included in the search.</param>
        /// <param name="album">The name of the album. If null then the album is not included in the search.</param>
        /// <param name="exactSearch">If true then the search is performed with =, otherwise with LIKE.</param>
        /// <returns>Returns an AlbumCollection, each element of the collection contains an album with all the associated tracks.</returns>
        public AlbumCollection Search(string artist, string title, string album, bool exactSearch)
        {
            // Stays null when all three arguments are null, because no branch below matches that
            // case.
            string expression = null;

            #region Command
            // In every branch the inner query finds matching album ids and the outer query returns
            // every track of those albums. A title filter therefore selects albums that contain a
            // matching track but still lists all of their tracks. For example, a 12-track album
            // with one track named "Intro" gives 12 rows. LIMIT 5000 caps these track rows, not
            // albums.
            if (artist != null && title != null && album != null)
            {
                if (exactSearch)
                {
expression = @"
SELECT DISTINCT t_album.c_id, t_album.c_name, t_album.c_releasedate, t_artist.c_name, t_track.c_name, t_track.c_length, t_track.c_tracknb
FROM t_album
INNER JOIN t_track ON t_track.c_album = t_album.c_id 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_album.c_id IN 
(
SELECT t_album.c_id 
FROM t_album 
INNER JOIN t_track ON t_track.c_album = t_album.c_id
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_artist.c_name = @artist 
	AND t_album.c_name = @album 
	AND t_track.c_name = @title
)
LIMIT 5000";
                }
                else
                {
// The strings are bound exactly as given, so any % or _ wildcard must come from the caller.
// Without one, LIKE acts as equality, except that SQLite's LIKE ignores case for ASCII letters.
expression = @"
SELECT DISTINCT t_album.c_id, t_album.c_name, t_album.c_releasedate, t_artist.c_name, t_track.c_name, t_track.c_length, t_track.c_tracknb
FROM t_album
INNER JOIN t_track ON t_track.c_album = t_album.c_id 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_album.c_id IN 
(
SELECT t_album.c_id 
FROM t_album 
INNER JOIN t_track ON t_track.c_album = t_album.c_id
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_artist.c_name LIKE @artist 
	AND t_album.c_name LIKE @album 
	AND t_track.c_name LIKE @title
)
LIMIT 5000";
                }
            }
            else
            if (artist != null && title == null && album != null)
            {
                // Without a title the inner query does not join t_track, so albums match on artist
                // and album name alone.
                if (exactSearch)
                {
                    expression = @"
SELECT DISTINCT t_album.c_id, t_album.c_name, t_album.c_releasedate, t_artist.c_name, t_track.c_name, t_track.c_length, t_track.c_tracknb
FROM t_album
INNER JOIN t_track ON t_track.c_album = t_album.c_id 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_album.c_id IN 
(
SELECT t_album.c_id 
FROM t_album 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_artist.c_name = @artist 
	AND t_album.c_name = @album 
)
LIMIT 5000";
                }
                else
                {
expression = @"
SELECT DISTINCT t_album.c_id, t_album.c_name, t_album.c_releasedate, t_artist.c_name, t_track.c_name, t_track.c_length, t_track.c_tracknb
FROM t_album
INNER JOIN t_track ON t_track.c_album = t_album.c_id 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_album.c_id IN 
(
SELECT t_album.c_id 
FROM t_album 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_artist.c_name LIKE @artist 
	AND t_album.c_name LIKE @album 
)
LIMIT 5000";
                }
            }
            else
            if (artist != null && title != null && album == null)
            {
                if (exactSearch)
                {
expression = @"
SELECT DISTINCT t_album.c_id, t_album.c_name, t_album.c_releasedate, t_artist.c_name, t_track.c_name, t_track.c_length, t_track.c_tracknb
FROM t_album
INNER JOIN t_track ON t_track.c_album = t_album.c_id 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_album.c_id IN 
(
SELECT t_album.c_id 
FROM t_album 
INNER JOIN t_track ON t_track.c_album = t_album.c_id
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_artist.c_name = @artist 
	AND t_track.c_name = @title
)
LIMIT 5000";
                }
                else
                {
expression = @"
SELECT DISTINCT t_album.c_id, t_album.c_name, t_album.c_releasedate, t_artist.c_name, t_track.c_name, t_track.c_length, t_track.c_tracknb
FROM t_album
INNER JOIN t_track ON t_track.c_album = t_album.c_id 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_album.c_id IN 
(
SELECT t_album.c_id 
FROM t_album 
INNER JOIN t_track ON t_track.c_album = t_album.c_id
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_artist.c_name LIKE @artist 
	AND t_track.c_name LIKE @title
)
LIMIT 5000";
                }
            }
            else
            if (artist == null && title != null && album != null)
            {
                // Without an artist the inner query skips t_artist. The outer query still joins
                // it, so an album with no matching artist row is left out of the results.
                if (exactSearch)
                {
expression = @"
SELECT DISTINCT t_album.c_id, t_album.c_name, t_album.c_releasedate, t_artist.c_name, t_track.c_name, t_track.c_length, t_track.c_tracknb
FROM t_album
INNER JOIN t_track ON t_track.c_album = t_album.c_id 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_album.c_id IN 
(
SELECT t_album.c_id 
FROM t_album 
INNER JOIN t_track ON t_track.c_album = t_album.c_id
WHERE t_album.c_name = @album 
	AND t_track.c_name = @title 
)
LIMIT 5000";
                }
                else
                {
expression = @"
SELECT DISTINCT t_album.c_id, t_album.c_name, t_album.c_releasedate, t_artist.c_name, t_track.c_name, t_track.c_length, t_track.c_tracknb
FROM t_album
INNER JOIN t_track ON t_track.c_album = t_album.c_id 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_album.c_id IN 
(
SELECT t_album.c_id 
FROM t_album 
INNER JOIN t_track ON t_track.c_album = t_album.c_id
WHERE t_album.c_name LIKE @album 
	AND t_track.c_name LIKE @title 
)
LIMIT 5000";
                }
            }
            else
            if (artist != null && title == null && album == null)
            {
                // Artist only: the inner query joins t_album to t_artist and filters on the artist
                // name.
                if (exactSearch)
                {
expression = @"
SELECT DISTINCT t_album.c_id, t_album.c_name, t_album.c_releasedate, t_artist.c_name, t_track.c_name, t_track.c_length, t_track.c_tracknb
FROM t_album
INNER JOIN t_track ON t_track.c_album = t_album.c_id 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_album.c_id IN 
(
SELECT t_album.c_id 
FROM t_album 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_artist.c_name = @artist 
)
LIMIT 5000";
                }
                else
                {
expression = @"
SELECT DISTINCT t_album.c_id, t_album.c_name, t_album.c_releasedate, t_artist.c_name, t_track.c_name, t_track.c_length, t_track.c_tracknb
FROM t_album
INNER JOIN t_track ON t_track.c_album = t_album.c_id 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_album.c_id IN 
(
SELECT t_album.c_id 
FROM t_album 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_artist.c_name LIKE @artist 
)
LIMIT 5000";
                }
            }
            else
            if (artist == null && title != null && album == null)
            {
                // Title only: the inner query joins t_album to t_track and filters on the track
                // name.
                if (exactSearch)
                {
expression = @"
SELECT DISTINCT t_album.c_id, t_album.c_name, t_album.c_releasedate, t_artist.c_name, t_track.c_name, t_track.c_length, t_track.c_tracknb
FROM t_album
INNER JOIN t_track ON t_track.c_album = t_album.c_id 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_album.c_id IN 
(
SELECT t_album.c_id 
FROM t_album 
INNER JOIN t_track ON t_track.c_album = t_album.c_id
WHERE t_track.c_name = @title 
)
LIMIT 5000";
                }
                else
                {
expression = @"
SELECT DISTINCT t_album.c_id, t_album.c_name, t_album.c_releasedate, t_artist.c_name, t_track.c_name, t_track.c_length, t_track.c_tracknb
FROM t_album
INNER JOIN t_track ON t_track.c_album = t_album.c_id 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_album.c_id IN 
(
SELECT t_album.c_id 
FROM t_album 
INNER JOIN t_track ON t_track.c_album = t_album.c_id
WHERE t_track.c_name LIKE @title 
)
LIMIT 5000";
                }
            }
            else
            if (artist == null && title == null && album != null)
            {
                // Album only: the inner query reads t_album alone.
                if (exactSearch)
                {
expression = @"
SELECT DISTINCT t_album.c_id, t_album.c_name, t_album.c_releasedate, t_artist.c_name, t_track.c_name, t_track.c_length, t_track.c_tracknb
FROM t_album
INNER JOIN t_track ON t_track.c_album = t_album.c_id 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_album.c_id IN 
(
SELECT t_album.c_id 
FROM t_album 
WHERE t_album.c_name = @album 
)
LIMIT 5000";
                }
                else
                {
expression = @"
SELECT DISTINCT t_album.c_id, t_album.c_name, t_album.c_releasedate, t_artist.c_name, t_track.c_name, t_track.c_length, t_track.c_tracknb
FROM t_album
INNER JOIN t_track ON t_track.c_album = t_album.c_id 
INNER JOIN t_artist ON t_album.c_artist = t_artist.c_id
WHERE t_album.c_id IN 
(
SELECT t_album.c_id 
FROM t_album 
WHERE t_album.c_name LIKE @album 
)
LIMIT 5000";
                }
            }
            #endregion

            // The command uses the connection opened by OpenDatabase.
            SQLiteCommand command = new SQLiteCommand(expression, connection);

            #region Parameters
            // All three parameters are bound every time, whichever of them the chosen text
            // references.
            command.Parameters.Add(new SQLiteParameter("@artist", System.Data.DbType.String));
            command.Parameters["@artist"].Value = artist;

            command.Parameters.Add(new SQLiteParameter("@album", System.Data.DbType.String));
            command.Parameters["@album"].Value = album;

            command.Parameters.Add(new SQLiteParameter("@title", System.Data.DbType.String));
            command.Parameters["@title"].Value = title;
            #endregion

            AlbumCollection albums = new AlbumCollection();

            SQLiteDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                // The column indexes follow the SELECT list: album id, album name, release date,
                // artist name, track name, track length, track number.
                Int32 id = reader.GetInt32(0);
                string albumName = reader.GetString(1);
                short? year = null;
                // Only the release date is checked for NULL, which gives a null year; the other
                // columns are read without null checks.
                if (!reader.IsDBNull(2)) year = reader.GetInt16(2);
                string artistName = reader.GetString(3);
                string trackTitle = reader.GetString(4);
                Int32 trackLength = reader.GetInt32(5);
                byte trackNb = reader.GetByte(6);

                // Called once per returned row, which is once per track, with the album's id,
                // name, artist and year repeated on each call.
                albums.AddAlbum(id, albumName, artistName, year, trackTitle, trackLength, trackNb);
            }
            reader.Close();

            // The count is taken before the empty check, so FoundedAlbums reads 0 after a search
            // with no matches.
            foundedAlbums = albums.Count;

            // No match gives null rather than an empty collection, so callers must check for null.
            if (foundedAlbums == 0) return null;

            return albums;
        }
    }
}
