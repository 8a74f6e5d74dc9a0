using System;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.SDK.Client.Core.Security;

namespace ZensaLor.SDK.Client.Core.Storage
{
    /// <summary>
    /// [PL] Przechowuje i odtwarza z szyfrowanej pamięci podręcznej w bazie SQL Server informację o ostatnio otrzymanej licencji online, co pozwala kontynuować pracę przy chwilowej niedostępności serwera ZensaLor
    /// [EN] Stores and retrieves an encrypted local cache in SQL Server with the most recently fetched online license validation result. This lets the client keep working during short periods of ZensaLor server outage.
    /// </summary>
    public class LicenseCache
    {
        private readonly LocalDbProvider _db;
        private readonly string _programName;

        public LicenseCache(LocalDbProvider db, string programName)
        {
            // The connection handling, including whether a connection is opened per call, belongs
            // to the provider.
            _db = db ?? throw new ArgumentNullException(nameof(db));
            _programName = programName ?? throw new ArgumentNullException(nameof(programName));
        }

        /// <summary>
        /// [PL] Tworzy integralny podpis HMAC-SHA256 chroniący zaszyfrowaną treść licencji przed modyfikacją
        /// [EN] Computes a tamper-detection HMAC-SHA256 over the encrypted license blob.
        /// </summary>
        private static byte[] ComputeHmac(byte[] data, string licenseKey)
        {
            // The HMAC key is the license key plus a fixed suffix, and that key is stored in clear
            // in the same row.
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(licenseKey + "PRIDEFEN_CACHE_INTEGRITY_2025")))
                return hmac.ComputeHash(data);
        }

        /// <summary>
        /// [PL] Weryfikuje integralność podpisu HMAC w stałym czasie, chroniąc przed atakiem typu timing attack
        /// [EN] Verifies the HMAC in constant time to defend against timing attacks on the security-critical license cache.
        /// </summary>
        private static bool VerifyHmac(byte[] data, byte[] storedChecksum, string licenseKey)
        {
            var computedChecksum = ComputeHmac(data, licenseKey);
            // Compares in constant time so the time taken does not reveal how many leading bytes
            // matched.
            return PorownanieSumKontrolnych.Rowne(computedChecksum, storedChecksum);
        }

        /// <summary>
        /// [PL] Zapisuje obiekt informacji o licencji do bazy danych w postaci zaszyfrowanej, z dodatkową warstwą Windows DPAPI (per-maszyna)
        /// [EN] Saves a license info object into SQL Server as encrypted BLOB (additionally Windows DPAPI LocalMachine-protected).
        /// </summary>
        public async Task SaveLicenseAsync(LicenseInfo license)
        {
            if (license == null)
                throw new ArgumentNullException(nameof(license));

            var jsonData = JsonConvert.SerializeObject(license, Formatting.None);
            // The same iv is needed to decrypt and is stored next to the data.
            var encryptedData = EncryptionProvider.Encrypt(jsonData, out var iv);

            // Add machine-specific encryption layer if available
            try
            {
                // LocalMachine scope with no entropy lets any user on the machine remove this
                // layer; on failure the data is kept with EncryptionProvider encryption only.
                encryptedData = ProtectedData.Protect(encryptedData, null, DataProtectionScope.LocalMachine);
            }
            catch
            {
                // Fallback to normal encryption
            }

            // Unlike the token cache, the checksum covers the bytes as stored, after the optional
            // ProtectedData layer.
            var checksum = ComputeHmac(encryptedData, license.LicenseKey);
            var hardwareFingerprint = HardwareFingerprint.Generate();
            try
            {
            await _db.ExecuteNonQueryAsync(@"
MERGE INTO pridefen_cached_licenses AS target
USING (SELECT @programName AS program_name) AS source
ON target.program_name = source.program_name
WHEN MATCHED THEN
    UPDATE SET
        license_key = @licenseKey,
        encrypted_data = @encryptedData,
        encryption_iv = @iv,
        hmac_checksum = @checksum,
        last_sync_at = @lastSyncAt,
        expires_at = @expiresAt,
        machine_fingerprint = @machineFingerprint,
        updated_at = GETDATE()
WHEN NOT MATCHED THEN
    INSERT (program_name, license_key, encrypted_data, encryption_iv, hmac_checksum, last_sync_at, expires_at, machine_fingerprint, created_at)
    VALUES (@programName, @licenseKey, @encryptedData, @iv, @checksum, @lastSyncAt, @expiresAt, @machineFingerprint, GETDATE());",
                    new SqlParameter("@programName", _programName),
                    new SqlParameter("@licenseKey", license.LicenseKey),
                    new SqlParameter("@encryptedData", encryptedData),
                    new SqlParameter("@iv", iv),
                    new SqlParameter("@checksum", checksum),
                    new SqlParameter("@lastSyncAt", SqlDbType.DateTime2) { Value = license.LastSyncAt },
                    new SqlParameter("@expiresAt", (object)license.ExpirationDate ?? DBNull.Value),
                    new SqlParameter("@machineFingerprint", hardwareFingerprint.HardwareId)).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Database errors reach the caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// [PL] Pobiera i deszyfruje informację o licencji z lokalnej pamięci podręcznej; zwraca null gdy cache nie istnieje, pochodzi z innego sprzętu lub nie przechodzi kontroli integralności
        /// [EN] Retrieves and decrypts the locally cached license info. Returns null if cache doesn't exist.
        /// </summary>
        public async Task<LicenseInfo?> GetLicenseAsync()
        {
            WierszCache Wczytaj(SqlDataReader reader)
            {
                return new WierszCache
                {
                    LicenseKey = reader.GetString(reader.GetOrdinal("license_key")),
                    Encrypted = (byte[])reader["encrypted_data"],
                    Iv = (byte[])reader["encryption_iv"],
                    Checksum = reader["hmac_checksum"] != DBNull.Value ? (byte[])reader["hmac_checksum"] : null,
                    LastSyncAt = reader.GetDateTime(reader.GetOrdinal("last_sync_at")),
                    Fingerprint = reader["machine_fingerprint"] != DBNull.Value
                        ? reader.GetString(reader.GetOrdinal("machine_fingerprint"))
                        : null
                };
            }

            var wiersz = await _db.ReadFirstRowAsync<WierszCache>(@"
SELECT license_key, encrypted_data, encryption_iv, hmac_checksum, last_sync_at, expires_at, machine_fingerprint
FROM pridefen_cached_licenses
WHERE program_name = @programName", Wczytaj, new SqlParameter("@programName", _programName)).ConfigureAwait(false);

            if (wiersz == null)
                return null;

            var licenseKey = wiersz.LicenseKey;
            var encryptedData = wiersz.Encrypted;
            var iv = wiersz.Iv;
            var checksum = wiersz.Checksum;
            var lastSyncAt = wiersz.LastSyncAt;
            var fingerprint = wiersz.Fingerprint;

            // Sprawdzenie sprzętowe PRZED deszyfrowaniem - cache zapisany na innej maszynie
            // zwraca null.
            if (!string.IsNullOrEmpty(fingerprint))
            {
                var hardwareFingerprint = HardwareFingerprint.Generate();
                // A fingerprint mismatch returns null but leaves the row in place, unlike the
                // token cache, which deletes it.
                if (!hardwareFingerprint.HardwareId.Equals(fingerprint, StringComparison.Ordinal))
                    return null;
            }

            // HMAC sprawdzany PRZED deszyfrowaniem - obejmuje dane w postaci zapisanej w bazie
            // (po warstwie DPAPI), podpisane kluczem licencji.
            if (checksum != null)
            {
                // Checked before any decryption, using the license key read from the same row.
                if (!VerifyHmac(encryptedData, checksum, licenseKey))
                    return null;
            }

            try
            {
                // Decrypt using OS-level encryption
                encryptedData = ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.LocalMachine);
            }
            catch (CryptographicException)
            {
                // Data saved without the DPAPI layer - decrypt as is.
            }
            catch (Exception)
            {
                // ProtectedData unavailable on this platform - decrypt as is.
            }

            // Any failure here, or in deserialization, is not caught and reaches the caller.
            var json = EncryptionProvider.Decrypt(encryptedData, iv);
            var result = JsonConvert.DeserializeObject<LicenseInfo>(json);
            if (result != null)
                result.LastSyncAt = lastSyncAt; // Set from DB since JSON might have default value
            return result;
        }

        /// <summary>
        /// [PL] Zwraca liczbę dni od ostatniej poprawnej synchronizacji licencji z serwerem (licznik fail-open działa na tej podstawie)
        /// [EN] Returns the number of days since the cached license was successfully refreshed (drives the fail-open grace counter).
        /// </summary>
        public async Task<int> GetDaysSinceLastSyncAsync()
        {
            // GETUTCDATE(), nie GETDATE(): last_sync_at jest zapisywane w UTC, a GETDATE() oddaje czas
            // lokalny serwera SQL. Przy strefie +02:00 roznica dwoch godzin potrafila przesunac wynik
            // DATEDIFF o caly dzien - w obie strony, zaleznie od godziny.
            var dni = await _db.ExecuteScalarAsync<int?>(@"
SELECT DATEDIFF(DAY, last_sync_at, GETUTCDATE())
FROM pridefen_cached_licenses
WHERE program_name = @programName",
                new SqlParameter("@programName", _programName)
            ).ConfigureAwait(false);

            // Brak rekordu = nigdy nie synchronizowano.
            return dni ?? int.MaxValue;
        }

        /// <summary>
        /// [PL] Sprawdza, czy w pamięci podręcznej istnieje wpis licencji dla zdefiniowanej nazwy programu
        /// [EN] True when a cache row exists for the program name.
        /// </summary>
        public async Task<bool> ExistsAsync()
        {
            var count = await _db.ExecuteScalarAsync<int>(@"
SELECT COUNT(*) FROM pridefen_cached_licenses
WHERE program_name = @programName",
                new SqlParameter("@programName", _programName)
            ).ConfigureAwait(false);

            // True even for a row that GetLicenseAsync would reject because of the fingerprint or
            // the HMAC.
            return count > 0;
        }

        /// <summary>
        /// [PL] Usuwa całkowicie zaszyfrowany wpis z lokalnej pamięci podręcznej (np. wyczyścenie po wygaśnięciu lub cofnięciu licencji)
        /// [EN] Removes the cached row entirely (e.g. on logout, expiry, or license revocation).
        /// </summary>
        public async Task ClearAsync()
        {
            await _db.ExecuteNonQueryAsync(@"
DELETE FROM pridefen_cached_licenses
WHERE program_name = @programName",
                new SqlParameter("@programName", _programName)
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// [PL] Aktualizuje znacznik czasu ostatniej udanej weryfikacji licencji online po poprawnej odpowiedzi serwera ZensaLor
        /// [EN] Updates last successful online license sync timestamp and bumps updated_at (called after a successful server response).
        /// </summary>
        public async Task UpdateLastSyncAsync()
        {
            // Writes UTC, matching GetDaysSinceLastSyncAsync, which compares against GETUTCDATE.
            await _db.ExecuteNonQueryAsync(@"
UPDATE pridefen_cached_licenses
SET last_sync_at = GETUTCDATE(),
    updated_at = GETUTCDATE()
WHERE program_name = @programName",
                new SqlParameter("@programName", _programName)
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Wiersz pridefen_cached_licenses odczytany przez LocalDbProvider.
        /// </summary>
        private sealed class WierszCache
        {
            public string LicenseKey { get; set; } = string.Empty;
            public byte[] Encrypted { get; set; } = Array.Empty<byte>();
            public byte[] Iv { get; set; } = Array.Empty<byte>();
            public byte[]? Checksum { get; set; }
            public DateTime LastSyncAt { get; set; }
            public string? Fingerprint { get; set; }
        }
    }

}
