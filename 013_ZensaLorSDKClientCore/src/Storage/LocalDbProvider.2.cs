using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace ZensaLor.SDK.Client.Core.Storage;

/// <summary>
/// [PL] Udostępnia połączenie z bazą SQL Server do lokalnego magazynowania kluczy licencyjnych w konsumenckim projekcie klienta ZensaLor
/// [EN] Provides SQL Server connection for the consuming application's local data store of license keys and related client state.
/// </summary>
public class LocalDbProvider
{
    private readonly SqlConnection _connection;
    private readonly SchemaManager _schemaManager;
    private readonly string? _ciagPolaczenia;

    public LocalDbProvider(SqlConnection connection)
    {
        // In this mode one connection is shared by every call.
        _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        _schemaManager = new SchemaManager(connection);
    }

    /// <summary>
    /// [PL] Konstruktor z ciagiem polaczenia: provider otwiera polaczenie per operacja na podstawie ciagu.
    /// </summary>
    public LocalDbProvider(string ciagPolaczenia)
    {
        if (string.IsNullOrWhiteSpace(ciagPolaczenia))
            throw new ArgumentException("Ciag polaczenia jest wymagany.", nameof(ciagPolaczenia));
        // In this mode _connection and _schemaManager stay unset, and every branch checks
        // _ciagPolaczenia first.
        _ciagPolaczenia = ciagPolaczenia;
    }

    /// <summary>
    /// Wykonuje <paramref name="praca"/> na otwartym polaczeniu. Tryb z ciagu tworzy je lokalnie i zwalnia;
    /// tryb wstrzykniety otwiera polaczenie w razie potrzeby i zamyka je tylko wtedy, gdy sam je otworzyl.
    /// </summary>
    private async Task<T> NaPolaczeniuAsync<T>(Func<SqlConnection, Task<T>> praca)
    {
        // A new connection is opened and disposed for each call, so calls in this mode share no
        // connection state.
        if (_ciagPolaczenia != null)
        {
            using var polaczenie = new SqlConnection(_ciagPolaczenia);
            await polaczenie.OpenAsync().ConfigureAwait(false);
            return await praca(polaczenie).ConfigureAwait(false);
        }

        var hosta = _connection;
        // Closed in the finally block only if it was opened here, so a connection the caller had
        // already opened stays open.
        bool bylOtwarty = hosta.State == ConnectionState.Open;
        try
        {
            if (!bylOtwarty)
                await hosta.OpenAsync().ConfigureAwait(false);
            return await praca(hosta).ConfigureAwait(false);
        }
        finally
        {
            if (!bylOtwarty && hosta.State == ConnectionState.Open)
                hosta.Close();
        }
    }

    /// <summary>
    /// [PL] Inicjalizuje strukturę schematu bazodanej SQL dla konsumenta - tworzy brakujące tabele oraz kolumny aktualnej wersji cache
    /// [EN] Lazily creates missing tables and columns required by this SDK version (idempotent).
    /// </summary>
    public async Task InitializeAsync()
    {
        if (_ciagPolaczenia != null)
        {
            using var polaczenie = new SqlConnection(_ciagPolaczenia);
            await polaczenie.OpenAsync().ConfigureAwait(false);
            // A fresh SchemaManager is needed here because the one held as a field exists only in
            // injected-connection mode.
            await new SchemaManager(polaczenie).EnsureSchemaAsync().ConfigureAwait(false);
            return;
        }

        await _schemaManager.EnsureSchemaAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// [PL] Wykonuje asynchronicznie skalarne zapytanie SQL i zwraca wynik skonwertowany do wskazanego typu.
    /// [EN] Executes a scalar SQL statement and returns its first column/row result, casted to the requested type.
    /// </summary>
    public Task<T?> ExecuteScalarAsync<T>(string sql, params SqlParameter[] parameters)
    {
        return NaPolaczeniuAsync(async polaczenie =>
        {
            using var cmd = new SqlCommand(sql, polaczenie);
            cmd.CommandTimeout = 30;
            if (parameters != null)
                cmd.Parameters.AddRange(parameters);
            var result = await cmd.ExecuteScalarAsync().ConfigureAwait(false);
            // NULL, or no row at all, gives default(T); with int? that is null, which
            // GetDaysSinceLastSyncAsync relies on.
            if (result == null || result == DBNull.Value)
                return default;
            // A plain cast that throws if the SQL type does not match T exactly, for example
            // bigint read as int.
            return (T)result;
        });
    }

    /// <summary>
    /// [PL] Wykonuje asynchronicznie bezosobową komendę SQL (INSERT/UPDATE/DELETE/MERGE/CREATE) i zwraca liczbę zmienionych wierszy
    /// [EN] Executes a non-query SQL statement and returns the number of affected rows.
    /// </summary>
    public Task<int> ExecuteNonQueryAsync(string sql, params SqlParameter[] parameters)
    {
        return NaPolaczeniuAsync(async polaczenie =>
        {
            using var cmd = new SqlCommand(sql, polaczenie);
            cmd.CommandTimeout = 30;
            if (parameters != null)
                cmd.Parameters.AddRange(parameters);
            return await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
        });
    }

    /// <summary>
    /// [PL] Wykonuje asynchronicznie zapytanie SQL i mapuje pierwszy wiersz wyników na obiekt wskazanego typu
    /// [EN] Executes a SQL SELECT returning the first row mapped to a strongly typed object, or null when no rows are found.
    /// </summary>
    public async Task<T?> ReadFirstRowAsync<T>(string sql, Func<SqlDataReader, T> map, params SqlParameter[] parameters) where T : class
    {
        if (map == null)
            throw new ArgumentNullException(nameof(map));

        return await NaPolaczeniuAsync(async polaczenie =>
        {
            using var cmd = new SqlCommand(sql, polaczenie);
            cmd.CommandTimeout = 30;
            if (parameters != null)
                cmd.Parameters.AddRange(parameters);
            using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
            // Only the first row is mapped; any further rows are ignored.
            if (!await reader.ReadAsync().ConfigureAwait(false))
                return null;
            // The mapper runs while the reader and connection are still open, so it must read
            // every column it needs here.
            return map(reader);
        }).ConfigureAwait(false);
    }
}
