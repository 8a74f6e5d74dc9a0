/*
 * Creates and upgrades the local SQL Server tables that the storage classes read and write, over
 * one SqlConnection supplied by the caller. EnsureSchemaAsync runs six T-SQL batches in a fixed
 * order, each through ExecuteNonQueryAsync, which opens the connection only when it finds it
 * closed and closes it again afterwards. Each batch creates its table when no table of that name
 * exists, then adds, column by column, anything a database made by an earlier layout lacks.
 * IsSchemaInitializedAsync uses the same open-if-closed pattern to count five of the table names
 * in sys.tables.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace ZensaLor.SDK.Client.Core.Storage
{
    /// <summary>
    /// Manages database schema initialization for local storage
    /// </summary>
    public class SchemaManager
    {
        /// <summary>
        /// The connection is shared with the caller and never disposed here; its state on entry to
        /// each call decides whether that call closes it on exit.
        /// </summary>
        private readonly SqlConnection _connection;

        public SchemaManager(SqlConnection connection)
        {
            // Only null is rejected; the connection is not opened or tested until the first method
            // call.
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        /// <summary>
        /// Ensures all required tables exist in the database
        /// </summary>
        public async Task EnsureSchemaAsync()
        {
            // Each step awaits the previous one, so a failure in any batch stops the later ones
            // and leaves tables already created in place; rerunning the whole method creates
            // nothing twice because every statement is guarded by an existence check.
            await EnsureCachedLicensesTableAsync().ConfigureAwait(false);
            await EnsureOfflineUsageBufferTableAsync().ConfigureAwait(false);
            await EnsureTelemetrySessionsTableAsync().ConfigureAwait(false);
            await EnsureDemoRegistryTableAsync().ConfigureAwait(false);
            await EnsureCustomerTokensTableAsync().ConfigureAwait(false);
            await EnsureZnacznikiPracyTableAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Tabela znacznikow miejsca pracy: jeden wiersz na program i odcisk miejsca pracy,
        /// z trescia szyfrowana i chroniona HMAC.
        /// </summary>
        private async Task EnsureZnacznikiPracyTableAsync()
        {
            // The unique pair (program_name, odcisk) is the key the storage code upserts and
            // deletes by, so there is at most one row per program and fingerprint. hmac is text
            // because it holds a Base64 string, iv holds a 16-byte value, and zapisano_utc
            // defaults to SYSUTCDATETIME, the server's UTC time, unlike the GETDATE defaults of
            // the other tables.
            await ExecuteNonQueryAsync(@"
IF NOT EXISTS (SELECT * FROM sys.tables WHERE name = 'pridefen_znaczniki_pracy')
BEGIN
    CREATE TABLE pridefen_znaczniki_pracy (
        id INT IDENTITY(1,1) PRIMARY KEY,
        program_name NVARCHAR(100) NOT NULL,
        odcisk NVARCHAR(200) NOT NULL,
        customer_id INT NULL,
        license_key NVARCHAR(255) NULL,
        dane_szyfr VARBINARY(MAX) NOT NULL,
        iv VARBINARY(16) NOT NULL,
        hmac NVARCHAR(100) NOT NULL,
        wersja_formatu INT NOT NULL DEFAULT 1,
        zapisano_utc DATETIME2(3) NOT NULL DEFAULT SYSUTCDATETIME(),
        CONSTRAINT UQ_znaczniki_pracy UNIQUE (program_name, odcisk)
    );
END").ConfigureAwait(false);
        }

        /// <summary>
        /// Holds one encrypted license per program, enforced by the unique constraint on
        /// program_name. The filtered index covers only rows that have an expiry date. The trailing
        /// column check runs on every call: on a freshly created table it finds hmac_checksum
        /// already present and does nothing, on a table without it the column is added as nullable
        /// so existing rows stay valid.
        /// </summary>
        private async Task EnsureCachedLicensesTableAsync()
        {
            await ExecuteNonQueryAsync(@"
IF NOT EXISTS (SELECT * FROM sys.tables WHERE name = 'pridefen_cached_licenses')
BEGIN
    CREATE TABLE pridefen_cached_licenses (
        id INT IDENTITY(1,1) PRIMARY KEY,
        program_name NVARCHAR(100) NOT NULL,
        license_key NVARCHAR(255) NOT NULL,
        encrypted_data VARBINARY(MAX) NOT NULL,
        encryption_iv VARBINARY(16) NOT NULL,
        hmac_checksum VARBINARY(32) NULL,  -- HMAC-SHA256 integrity checksum
        last_sync_at DATETIME2(3) NOT NULL,
        expires_at DATETIME2(3) NULL,
        machine_fingerprint NVARCHAR(500) NULL,
        created_at DATETIME2(3) NOT NULL DEFAULT GETDATE(),
        updated_at DATETIME2(3) NULL,
        CONSTRAINT UQ_pridefen_cached_licenses_program UNIQUE (program_name)
    );

    CREATE INDEX IX_pridefen_cached_licenses_expiry
        ON pridefen_cached_licenses(expires_at)
        WHERE expires_at IS NOT NULL;
END

-- Add hmac_checksum column if not exists (migration for existing databases)
IF NOT EXISTS (SELECT * FROM sys.columns
               WHERE object_id = OBJECT_ID('pridefen_cached_licenses')
               AND name = 'hmac_checksum')
BEGIN
    ALTER TABLE pridefen_cached_licenses
    ADD hmac_checksum VARBINARY(32) NULL;
END").ConfigureAwait(false);
        }

        private async Task EnsureOfflineUsageBufferTableAsync()
        {
            // Usage rows have no uniqueness constraint, and the index on (synced_to_api,
            // consumed_at) serves lookups of unsynced rows by consumption time. The CREATE and
            // every later ALTER run in one batch, so a new database gets the base table and then
            // each added column in the same call. Every added column is nullable except
            // format_version, which is NOT NULL with a named default, so rows already present are
            // filled with 1. claimed_by and claimed_at are added together under a check of
            // claimed_by alone.
            await ExecuteNonQueryAsync(@"
IF NOT EXISTS (SELECT * FROM sys.tables WHERE name = 'pridefen_offline_usage_buffer')
BEGIN
    CREATE TABLE pridefen_offline_usage_buffer (
        id BIGINT IDENTITY(1,1) PRIMARY KEY,
        license_key NVARCHAR(255) NOT NULL,
        feature_code NVARCHAR(100) NOT NULL,
        quantity INT NOT NULL DEFAULT 1,
        consumed_at DATETIME2(3) NOT NULL DEFAULT GETDATE(),
        nip NVARCHAR(50) NULL,
        metadata NVARCHAR(MAX) NULL,
        synced_to_api BIT NOT NULL DEFAULT 0,
        synced_at DATETIME2(3) NULL
    );

    CREATE INDEX IX_offline_usage_sync
        ON pridefen_offline_usage_buffer(synced_to_api, consumed_at);
END

-- ROZSZERZENIE Z ZADANIA S1-02, dla baz zalozonych wczesniejsza wersja SDK.
--
-- Do 14.09.2026 ta tabela byla zakladana, ale NIGDY nie zapisywana ani nie czytana - pusta
-- struktura pod nieukonczone zadanie SDK-12. Zuzycie powstale bez lacznosci po prostu
-- przepadalo. Kolumny ponizej doszly razem z pierwsza dzialajaca obsluga bufora, wiec
-- w bazach klientow, u ktorych program juz pracowal, trzeba je dolozyc osobno.
IF NOT EXISTS (SELECT * FROM sys.columns
               WHERE object_id = OBJECT_ID('pridefen_offline_usage_buffer')
                 AND name = 'idempotency_key')
BEGIN
    -- Klucz nadany przy pierwszej probie zgloszenia i uzywany PONOWNIE przy kazdej
    -- kolejnej. Bez niego ponowienie po timeoucie nalicza te sama sztuke drugi raz.
    ALTER TABLE pridefen_offline_usage_buffer
    ADD idempotency_key NVARCHAR(64) NULL;
END

IF NOT EXISTS (SELECT * FROM sys.columns
               WHERE object_id = OBJECT_ID('pridefen_offline_usage_buffer')
                 AND name = 'format_version')
BEGIN
    -- Wersja ksztaltu wiersza. Pierwsza zmiana formatu bez tego pola porzucilaby
    -- niewyslane zuzycie u klientow, ktorzy wlasnie sa bez lacznosci.
    ALTER TABLE pridefen_offline_usage_buffer
    ADD format_version INT NOT NULL CONSTRAINT DF_offline_usage_format DEFAULT 1;
END

IF NOT EXISTS (SELECT * FROM sys.columns
               WHERE object_id = OBJECT_ID('pridefen_offline_usage_buffer')
                 AND name = 'accepted')
BEGIN
    -- Czy serwer zuzycie PRZYJAL. Rozlaczne z synced_to_api, ktore mowi tylko tyle, ze
    -- serwer sprawe rozpatrzyl: odmowa tez domyka wiersz, inaczej ta sama odrzucona
    -- sztuka wracalaby na serwer w nieskonczonosc.
    ALTER TABLE pridefen_offline_usage_buffer
    ADD accepted BIT NULL;
END

IF NOT EXISTS (SELECT * FROM sys.columns
               WHERE object_id = OBJECT_ID('pridefen_offline_usage_buffer')
                 AND name = 'response')
BEGIN
    ALTER TABLE pridefen_offline_usage_buffer
    ADD response NVARCHAR(400) NULL;
END

IF NOT EXISTS (SELECT * FROM sys.columns
               WHERE object_id = OBJECT_ID('pridefen_offline_usage_buffer')
                 AND name = 'customer_id')
BEGIN
    -- B2-08: numer klienta z pamieci podrecznej w chwili zapisu. Drugie swiadectwo
    -- przynaleznosci obok klucza licencji - pozycja bez klucza naliczala sie dotad na pule
    -- licencji, ktora weszla do pamieci podrecznej pozniej, czyli potencjalnie cudza.
    -- NULL, bo wiersze zapisane wczesniej tego nie maja i maja dzialac jak dotad.
    ALTER TABLE pridefen_offline_usage_buffer
    ADD customer_id INT NULL;
END

IF NOT EXISTS (SELECT * FROM sys.columns
               WHERE object_id = OBJECT_ID('pridefen_offline_usage_buffer')
                 AND name = 'claimed_by')
BEGIN
    -- B2-09: zajecie wiersza przed wysylka. Bufor lezy w bazie podmiotu, wspolnej dla
    -- stanowisk, a odczyt bez zajecia pozwalal dwom stanowiskom oproznic te SAME pozycje
    -- rownolegle. claimed_at sluzy do zwalniania po padzie stanowiska w trakcie wysylki -
    -- bez terminu waznosci zajecia wiersze zawieszalyby sie na zawsze.
    ALTER TABLE pridefen_offline_usage_buffer
    ADD claimed_by NVARCHAR(200) NULL, claimed_at DATETIME2(3) NULL;
END").ConfigureAwait(false);
        }

        private async Task EnsureTelemetrySessionsTableAsync()
        {
            // Telemetry rows have no unique constraint, so each session is its own row; the index
            // on (synced_to_api, session_start) serves lookups of unsynced sessions by start time.
            await ExecuteNonQueryAsync(@"
IF NOT EXISTS (SELECT * FROM sys.tables WHERE name = 'pridefen_telemetry_sessions')
BEGIN
    CREATE TABLE pridefen_telemetry_sessions (
        id BIGINT IDENTITY(1,1) PRIMARY KEY,
        program_name NVARCHAR(100) NOT NULL,
        license_key NVARCHAR(255) NOT NULL,
        session_start DATETIME2(3) NOT NULL,
        session_end DATETIME2(3) NULL,
        duration_seconds INT NULL,
        computer_name_hash NVARCHAR(500) NULL,
        ip_address_anonymized NVARCHAR(50) NULL,
        synced_to_api BIT NOT NULL DEFAULT 0,
        synced_at DATETIME2(3) NULL
    );

    CREATE INDEX IX_telemetry_sync
        ON pridefen_telemetry_sessions(synced_to_api, session_start);
END").ConfigureAwait(false);
        }

        private async Task EnsureDemoRegistryTableAsync()
        {
            // The unique pair (program_name, device_hash) allows one demo entry per device and
            // program; inserting a second row for the same pair fails with a constraint violation.
            // expires_at is required and indexed.
            await ExecuteNonQueryAsync(@"
IF NOT EXISTS (SELECT * FROM sys.tables WHERE name = 'pridefen_demo_registry')
BEGIN
    CREATE TABLE pridefen_demo_registry (
        id INT IDENTITY(1,1) PRIMARY KEY,
        program_name NVARCHAR(100) NOT NULL,
        device_hash NVARCHAR(500) NOT NULL,
        registered_at DATETIME2(3) NOT NULL DEFAULT GETDATE(),
        expires_at DATETIME2(3) NOT NULL,
        CONSTRAINT UQ_demo_registry UNIQUE (program_name, device_hash)
    );

    CREATE INDEX IX_demo_expiry
        ON pridefen_demo_registry(expires_at);
END").ConfigureAwait(false);
        }

        private async Task EnsureCustomerTokensTableAsync()
        {
            // Unique on program_name, so there is one token row per program whatever the
            // customer_email, which is only indexed. The trailing check adds last_used_at as
            // nullable to a table that lacks it.
            await ExecuteNonQueryAsync(@"
IF NOT EXISTS (SELECT * FROM sys.tables WHERE name = 'pridefen_customer_tokens')
BEGIN
    CREATE TABLE pridefen_customer_tokens (
        id INT IDENTITY(1,1) PRIMARY KEY,
        program_name NVARCHAR(100) NOT NULL,
        customer_email NVARCHAR(255) NOT NULL,

        -- Encrypted tokens (AES-256 + DPAPI)
        encrypted_data VARBINARY(MAX) NOT NULL,
        encryption_iv VARBINARY(16) NOT NULL,

        -- Integrity protection
        hmac_checksum VARBINARY(32) NOT NULL,
        machine_fingerprint NVARCHAR(500) NOT NULL,

        -- Expiry tracking
        access_token_expires_at DATETIME2(3) NOT NULL,
        refresh_token_expires_at DATETIME2(3) NOT NULL,

        -- Audit
        created_at DATETIME2(3) NOT NULL DEFAULT GETDATE(),
        last_refreshed_at DATETIME2(3) NULL,
        last_used_at DATETIME2(3) NULL,

        CONSTRAINT UQ_customer_tokens_program UNIQUE (program_name)
    );

    CREATE INDEX IX_customer_tokens_expiry
        ON pridefen_customer_tokens(refresh_token_expires_at);

    CREATE INDEX IX_customer_tokens_email
        ON pridefen_customer_tokens(customer_email);
END

-- Add columns if not exist (migration for existing databases)
IF NOT EXISTS (SELECT * FROM sys.columns
               WHERE object_id = OBJECT_ID('pridefen_customer_tokens')
               AND name = 'last_used_at')
BEGIN
    ALTER TABLE pridefen_customer_tokens
    ADD last_used_at DATETIME2(3) NULL;
END").ConfigureAwait(false);
        }

        private async Task ExecuteNonQueryAsync(string sql)
        {
            // Capturing the state before opening lets the finally block tell a connection opened
            // here from one the caller left open; closing the caller's connection would break its
            // later commands.
            var wasOpen = _connection.State == System.Data.ConnectionState.Open;
            try
            {
                if (!wasOpen)
                {
                    await _connection.OpenAsync().ConfigureAwait(false);
                }

                using var cmd = new SqlCommand(sql, _connection);
                // Each batch gets 30 seconds; a SqlException from a timeout or a failing statement
                // propagates to EnsureSchemaAsync.
                cmd.CommandTimeout = 30;
                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            }
            finally
            {
                // KRYTYCZNE: Zamknij połączenie jeśli zostało otwarte tylko dla schema check
                if (!wasOpen && _connection.State == System.Data.ConnectionState.Open)
                {
                    // The close runs even when the command throws, so a failed batch does not
                    // leave open a connection the caller had closed.
                    _connection.Close();
                }
            }
        }

        /// <summary>
        /// Checks if schema is already initialized.
        /// </summary>
        public async Task<bool> IsSchemaInitializedAsync()
        {
            // Same state capture as in ExecuteNonQueryAsync, so a caller's open connection stays
            // open after the check.
            var wasOpen = _connection.State == System.Data.ConnectionState.Open;
            try
            {
                if (!wasOpen)
                {
                    await _connection.OpenAsync().ConfigureAwait(false);
                }

                using var cmd = new SqlCommand(@"
SELECT COUNT(*) FROM sys.tables
WHERE name IN ('pridefen_cached_licenses', 'pridefen_offline_usage_buffer',
               'pridefen_telemetry_sessions', 'pridefen_demo_registry',
               'pridefen_customer_tokens')", _connection);

                // COUNT(*) yields an int, so the direct cast holds; only the five listed names are
                // counted.
                var count = (int)await cmd.ExecuteScalarAsync().ConfigureAwait(false);
                // True only when the count is exactly five, so a database with four of those
                // tables reports false.
                return count == 5;
            }
            finally
            {
                // KRYTYCZNE: Zamknij połączenie jeśli zostało otwarte tylko dla schema check
                if (!wasOpen && _connection.State == System.Data.ConnectionState.Open)
                {
                    // Same close rule as in ExecuteNonQueryAsync, applied whether the query
                    // succeeds or throws.
                    _connection.Close();
                }
            }
        }
    }
}
