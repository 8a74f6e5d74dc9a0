/*
 * Creates and migrates the SDK's SQL Server tables on a connection supplied by the caller.
 * EnsureSchemaAsync opens the connection if needed and takes a session-owned application lock, so
 * that clients sharing one database do not run the DDL at the same moment. It then runs one
 * idempotent IF NOT EXISTS script per table in a fixed order, releases the lock, and closes the
 * connection only if it opened it. A failure to create the per-workstation tables is tolerated and
 * recorded in TrybZgodnosci, while failures in the other scripts propagate to the caller.
 * IsSchemaInitializedAsync separately checks that five base tables are present.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace ZensaLor.SDK.Client.Core.Storage
{
    /// <summary>
    /// Borrows a connection it never disposes. Each public method leaves that connection open or
    /// closed as it found it.
    /// </summary>
    public class SchemaManager
    {
        /// <summary>
        /// Shared by every method here. The open/closed state of this connection decides whether a
        /// helper opens and closes it itself.
        /// </summary>
        private readonly SqlConnection _connection;

        public SchemaManager(SqlConnection connection)
        {
            // Rejecting null here lets every later method use the connection without checking it.
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        /// <summary>
        /// Czy schemat jest w trybie zgodnosci (tabele stanowisk nie istnieja).
        /// </summary>
        public bool TrybZgodnosci { get; private set; }

        public async Task EnsureSchemaAsync()
        {
            // Opening once here, before any script runs, means every ExecuteNonQueryAsync call
            // below sees an open connection and leaves it open. That keeps the same session, which
            // owns the lock, alive from the first script to the last.
            var wasOpen = _connection.State == ConnectionState.Open;
            // Stays false if the lock was not obtained. In that case the finally block skips the
            // release and the scripts still run, just without the lock.
            var zablokowane = false;

            try
            {
                if (!wasOpen)
                    await _connection.OpenAsync().ConfigureAwait(false);

                // Returns false both when the server refuses the lock and when the lock call
                // itself throws, so schema creation never stops for lack of the lock.
                zablokowane = await ZablokujAsync().ConfigureAwait(false);

                // Each base-table script throws on failure. The exception skips the remaining
                // scripts but still passes through the finally block, which releases the lock and
                // closes the connection.
                await EnsureCachedLicensesTableAsync().ConfigureAwait(false);
                await EnsureOfflineUsageBufferTableAsync().ConfigureAwait(false);
                await EnsureTelemetrySessionsTableAsync().ConfigureAwait(false);
                await EnsureDemoRegistryTableAsync().ConfigureAwait(false);
                await EnsureCustomerTokensTableAsync().ConfigureAwait(false);
                await EnsureZnacznikiPracyTableAsync().ConfigureAwait(false);

                // Runs last because its failure is caught and only switches on compatibility mode;
                // placed earlier, it could not stop the base tables from being created.
                await EnsureTabeleStanowiskAsync().ConfigureAwait(false);
            }
            finally
            {
                // The connection state is checked because a dropped connection has already lost
                // its session, and the lock goes with it.
                if (zablokowane && _connection.State == ConnectionState.Open)
                {
                    try
                    {
                        // Resource name and owner must match the values used in ZablokujAsync, or
                        // the server would release nothing.
                        await ExecuteNonQueryAsync(
                            "EXEC sp_releaseapplock @Resource = N'pridefen_schemat_sdk', " +
                            "@LockOwner = N'Session';").ConfigureAwait(false);
                    }
                    catch (SqlException)
                    {
                        // Zejdzie sama wraz z sesja.
                    }
                }

                // Closes only a connection this method opened, so a caller that passed in an open
                // connection keeps it open.
                if (!wasOpen && _connection.State == ConnectionState.Open)
                    _connection.Close();
            }
        }

        /// <summary>
        /// Requests an exclusive session lock on a fixed resource name and waits up to 30 seconds
        /// for it.
        /// </summary>
        private async Task<bool> ZablokujAsync()
        {
            const string sql = @"
DECLARE @wynik INT;
EXEC @wynik = sp_getapplock @Resource = N'pridefen_schemat_sdk', @LockMode = N'Exclusive',
                            @LockOwner = N'Session', @LockTimeout = 30000;
SELECT @wynik;";

            try
            {
                // CommandTimeout dluzszy niz @LockTimeout: inaczej SqlClient zerwaloby zapytanie
                // jeszcze zanim serwer zdazyl odpowiedziec "nie udalo sie zablokowac", i klient
                // dostawalby wyjatek zamiast czytelnego braku blokady.
                using var cmd = new SqlCommand(sql, _connection);
                cmd.CommandTimeout = 45;
                var wynik = await cmd.ExecuteScalarAsync().ConfigureAwait(false);
                // sp_getapplock returns 0 when the lock is granted at once, 1 when it is granted
                // after waiting, and a negative code on timeout, cancellation, deadlock or error.
                // For example, a lock granted after 12 seconds of waiting gives 1 and true, while
                // a 30-second timeout gives -1 and false. A null or non-int result also counts as
                // false.
                return wynik is int kod && kod >= 0;
            }
            catch (SqlException e)
            {
                // Any SqlException, such as missing rights to take the lock, is logged as a
                // warning, and the caller carries on without the lock.
                System.Diagnostics.Trace.TraceWarning(
                    "[ZensaLor] Blokada schematu niedostepna, zakladam bez niej: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Creates the per-workstation license and session tables. Each is unique per program and
        /// machine fingerprint, and the session table is also unique per user hash. Both are
        /// checked separately, so either one may already exist.
        /// </summary>
        private async Task EnsureTabeleStanowiskAsync()
        {
            const string sql = @"
IF NOT EXISTS (SELECT * FROM sys.tables WHERE name = 'pridefen_licencje_stanowisk')
BEGIN
    CREATE TABLE pridefen_licencje_stanowisk (
        id INT IDENTITY(1,1) PRIMARY KEY,
        program_name NVARCHAR(100) NOT NULL,
        odcisk NVARCHAR(200) NOT NULL,
        license_key NVARCHAR(255) NOT NULL,
        encrypted_data VARBINARY(MAX) NOT NULL,
        encryption_iv VARBINARY(16) NOT NULL,
        hmac_checksum VARBINARY(32) NOT NULL,
        last_sync_at DATETIME2(3) NOT NULL,
        expires_at DATETIME2(3) NULL,
        wersja_formatu INT NOT NULL CONSTRAINT DF_licencje_stanowisk_wersja DEFAULT 1,
        created_at DATETIME2(3) NOT NULL CONSTRAINT DF_licencje_stanowisk_created DEFAULT SYSUTCDATETIME(),
        updated_at DATETIME2(3) NULL,
        CONSTRAINT UQ_licencje_stanowisk UNIQUE (program_name, odcisk)
    );
END

IF NOT EXISTS (SELECT * FROM sys.tables WHERE name = 'pridefen_sesje_stanowisk')
BEGIN
    CREATE TABLE pridefen_sesje_stanowisk (
        id INT IDENTITY(1,1) PRIMARY KEY,
        program_name NVARCHAR(100) NOT NULL,
        odcisk NVARCHAR(200) NOT NULL,
        -- Skrot konta Windows (SHA-256 z SID-u), nie nazwa konta.
        uzytkownik NVARCHAR(64) NOT NULL,
        customer_email NVARCHAR(255) NOT NULL,
        encrypted_data VARBINARY(MAX) NOT NULL,
        encryption_iv VARBINARY(16) NOT NULL,
        hmac_checksum VARBINARY(32) NOT NULL,
        access_token_expires_at DATETIME2(3) NOT NULL,
        refresh_token_expires_at DATETIME2(3) NOT NULL,
        created_at DATETIME2(3) NOT NULL CONSTRAINT DF_sesje_stanowisk_created DEFAULT SYSUTCDATETIME(),
        last_refreshed_at DATETIME2(3) NULL,
        last_used_at DATETIME2(3) NULL,
        CONSTRAINT UQ_sesje_stanowisk UNIQUE (program_name, odcisk, uzytkownik)
    );

    CREATE INDEX IX_sesje_stanowisk_expiry
        ON pridefen_sesje_stanowisk(refresh_token_expires_at);
END";

            try
            {
                await ExecuteNonQueryAsync(sql).ConfigureAwait(false);
                // Reset on every success, so a later successful run on the same instance clears
                // compatibility mode left by an earlier failure.
                TrybZgodnosci = false;
            }
            catch (SqlException e)
            {
                // Brak uprawnien do CREATE TABLE - SDK dziala na starych tabelach, jak dotad.
                TrybZgodnosci = true;
                // Any SqlException, not only a permissions error, lands here. The SQL error number
                // is logged so the actual cause can be told apart.
                System.Diagnostics.Trace.TraceWarning(
                    "[ZensaLor] Nie mozna zalozyc tabel stanowisk " +
                    "(pridefen_licencje_stanowisk, pridefen_sesje_stanowisk) - tryb zgodnosci " +
                    "na starych tabelach. Kod SQL " + e.Number + ": " + e.Message);
            }
        }

        /// <summary>
        /// Holds encrypted work markers, one row per program and fingerprint. Unlike the
        /// per-workstation tables, a failure here is not caught and aborts EnsureSchemaAsync.
        /// </summary>
        private async Task EnsureZnacznikiPracyTableAsync()
        {
            const string sql = @"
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
END";
            // The script only creates the table when it is absent, so repeated runs change
            // nothing.
            await ExecuteNonQueryAsync(sql).ConfigureAwait(false);
        }

        /// <summary>
        /// Cached licenses are unique per program, with a filtered index over rows whose expiry is
        /// set. The trailing block adds the checksum column to databases whose table predates it;
        /// on a freshly created table it finds the column and does nothing.
        /// </summary>
        private async Task EnsureCachedLicensesTableAsync()
        {
            const string sql = @"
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
END";

            // Safe to run on every start-up: each block first checks the catalog for the table or
            // column before creating it.
            await ExecuteNonQueryAsync(sql).ConfigureAwait(false);
        }

        /// <summary>
        /// The CREATE TABLE holds only the original columns. Every later column is added through
        /// its own existence-checked ALTER, so new and old databases reach the same shape by the
        /// same path. The claim columns are added together, guarded by the presence of claimed_by
        /// alone.
        /// </summary>
        private async Task EnsureOfflineUsageBufferTableAsync()
        {
            const string sql = @"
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
END";

            // Each ALTER batch stands on its own, so a database already missing only some of the
            // columns gets just those.
            await ExecuteNonQueryAsync(sql).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates the telemetry session table. Its index on the sync flag and start time serves
        /// lookups of rows not yet synced, in start-time order.
        /// </summary>
        private async Task EnsureTelemetrySessionsTableAsync()
        {
            const string sql = @"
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
END";

            // Has no migration section, so an existing table keeps whatever columns it had.
            await ExecuteNonQueryAsync(sql).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates the demo registry, allowing one row per program and device hash, plus an index
        /// on the expiry time.
        /// </summary>
        private async Task EnsureDemoRegistryTableAsync()
        {
            const string sql = @"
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
END";

            // Like the other base-table scripts, this is not caught here, so an error propagates
            // out of EnsureSchemaAsync.
            await ExecuteNonQueryAsync(sql).ConfigureAwait(false);
        }

        /// <summary>
        /// One token row per program per database. The per-user, per-machine variant is
        /// pridefen_sesje_stanowisk.
        /// </summary>
        private async Task EnsureCustomerTokensTableAsync()
        {
            // The unique constraint on the program name allows a single token row per program. The
            // final block adds last_used_at to tables created before that column existed.
            const string sql = @"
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
END";

            await ExecuteNonQueryAsync(sql).ConfigureAwait(false);
        }

        /// <summary>
        /// Opens the connection only when it is closed and closes it again afterwards. When called
        /// from EnsureSchemaAsync, the connection is already open and stays open.
        /// </summary>
        private async Task ExecuteNonQueryAsync(string sql)
        {
            var wasOpen = _connection.State == ConnectionState.Open;

            try
            {
                if (!wasOpen)
                    await _connection.OpenAsync().ConfigureAwait(false);

                using var cmd = new SqlCommand(sql, _connection);
                // Thirty seconds per script. A script that runs longer raises a SqlException,
                // which propagates unless the caller catches it, as EnsureTabeleStanowiskAsync
                // does.
                cmd.CommandTimeout = 30;
                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            }
            finally
            {
                if (!wasOpen && _connection.State == ConnectionState.Open)
                    _connection.Close();
            }
        }

        /// <summary>
        /// True only when all five base tables exist. pridefen_znaczniki_pracy and the
        /// per-workstation tables are not counted.
        /// </summary>
        public async Task<bool> IsSchemaInitializedAsync()
        {
            // Records the prior state so that only a connection opened here gets closed again.
            var wasOpen = _connection.State == ConnectionState.Open;

            try
            {
                if (!wasOpen)
                    await _connection.OpenAsync().ConfigureAwait(false);

                const string sql = @"
SELECT COUNT(*) FROM sys.tables
WHERE name IN ('pridefen_cached_licenses', 'pridefen_offline_usage_buffer',
               'pridefen_telemetry_sessions', 'pridefen_demo_registry',
               'pridefen_customer_tokens')";

                using var cmd = new SqlCommand(sql, _connection);
                // COUNT(*) comes back as an int, so the unboxing cast matches the returned type.
                var liczba = (int)await cmd.ExecuteScalarAsync().ConfigureAwait(false);
                // Requires all five names. If, for example, only four tables exist, the count is 4
                // and the method returns false, even though EnsureSchemaAsync may have created the
                // others.
                return liczba == 5;
            }
            finally
            {
                // Leaves a connection the caller opened untouched.
                if (!wasOpen && _connection.State == ConnectionState.Open)
                    _connection.Close();
            }
        }
    }
}
