using System;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System.Security.Cryptography;
using ZensaLor.SDK.Client.Core.Security;

namespace ZensaLor.SDK.Client.Core.Storage
{
    /// <summary>
    /// Secure cache for customer JWT tokens (access token + refresh token)
    /// Uses OS-level encryption and machine fingerprint for maximum security
    /// </summary>
    public class CustomerTokenCache
    {
        /// <summary>
        /// Domyślna liczba dni ważności tokenu odświeżania gdy serwer nie zwróci explicit daty wygaśnięcia
        /// </summary>
        private const int DomyslneDniTokenuOdswiezania = 90;

        private readonly LocalDbProvider _db;
        private readonly string _programName;

        public CustomerTokenCache(LocalDbProvider db, string programName)
        {
            // The database provider is shared; this cache only ever touches rows whose
            // program_name equals the name given here.
            _db = db ?? throw new ArgumentNullException(nameof(db));
            // programName keys every query, so two instances with the same name read and overwrite
            // the same single row.
            _programName = programName ?? throw new ArgumentNullException(nameof(programName));
        }

        /// <summary>
        /// Gets machine-specific entropy for additional encryption layer
        /// </summary>
        private static byte[] GetMachineEntropy()
        {
            // Create unique machine signature combining multiple factors
            var hardwareFingerprint = HardwareFingerprint.Generate();
            // Uses at most the first 16 characters of the hardware ID, so a shorter ID is taken
            // whole; a change of machine name, user name or platform changes the entropy and makes
            // earlier protected data unreadable.
            var machineSignature = Environment.MachineName +
                                 Environment.UserName +
                                 Environment.OSVersion.Platform.ToString() +
                                 hardwareFingerprint.HardwareId.Substring(0, Math.Min(16, hardwareFingerprint.HardwareId.Length));

            using var sha256 = SHA256.Create();
            // Always 32 bytes, whatever the length of the combined signature.
            return sha256.ComputeHash(Encoding.UTF8.GetBytes(machineSignature));
        }

