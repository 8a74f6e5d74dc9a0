/*
 * Wraps SQL Server LocalDB access for database files. It builds connection strings that attach a
 * file, drops or detaches a database by its file path, and deletes the data and log files.
 * Commands go through ExecuteSqlQueryAsync, which allows one connection at a time through a shared
 * semaphore. The semaphore is released when the connection closes, which for a data reader happens
 * only when the caller closes the reader.
 */
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Metatogger.Data
{
	internal static class LocalDB
	{
		public static string GetConnectionString(string dbPath)
		{
			// Attaches the given file on the LocalDB instance with Windows authentication; no
			// catalog name is set.
			SqlConnectionStringBuilder sqlConnection = new SqlConnectionStringBuilder
			{
				DataSource = @"(LocalDB)\v11.0",
				AttachDBFilename = dbPath,
				IntegratedSecurity = true
			};
			return sqlConnection.ToString();
		}

		/// <summary>
		/// Connects to master, so maintenance commands run outside the database being removed.
		/// </summary>
		private const string masterConnectionString = "Data Source=(LocalDB)\\v11.0;Initial Catalog=master;Integrated Security=True";

		public static async Task DeleteDatabaseAsync(string databasePath)
		{
			// When the file exists, the database registered for that physical file is set to
			// single-user, which rolls back other sessions, and then dropped. If no database
			// matches, nothing happens.
			string sql = @"
DECLARE @dbname nvarchar(260);

SELECT @dbname = databases.name
FROM sys.databases databases
INNER JOIN sys.master_files files ON files.database_id = databases.database_id
WHERE files.physical_name = @physicalName;

IF (@dbname IS NOT NULL) 
BEGIN 
  EXECUTE ('ALTER DATABASE ['+ @dbname +'] SET SINGLE_USER WITH ROLLBACK IMMEDIATE'); -- ferme toutes les connexions ouvertes
  EXECUTE ('DROP DATABASE ['+ @dbname +']');
END";

			if (!File.Exists(databasePath))
			{
				// When the file is already gone, the database entry is only detached.
				sql = @"
DECLARE @dbname nvarchar(260);

SELECT @dbname = databases.name
FROM sys.databases databases
INNER JOIN sys.master_files files ON files.database_id = databases.database_id
WHERE files.physical_name = @physicalName;

IF (@dbname IS NOT NULL) 
BEGIN 
  EXECUTE sp_detach_db @dbname;
END";
			}
			SqlCommand command = new SqlCommand(sql);
			command.Parameters.AddWithValue("@physicalName", databasePath);
			await ExecuteSqlQueryAsync(masterConnectionString, command, SqlCommandType.NonQuery).ConfigureAwait(true);
			// Runs after the SQL in either case and removes any files that remain.
			DeleteDatabaseFiles(databasePath);
		}

		public static void DeleteDatabaseFiles(string databasePath)
		{
			if (File.Exists(databasePath))
			{
				File.Delete(databasePath);
			}

			// The log path comes from replacing every ".mdf" in the path, so C:\db\tags.mdf
			// becomes C:\db\tags_log.ldf.
			string log_db_path = databasePath.Replace(".mdf", "_log.ldf");

			if (File.Exists(log_db_path))
			{
				File.Delete(log_db_path);
			}
		}

		/// <summary>
		/// Allows one query at a time across the application.
		/// </summary>
		private static readonly SemaphoreSlim slock = new SemaphoreSlim(1, 1);

		public static async Task<object> ExecuteSqlQueryAsync(string connection, SqlCommand sql, SqlCommandType type)
		{
			await slock.WaitAsync().ConfigureAwait(false);
			SqlConnection sqlConnection = new SqlConnection(connection);
			sql.Connection = sqlConnection;
			// Releasing on Closed ties the lock to the connection's lifetime, not to this method's
			// return.
			sqlConnection.StateChange += (s, e) =>
			{
				if (e.CurrentState == ConnectionState.Closed)
				{
					slock.Release();
				}
			};
			try
			{
				int retryCount = 0;
				// Up to 30 open attempts are made. The filter increments first, so failures 1 to
				// 29 on the listed errors wait 100 ms each and retry, and the 30th falls to the
				// next catch and is rethrown.
				while (true)
				{
					try
					{
						await sqlConnection.OpenAsync().ConfigureAwait(false);
						break;
					}
					catch (SqlException ex) when (++retryCount < 30
												 && (ex.Number == -2 // timeout
												 || ex.Number == 233 // connection closed by server
												 || ex.Number == 4060)) // db unavaible
					{
						// Clearing the pool keeps the retry from reusing a broken pooled
						// connection.
						SqlConnection.ClearPool(sqlConnection);
						await Task.Delay(100).ConfigureAwait(false);
					}
					catch (SqlException)
					{
						slock.Release();
						throw;
					}
				}

				switch (type)
				{
					case SqlCommandType.NonQuery:
						return await sql.ExecuteNonQueryAsync().ConfigureAwait(true);

					case SqlCommandType.DataReader:
						try
						{
							// With CloseConnection, closing the returned reader closes the
							// connection, which fires StateChange and frees the lock. The caller
							// must close or dispose the reader.
							return await sql.ExecuteReaderAsync(CommandBehavior.CloseConnection).ConfigureAwait(true);
						}
						catch
						{
							sqlConnection.Close();
							throw;
						}

					case SqlCommandType.Scalar:
						return await sql.ExecuteScalarAsync().ConfigureAwait(true);

					default:
						return null;
				}
			}
			finally
			{
				// Reader results keep their connection open; every other command type is closed
				// here, which releases the lock.
				if (type != SqlCommandType.DataReader)
				{
					sqlConnection.Close();
				}
			}
		}
	}
}
