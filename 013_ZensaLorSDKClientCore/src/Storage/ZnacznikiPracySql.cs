/*
 * Persists one encrypted work-place marker per program name and fingerprint in
 * pridefen_znaczniki_pracy through LocalDbProvider. ZapiszAsync serializes the marker to JSON,
 * encrypts it with EncryptionProvider, wraps the result with machine-scope DPAPI when available,
 * computes an HMAC over the stored bytes and upserts the row with MERGE. OdczytajAsync reverses
 * that chain, checking format version and HMAC before any decryption, and turns every failure
 * except cancellation into a null result. The program name and fingerprint fixed in the
 * constructor select the row, seed the DPAPI entropy and form part of the HMAC key, so the same
 * pair must be used to read what was written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Security;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;

namespace ZensaLor.SDK.Client.Core.Storage
{
    /// <summary>
    /// Wariant znacznika miejsca pracy trzymany w bazie lokalnej.
    ///
    /// Wiersz identyfikuje nazwa programu oraz odcisk miejsca pracy podany przez program.
    /// Bez odcisku wiersz jest jeden na program.
    ///
    /// Ochrona: tresc szyfrowana AES, nastepnie DPAPI (zakres komputera) z entropia z nazwy
    /// programu i odcisku, a do tego HMAC-SHA256 powiazany z numerem klienta i kluczem
    /// licencji.
    /// </summary>
    public sealed class ZnacznikiPracySql : IZnacznikiPracy
    {
        /// <summary>
        /// Stored in wersja_formatu: 1 means the AES bytes are kept as they are, 2 means they are
        /// wrapped by DPAPI; the schema default for that column is also 1.
        /// </summary>
        private const int WersjaFormatuBezDpapi = 1;
        private const int WersjaFormatuDpapi = 2;

        private readonly LocalDbProvider _db;
        private readonly string _nazwaProgramu;
        private readonly string _odcisk;

        /// <summary>
        /// Throws on a null provider or a blank program name; the fingerprint has no such
        /// precondition.
        /// </summary>
        public ZnacznikiPracySql(LocalDbProvider db, string nazwaProgramu, string odcisk)
        {
            _db = db ?? throw new ArgumentNullException(nameof(db));
            if (string.IsNullOrWhiteSpace(nazwaProgramu))
            {
                throw new ArgumentException("Nazwa programu jest wymagana.", nameof(nazwaProgramu));
            }

            _nazwaProgramu = nazwaProgramu;

            // Pusty odcisk sklada sie do wspolnego miejsca pracy - miejsce pracy znow jest
            // jedno, bez rozroznienia postepowan.
            _odcisk = string.IsNullOrWhiteSpace(odcisk) ? "bez-odcisku" : odcisk;
        }

        public async Task<ZnacznikPracy?> OdczytajAsync(CancellationToken anulowanie = default)
        {
            try
            {
                // The WHERE clause matches the table's unique pair, so at most one row comes back.
                // Nullable columns are checked for DBNull; the others are cast directly, and a
                // failing cast lands in the general catch as a null result.
                var wiersz = await _db.ReadFirstRowAsync(
                    @"
SELECT customer_id, license_key, dane_szyfr, iv, hmac, wersja_formatu, zapisano_utc
FROM pridefen_znaczniki_pracy
WHERE program_name = @program AND odcisk = @odcisk",
                    r => new
                    {
                        IdKlienta = r["customer_id"] == DBNull.Value
                            ? (int?)null
                            : Convert.ToInt32(r["customer_id"]),
                        Klucz = r["license_key"] == DBNull.Value ? null : (string)r["license_key"],
                        Szyfr = (byte[])r["dane_szyfr"],
                        Iv = (byte[])r["iv"],
                        Hmac = (string)r["hmac"],
                        Wersja = Convert.ToInt32(r["wersja_formatu"]),
                        ZapisanoUtc = Convert.ToDateTime(r["zapisano_utc"]),
                    },
                    new SqlParameter("@program", _nazwaProgramu),
                    new SqlParameter("@odcisk", _odcisk))
                    .ConfigureAwait(false);

                if (wiersz is null)
                {
                    return null;
                }

                // Wersje znane i obslugiwane; cokolwiek innego to wiersz zapisany przez
                // nowsza wersje SDK i odczytany niepoprawnie dalby bezsensowny stan.
                if (wiersz.Wersja != WersjaFormatuDpapi && wiersz.Wersja != WersjaFormatuBezDpapi)
                {
                    return null;
                }

                // Szyfrogram zmodyfikowany albo zapisany pod innym kontem - wtedy brak stanu.
                if (!SprawdzHmac(wiersz.Szyfr, wiersz.Hmac, wiersz.IdKlienta, wiersz.Klucz))
                {
                    return null;
                }

                // Reverse of the write order: DPAPI is removed first according to the stored
                // version, then AES uses the IV from the row. A version 2 row on another computer
                // makes Unprotect throw, which ends in the catch below.
                var jawny = EncryptionProvider.Decrypt(Odbezpiecz(wiersz.Szyfr, wiersz.Wersja), wiersz.Iv);
                var tresc = JsonConvert.DeserializeObject<TrescZnacznika>(jawny);
                // JSON text of null deserializes to null, treated as an absent marker.
                if (tresc is null)
                {
                    return null;
                }

                // SpecifyKind marks the server timestamp as UTC, since it was written by
                // SYSUTCDATETIME but the value read back carries no kind.
                return new ZnacznikPracy(
                    tresc.Otwarte,
                    tresc.OstatnieBicie,
                    tresc.Zamkniete,
                    DateTime.SpecifyKind(wiersz.ZapisanoUtc, DateTimeKind.Utc),
                    wiersz.IdKlienta,
                    wiersz.Klucz,
                    tresc.ZalegleZgloszenie,
                    tresc.BlokadaOd,
                    tresc.BlokadaOpis,
                    tresc.PokazanePowiadomienia,
                    tresc.ZegarStanowiskaPrzyZapisie);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                // Szyfrogram nie do odczytania, wiersz w zlym formacie, baza chwilowo
                // niedostepna. Brak odczytu to brak stanu.
                return null;
            }
        }

        public async Task ZapiszAsync(ZnacznikPracy znacznik, CancellationToken anulowanie = default)
        {
            if (znacznik is null)
            {
                throw new ArgumentNullException(nameof(znacznik));
            }

            var tresc = new TrescZnacznika
            {
                Otwarte = znacznik.Otwarte,
                OstatnieBicie = znacznik.OstatnieBicie,
                Zamkniete = znacznik.Zamkniete,
                Odcisk = _odcisk,
                ZalegleZgloszenie = znacznik.ZalegleZgloszenie,
                BlokadaOd = znacznik.BlokadaOd,
                BlokadaOpis = znacznik.BlokadaOpis,
                ZegarStanowiskaPrzyZapisie = znacznik.ZegarStanowiskaPrzyZapisie,

                // Puste znaczy null, zeby odczyt nie musial odroznic pustego od braku.
                PokazanePowiadomienia = znacznik.PokazanePowiadomienia.Count == 0
                    ? null
                    : new Dictionary<string, DateTime>((IDictionary<string, DateTime>)znacznik.PokazanePowiadomienia),
            };

            var jawny = JsonConvert.SerializeObject(tresc,
                Newtonsoft.Json.Formatting.None);

            var szyfrAes = EncryptionProvider.Encrypt(jawny, out var iv);

            var dane = Zabezpiecz(szyfrAes, out var wersja);

            // The MAC covers the final stored bytes after DPAPI, which is why reading can verify
            // it without unprotecting anything.
            var hmac = LiczHmac(dane, znacznik.IdKlienta, znacznik.KluczLicencji);

            // MERGE updates or inserts on (program_name, odcisk), matching the unique constraint;
            // on both paths the timestamp comes from the server clock and is what reading returns
            // as ZapisanoNaSerwerze. Null customer and license become DBNull, and the same nulls
            // read back rebuild the same HMAC key.
            await _db.ExecuteNonQueryAsync(
                @"
MERGE pridefen_znaczniki_pracy AS cel
USING (SELECT @program AS program_name, @odcisk AS odcisk) AS zrodlo
    ON cel.program_name = zrodlo.program_name AND cel.odcisk = zrodlo.odcisk
WHEN MATCHED THEN
    UPDATE SET customer_id = @customer, license_key = @klucz, dane_szyfr = @szyfr,
               iv = @iv, hmac = @hmac, wersja_formatu = @wersja,
               zapisano_utc = SYSUTCDATETIME()
WHEN NOT MATCHED THEN
    INSERT (program_name, odcisk, customer_id, license_key, dane_szyfr, iv, hmac,
            wersja_formatu, zapisano_utc)
    VALUES (@program, @odcisk, @customer, @klucz, @szyfr, @iv, @hmac,
            @wersja, SYSUTCDATETIME());",
                new SqlParameter("@program", _nazwaProgramu),
                new SqlParameter("@odcisk", _odcisk),
                new SqlParameter("@customer", (object?)znacznik.IdKlienta ?? DBNull.Value),
                new SqlParameter("@klucz", (object?)znacznik.KluczLicencji ?? DBNull.Value),
                new SqlParameter("@szyfr", SqlDbType.VarBinary) { Value = dane },
                new SqlParameter("@iv", SqlDbType.VarBinary) { Value = iv },
                new SqlParameter("@hmac", hmac),
                new SqlParameter("@wersja", wersja))
                .ConfigureAwait(false);
        }

        public async Task WyczyscAsync(CancellationToken anulowanie = default)
        {
            // Removes only this program and fingerprint row; with no such row it affects nothing.
            // Errors are not caught here, unlike in OdczytajAsync.
            await _db.ExecuteNonQueryAsync(
                @"
DELETE FROM pridefen_znaczniki_pracy
WHERE program_name = @program AND odcisk = @odcisk",
                new SqlParameter("@program", _nazwaProgramu),
                new SqlParameter("@odcisk", _odcisk))
                .ConfigureAwait(false);
        }

        // Entropia z nazwy programu i odcisku - nie kryptotajemnica (te obie nazwy sa
        // widoczne), a powiazanie szyfrogramu z miejscem pracy.
        private byte[] Entropia()
        {
            // Input is the UTF-8 of the fixed prefix, program name and fingerprint joined by bars;
            // the SHA-256 digest is always 32 bytes, and Odbezpiecz must compute the same bytes or
            // Unprotect fails.
            using var sha = SHA256.Create();
            return sha.ComputeHash(Encoding.UTF8.GetBytes(
                "pridefen-znacznik-pracy|" + _nazwaProgramu + "|" + _odcisk));
        }

        private byte[] Zabezpiecz(byte[] szyfrAes, out int wersja)
        {
            try
            {
                // LocalMachine scope lets any account on this computer unprotect the data, but no
                // other computer.
                var z = ProtectedData.Protect(szyfrAes, Entropia(), DataProtectionScope.LocalMachine);
                wersja = WersjaFormatuDpapi;
                return z;
            }
            catch (Exception)
            {
                // DPAPI nieosiegalne - bez odmawiania zapisu. Szyfrogram po prostu zostaje
                // jak w wariancie bez DPAPI, slad dalej jest prawdziwie szyfrowany.
                wersja = WersjaFormatuBezDpapi;
                return szyfrAes;
            }
        }

        private byte[] Odbezpiecz(byte[] zapisane, int wersja)
        {
            // Version 1 bytes pass unchanged to AES decryption.
            return wersja == WersjaFormatuDpapi
                ? ProtectedData.Unprotect(zapisane, Entropia(), DataProtectionScope.LocalMachine)
                : zapisane;
        }

        // Numer klienta i klucz licencji zaszyte w mac: cudzy wiersz z tej bazy nie bedzie
        // sie weryfikowal.
        private string Sekret(int? idKlienta, string? kluczLicencji) =>
            _nazwaProgramu + '|' + _odcisk + '|' + (idKlienta?.ToString() ?? "bez-konta") +
            '|' + (kluczLicencji ?? "bez-licencji");

        /// <summary>
        /// The key is the UTF-8 of Sekret; for program P with the blank-fingerprint fallback, no
        /// customer and no license it is "P|bez-odcisku|bez-konta|bez-licencji". The 32-byte MAC
        /// becomes 44 Base64 characters, which fits the hmac column.
        /// </summary>
        private string LiczHmac(byte[] dane, int? idKlienta, string? kluczLicencji)
        {
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Sekret(idKlienta, kluczLicencji)));
            return Convert.ToBase64String(hmac.ComputeHash(dane));
        }

        // Porownanie w czasie stalym.
        private bool SprawdzHmac(byte[] dane, string zapisany, int? idKlienta, string? kluczLicencji)
        {
            // Both MACs are compared as UTF-8 bytes of their Base64 text; a null stored value
            // becomes empty and fails the length check.
            var liczone = LiczHmac(dane, idKlienta, kluczLicencji);
            var zaplanowane = Encoding.UTF8.GetBytes(liczone);
            var obecnie = Encoding.UTF8.GetBytes(zapisany ?? string.Empty);

            if (zaplanowane.Length != obecnie.Length)
            {
                return false;
            }

            var roznica = 0;
            // Every byte pair is XORed and ORed into roznica with no early exit, so the loop takes
            // the same time wherever a mismatch lies; only a length difference returns early.
            for (var i = 0; i < zaplanowane.Length; i++)
            {
                roznica |= zaplanowane[i] ^ obecnie[i];
            }

            return roznica == 0;
        }

        // Tresc zapisywana w szyfrogramie.
        private sealed class TrescZnacznika
        {
            /// <summary>
            /// Property names become the JSON keys inside the ciphertext, so renaming one makes
            /// existing rows deserialize with that field at its default.
            /// </summary>
            public DateTime Otwarte { get; set; }

            public DateTime OstatnieBicie { get; set; }

            public DateTime? Zamkniete { get; set; }

            public string Odcisk { get; set; } = string.Empty;

            public string? ZalegleZgloszenie { get; set; }

            public DateTime? BlokadaOd { get; set; }

            public string? BlokadaOpis { get; set; }

            /// <summary>
            /// Null when no notifications were shown; the ZnacznikPracy constructor then
            /// substitutes its shared empty dictionary.
            /// </summary>
            public Dictionary<string, DateTime>? PokazanePowiadomienia { get; set; }

            public DateTime? ZegarStanowiskaPrzyZapisie { get; set; }
        }
    }
}
