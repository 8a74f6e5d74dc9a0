using System;

using Microsoft.Data.SqlClient;

using System.Threading.Tasks;

using ZensaLor.SDK.Client.Core.Security;

using Newtonsoft.Json;

using System.Security.Cryptography;


namespace ZensaLor.SDK.Client.Core.Storage
{

    /// <summary>

    /// Enhanced token cache with proper expiry handling

    /// </summary>

    public class CustomerTokenCache

    {

        private readonly LocalDbProvider _db;

        private readonly string _programName;

        private readonly Stanowisko _stanowisko;

        /// <summary>
        /// This only ever goes from false to true.
        /// </summary>
        private bool _nowaTabelaJest;


        /// <summary>

        /// Domyślna liczba dni życia tokenu odświeżania, gdy serwer nie

        /// podał czasu jego wygaśnięcia.

        /// </summary>

        private const int DomyslneDniTokenuOdswiezania = 90;


        public CustomerTokenCache(LocalDbProvider db, string programName)

            : this(db, programName, Stanowisko.Biezace())

        {

        }


        /// <summary>

        /// Stanowisko (odcisk + użytkownik) to tożsamość, pod którą

        /// zapisywane i odczytywane są tokeny.

        /// </summary>

        internal CustomerTokenCache(LocalDbProvider db, string programName, Stanowisko stanowisko)

        {

            // programName may be empty; only null is rejected.
            _db = db ?? throw new ArgumentNullException(nameof(db));

            _programName = programName ?? throw new ArgumentNullException(nameof(programName));

            _stanowisko = stanowisko ?? throw new ArgumentNullException(nameof(stanowisko));

        }


        /// <summary>

        /// Deterministic entropy that is constant across processes but different

        /// between machines and users. ProtectedData (CurrentUser) already binds

        /// every token row to its own Windows profile; the entropy adds a second,

        /// host-specific component without making the row unreadable to a different

        /// process instance on the same machine.

        /// </summary>

        private static byte[] GetMachineEntropy()

        {

            // Save and read must produce the same entropy. A change in machine name, user name or
            // the first 16 characters of HardwareId makes Unprotect fail on every stored row.
            var fp = HardwareFingerprint.Generate();

            var seed = Environment.MachineName + Environment.UserName

                     + Environment.OSVersion.Platform.ToString()

                     + fp.HardwareId.Substring(0, Math.Min(16, fp.HardwareId.Length));

            using (var sha = SHA256.Create())

            {

                // SHA-256 turns the variable-length seed into 32 bytes of entropy.
                return sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(seed));

            }

        }


        // HMAC-SHA256 kluczowany tokenem odświeżania i stałą solą.

        // Rola HMAC to integralność i wykrywanie manipulacji zapisanym

        // wierszem, nie ochrona przed kimś, kto ma pełną kontrolę nad

        // klientem.

        private static byte[] ComputeHmac(byte[] data, string secret)

        {

            // The key is the secret plus a fixed suffix. Changing the suffix turns every stored
            // row into an integrity failure, which GetTokensAsync then deletes.
            using (var sb = new HMACSHA256(System.Text.Encoding.UTF8.GetBytes(

                secret + "PRIDEFEN_TOKEN_INTEGRITY_2025"))
)
            {

                return sb.ComputeHash(data);

            }

        }


        /// <summary>

        /// Porównuje obliczony HMAC z zapisaną sumą kontrolną.

        /// </summary>

        private static bool VerifyHmac(byte[] data, byte[] storedChecksum, string secret)

        {

            var calculated = ComputeHmac(data, secret);

            return PorownanieSumKontrolnych.Rowne(calculated, storedChecksum);

        }


        /// <summary>

        /// Czy istnieje tabela sesji stanowisk. Dopóki jej nie ma, tokeny

        /// trafiają do starej tabeli, jeden wiersz na program. Wynik

        /// pozytywny jest zapamiętywany.

        /// </summary>

