/*
 * Gives one shared, read-only handle on the local SQLite cover database. It validates the schema
 * and loads statistics when the instance is created, and again on each CheckDatabase or
 * DeleteDatabase call. CheckDatabase stores in isValidated whether every expected table exists,
 * and that flag controls both LoadStatistics and Search. Search builds one of six SQL texts from
 * which terms are non-null and whether full-text MATCH or LIKE is wanted, then maps each row to a
 * Cover. The public entry points share one lock, so a search cannot overlap a recheck or a
 * deletion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace Metatogger.Data
{
    public sealed class DiscogsDatabase : IMaintainableDatabase
    {

        #region Singleton

        /// <summary>
        /// Built once when the class is first used; the constructor already runs a full check, so
        /// Instance has been validated before any caller sees it.
        /// </summary>
        private static readonly DiscogsDatabase sql = new DiscogsDatabase();

        public static DiscogsDatabase Instance
        {
            get { return sql; }
        }

        #endregion

        private readonly string connectionString;
        /// <summary>
        /// Serializes checking, deletion and searching so that isValidated, Date, TotalCovers and
        /// the file itself are never changed while another of these runs.
        /// </summary>
        private readonly object syncLock = new object();

        /// <summary>
        /// True only after the last check found the file and every required table; while false,
        /// Search returns null and the statistics stay cleared.
        /// </summary>
        private bool isValidated;

        /// <summary>
        /// Private, so the static field holds the only instance.
        /// </summary>
        private DiscogsDatabase()
        {
            // ReadOnly keeps connections from writing; FailIfMissing makes Open throw instead of
            // creating an empty file when the path is absent.
            var connectionStringBuilder = new SQLiteConnectionStringBuilder { PageSize = 4096, DataSource = AppInfo.DatabaseCoverFilePath, ReadOnly = true, FailIfMissing = true };
            connectionString = connectionStringBuilder.ToString();

            CheckDatabase();
        }

        public DateTime? Date { get; private set; }
        public int TotalCovers { get; private set; }

        public bool CheckDatabase()
        {
            lock (syncLock)
            {
                // Reset first, so a missing file or a failed validation leaves the flag false.
                isValidated = false;
                if (File.Exists(AppInfo.DatabaseCoverFilePath))
                {
                    isValidated = ValidateDatabase();
                }

                // Runs even after a failed validation, so Date and TotalCovers are cleared rather
                // than kept from an earlier valid file.
                LoadStatistics();
                return isValidated;
            }
        }

        public void DeleteDatabase()
        {
            lock (syncLock)
            {
                if (File.Exists(AppInfo.DatabaseCoverFilePath))
                {
                    File.Delete(AppInfo.DatabaseCoverFilePath);
                    // Rechecking after the delete finds no file, sets isValidated false and clears
                    // the statistics; the nested lock is re-entered on the same thread, which
                    // Monitor-based lock allows.
                    CheckDatabase();
                }
            }
        }

        private bool ValidateDatabase()
        {
            // Every table the queries and statistics read, plus the full-text shadow tables SQLite
            // keeps for t_artist_name and t_release_name.
            var query = new List<string>
            {
                "t_artist_name",
                "t_artist_name_content",
                "t_artist_name_segdir",
                "t_artist_name_segments",
                "t_artist_name_docsize",
                "t_artist_name_stat",
                "t_release",
                "t_release_name",
                "t_release_name_content",
                "t_release_name_segdir",
                "t_release_name_segments",
                "t_release_name_docsize",
                "t_release_name_stat",
                "t_stat"
            };

            var found = new List<string>(query.Count);
            SQLiteDataReader reader = null;
            // Any exception while opening or reading is treated as an invalid database and
            // reported as false.
            try
            {
                var connection = new SQLiteConnection(connectionString);
                connection.Open();

                const string q = "SELECT name FROM sqlite_master WHERE type = 'table'";
                var command = new SQLiteCommand(connection)
                {
                    CommandText = q
                };

                // CloseConnection ties the connection to the reader, so closing the reader in
                // finally also closes the connection.
                reader = command.ExecuteReader(CommandBehavior.CloseConnection);

                while (reader.Read())
                {
                    found.Add(reader.GetString(0));
                }

                // Valid only when no required name is missing; extra tables are ignored. Example:
                // if only t_stat is absent, Except yields "t_stat" and the result is false.
                return query.Except(found).FirstOrDefault() == null;
            }
            catch { return false; }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        private void LoadStatistics()
        {
            // Without validation the statistics table may not exist, so the values are cleared
            // instead of queried.
            if (!isValidated)
            {
                Date = null;
                TotalCovers = 0;
                return;
            }

            var connection = new SQLiteConnection(connectionString);
            connection.Open();

            var command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT c_stat FROM t_stat WHERE c_name = 'releases'"
            };

            // SQLite returns integers as Int64, so the boxed value is unboxed to long before
            // narrowing to int; a row named 'releases' must exist in t_stat.
            TotalCovers = (int)(long)command.ExecuteScalar();

            command.CommandText = "SELECT c_date FROM t_stat";
            // ExecuteScalar takes c_date from the first row only, stored as text and parsed with
            // the current culture's rules.
            Date = DateTime.Parse((string)command.ExecuteScalar());

            connection.Close();
        }

        public List<Cover> Search(string qArtist, string qAlbum, bool fullTextSearch)
        {
            lock (syncLock)
            {
                // Null means the database is not validated; an empty list means a valid database
                // where nothing matched or the query failed.
                return isValidated
                    ? GetCoversDataSet(qArtist, qAlbum, fullTextSearch)
                    : null;
            }

        }

        private List<Cover> GetCoversDataSet(string qArtist, string qAlbum, bool fullTextSearch)
        {
            var dataset = new List<Cover>();

            SQLiteDataReader reader = null;
            // Only SQLiteException is swallowed, returning the rows read before it; other
            // exceptions propagate after the reader is closed.
            try
            {
                var connection = new SQLiteConnection(connectionString);
                connection.Open();

                // Null terms choose the query shape: a null artist drops the artist condition, and
                // a null album drops the album condition.
                string q = GenerateQuery(qArtist != null, qAlbum != null, fullTextSearch);
                var command = new SQLiteCommand(q, connection);

                // Both parameters are added even when the query uses only one; values are passed
                // unchanged, so callers supply any LIKE wildcards or MATCH syntax.
                command.Parameters.Add(new SQLiteParameter("@artist", DbType.String));
                command.Parameters["@artist"].Value = qArtist;

                command.Parameters.Add(new SQLiteParameter("@album", DbType.String));
                command.Parameters["@album"].Value = qAlbum;

                reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                while (reader.Read())
                {
                    // Columns follow the SELECT order: release name, artist name, URL, width,
                    // height; the Cover constructor takes artist before release.
                    string releaseName = reader.GetString(0);
                    string artistName = reader.GetString(1);
                    string coverartUrl = reader.GetString(2);
                    int width = reader.GetInt32(3);
                    int height = reader.GetInt32(4);

                    dataset.Add(new Cover(artistName, releaseName, coverartUrl, width, height));
                }
            }
            catch (SQLiteException)
            {
            }
            finally
            {
                if (reader != null) reader.Close();
            }

            return dataset;
        }

        /// <summary>
        /// Chooses among three filters (both terms, artist only, album only), each in a MATCH and a
        /// LIKE form. All six join releases to their name and artist rows by rowid, sort by artist
        /// name and stop at 500 rows. Example: (true, false, true) gives the artist-only MATCH
        /// query.
        /// </summary>
        private static string GenerateQuery(bool qArtist, bool qAlbum, bool fullTextSearch)
        {
            if (qArtist && qAlbum)
            {
                return fullTextSearch
                    ? @"SELECT t_release_name.c_name AS release_name, t_artist_name.c_name AS artist_name,        
                      t_release.c_coverarturl, t_release.c_coverartwidth, t_release.c_coverartheight                       
                      FROM t_release
                      INNER JOIN t_release_name ON t_release_name.rowid = t_release.c_title
                      INNER JOIN t_artist_name ON t_artist_name.rowid = t_release.c_artist
                      WHERE t_artist_name.c_name MATCH @artist
                      AND t_release_name.c_name MATCH @album
                      ORDER BY artist_name
                      LIMIT 500"
                    : @"SELECT t_release_name.c_name AS release_name, t_artist_name.c_name AS artist_name,        
                      t_release.c_coverarturl, t_release.c_coverartwidth, t_release.c_coverartheight                       
                      FROM t_release
                      INNER JOIN t_release_name ON t_release_name.rowid = t_release.c_title
                      INNER JOIN t_artist_name ON t_artist_name.rowid = t_release.c_artist
                      WHERE t_artist_name.c_name LIKE @artist
                      AND t_release_name.c_name LIKE @album
                      ORDER BY artist_name
                      LIMIT 500";
            }

            if (qArtist)
            {
                return fullTextSearch
                    ? @"SELECT t_release_name.c_name AS release_name, t_artist_name.c_name AS artist_name,        
                      t_release.c_coverarturl, t_release.c_coverartwidth, t_release.c_coverartheight                       
                      FROM t_release
                      INNER JOIN t_release_name ON t_release_name.rowid = t_release.c_title
                      INNER JOIN t_artist_name ON t_artist_name.rowid = t_release.c_artist
                      WHERE t_artist_name.c_name MATCH @artist
                      ORDER BY artist_name
                      LIMIT 500"
                    : @"SELECT t_release_name.c_name AS release_name, t_artist_name.c_name AS artist_name,        
                      t_release.c_coverarturl, t_release.c_coverartwidth, t_release.c_coverartheight                       
                      FROM t_release
                      INNER JOIN t_release_name ON t_release_name.rowid = t_release.c_title
                      INNER JOIN t_artist_name ON t_artist_name.rowid = t_release.c_artist
                      WHERE t_artist_name.c_name LIKE @artist
                      ORDER BY artist_name
                      LIMIT 500";
            }

            if (qAlbum)
            {
                return fullTextSearch
                    ? @"SELECT t_release_name.c_name AS release_name, t_artist_name.c_name AS artist_name,        
                      t_release.c_coverarturl, t_release.c_coverartwidth, t_release.c_coverartheight                       
                      FROM t_release
                      INNER JOIN t_release_name ON t_release_name.rowid = t_release.c_title
                      INNER JOIN t_artist_name ON t_artist_name.rowid = t_release.c_artist
                      WHERE t_release_name.c_name MATCH @album
                      ORDER BY artist_name
                      LIMIT 500"
                    : @"SELECT t_release_name.c_name AS release_name, t_artist_name.c_name AS artist_name,        
                      t_release.c_coverarturl, t_release.c_coverartwidth, t_release.c_coverartheight                       
                      FROM t_release
                      INNER JOIN t_release_name ON t_release_name.rowid = t_release.c_title
                      INNER JOIN t_artist_name ON t_artist_name.rowid = t_release.c_artist
                      WHERE t_release_name.c_name LIKE @album
                      ORDER BY artist_name
                      LIMIT 500";
            }

            // Neither term was given, so no query text is produced.
            return null;
        }
    }
}
