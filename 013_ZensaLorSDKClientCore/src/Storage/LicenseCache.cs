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
    /// Cache licencji — pokwitowania dla stanowisk
    /// (<c>dbo.pridefen_licencje_stanowisk</c>, <see cref="Stanowisko"/>). Gdy tej tabeli
    /// nie ma, uzywana jest stara tabela <c>dbo.pridefen_cached_licenses</c>. Odczyt:
    /// najpierw pokwitowanie tego stanowiska, a gdy go brak — wiersz starej tabeli
    /// zapisany dla tego stanowiska, adoptowany od razu do pokwitowania.
    /// </summary>
    public class LicenseCache
    {
        /// <summary>Wersja formatu tresci pokwitowania — do przyszlych zmian formatu.</summary>
        private const int WersjaFormatu = 1;

        private readonly LocalDbProvider _db;
        private readonly string _programName;
        private readonly Stanowisko _stanowisko;
        private bool _nowaTabelaJest;
        private string? _nazwaBazy;

        /// <summary>Tresc pokwitowania (wnetrze blobu szyfrowanego kluczem stanowiska).</summary>
        private sealed class TrescPokwitowania
        {
            public int Wersja { get; set; }
            /// <summary>Nazwa bazy, do ktorej zapisano pokwitowanie.</summary>
            public string? Baza { get; set; }
            public LicenseInfo? Licencja { get; set; }
        }

        /// <summary>
        /// Publiczny konstruktor produkcyjny: stanowisko biezacej instancji
        /// (zob. <see cref="Stanowisko.Biezace"/>).
        /// </summary>
        public LicenseCache(LocalDbProvider db, string programName)
            : this(db, programName, Stanowisko.Biezace())
        {
        }

        /// <summary>
        /// Konstruktor z jawnym stanowiskiem — pozwala symulowac kilka instalacji
        /// na tej samej bazie (rozne <see cref="Stanowisko.Odcisk"/>).
        /// </summary>
        internal LicenseCache(LocalDbProvider db, string programName, Stanowisko stanowisko)
        {
            _db = db ?? throw new ArgumentNullException(nameof(db));
            _programName = programName ?? throw new ArgumentNullException(nameof(programName));
            _stanowisko = stanowisko ?? throw new ArgumentNullException(nameof(stanowisko));
        }

        private static byte[] ComputeHmac(byte[] data, string licenseKey)
        {
            // The HMAC key is the UTF-8 license key followed by a fixed suffix. Changing the
            // suffix invalidates every stored checksum in both tables, and reads then return null
            // or skip the row.
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(
                licenseKey + "CACHE_INTEGRITY_SALT_PLACEHOLDER"));
            return hmac.ComputeHash(data);
        }

        private static bool VerifyHmac(byte[] data, byte[] storedChecksum, string licenseKey)
            => Security.PorownanieSumKontrolnych.Rowne(ComputeHmac(data, licenseKey), storedChecksum);

        /// <summary>
        /// Czy baza ma tabele pokwitowan. Wynik pozytywny jest zapamietywany; brak
        /// tabeli jest sprawdzany ponownie przy kazdej operacji, bo schemat moze
        /// pojawic sie po starcie klienta.
        /// </summary>
        private async Task<bool> NowaTabelaAsync()
        {
            if (_nowaTabelaJest)
            {
                return true;
            }

            int? obiekt = await _db.ExecuteScalarAsync<int?>(
                "SELECT OBJECT_ID(N'pridefen_licencje_stanowisk', N'U')").ConfigureAwait(false);
            // Only a positive result sticks. When OBJECT_ID returns NULL the flag stays false, and
            // the next call queries again.
            _nowaTabelaJest = obiekt.HasValue;
            return _nowaTabelaJest;
        }

        /// <summary>
        /// Nazwa bazy biezacego polaczenia. Zapisywana w pokwitowaniu
        /// i porownywana przy odczycie.
        /// </summary>
        private async Task<string> NazwaBazyAsync()
        {
            if (_nazwaBazy != null)
            {
                return _nazwaBazy;
            }

            string? n = await _db.ExecuteScalarAsync<string>("SELECT DB_NAME()")
                .ConfigureAwait(false);
            // A NULL DB_NAME() is cached as the empty string, so the lookup runs once per
            // instance. The read side also maps NULL to empty before comparing.
            _nazwaBazy = n ?? string.Empty;
            return _nazwaBazy;
        }

        /// <summary>
        /// Szyfrowanie DPAPI (zakres maszyny) nakladane na blob AES — kopia bazy
        /// przeniesiona na inny komputer nie da sie odszyfrowac.
        /// Gdy DPAPI nie zadziala (np. brak tej warstwy na platformie), zwraca
        /// blob bez nakladki.
        /// </summary>
        private static byte[] NalozDpapi(byte[] encrypted)
        {
            try
            {
                // This is machine scope, so any account on this computer can remove the layer, but
                // another computer cannot. On failure the plain AES blob is stored instead.
                return ProtectedData.Protect(encrypted, null, DataProtectionScope.LocalMachine);
            }
            catch
            {
                return encrypted;
            }
        }

        /// <summary>
        /// Zdejmowanie nakladki DPAPI z odczytanego blobu. Gdy DPAPI go nie
        /// rozpakuje (np. blob zapisany bez nakladki), zwraca blob bez zmian.
        /// </summary>
        private static byte[] ZdejmijDpapi(byte[] encrypted)
        {
            try
            {
                // Blobs stored without the layer, or protected on another computer, come back
                // unchanged. They then fail or pass in AES decryption on their own.
                return ProtectedData.Unprotect(encrypted, null, DataProtectionScope.LocalMachine);
            }
            catch (Exception)
            {
                return encrypted;
            }
        }

        // ------------------------------------------------------------- 3.x: zapis

        /// <summary>
        /// Zapis licencji do bazy. Gdy jest tabela pokwitowan — pokwitowanie dla
        /// tego stanowiska (MERGE z HOLDLOCK: bezpieczny przy wspolbieznych zapisach).
        /// W przeciwnym razie zapis do starej tabeli.
        /// </summary>
        public async Task SaveLicenseAsync(LicenseInfo license)
        {
            if (license == null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            try
            {
                if (await NowaTabelaAsync().ConfigureAwait(false))
                {
                    await ZapiszPokwitowanieAsync(license).ConfigureAwait(false);
                    return;
                }

                await ZapiszStaryAsync(license).ConfigureAwait(false);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private async Task ZapiszPokwitowanieAsync(LicenseInfo license)
        {
            // The database name is sealed inside the encrypted content. A receipt row copied into
            // another database is then rejected on read.
            var tresc = new TrescPokwitowania
            {
                Wersja = WersjaFormatu,
                Baza = await NazwaBazyAsync().ConfigureAwait(false),
                Licencja = license,
            };
            byte[] encrypted = NalozDpapi(EncryptionProvider.EncryptKluczemStanowiska(
                JsonConvert.SerializeObject(tresc), out byte[] iv));
            // The HMAC covers the stored bytes after the DPAPI layer. The read side verifies these
            // same bytes before removing DPAPI, so computing it over the inner blob would fail on
            // every row.
            byte[] checksum = ComputeHmac(encrypted, license.LicenseKey);

            // The MERGE is keyed by program and fingerprint. HOLDLOCK keeps two concurrent first
            // saves from both taking the NOT MATCHED branch and inserting twice.
            await _db.ExecuteNonQueryAsync(
                @"
MERGE INTO pridefen_licencje_stanowisk WITH (HOLDLOCK) AS target
USING (SELECT @programName AS program_name, @odcisk AS odcisk) AS source
ON target.program_name = source.program_name AND target.odcisk = source.odcisk
WHEN MATCHED THEN
    UPDATE SET
        license_key = @licenseKey,
        encrypted_data = @encryptedData,
        encryption_iv = @iv,
        hmac_checksum = @checksum,
        last_sync_at = @lastSyncAt,
        expires_at = @expiresAt,
        wersja_formatu = @wersja,
        updated_at = SYSUTCDATETIME()
WHEN NOT MATCHED THEN
    INSERT (program_name, odcisk, license_key, encrypted_data, encryption_iv, hmac_checksum,
            last_sync_at, expires_at, wersja_formatu)
    VALUES (@programName, @odcisk, @licenseKey, @encryptedData, @iv, @checksum,
            @lastSyncAt, @expiresAt, @wersja);",
                new SqlParameter("@programName", _programName),
                new SqlParameter("@odcisk", _stanowisko.Odcisk),
                new SqlParameter("@licenseKey", license.LicenseKey),
                new SqlParameter("@encryptedData", encrypted),
                new SqlParameter("@iv", iv),
                new SqlParameter("@checksum", checksum),
                new SqlParameter("@lastSyncAt", SqlDbType.DateTime2) { Value = license.LastSyncAt },
                new SqlParameter("@expiresAt", (object?)license.ExpirationDate ?? DBNull.Value),
                new SqlParameter("@wersja", WersjaFormatu));
        }

        /// <summary>
        /// The old table is keyed by program only, one row per program. A save overwrites the row
        /// another station wrote and stamps this fingerprint on it.
        /// </summary>
        private async Task ZapiszStaryAsync(LicenseInfo license)
        {
            string dataJson = JsonConvert.SerializeObject(license);
            // The old format encrypts the bare LicenseInfo with the general key, with no version
            // or database wrapper.
            byte[] encrypted = NalozDpapi(EncryptionProvider.Encrypt(dataJson, out byte[] iv));
            byte[] checksum = ComputeHmac(encrypted, license.LicenseKey);

            await _db.ExecuteNonQueryAsync(
                @"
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
                new SqlParameter("@encryptedData", encrypted),
                new SqlParameter("@iv", iv),
                new SqlParameter("@checksum", checksum),
                new SqlParameter("@lastSyncAt", SqlDbType.DateTime2) { Value = license.LastSyncAt },
                new SqlParameter("@expiresAt", (object?)license.ExpirationDate ?? DBNull.Value),
                new SqlParameter("@machineFingerprint", _stanowisko.Odcisk));
        }

        // ------------------------------------------------------------ 3.x: odczyt

        /// <summary>
        /// Odczyt ostatniego stanu licencji: pokwitowanie tego stanowiska, a gdy go
        /// brak — wiersz starej tabeli adoptowany do pokwitowania. Zmodyfikowany
        /// wiersz (niezgodny hmac) jest traktowany jak brak danych.
        /// </summary>
        public async Task<LicenseInfo?> GetLicenseAsync()
        {
            if (!await NowaTabelaAsync().ConfigureAwait(false))
            {
                return await OdczytajStaryAsync(tylkoTenOdcisk: false).ConfigureAwait(false);
            }

            WierszCache? wiersz = await _db.ReadFirstRowAsync<WierszCache>(
                @"
SELECT license_key, encrypted_data, encryption_iv, hmac_checksum, last_sync_at, DB_NAME() AS baza
FROM pridefen_licencje_stanowisk
WHERE program_name = @programName AND odcisk = @odcisk",
                r => new WierszCache
                {
                    LicenseKey = r.GetString(r.GetOrdinal("license_key")),
                    Encrypted = (byte[])r["encrypted_data"],
                    Iv = (byte[])r["encryption_iv"],
                    Checksum = (byte[])r["hmac_checksum"],
                    LastSyncAt = r.GetDateTime(r.GetOrdinal("last_sync_at")),
                    Fingerprint = _stanowisko.Odcisk,
                    Baza = r["baza"] as string,
                },
                new SqlParameter("@programName", _programName),
                new SqlParameter("@odcisk", _stanowisko.Odcisk)).ConfigureAwait(false);

            if (wiersz == null)
            {
                // With no receipt for this station, the old-table row with this exact fingerprint
                // is read and immediately saved as a receipt.
                return await AdoptujStaryAsync().ConfigureAwait(false);
            }

            try
            {
                // Here a missing checksum counts as tampering. In the old table a missing checksum
                // only skips verification.
                if (wiersz.Checksum == null
                    || !VerifyHmac(wiersz.Encrypted, wiersz.Checksum, wiersz.LicenseKey))
                {
                    return null; // zmodyfikowany wiersz — traktuj jak brak danych
                }

                var tresc = JsonConvert.DeserializeObject<TrescPokwitowania>(
                    EncryptionProvider.DecryptKluczemStanowiska(ZdejmijDpapi(wiersz.Encrypted), wiersz.Iv));
                if (tresc?.Licencja == null)
                {
                    return null;
                }

                // Pokwitowanie zapisane dla innej bazy nie jest czytane w tej bazie.
                if (!StringComparer.OrdinalIgnoreCase.Equals(tresc.Baza ?? string.Empty,
                        wiersz.Baza ?? string.Empty))
                {
                    return null;
                }

                LicenseInfo info = tresc.Licencja;
                // Plafon: wczesniejsza z dat synchronizacji (w tresci i w kolumnie).
                info.LastSyncAt = Wczesniejsza(info.LastSyncAt, wiersz.LastSyncAt);
                return info;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Wczesniejsza z dwoch dat — plafon czasu synchronizacji.</summary>
        private static DateTime Wczesniejsza(DateTime a, DateTime b) => a <= b ? a : b;

        private async Task<LicenseInfo?> OdczytajStaryAsync(bool tylkoTenOdcisk)
        {
            // The fingerprint filter applies only during adoption. The legacy read takes any row
            // of the program and checks the fingerprint after reading.
            string warunek = tylkoTenOdcisk
                ? " AND machine_fingerprint = @odcisk"
                : string.Empty;

            WierszCache? wiersz = await _db.ReadFirstRowAsync<WierszCache>(
                @"
SELECT TOP 1 license_key, encrypted_data, encryption_iv, hmac_checksum, last_sync_at, expires_at, machine_fingerprint
FROM pridefen_cached_licenses
WHERE program_name = @programName" + warunek + " ORDER BY id",
                r => new WierszCache
                {
                    LicenseKey = r.GetString(r.GetOrdinal("license_key")),
                    Encrypted = (byte[])r["encrypted_data"],
                    Iv = (byte[])r["encryption_iv"],
                    Checksum = r["hmac_checksum"] != DBNull.Value ? (byte[])r["hmac_checksum"] : null,
                    LastSyncAt = r.GetDateTime(r.GetOrdinal("last_sync_at")),
                    Fingerprint = r["machine_fingerprint"] != DBNull.Value
                        ? r.GetString(r.GetOrdinal("machine_fingerprint")) : null,
                },
                new SqlParameter("@programName", _programName),
                new SqlParameter("@odcisk", _stanowisko.Odcisk)).ConfigureAwait(false);

            if (wiersz == null)
            {
                return null;
            }

            (string licKey, byte[] encrypted, byte[]? checksum, string? fp) =
                (wiersz.LicenseKey, wiersz.Encrypted, wiersz.Checksum, wiersz.Fingerprint);

            // Wiersz innego stanowiska pomijamy; wiersz bez odcisku (fp = NULL) przyjmujemy.
            if (!string.IsNullOrEmpty(fp) && !_stanowisko.Odcisk.Equals(fp, StringComparison.Ordinal))
            {
                return null;
            }

            // Old rows without a checksum are accepted unverified.
            if (checksum != null && !VerifyHmac(encrypted, checksum, licKey))
            {
                return null; // zmodyfikowany wiersz — traktuj jak brak danych, nie podawaj uszkodzonej licencji
            }

            // Decryption and JSON errors propagate from here. AdoptujStaryAsync catches them, and
            // the legacy path of GetLicenseAsync does not.
            LicenseInfo? info = JsonConvert.DeserializeObject<LicenseInfo>(
                EncryptionProvider.Decrypt(ZdejmijDpapi(encrypted), wiersz.Iv));
            if (info != null)
            {
                info.LastSyncAt = Wczesniejsza(info.LastSyncAt, wiersz.LastSyncAt); // plafon (zaszyfrowane w srodku)
            }
            return info;
        }

        /// <summary>
        /// Adopcja wiersza starej tabeli zapisanego dla tego stanowiska: odczytana
        /// licencja jest od razu zapisywana jako pokwitowanie.
        /// </summary>
        private async Task<LicenseInfo?> AdoptujStaryAsync()
        {
            LicenseInfo? license;
            try
            {
                license = await OdczytajStaryAsync(tylkoTenOdcisk: true).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not SqlException)
            {
                return null; // zly szyfr/JSON — po staremu "brak danych"
            }

            if (license == null)
            {
                return null;
            }

            // Bledy zapisu pokwitowania (w tym bledy bazy) nie sa pochlaniane.
            await ZapiszPokwitowanieAsync(license).ConfigureAwait(false);

            return license;
        }

        public async Task<int> GetDaysSinceLastSyncAsync()
        {
            if (!await NowaTabelaAsync().ConfigureAwait(false))
            {
                // Without an ORDER BY, several rows for the program give the value of whichever
                // row comes first.
                int? sync = await _db.ExecuteScalarAsync<int?>(
                    @"
-- GETUTCDATE(), nie GETDATE(): last_sync_at jest zapisywane w UTC.
SELECT DATEDIFF(DAY, last_sync_at, GETUTCDATE())
FROM pridefen_cached_licenses
WHERE program_name = @programName",
                    new SqlParameter("@programName", _programName)).ConfigureAwait(false);
                // Both a missing row and a NULL date map to int.MaxValue, so any day limit check
                // fails.
                return sync ?? int.MaxValue;
            }

            // Going through GetLicenseAsync uses the capped date and treats a tampered receipt as
            // never synced. It may also adopt an old row, which writes to the database.
            LicenseInfo? info = await GetLicenseAsync().ConfigureAwait(false);
            if (info == null)
            {
                return int.MaxValue;
            }

            // DATEDIFF(DAY) counts midnight boundaries, not 24-hour spans: 23:50 to 00:10 the next
            // day counts as 1.
            int? days = await _db.ExecuteScalarAsync<int?>(
                "SELECT DATEDIFF(DAY, @od, GETUTCDATE())",
                new SqlParameter("@od", SqlDbType.DateTime2) { Value = info.LastSyncAt }).ConfigureAwait(false);
            return days ?? int.MaxValue;
        }

        public async Task<bool> ExistsAsync()
        {
            if (!await NowaTabelaAsync().ConfigureAwait(false))
            {
                // Stara tabela: liczy sie dowolny wiersz programu.
                int liczba = await _db.ExecuteScalarAsync<int>(
                    "SELECT COUNT(*) FROM pridefen_cached_licenses WHERE program_name = @programName",
                    new SqlParameter("@programName", _programName)).ConfigureAwait(false);
                return liczba > 0;
            }

            int liczbaNowa = await _db.ExecuteScalarAsync<int>(
                @"
SELECT COUNT(*) FROM pridefen_licencje_stanowisk
WHERE program_name = @programName AND odcisk = @odcisk",
                new SqlParameter("@programName", _programName),
                new SqlParameter("@odcisk", _stanowisko.Odcisk)).ConfigureAwait(false);
            if (liczbaNowa > 0)
            {
                return true;
            }

            // Brak pokwitowania tego stanowiska — licencja moze lezec w starej tabeli;
            // wtedy jest od razu adoptowana do pokwitowania.
            return await AdoptujStaryAsync().ConfigureAwait(false) != null;
        }

        public async Task ClearAsync()
        {
            if (await NowaTabelaAsync().ConfigureAwait(false))
            {
                await _db.ExecuteNonQueryAsync(
                    @"
DELETE FROM pridefen_licencje_stanowisk
WHERE program_name = @programName AND odcisk = @odcisk",
                    new SqlParameter("@programName", _programName),
                    new SqlParameter("@odcisk", _stanowisko.Odcisk)).ConfigureAwait(false);
            }

            // This runs even when the receipt table exists. Otherwise a leftover old row would be
            // adopted again on the next read. Old rows with a NULL fingerprint are not deleted.
            await _db.ExecuteNonQueryAsync(
                @"
DELETE FROM pridefen_cached_licenses
WHERE program_name = @programName AND machine_fingerprint = @odcisk",
                new SqlParameter("@programName", _programName),
                new SqlParameter("@odcisk", _stanowisko.Odcisk)).ConfigureAwait(false);
        }

        public async Task UpdateLastSyncAsync()
        {
            if (await NowaTabelaAsync().ConfigureAwait(false))
            {
                // Only the column moves here. The encrypted content keeps its own sync time, and
                // reads take the earlier of the two.
                await _db.ExecuteNonQueryAsync(
                    @"
UPDATE pridefen_licencje_stanowisk
SET last_sync_at = GETUTCDATE(),
    updated_at = SYSUTCDATETIME()
WHERE program_name = @programName AND odcisk = @odcisk",
                    new SqlParameter("@programName", _programName),
                    new SqlParameter("@odcisk", _stanowisko.Odcisk)).ConfigureAwait(false);
                return;
            }

            // The legacy update touches every row of the program, whatever its fingerprint.
            await _db.ExecuteNonQueryAsync(
                @"
UPDATE pridefen_cached_licenses
SET last_sync_at = GETUTCDATE(),
    updated_at = GETUTCDATE()
WHERE program_name = @programName",
                new SqlParameter("@programName", _programName)).ConfigureAwait(false);
        }

        /// <summary>
        /// Wiersz cache odczytany jednym zapytaniem.
        /// </summary>
        private sealed class WierszCache
        {
            public string LicenseKey { get; set; } = string.Empty;
            public byte[] Encrypted { get; set; } = Array.Empty<byte>();
            public byte[] Iv { get; set; } = Array.Empty<byte>();
            public byte[]? Checksum { get; set; }
            public DateTime LastSyncAt { get; set; }
            public string? Fingerprint { get; set; }
            /// <summary>Baza wiersza pokwitowania; null dla wierszy starej tabeli.</summary>
            public string? Baza { get; set; }
        }
    }
}
