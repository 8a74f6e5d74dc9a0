namespace Metatogger.Data
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.IO;
	using System.Threading.Tasks;
	using Business;
	using Windows;
	using Properties;

	/// <summary>
	/// Single instance, created eagerly by the static Instance initializer. The connection string
	/// is built once from the fixed metadata file path.
	/// </summary>
	internal sealed class MusicBrainzDatabase
	{
		/// <summary>
		/// The connection string
		/// </summary>
		private readonly string connectionString;

		/// <summary>
		/// The db path
		/// </summary>
		private readonly string dbPath = AppInfo.DatabaseMetadataFilePath;

		/// <summary>
		/// Prevents a default instance of the <see cref="MusicBrainzDatabase"/> class from being created.
		/// </summary>
		private MusicBrainzDatabase()
		{
			this.connectionString = LocalDB.GetConnectionString(this.dbPath);
		}

		/// <summary>
		/// Gets or sets the total tracks count.
		/// </summary>
		/// <value>
		/// The total tracks count.
		/// </value>
		public int TotalTracks { get; private set; }

		/// <summary>
		/// Gets or sets the total medium count.
		/// </summary>
		/// <value>
		/// The medium count.
		/// </value>
		public int TotalMediums { get; private set; }

		/// <summary>
		/// Gets or sets the total artist count.
		/// </summary>
		/// <value>
		/// The total artist count.
		/// </value>
		public int TotalArtists { get; private set; }

		/// <summary>
		/// Gets or sets the total covers.
		/// </summary>
		/// <value>
		/// The total covers.
		/// </value>
		public int TotalCovers { get; private set; }

		/// <summary>
		/// Gets or sets the date.
		/// </summary>
		/// <value>
		/// The date.
		/// </value>
		public DateTime? Date { get; private set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is optimized.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is optimized; otherwise, <c>false</c>.
		/// </value>
		public bool IsOptimized { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this instance is updated.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is updated; otherwise, <c>false</c>.
		/// </value>
		public bool IsUpdated
		{
			// Mirrors the service flag only. The local file itself is not inspected.
			get { return !ZenlavanServices.HasNewMetadataDatabaseVersion; }
		}

		/// <summary>
		/// Gets the download URL.
		/// </summary>
		/// <value>
		/// The download URL.
		/// </value>
		public string DownloadUrl
		{
			get { return "http://www.downloads.example/download/metatogger/metatogger_database_ngs_v4.7z"; }
		}

		/// <summary>
		/// Deletes the database.
		/// </summary>
		public async Task DeleteDatabaseAsync()
		{
			await LocalDB.DeleteDatabaseAsync(this.dbPath);
			// Clearing Date makes the next CheckDatabaseAsync re-check the file instead of
			// returning its cached true.
			this.Date = null;
		}

		/// <summary>
		/// Loads the statistics.
		/// </summary>
		public async Task LoadStatisticsAsync()
		{
			// Reset first so a stat row missing from t_stat leaves zero rather than a stale count.
			this.Date = null;
			this.TotalArtists = 0;
			this.TotalMediums = 0;
			this.TotalTracks = 0;
			this.TotalCovers = 0;

			var query = new SqlCommand("SELECT c_name, c_stat, c_date FROM t_stat");

			using (var reader = (SqlDataReader)await LocalDB.ExecuteSqlQueryAsync(this.connectionString, query, SqlCommandType.DataReader))
			{
				while (await reader.ReadAsync())
				{
					string name = reader.GetFieldValue<string>(0);

					// Unknown stat names are ignored.
					switch (name)
					{
						case "mediums":
							this.TotalMediums = reader.GetFieldValue<int>(1);
							break;
						case "tracks":
							this.TotalTracks = reader.GetFieldValue<int>(1);
							break;
						case "artist_names":
							this.TotalArtists = reader.GetFieldValue<int>(1);
							break;
						case "cover_arts":
							this.TotalCovers = reader.GetFieldValue<int>(1);
							break;
					}

					// Date comes from the first row read, whatever its name.
					if (this.Date == null)
					{
						this.Date = reader.GetFieldValue<DateTime>(2);
					}
				}
			}
		}

		/// <summary>
		/// Checks the database.
		/// </summary>
		/// <returns>
		/// true, if database not empty; otherwise false.
		/// </returns>
		public async Task<bool> CheckDatabaseAsync()
		{
			// A non-null Date acts as a cache: once statistics loaded, the file and version are
			// not checked again.
			if (this.Date != null)
			{
				return true;
			}

			// File.Exists runs first, so the version query never runs against a missing file.
			if (File.Exists(this.dbPath) && await this.CheckVersionAsync())
			{
				await this.LoadStatisticsAsync();
				await this.CheckIndicesAsync();
			}

			// An empty t_stat leaves Date null, so the database counts as unavailable.
			return this.Date != null;
		}

		/// <summary>
		/// Checks database's version.
		/// </summary>
		/// <returns>true if database is up to date; otherwise false.</returns>
		public async Task<bool> CheckVersionAsync()
		{
			var query = new SqlCommand("SELECT c_version FROM t_stat WHERE c_name = 'mediums'");
			// Unboxing requires the scalar to be exactly a byte (tinyint). Any other type, or no
			// row at all, throws.
			var version = (byte)await LocalDB.ExecuteSqlQueryAsync(this.connectionString, query, SqlCommandType.Scalar);

			// Only version 4 is accepted. Any other value means the schema is treated as out of
			// date.
			return version == 4;
		}

		/// <summary>
		/// Checks the indices are created.
		/// </summary>
		public async Task CheckIndicesAsync()
		{
			var query = new SqlCommand(@"SELECT COUNT(*) FROM sys.indexes WHERE 
	         (object_id = object_id('t_release') AND name = 'fk_artist') OR
	         (object_id = object_id('t_track') AND name = 'fk_medium') OR
	         (object_id = object_id('t_medium') AND name = 'fk_release') OR
	         (object_id = object_id('t_artist_name') AND name = 'idx_artist_name') OR
	         (object_id = object_id('t_release') AND name = 'idx_release_name') OR
	         (object_id = object_id('t_medium') AND name = 'idx_medium_name') OR
	         (object_id = object_id('t_track') AND name = 'idx_track_name')");

			object result = await LocalDB.ExecuteSqlQueryAsync(this.connectionString, query, SqlCommandType.Scalar);
			// 7 is the number of index names listed above. Adding or removing an index needs both
			// the query and this count changed.
			this.IsOptimized = (int)result == 7;
		}

		/// <summary>
		/// Creates the indices.
		/// </summary>
		public async Task CreateIndicesAsync()
		{
			var query = new SqlCommand(@"
IF NOT EXISTS(SELECT * FROM sys.indexes WHERE object_id = object_id('t_release') AND name = 'fk_artist')
  CREATE INDEX fk_artist ON t_release(c_artist);

IF NOT EXISTS(SELECT * FROM sys.indexes WHERE object_id = object_id('t_track') AND name = 'fk_medium')
  CREATE INDEX fk_medium ON t_track(c_medium);

IF NOT EXISTS(SELECT * FROM sys.indexes WHERE object_id = object_id('t_medium') AND name = 'fk_release')
  CREATE INDEX fk_release ON t_medium(c_release);

IF NOT EXISTS(SELECT * FROM sys.indexes WHERE object_id = object_id('t_artist_name') AND name = 'idx_artist_name')
  CREATE INDEX idx_artist_name ON t_artist_name(c_name);

IF NOT EXISTS(SELECT * FROM sys.indexes WHERE object_id = object_id('t_release') AND name = 'idx_release_name')
  CREATE INDEX idx_release_name ON t_release(c_name);

IF NOT EXISTS(SELECT * FROM sys.indexes WHERE object_id = object_id('t_medium') AND name = 'idx_medium_name')
  CREATE INDEX idx_medium_name ON t_medium(c_name);

IF NOT EXISTS(SELECT * FROM sys.indexes WHERE object_id = object_id('t_track') AND name = 'idx_track_name')
  CREATE INDEX idx_track_name ON t_track(c_name);");

			// 0 means no timeout, because building these indexes on large tables can take a long
			// time. Each IF NOT EXISTS makes a rerun after a partial run create only what is
			// missing.
			query.CommandTimeout = 0;

			await LocalDB.ExecuteSqlQueryAsync(this.connectionString, query, SqlCommandType.NonQuery);
		}

		/// <summary>
		/// Searches artist, album and title.
		/// </summary>
		/// <param name="artist">The artist.</param>
		/// <param name="album">The album.</param>
		/// <param name="title">The title.</param>
		/// <param name="coverOnly">Use only covers.</param>
		/// <returns>
		/// The dataset.
		/// </returns>
		public async Task<ReleaseDataSet> SearchAsync(string artist, string album, string title, bool coverOnly)
		{
			// Blank or whitespace-only terms become null, so their parameter is left unset in the
			// query.
			artist = string.IsNullOrWhiteSpace(artist) ? null : artist.Trim();
			album = string.IsNullOrWhiteSpace(album) ? null : album.Trim();
			title = string.IsNullOrWhiteSpace(title) ? null : title.Trim();

			ReleaseDataSet rds = null;

			try
			{
				// SearchCoreAsync takes title before album. The arguments are reordered to match,
				// so keep them aligned.
				rds = await this.SearchCoreAsync(artist, title, album, coverOnly);
			}
			catch (Exception ex)
			{
				// Any exception leaves rds null. The user then sees this error and also the
				// unavailable warning.
				DialogService.Default.ShowErrorMessage(ex.GetBaseException().Message);
				Logger.Instance.LogException(ex);
			}

			// Null means the database was unavailable or the search threw. An empty set means no
			// matches.
			if (rds == null)
			{
				DialogService.Default.ShowWarningMessage(ResourceStrings.DatabaseNotAvailable);
			}
			else if (rds.Count == 0)
			{
				DialogService.Default.ShowInformationMessage(ResourceStrings.NoResult);
			}

			return rds;
		}

		/// <summary>
		/// Searches artist, album and title.
		/// </summary>
		/// <param name="qArtist">The artist.</param>
		/// <param name="qAlbum">The album.</param>
		/// <param name="qTitle">The title.</param>
		/// <param name="coverOnly">Use only covers.</param>
		/// <returns>
		/// The dataset.
		/// </returns>
		private async Task<ReleaseDataSet> SearchCoreAsync(string qArtist, string qTitle, string qAlbum, bool coverOnly)
		{
			// Null, not an empty set, signals an unavailable database to the caller.
			if (!await this.CheckDatabaseAsync())
			{
				return null;
			}

			int metricsId = Logger.Instance.StartLongMetrics(coverOnly ? MetricsType.SearchCover : MetricsType.SearchMusicBrainz, null);
			var rds = new ReleaseDataSet();

			var query = new SqlCommand()
			{
				CommandTimeout = 15,
				CommandType = CommandType.StoredProcedure,
				CommandText = coverOnly ? "GetMusicBrainzCoverArt" : "GetMusicBrainzMetadata"
			};

			// A parameter whose Value stays unset is sent without a value, so the stored
			// procedure's default applies for an absent term.
			query.Parameters.Add(new SqlParameter("@artist", SqlDbType.NVarChar));
			query.Parameters.Add(new SqlParameter("@album", SqlDbType.NVarChar));
			query.Parameters.Add(new SqlParameter("@title", SqlDbType.NVarChar));

			if (qArtist != null)
			{
				query.Parameters["@artist"].Value = qArtist;
			}

			if (qAlbum != null)
			{
				query.Parameters["@album"].Value = qAlbum;
			}

			if (qTitle != null)
			{
				query.Parameters["@title"].Value = qTitle;
			}

			try
			{
				using (var reader = (SqlDataReader)await LocalDB.ExecuteSqlQueryAsync(this.connectionString, query, SqlCommandType.DataReader))
				{
					while (await reader.ReadAsync())
					{
						// Ordinals are fixed by the stored procedure's result shape. The cover
						// procedure is read only up to column 6.
						int idx         =               reader.GetFieldValue<int>(0);        // release idx
						var gid         =            reader.GetFieldValue<Guid>(1);        // release gid
						var rt          =            reader.GetFieldValue<string>(2);      // release title
						// Nullable columns are tested with IsDBNull, because GetFieldValue throws
						// on DBNull.
						short? rd       = reader.IsDBNull(3) ? null as short? : reader.GetFieldValue<short>(3); // release year
						var at          =            reader.GetFieldValue<string>(4);      // artist title
						var a           = reader.IsDBNull(5) ? null        : reader.GetFieldValue<string>(5);   // artist aliases
						var ratAndLabel = reader.IsDBNull(6) ? null        : reader.GetFieldValue<string>(6);   // release groups: type, label

						if (coverOnly)
						{
							rds.AddRelease(idx, gid, rt, rd, at, a, ratAndLabel);
						}
						else
						{
							// Track columns 7 to 11 are read only for the metadata procedure.
							int midx        =               reader.GetFieldValue<int>(7);        // medium idx
							var label       = reader.IsDBNull(8) ? null : reader.GetFieldValue<string>(8);   // medium label 
							int? tc         = reader.IsDBNull(9) ? null as int? : reader.GetFieldValue<int>(9);  // medium track count
							int tpos        =               reader.GetFieldValue<int>(10);       // track position
							var track       =            reader.GetFieldValue<string>(11);     // track title

							rds.AddRelease(idx, gid, rt, rd, at, a, ratAndLabel, midx, label, tc, tpos, track);
						}
					}
				}
			}
			catch (SqlException ex)
			{
				// A SqlException is logged and swallowed. Rows read so far are still returned, so
				// the caller reports no result rather than unavailable.
				Logger.Instance.LogException(ex);
			}
			
			// Metrics are logged even after a SqlException, with the release count actually
			// collected.
			Logger.Instance.LogLongMetrics(metricsId, string.Format("ARTIST=\"{0}\" ALBUM=\"{1}\" TITLE=\"{2}\" RELEASES={3}", qArtist, qAlbum, qTitle, rds.Count));

			return rds;
		}

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>
		/// The instance.
		/// </value>
		public static MusicBrainzDatabase Instance { get; } = new MusicBrainzDatabase();
	}
}