        /// <summary>
        /// Computes HMAC-SHA256 for data integrity
        /// </summary>
        private static byte[] ComputeHmac(byte[] data, string secret)
        {
            // The HMAC key is the refresh token plus a fixed suffix, so a row can only be checked
            // once its refresh token is known.
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret + "PRIDEFEN_TOKEN_INTEGRITY_2025"));
            return hmac.ComputeHash(data);
        }

        /// <summary>
        /// Verifies HMAC integrity in constant time - odporne na timing attack.
        /// </summary>
        private static bool VerifyHmac(byte[] data, byte[] storedChecksum, string secret)
        {
            var computedChecksum = ComputeHmac(data, secret);
            // Compares in constant time so the time taken does not reveal how many leading bytes
            // matched.
            return PorownanieSumKontrolnych.Rowne(computedChecksum, storedChecksum);
        }

        /// <summary>
        /// Saves customer tokens to database cache
        /// </summary>
        /// <param name="refreshExpiresInSeconds">Refresh token expiry in seconds (0 = default 90 days)</param>
        public async Task SaveTokensAsync(string customerEmail, int customerId, string accessToken, string refreshToken, int expiresInSeconds, int refreshExpiresInSeconds = 0)
        {
            // Email, access token and refresh token must be non-empty, and customerId at least 1;
            // anything else throws before any encryption or database work.
            if (string.IsNullOrEmpty(customerEmail))
                throw new ArgumentNullException(nameof(customerEmail));
            if (customerId <= 0)
                throw new ArgumentException("Invalid customer ID", nameof(customerId));
            if (string.IsNullOrEmpty(accessToken))
                throw new ArgumentNullException(nameof(accessToken));
            if (string.IsNullOrEmpty(refreshToken))
                throw new ArgumentNullException(nameof(refreshToken));

            try
            {
                // Calculate expiry times
                var accessTokenExpiresAt = DateTime.UtcNow.AddSeconds(expiresInSeconds);
                // A refresh expiry of zero or less falls back to the default; for example 0 gives
                // now plus 90 days, while 3600 gives now plus one hour.
                var refreshTokenExpiresAt = refreshExpiresInSeconds > 0
                    ? DateTime.UtcNow.AddSeconds(refreshExpiresInSeconds)
                    : DateTime.UtcNow.AddDays(DomyslneDniTokenuOdswiezania); // default 90 dni

                // Create token data to encrypt
                var tokenData = new SavedTokenData
                {
                    CustomerId = customerId,
                    AccessToken = accessToken,
                    RefreshToken = refreshToken,
                    Email = customerEmail,
                    SavedAt = DateTime.UtcNow,
                    AccessTokenExpiresAt = accessTokenExpiresAt,
                    RefreshTokenExpiresAt = refreshTokenExpiresAt
                };

                // This JSON is what GetTokensAsync deserializes, so renaming SavedTokenData
                // properties makes older rows lose those fields.
                var plainText = JsonConvert.SerializeObject(tokenData, Formatting.None);

                // Encrypt using EncryptionProvider
                var encrypted = EncryptionProvider.Encrypt(plainText, out var iv);

                // Generate HMAC checksum for integrity verification
                var checksum = ComputeHmac(encrypted, refreshToken);

                // Add machine-specific entropy if available
                try
                {
                    // The ProtectedData layer is added only when the assembly loads; if it fails,
                    // the row is stored with EncryptionProvider encryption alone and the read side
                    // copes with both forms.
                    if (Type.GetType("System.Security.Cryptography.ProtectedData, System.Security.Cryptography.ProtectedData") != null)
                    {
                        // CurrentUser scope ties the row to this OS user as well as to the machine
                        // entropy.
                        encrypted = ProtectedData.Protect(encrypted, GetMachineEntropy(), DataProtectionScope.CurrentUser);
                    }
                }
                catch (Exception)
                {
                    // ProtectedData not available on this platform
                    // Continue with EncryptionProvider encryption only
                }

                // Get fingerprint - używaj tej samej metody co LicenseCache
                var hardwareFingerprint = HardwareFingerprint.Generate();
                // The full hardware ID is stored in plain form, so a read can reject a different
                // machine before any decryption.
                var machineFingerprint = hardwareFingerprint.HardwareId;

                // Save to database
                await _db.ExecuteNonQueryAsync(@"
MERGE INTO pridefen_customer_tokens AS target
USING (SELECT @programName AS program_name) AS source
ON target.program_name = source.program_name
WHEN MATCHED THEN
    UPDATE SET
        customer_email = @customerEmail,
        encrypted_data = @encryptedData,
        encryption_iv = @iv,
        hmac_checksum = @checksum,
        machine_fingerprint = @machineFingerprint,
        access_token_expires_at = @accessTokenExpiresAt,
        refresh_token_expires_at = @refreshTokenExpiresAt,
        last_refreshed_at = GETDATE()
WHEN NOT MATCHED THEN
    INSERT (program_name, customer_email, encrypted_data, encryption_iv, hmac_checksum,
            machine_fingerprint, access_token_expires_at, refresh_token_expires_at, created_at)
    VALUES (@programName, @customerEmail, @encryptedData, @iv, @checksum,
            @machineFingerprint, @accessTokenExpiresAt, @refreshTokenExpiresAt, GETDATE());",
                    new SqlParameter("@programName", _programName),
                    new SqlParameter("@customerEmail", customerEmail),
                    new SqlParameter("@encryptedData", encrypted),
                    new SqlParameter("@iv", iv),
                    new SqlParameter("@checksum", checksum),
                    new SqlParameter("@machineFingerprint", machineFingerprint),
                    new SqlParameter("@accessTokenExpiresAt", accessTokenExpiresAt),
                    new SqlParameter("@refreshTokenExpiresAt", refreshTokenExpiresAt)
                ).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Errors from encryption or the database reach the caller unchanged.
                throw; // Re-throw for higher layers to handle
            }
        }

        /// <summary>
        /// Retrieves customer tokens from cache if available and valid.
        /// </summary>
        public async Task<SavedTokens?> GetTokensAsync()
        {
            // Local mapper for the single row; a NULL in any of these columns throws here, inside
            // the database call and outside the try below.
            WierszTokenow Wczytaj(SqlDataReader reader)
            {
                return new WierszTokenow
                {
                    CustomerEmail = reader.GetString(reader.GetOrdinal("customer_email")),
                    Encrypted = (byte[])reader["encrypted_data"],
                    Iv = (byte[])reader["encryption_iv"],
                    Checksum = (byte[])reader["hmac_checksum"],
                    Fingerprint = reader.GetString(reader.GetOrdinal("machine_fingerprint")),
                    AccessTokenExpiresAt = reader.GetDateTime(reader.GetOrdinal("access_token_expires_at")),
                    RefreshTokenExpiresAt = reader.GetDateTime(reader.GetOrdinal("refresh_token_expires_at"))
                };
            }

            // There is at most one row per program name because SaveTokensAsync merges on
            // program_name.
            var wiersz = await _db.ReadFirstRowAsync<WierszTokenow>(@"
SELECT customer_email, encrypted_data, encryption_iv, hmac_checksum, machine_fingerprint,
       access_token_expires_at, refresh_token_expires_at, created_at, last_refreshed_at
FROM pridefen_customer_tokens
WHERE program_name = @programName", Wczytaj, new SqlParameter("@programName", _programName)).ConfigureAwait(false);

            if (wiersz == null)
                return null;

            var customerEmail = wiersz.CustomerEmail;
            var encrypted = wiersz.Encrypted;
            var iv = wiersz.Iv;
            var checksum = wiersz.Checksum;
            var storedFingerprint = wiersz.Fingerprint;
            var accessExpires = wiersz.AccessTokenExpiresAt;
            var refreshExpires = wiersz.RefreshTokenExpiresAt;

            try
            {
                // Verify machine fingerprint - używaj tej samej metody co LicenseCache
                var hardwareFingerprint = HardwareFingerprint.Generate();
                var currentFingerprint = hardwareFingerprint.HardwareId;
                // Ordinal comparison: any difference in the hardware ID, including case, is
                // treated as another machine and the row is deleted.
                if (!currentFingerprint.Equals(storedFingerprint, StringComparison.Ordinal))
                {
                    // Different machine - clear cache and return null
                    await ClearTokensAsync().ConfigureAwait(false);
                    return null;
                }

                // Zdejmij warstwe ProtectedData: HMAC sprawdzany jest dopiero po deserializacji
                // i musi obejmowac te same dane co przy zapisie (szyfrogram przed ProtectedData.Protect).
                bool uzywalProtectedData = false;
                // If the assembly is missing, or Unprotect fails, the bytes are passed on
                // unchanged, so rows written without the ProtectedData layer can still be read.
                try
                {
                    if (Type.GetType("System.Security.Cryptography.ProtectedData, System.Security.Cryptography.ProtectedData") != null)
                    {
                        encrypted = ProtectedData.Unprotect(encrypted, GetMachineEntropy(), DataProtectionScope.CurrentUser);
                        uzywalProtectedData = true;
                    }
                }
                catch (Exception ex) when (ex is CryptographicException || ex is PlatformNotSupportedException)
                {
                    // ProtectedData wymaga innej entropii niz podawana przy zapisie - sprobuj
                    // odszyfrowac szyfrogram wprost.
                }

                // A copy is taken so the HMAC is computed over exactly the bytes that existed
                // before decryption.
                var szyfrogramPrzedOdczytem = (byte[])encrypted.Clone();

                // Decrypt using EncryptionProvider
                string decrypted;
                try
                {
                    decrypted = EncryptionProvider.Decrypt(encrypted, iv);
                }
                catch (CryptographicException)
                {
                    // A row that will not decrypt is deleted, so the next call finds no row and
                    // the caller has to sign in again.
                    await ClearTokensAsync().ConfigureAwait(false);
                    return null;
                }
                var tokenData = JsonConvert.DeserializeObject<SavedTokenData>(decrypted);

                if (tokenData == null)
                {
                    // Corrupted data, clear cache
                    await ClearTokensAsync().ConfigureAwait(false);
                    return null;
                }
                // Weryfikacja integralnosci PO deserializacji: klucz HMAC to refresh token, a ten
                // staje sie znany dopiero teraz.
                if (!VerifyHmac(szyfrogramPrzedOdczytem, checksum, tokenData.RefreshToken))
                {
                    await ClearTokensAsync().ConfigureAwait(false);
                    return null;
                }

                // Use explicit expiry times from saved data, fallback to DB values.
                // Wazne dla wstecznej zgodnosci: starsze zapisy nie mialy RefreshTokenExpiresAt,
                // wiec bierze sie wczesniejsza z obu dat (bezpieczniejsza).
                if (tokenData.RefreshTokenExpiresAt != default(DateTime))
                {
                    // The earlier of the two dates wins; for example a JSON date of the 10th and a
                    // database date of the 12th give the 10th.
                    refreshExpires = tokenData.RefreshTokenExpiresAt < refreshExpires
                        ? tokenData.RefreshTokenExpiresAt
                        : refreshExpires;
                }
                // A default date means an older record without this field, so the database value
                // is kept as it is.
                if (tokenData.AccessTokenExpiresAt != default(DateTime))
                {
                    accessExpires = tokenData.AccessTokenExpiresAt < accessExpires
                        ? tokenData.AccessTokenExpiresAt
                        : accessExpires;
                }

                // Check if refresh token is still valid
                if (refreshExpires < DateTime.UtcNow)
                {
                    await ClearTokensAsync().ConfigureAwait(false);
                    return null;
                }

                // Update last used
                await UpdateLastUsedAsync().ConfigureAwait(false);

                // Expiry dates here are the merged ones, never later than what the database row
                // holds.
                return new SavedTokens
                {
                    CustomerId = tokenData.CustomerId,
                    AccessToken = tokenData.AccessToken,
                    RefreshToken = tokenData.RefreshToken,
                    Email = tokenData.Email,
                    AccessTokenExpiresAt = accessExpires,
                    RefreshTokenExpiresAt = refreshExpires,
                    IsAccessTokenValid = accessExpires > DateTime.UtcNow
                };
            }
            catch (Exception)
            {
                // Silent fail - clear invalid cache
                await ClearTokensAsync().ConfigureAwait(false);
                // Any other failure, including a failed deletion inside this try, also clears the
                // row and returns null; an exception thrown while clearing it here still reaches
                // the caller.
                return null;
            }
        }

        /// <summary>
        /// Updates last used timestamp
        /// </summary>
        private async Task UpdateLastUsedAsync()
        {
            await _db.ExecuteNonQueryAsync(@"
UPDATE pridefen_customer_tokens
SET last_used_at = GETDATE()
WHERE program_name = @programName",
                new SqlParameter("@programName", _programName)
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Clears all cached customer tokens
        /// </summary>
        public async Task ClearTokensAsync()
        {
            await _db.ExecuteNonQueryAsync(@"
DELETE FROM pridefen_customer_tokens
WHERE program_name = @programName",
                new SqlParameter("@programName", _programName)
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks if tokens are cached
        /// </summary>
        public async Task<bool> HasSavedTokensAsync()
        {
            var count = await _db.ExecuteScalarAsync<int>(@"
SELECT COUNT(*) FROM pridefen_customer_tokens
WHERE program_name = @programName",
                new SqlParameter("@programName", _programName)
            ).ConfigureAwait(false);

            // True even for a row that GetTokensAsync would reject and delete.
            return count > 0;
        }

        /// <summary>
        /// Cleans up expired tokens
        /// </summary>
        public async Task CleanupExpiredTokensAsync()
        {
            // Keeps rows for 7 days past refresh expiry, so a row that expired 3 days ago stays
            // and one that expired 8 days ago is removed.
            await _db.ExecuteNonQueryAsync(@"
DELETE FROM pridefen_customer_tokens
WHERE refresh_token_expires_at < DATEADD(day, -7, GETUTCDATE())
  AND program_name = @programName",
                new SqlParameter("@programName", _programName)
            ).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Wiersz pridefen_customer_tokens odczytany przez LocalDbProvider.
    /// </summary>
    internal sealed class WierszTokenow
    {
        /// <summary>
        /// Filled in by the reader mapper; the defaults only apply if a property is never set.
        /// </summary>
        public string CustomerEmail { get; set; } = string.Empty;
        public byte[] Encrypted { get; set; } = Array.Empty<byte>();
        public byte[] Iv { get; set; } = Array.Empty<byte>();
        public byte[] Checksum { get; set; } = Array.Empty<byte>();
        public string Fingerprint { get; set; } = string.Empty;
        public DateTime AccessTokenExpiresAt { get; set; }
        public DateTime RefreshTokenExpiresAt { get; set; }
    }

    /// <summary>
    /// Internal class for serializing token data
    /// </summary>
    internal class SavedTokenData
    {
        /// <summary>
        /// These property names form the stored JSON format, so renaming them breaks reading of
        /// rows already saved.
        /// </summary>
        public int CustomerId { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string Email { get; set; }
        public DateTime SavedAt { get; set; }
        public DateTime AccessTokenExpiresAt { get; set; }
        public DateTime RefreshTokenExpiresAt { get; set; }
    }

    /// <summary>
    /// Public class for returning saved tokens
    /// </summary>
    public class SavedTokens
    {
        public int CustomerId { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string Email { get; set; }
        public DateTime AccessTokenExpiresAt { get; set; }
        public DateTime RefreshTokenExpiresAt { get; set; }
        /// <summary>
        /// Worked out when the tokens are read, so it is true only for the moment GetTokensAsync
        /// ran.
        /// </summary>
        public bool IsAccessTokenValid { get; set; }
    }
}