        private async Task<bool> NowaTabelaAsync()
{
            // Only a positive result is cached, so a session table created while the process runs
            // is picked up on the next call.
            if (_nowaTabelaJest)

            {

                return true;

            }


            // OBJECT_ID with type 'U' yields NULL when no user table of that name exists.
            int? istnieje = await _db.ExecuteScalarAsync<int?>(
                "SELECT OBJECT_ID(N'pridefen_sesje_stanowisk', N'U')")

                .ConfigureAwait(false);
            _nowaTabelaJest = istnieje != null;

            return _nowaTabelaJest;

        }


        /// <summary>

        /// Save encrypted tokens with expiry information

        /// </summary>

        public async Task SaveTokensAsync(string customerEmail, int customerId, string accessToken, string refreshToken,

            int expiresInSeconds, int refreshExpiresInSeconds = 0)
{
            // Null and empty values are both rejected, each with ArgumentNullException.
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

                // expiresInSeconds is not checked, so zero or a negative value stores an access
                // token that is already expired.
                var accessTokenExpiresAt = DateTime.UtcNow.AddSeconds(expiresInSeconds);

                // Zero or negative means no refresh lifetime was given, and 90 days from now are
                // used instead.
                var refreshTokenExpiresAt = refreshExpiresInSeconds > 0

                    ? DateTime.UtcNow.AddSeconds(refreshExpiresInSeconds)

        : DateTime.UtcNow.AddDays(DomyslneDniTokenuOdswiezania);


        // The expiry dates are stored both inside the JSON and in plain columns; a read takes the
        // earlier of each pair.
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


        var json = JsonConvert.SerializeObject(tokenData,Formatting.None);


        // Encrypt with AES

        var encrypted = EncryptionProvider.Encrypt(json, out byte[] iv);


        // Compute HMAC for integrity (refresh token jako sekret)

        var checksum = ComputeHmac(encrypted, refreshToken);


        // Add machine-specific protection

        try

        {

            // ProtectedData wraps the bytes after the HMAC was taken, so the checksum covers only
            // the AES ciphertext. When the assembly cannot be loaded or Protect throws, the row is
            // stored as AES output alone.
            if (Type.GetType("System.Security.Cryptography.ProtectedData, System.Security.Cryptography.ProtectedData") != null)

            {

                // Bind the row to this Windows user on this machine. Each Windows user is an

                // independent store. The entropy is deterministic per machine/user so a later

                // SavedAt timestamp (or any other non-secret metadata) cannot desynchronize the

                // entropy the way a timestamp-seeded value would.

                encrypted = ProtectedData.Protect(encrypted, GetMachineEntropy(),

                    DataProtectionScope.CurrentUser);

            }

        }

        catch (Exception)

        {

            // Jeśli ochrona maszynowa nie powiedzie się, nadal mamy szyfrowanie AES + HMAC + powiązanie odcisku.

        }


        // The session table keys a row by program, odcisk and user. The old table keys by program
        // alone, so a save there replaces the row of any other workstation for the same program.
        if (await NowaTabelaAsync().ConfigureAwait(false))

        {

            // Tabela sesji: jeden wiersz na program, odcisk i użytkownika.

            await _db.ExecuteNonQueryAsync(@"

MERGE INTO pridefen_sesje_stanowisk WITH (HOLDLOCK) AS target

USING (SELECT @programName AS program_name, @odcisk AS odcisk, @uzytkownik AS uzytkownik) AS source

ON target.program_name = source.program_name

   AND target.odcisk = source.odcisk

   AND target.uzytkownik = source.uzytkownik

WHEN MATCHED THEN

    UPDATE SET

        customer_email = @customerEmail,

        encrypted_data = @encryptedData,

        encryption_iv = @iv,

        hmac_checksum = @checksum,

        access_token_expires_at = @accessTokenExpiresAt,

        refresh_token_expires_at = @refreshTokenExpiresAt,

        last_refreshed_at = SYSUTCDATETIME()

WHEN NOT MATCHED THEN

    INSERT (program_name, odcisk, uzytkownik, customer_email, encrypted_data, encryption_iv, hmac_checksum,

            access_token_expires_at, refresh_token_expires_at)

    VALUES (@programName, @odcisk, @uzytkownik, @customerEmail, @encryptedData, @iv, @checksum,

            @accessTokenExpiresAt, @refreshTokenExpiresAt);",

                new SqlParameter("@programName", _programName),

                new SqlParameter("@odcisk", _stanowisko.Odcisk),

                new SqlParameter("@uzytkownik", _stanowisko.Uzytkownik),

                new SqlParameter("@customerEmail", customerEmail),

                new SqlParameter("@encryptedData", encrypted),

                new SqlParameter("@iv", iv),

                new SqlParameter("@checksum", checksum),

                new SqlParameter("@accessTokenExpiresAt", accessTokenExpiresAt),

                new SqlParameter("@refreshTokenExpiresAt", refreshTokenExpiresAt));

        }

        else

        {

            // Stara tabela tokenów: jeden wiersz na program.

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

                new SqlParameter("@machineFingerprint", _stanowisko.Odcisk),

                new SqlParameter("@accessTokenExpiresAt", accessTokenExpiresAt),

                new SqlParameter("@refreshTokenExpiresAt", refreshTokenExpiresAt));

        }

            }

            catch (Exception)

            {

                throw;

            }

        }


        /// <summary>

        /// Get tokens if valid, returning access token even if expired

        /// </summary>

        public async Task<SavedTokens> GetTokensAsync()
{
            // Without the session table everything stays in the old table. With it, a missing
            // session row triggers adoption of an old one.
            if (!await NowaTabelaAsync().ConfigureAwait(false))
{
                return await OdczytajStaryWlasnyAsync().ConfigureAwait(false);
            }

            var wiersz = await _db.ReadFirstRowAsync<WierszTokenow>(@"

SELECT id, customer_email, encrypted_data, encryption_iv, hmac_checksum, odcisk AS machine_fingerprint,

       access_token_expires_at, refresh_token_expires_at

FROM pridefen_sesje_stanowisk

WHERE program_name = @programName AND odcisk = @odcisk AND uzytkownik = @uzytkownik",
                CzytajWiersz,
                new SqlParameter("@programName", _programName),
                new SqlParameter("@odcisk", _stanowisko.Odcisk),

                new SqlParameter("@uzytkownik", _stanowisko.Uzytkownik)).ConfigureAwait(false);

            if (wiersz == null)
            {

                return await AdoptujStaryWierszAsync().ConfigureAwait(false);

            }


            switch (Odszyfruj(wiersz, out var tokeny))

            {

                // ObcyOdcisk has no case here and ends in null without deleting anything.
                case WynikOdczytu.Sesja:

                    // Znacznik 'last_used_at' jest tylko informacyjny.

                    await UpdateLastUsedAsync(wiersz.Id, true).ConfigureAwait(false);

                    return tokeny;

                case WynikOdczytu.Integralnosc:

                // ClearTokensAsync also deletes a valid or expired old-table row, so the next read
                // cannot adopt that row back.
                case WynikOdczytu.Wygasla:

                    // Wiersz uszkodzony albo sesja wygasła: każde kolejne

                    // odczytanie dałoby ten sam wynik, więc tokeny są usuwane.

                    // Wiersz z innym odciskiem zostaje nietknięty.

                    await ClearTokensAsync().ConfigureAwait(false);

                    break;

            }


            return null;

        }


        /// <summary>

        /// Odczytuje wiersz. W tabeli pridefen_sesje_stanowisk odcisk jest

        /// czytany przez alias 'odcisk AS machine_fingerprint'.

        /// </summary>

        private static WierszTokenow CzytajWiersz(SqlDataReader r)
{

            // Every column read here must be non-NULL, because GetString, GetDateTime and the
            // byte[] casts throw on DBNull.
            return new WierszTokenow

            {

                Id = r.GetInt32(r.GetOrdinal("id")),

                CustomerEmail = r.GetString(r.GetOrdinal("customer_email")),

                Encrypted = (byte[])r["encrypted_data"],

                Iv = (byte[])r["encryption_iv"],

                Checksum = (byte[])r["hmac_checksum"],

                Fingerprint = r.GetString(r.GetOrdinal("machine_fingerprint")),

                AccessTokenExpiresAt = r.GetDateTime(r.GetOrdinal("access_token_expires_at")),

                RefreshTokenExpiresAt = r.GetDateTime(r.GetOrdinal("refresh_token_expires_at"))

            };

        }


        /// <summary>

        /// Odszyfrowuje wiersz: odcisk, ProtectedData + AES, HMAC, tokeny.

        /// </summary>

        private WynikOdczytu Odszyfruj(WierszTokenow wiersz, out SavedTokens tokeny)

        {

            tokeny = null;

            if (!_stanowisko.Odcisk.Equals(wiersz.Fingerprint, StringComparison.Ordinal))
{

                return WynikOdczytu.ObcyOdcisk;

            }


            try
            {
                var tokenBytes = wiersz.Encrypted;


                // Unprotect with machine entropy

                try

                {

                    // Rows stored without ProtectedData are plain AES output, so a failed
                    // Unprotect goes on with the stored bytes and leaves the decision to AES and
                    // the HMAC.
                    if (Type.GetType("System.Security.Cryptography.ProtectedData, System.Security.Cryptography.ProtectedData") != null)

                    {

                        tokenBytes = ProtectedData.Unprotect(tokenBytes, GetMachineEntropy(),

                            DataProtectionScope.CurrentUser);

                    }

                }

                catch (Exception ex) when (ex is CryptographicException || ex is PlatformNotSupportedException)

                {

                    // Gdy ProtectedData zawiedzie, odszyfrowanie idzie dalej na danych z wiersza.

                }


                // The HMAC was computed at save time over the AES output before ProtectedData was
                // applied, so it is checked against these bytes, taken after Unprotect; the copy
                // is kept apart from the buffer handed to Decrypt.
                var ciphertext = (byte[])tokenBytes.Clone();


                var json = EncryptionProvider.Decrypt(tokenBytes, wiersz.Iv);

                var tokenData = JsonConvert.DeserializeObject<SavedTokenData>(json);


                // The refresh token is the HMAC key, so the checksum can only be verified after
                // decrypting. A payload without one gives no key and counts as damaged.
                if (tokenData == null || string.IsNullOrEmpty(tokenData.RefreshToken))
{

                    return WynikOdczytu.Integralnosc;

                }


        // Weryfikacja kluczem = odświeżającym tokenem (jak w zapisie).

        if (!VerifyHmac(ciphertext, wiersz.Checksum, tokenData.RefreshToken))

        {

            return WynikOdczytu.Integralnosc;

        }


        var accessToken = wiersz.AccessTokenExpiresAt;

        var refreshToken = wiersz.RefreshTokenExpiresAt;

        // The earlier of the column date and the JSON date wins. A default value means the JSON
        // carried no date, and then the column stands. Example: the column says 30 days ahead and
        // the JSON says 10, so 10 days are used.
        if (tokenData.RefreshTokenExpiresAt != default(DateTime))

        {

            refreshToken = tokenData.RefreshTokenExpiresAt < refreshToken ? tokenData.RefreshTokenExpiresAt : refreshToken;

        }

        if (tokenData.AccessTokenExpiresAt != default(DateTime))

        {

            accessToken = tokenData.AccessTokenExpiresAt < accessToken ? tokenData.AccessTokenExpiresAt : accessToken;

        }


        // Jeśli odświeżający token wygasł, cała sesja kończy się.

        if (refreshToken < DateTime.UtcNow)

        {

            // Only the refresh expiry ends the session. An expired access token is still returned,
            // with IsAccessTokenValid false, so the caller can refresh it.
            return WynikOdczytu.Wygasla;

        }


                tokeny = new SavedTokens

                {

                    CustomerId = tokenData.CustomerId,

                    AccessToken = tokenData.AccessToken,

                    RefreshToken = tokenData.RefreshToken,

                    Email = tokenData.Email,

                    AccessTokenExpiresAt = accessToken,
                    RefreshTokenExpiresAt = refreshToken,

                    IsAccessTokenValid = accessToken > DateTime.UtcNow

                };


                return WynikOdczytu.Sesja;

            }

            // Każdy błąd odszyfrowania lub deserializacji oznacza uszkodzony wiersz.

            catch (Exception)

            {

                return WynikOdczytu.Integralnosc;

            }

        }


        /// <summary>

        /// Odczytuje wiersz tego stanowiska ze starej tabeli tokenów.

        /// </summary>

        private async Task<(WierszTokenow Wiersz, WynikOdczytu Wynik, SavedTokens Tokeny)?> StaryWierszAsync()

        {

            // The old table is filtered by odcisk only, not by user. With several matches, the
            // lowest id is taken.
            var wiersz = await _db.ReadFirstRowAsync<WierszTokenow>(@"

SELECT TOP 1 id, customer_email, encrypted_data, encryption_iv, hmac_checksum, machine_fingerprint,

       access_token_expires_at, refresh_token_expires_at

FROM pridefen_customer_tokens

WHERE program_name = @programName AND machine_fingerprint = @odcisk

ORDER BY id",

                CzytajWiersz,
                new SqlParameter("@programName", _programName),
                new SqlParameter("@odcisk", _stanowisko.Odcisk)).ConfigureAwait(false);
            if (wiersz == null)

            {

                return null;

            }


            var wynik = Odszyfruj(wiersz, out var tokeny);

            return (wiersz, wynik, tokeny);

        }


        /// <summary>

        /// Przenosi ważną sesję ze starej tabeli do tabeli sesji stanowisk.

        /// Wiersz w starej tabeli nie jest usuwany.

        /// </summary>

        private async Task<SavedTokens> AdoptujStaryWierszAsync()

        {

            var stary = await StaryWierszAsync().ConfigureAwait(false);

            // Only a readable, unexpired old session is adopted. Expired or damaged old rows are
            // left for ClearTokensAsync or cleanup.
            if (stary == null || stary.Value.Wynik != WynikOdczytu.Sesja)

            {

                return null;

            }


            // Columns are copied exactly as stored, so the new row decrypts with the same key, IV
            // and checksum. The tokens read earlier are returned even when nothing was inserted.
            try

            {

                // Kopia powstaje tylko wtedy, gdy stary wiersz nie zmienił się od odczytu.

                await _db.ExecuteNonQueryAsync(@"

IF NOT EXISTS (SELECT 1 FROM pridefen_sesje_stanowisk

               WHERE program_name = @programName AND odcisk = @odcisk AND uzytkownik = @uzytkownik)

INSERT INTO pridefen_sesje_stanowisk

    (program_name, odcisk, uzytkownik, customer_email, encrypted_data, encryption_iv, hmac_checksum,

     access_token_expires_at, refresh_token_expires_at, last_refreshed_at, last_used_at)

SELECT @programName, @odcisk, @uzytkownik, customer_email, encrypted_data, encryption_iv, hmac_checksum,

       access_token_expires_at, refresh_token_expires_at, last_refreshed_at, SYSUTCDATETIME()

FROM pridefen_customer_tokens

WHERE id = @id AND hmac_checksum = @checksum;",

                    new SqlParameter("@programName", _programName),

                    new SqlParameter("@odcisk", _stanowisko.Odcisk),

                    new SqlParameter("@uzytkownik", _stanowisko.Uzytkownik),

                    new SqlParameter("@id", stary.Value.Wiersz.Id),
                    new SqlParameter("@checksum", stary.Value.Wiersz.Checksum)).ConfigureAwait(false);
            }

            catch (SqlException e) when (e.Number == 2627 || e.Number == 2601)

            {

                // Wiersz został w międzyczasie wstawiony przez inny odczyt.

            }

            // SQL Server errors 2627 and 2601 are duplicate-key violations on a constraint or a
            // unique index. Either way, the tokens decoded from the old row are returned.
            return stary.Value.Tokeny;

        }


        /// <summary>

        /// Odczyt ze starej tabeli, gdy tabeli sesji stanowisk jeszcze nie ma.

        /// Wygasły wiersz jest usuwany.

        /// </summary>

        private async Task<SavedTokens> OdczytajStaryWlasnyAsync()

        {

            var stary = await StaryWierszAsync().ConfigureAwait(false);

            if (stary == null)

            {

                return null;

            }


            // Only this path, used when there is no session table, deletes an expired old row on
            // read. A damaged one is left in place.
            if (stary.Value.Wynik == WynikOdczytu.Wygasla)

            {

                await UsunStaryWierszAsync(stary.Value.Wiersz).ConfigureAwait(false);

                return null;

            }


            if (stary.Value.Wynik != WynikOdczytu.Sesja)

            {

                return null;

            }


            await UpdateLastUsedAsync(stary.Value.Wiersz.Id, false).ConfigureAwait(false);

            return stary.Value.Tokeny;

        }


        /// <summary>

        /// Kasuje wiersz starej tabeli z warunkiem checksum: wiersz

        /// odświeżony po odczycie zostaje.

        /// </summary>

        private async Task UsunStaryWierszAsync(WierszTokenow wiersz)

        {

            await _db.ExecuteNonQueryAsync(@"

DELETE FROM pridefen_customer_tokens

WHERE id = @id AND program_name = @programName AND hmac_checksum = @checksum",
                new SqlParameter("@id", wiersz.Id),
                new SqlParameter("@programName", _programName),

                new SqlParameter("@checksum", wiersz.Checksum)).ConfigureAwait(false);

        }


        /// <summary>

        /// Zapisuje czas ostatniego użycia tokenów. Błąd zapisu nie

        /// przerywa odczytu.

        /// </summary>

        /// <param name="nowaTabela">Wiersz pochodzi z tabeli pridefen_sesje_stanowisk.</param>

        private async Task UpdateLastUsedAsync(int id, bool nowaTabela)

        {

            // The table name is always one of two literals. The timestamp function follows the
            // table: SYSUTCDATETIME for the session table, GETDATE for the old one, as each
            // table's saves write it.
            var tabela = nowaTabela ? "pridefen_sesje_stanowisk" : "pridefen_customer_tokens";

            var sql = "UPDATE " + tabela + " SET last_used_at = " + (nowaTabela ? "SYSUTCDATETIME()" : "GETDATE()") +
                " WHERE id = @id AND program_name = @programName";

            try

            {

                await _db.ExecuteNonQueryAsync(sql,
                    new SqlParameter("@id", id),
                    new SqlParameter("@programName", _programName)).ConfigureAwait(false);
            }

            catch (SqlException)

            {

                // Zapis znacznika jest najlepszym wysiłkiem.

            }

        }


        /// <summary>

        /// Usuwa zapisane tokeny tego stanowiska.

        /// </summary>

        public async Task ClearTokensAsync()

        {

            if (await NowaTabelaAsync().ConfigureAwait(false))

            {

                await _db.ExecuteNonQueryAsync(@"

DELETE FROM pridefen_sesje_stanowisk

WHERE program_name = @programName AND odcisk = @odcisk AND uzytkownik = @uzytkownik",

                    new SqlParameter("@programName", _programName),

                    new SqlParameter("@odcisk", _stanowisko.Odcisk),

                    new SqlParameter("@uzytkownik", _stanowisko.Uzytkownik)).ConfigureAwait(false);

            }


            // The old table is checked even when the session table exists, because an old row
            // found there could still be adopted on a later read.
            var stary = await StaryWierszAsync().ConfigureAwait(false);

            // Ważny albo wygasły wiersz starej tabeli też jest kasowany

            // (z warunkiem checksum: wiersz odświeżony przed czyszczeniem zostaje).

            if (stary != null && (stary.Value.Wynik == WynikOdczytu.Sesja || stary.Value.Wynik == WynikOdczytu.Wygasla))

            {

                await UsunStaryWierszAsync(stary.Value.Wiersz).ConfigureAwait(false);

            }

        }


        /// <summary>

        /// Sprawdza, czy dla tego stanowiska istnieją zapisane tokeny.

        /// </summary>

        public async Task<bool> HasSavedTokensAsync()

        {

            // The session row is counted without decrypting, so an expired or damaged row there
            // still gives true. An old-table row counts only if it decrypts to a valid session.
            if (await NowaTabelaAsync().ConfigureAwait(false))

            {

                if (await _db.ExecuteScalarAsync<int>(@"

SELECT COUNT(*) FROM pridefen_sesje_stanowisk

WHERE program_name = @programName AND odcisk = @odcisk AND uzytkownik = @uzytkownik",

                    new SqlParameter("@programName", _programName),

                    new SqlParameter("@odcisk", _stanowisko.Odcisk),

                    new SqlParameter("@uzytkownik", _stanowisko.Uzytkownik)).ConfigureAwait(false) > 0)
{

        return true;

        }

            }


        var stary = await StaryWierszAsync().ConfigureAwait(false);
        return stary != null && stary.Value.Wynik == WynikOdczytu.Sesja;

        }


        /// <summary>

        /// Usuwa wpisy przeterminowane (token odświeżania wygasł dawno temu).

        /// </summary>

        public async Task CleanupExpiredTokensAsync()

        {

            var tabela = await NowaTabelaAsync().ConfigureAwait(false)

                ? "pridefen_sesje_stanowisk" : "pridefen_customer_tokens";

            // Rows are kept seven days past refresh expiry: a token that expired on day 0 is
            // removed by any cleanup from day 7 on. The filter is per program only, so it removes
            // rows of every workstation and user.
            var sql = "\r\nDELETE FROM " + tabela + "\r\nWHERE refresh_token_expires_at < DATEADD(day, -7, GETUTCDATE())" +
                "\r\n  AND program_name = @programName";
            await _db.ExecuteNonQueryAsync(sql,
                new SqlParameter("@programName", _programName)).ConfigureAwait(false);
        }

        /// <summary>
        /// Sesja means usable tokens. ObcyOdcisk means a row under a different odcisk, which is
        /// left untouched. Integralnosc means decryption, payload or HMAC failed. Wygasla means the
        /// refresh token expired.
        /// </summary>
        private enum WynikOdczytu { Sesja, ObcyOdcisk, Integralnosc, Wygasla }

    }


    /// <summary>

    /// Wiersz tokenów odczytany z bazy.

    /// </summary>

    internal sealed class WierszTokenow

    {

        public int Id { get; set; }

        public string CustomerEmail { get; set; } = string.Empty;

        public byte[] Encrypted { get; set; } = Array.Empty<byte>();

        public byte[] Iv { get; set; } = Array.Empty<byte>();

        public byte[] Checksum { get; set; } = Array.Empty<byte>();

        public string Fingerprint { get; set; } = string.Empty;

        public DateTime AccessTokenExpiresAt { get; set; }

        public DateTime RefreshTokenExpiresAt { get; set; }

    }


    /// <summary>

    /// Token data stored in cache

    /// </summary>

    internal class SavedTokenData

    {

        public int CustomerId { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public string Email { get; set; }

        public DateTime SavedAt { get; set; }

        public DateTime AccessTokenExpiresAt { get; set; }

        public DateTime RefreshTokenExpiresAt { get; set; }

    }


    /// <summary>

    /// Result of retrieving saved tokens

    /// </summary>

    public class SavedTokens

    {

        public int CustomerId { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public string Email { get; set; }

        public DateTime AccessTokenExpiresAt { get; set; }

        public DateTime RefreshTokenExpiresAt { get; set; }

        public bool IsAccessTokenValid { get; set; }
    }
}
