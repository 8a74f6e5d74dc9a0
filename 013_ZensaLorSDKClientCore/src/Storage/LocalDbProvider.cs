using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace ZensaLor.SDK.Client.Core.Storage
{
    /// <summary>
    /// Cienki dostawca polaczenia dla <see cref="LicenseCache"/>. Dwa tryby:
    /// klasyczny (<see cref="LocalDbProvider(SqlConnection)"/> — polaczenie hosta)
    /// i przechodni (<see cref="LocalDbProvider(string)"/> — polaczenie otwierane
    /// i zamykane per operacja).
    /// </summary>
    public class LocalDbProvider
    {
        private readonly SqlConnection? _connection;
        private readonly SchemaManager _schemaManager;
        private readonly string? _ciagPolaczenia;

        public LocalDbProvider(SqlConnection connection)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _schemaManager = new SchemaManager(connection);
        }

        /// <summary>
        /// Konstruktor przechodni: klient nie trzyma na stale otwartego
        /// polaczenia — kazda operacja otwiera i zamyka wlasne
        /// (<see cref="NaPolaczeniuAsync{T}"/>).
        /// </summary>
        public LocalDbProvider(string ciagPolaczenia)
        {
            if (string.IsNullOrWhiteSpace(ciagPolaczenia))
            {
                throw new ArgumentException("Ciag polaczenia jest wymagany.", nameof(ciagPolaczenia));
            }

            _ciagPolaczenia = ciagPolaczenia;
        }

        /// <summary>
        /// Wykonuje operacje na polaczeniu: tymczasowym (tryb przechodni) lub —
        /// tryb klasyczny — na polaczeniu hosta, otwieranym i zamykanym tylko wtedy,
        /// gdy nie bylo otwarte.
        /// </summary>
        private async Task<T> NaPolaczeniuAsync<T>(Func<SqlConnection, Task<T>> praca)
        {
            if (_ciagPolaczenia != null)
            {
                // Each call gets its own connection, disposed on return. SqlClient pooling reuses
                // the physical link.
                using var polaczenie = new SqlConnection(_ciagPolaczenia);
                await polaczenie.OpenAsync().ConfigureAwait(false);
                return await praca(polaczenie).ConfigureAwait(false);
            }

            SqlConnection hosta = _connection!;
            // A connection the host already opened is left open. Only a connection opened here is
            // closed again.
            bool bylOtwarty = hosta.State == ConnectionState.Open; // nie domykaj cudzego
            try
            {
                if (!bylOtwarty)
                {
                    await hosta.OpenAsync().ConfigureAwait(false);
                }

                return await praca(hosta).ConfigureAwait(false);
            }
            finally
            {
                // The state is checked again because the work may have closed or broken the
                // connection.
                if (!bylOtwarty && hosta.State == ConnectionState.Open)
                {
                    hosta.Close();
                }
            }
        }

        public async Task InitializeAsync()
        {
            // This mode keeps no SchemaManager, so one is built on a short-lived connection.
            if (_ciagPolaczenia != null)
            {
                // Przechodni: schemat sprawdzany na osobnym polaczeniu.
                using var polaczenie = new SqlConnection(_ciagPolaczenia);
                await polaczenie.OpenAsync().ConfigureAwait(false);
                var menedzer = new SchemaManager(polaczenie);
                await menedzer.EnsureSchemaAsync().ConfigureAwait(false);
                // TrybZgodnosci stays false until InitializeAsync has completed.
                TrybZgodnosci = menedzer.TrybZgodnosci;
                return;
            }

            await _schemaManager.EnsureSchemaAsync().ConfigureAwait(false);
            TrybZgodnosci = _schemaManager.TrybZgodnosci;
        }

        /// <summary>
        /// Tryb zgodnosci ustalony przez <see cref="SchemaManager"/> przy inicjalizacji.
        /// </summary>
        public bool TrybZgodnosci { get; private set; }

        public Task<T> ExecuteScalarAsync<T>(string sql, params SqlParameter[] parameters)
            => NaPolaczeniuAsync(async polaczenie =>
            {
                using var cmd = new SqlCommand(sql, polaczenie) { CommandTimeout = 30 };
                if (parameters != null)
                {
                    // A SqlParameter can belong to only one command's collection, so callers
                    // create fresh parameters per call.
                    cmd.Parameters.AddRange(parameters);
                }

                object? result = await cmd.ExecuteScalarAsync().ConfigureAwait(false);
                // A NULL value and an empty result both give default(T): null for int?, 0 for int.
                if (result == null || result == DBNull.Value)
                {
                    return default!;
                }

                // The cast is direct, so T must match the SQL type exactly. For example, OBJECT_ID
                // and COUNT(*) return int.
                return (T)result;
            });

        public Task<int> ExecuteNonQueryAsync(string sql, params SqlParameter[] parameters)
            => NaPolaczeniuAsync(async polaczenie =>
            {
                using var cmd = new SqlCommand(sql, polaczenie) { CommandTimeout = 30 };
                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }

                return await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            });

        /// <summary>
        /// Wykonuje zapytanie SELECT i mapuje pierwszy wiersz przez
        /// <paramref name="map"/>. Zwraca null gdy zapytanie nie zwrocilo zadnego wiersza.
        /// </summary>
        public async Task<T?> ReadFirstRowAsync<T>(string sql, Func<SqlDataReader, T> map, params SqlParameter[] parameters)
            where T : class
        {
            if (map == null) throw new ArgumentNullException(nameof(map));

            return await NaPolaczeniuAsync<T?>(async polaczenie =>
            {
                using var cmd = new SqlCommand(sql, polaczenie) { CommandTimeout = 30 };
                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }

                using SqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
                // Only the first row is mapped, and any further rows are ignored. map runs while
                // the reader is open, so it must copy out all the values it needs.
                if (!await reader.ReadAsync().ConfigureAwait(false))
                {
                    return null;
                }
                return map(reader);
            }).ConfigureAwait(false);
        }
    }
}
