/*
 * Stores usage records in a SQL Server table until they can be sent. DopiszAsync inserts a row,
 * NiewyslaneAsync claims and returns up to 200 unsent rows, OznaczRozliczoneAsync settles one row
 * by id, and SumaNiewyslanychAsync totals the unsent quantity for one feature code. Each public
 * method gets its own connection from OtworzAsync, which also runs the schema setup once per
 * instance, and disposes that connection when the method ends. A row goes from unsent, to claimed
 * by one station for WaznoscZajecia, to settled. A claimed row that is never settled can be
 * claimed again once its claim expires.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace ZensaLor.SDK.Client.Core.Storage
{
    /// <summary>
    /// Bufor zużycia na SQL Server.
    ///
    /// Zajęcie paczki jest atomowe (CTE + UPDATE...OUTPUT w jednej instrukcji): wiele aplikacji na tej
    /// samej bazie nie wyśle tych samych wierszy podwójnie. Zajęcie wygasa po
    /// <see cref="WaznoscZajecia"/>; potem paczkę może zająć ponownie kto inny.
    ///
    /// Schemat jest zapewniany przy pierwszym połączeniu.
    /// </summary>
    public sealed class BuforZuzyciaSql : IBuforZuzycia
    {
        private const string Tabela = "pridefen_offline_usage_buffer";
        /// <summary>
        /// Upper limit on the rows claimed by one NiewyslaneAsync call. Skroc200 also uses it as
        /// its cut length.
        /// </summary>
        private const int MaksymalnaPaczka = 200;

        /// <summary>
        /// Called once per public operation. The operation disposes every connection it returns, so
        /// the factory must hand out a new connection on each call.
        /// </summary>
        private readonly Func<SqlConnection> _fabrykaPolaczen;
        private readonly SemaphoreSlim _brama = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set only after EnsureSchemaAsync succeeds, so if setup fails it is tried again on the
        /// next open.
        /// </summary>
        private bool _schematGotowy;

        /// <summary>
        /// Tożsamość stanowiska (<c>KOMPUTER\uzytkownik</c>), którą oznaczane są zajęte paczki.
        /// </summary>
        public string OdciskStanowiska { get; set; } = Skroc200(Environment.MachineName + "\\" + Environment.UserName);

        public BuforZuzyciaSql(string polaczenie)
        {
            // A blank string is rejected here at construction, not at the first database call.
            if (string.IsNullOrWhiteSpace(polaczenie))
            {
                throw new ArgumentException(
                    "Bufor zużycia wymaga połączenia z prawem zapisu - bez niego nie ma gdzie odłożyć "
                    + "operacji wykonanych bez łączności z serwerem licencji.", nameof(polaczenie));
            }
            string ciag = polaczenie;
            // The lambda captures the string, and each call builds a new SqlConnection from it.
            _fabrykaPolaczen = () => new SqlConnection(ciag);
        }

        public BuforZuzyciaSql(Func<SqlConnection> fabrykaPolaczen)
        {
            _fabrykaPolaczen = fabrykaPolaczen ?? throw new ArgumentNullException(nameof(fabrykaPolaczen));
        }

        public async Task DopiszAsync(PozycjaBuforaZuzycia pozycja, CancellationToken cancellationToken = default)
        {
            if (pozycja == null)
            {
                throw new ArgumentNullException(nameof(pozycja));
            }
            // An entry with an empty feature code or a quantity of 0 or less is dropped without
            // opening a connection, and pozycja.Id stays unchanged.
            if (string.IsNullOrWhiteSpace(pozycja.KodFunkcji) || pozycja.Ilosc <= 0)
            {
                return;
            }
            using var polaczenie = await OtworzAsync(cancellationToken).ConfigureAwait(false);
            using var cmd = polaczenie.CreateCommand();
            cmd.CommandText =
                "INSERT INTO pridefen_offline_usage_buffer (license_key, feature_code, quantity, consumed_at, nip, "
                + " idempotency_key, format_version, customer_id, synced_to_api) "
                + "OUTPUT INSERTED.id VALUES (@klucz, @kod, @ilosc, @kiedy, @nip, @idem, @wersja, @klient, 0)";
            cmd.Parameters.AddWithValue("@klucz", pozycja.KluczLicencji ?? string.Empty);
            cmd.Parameters.AddWithValue("@kod", pozycja.KodFunkcji);
            cmd.Parameters.AddWithValue("@ilosc", pozycja.Ilosc);
            // A default DateTime is read as "not set" and replaced with the current UTC time.
            cmd.Parameters.AddWithValue("@kiedy", pozycja.ZapisanoUtc == default ? DateTime.UtcNow : pozycja.ZapisanoUtc);
            cmd.Parameters.AddWithValue("@nip", pozycja.Nip is null ? (object)DBNull.Value : pozycja.Nip);
            cmd.Parameters.AddWithValue("@idem", string.IsNullOrWhiteSpace(pozycja.KluczIdempotencji)
                ? (object)DBNull.Value : pozycja.KluczIdempotencji);
            // A version of 0 or less is stored as 1. A customer id of 0 or less is stored as NULL,
            // and NiewyslaneAsync reads that NULL back as 0.
            cmd.Parameters.AddWithValue("@wersja", pozycja.WersjaFormatu <= 0 ? 1 : pozycja.WersjaFormatu);
            cmd.Parameters.AddWithValue("@klient", pozycja.IdKlienta > 0 ? (object)pozycja.IdKlienta : DBNull.Value);
            // OUTPUT INSERTED.id returns the new identity as the single scalar. It is written back
            // to pozycja.Id so the caller can later pass it to OznaczRozliczoneAsync.
            object? id = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            if (id != null && id != DBNull.Value)
            {
                pozycja.Id = Convert.ToInt64(id);
            }
        }

        public async Task<IReadOnlyList<PozycjaBuforaZuzycia>> NiewyslaneAsync(CancellationToken cancellationToken = default)
        {
            var niewyslane = new List<PozycjaBuforaZuzycia>();
            using var polaczenie = await OtworzAsync(cancellationToken).ConfigureAwait(false);
            using var cmd = polaczenie.CreateCommand();
            // Reading has a side effect: every returned row is stamped with this station and the
            // current time. Rows the caller does not settle stay hidden from other stations until
            // the claim expires.
            cmd.CommandText =
                "WITH doWyslania AS ("
                + "    SELECT TOP (@ile) * FROM pridefen_offline_usage_buffer "
                + "    WHERE synced_to_api = 0 "
                + "      AND (claimed_at IS NULL OR claimed_at < @wygaslo) "
                + "    ORDER BY id) "
                + "UPDATE doWyslania "
                + "   SET claimed_by = @odcisk, claimed_at = @teraz "
                + "OUTPUT INSERTED.id, INSERTED.feature_code, INSERTED.quantity, INSERTED.nip, "
                + "       INSERTED.idempotency_key, INSERTED.consumed_at, INSERTED.format_version, "
                + "       INSERTED.license_key, INSERTED.customer_id, INSERTED.claimed_by";
            DateTime teraz = DateTime.UtcNow;
            cmd.Parameters.AddWithValue("@ile", MaksymalnaPaczka);
            cmd.Parameters.AddWithValue("@odcisk", OdciskStanowiska);
            cmd.Parameters.AddWithValue("@teraz", teraz);
            // Example: if teraz is 12:00, @wygaslo is 11:45. A row claimed at 11:40 can be taken
            // again, while one claimed at 11:50 is skipped.
            cmd.Parameters.AddWithValue("@wygaslo", teraz - WaznoscZajecia);
            using var czytnik = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await czytnik.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                // Ordinals follow the OUTPUT column order. A NULL idempotency key becomes an empty
                // string, matching DopiszAsync, which stores a blank key as NULL.
                niewyslane.Add(new PozycjaBuforaZuzycia
                {
                    Id = czytnik.GetInt64(0),
                    KodFunkcji = czytnik.GetString(1),
                    Ilosc = czytnik.GetInt32(2),
                    Nip = czytnik.IsDBNull(3) ? null : czytnik.GetString(3),
                    KluczIdempotencji = czytnik.IsDBNull(4) ? string.Empty : czytnik.GetString(4),
                    ZapisanoUtc = czytnik.GetDateTime(5),
                    WersjaFormatu = czytnik.IsDBNull(6) ? 1 : czytnik.GetInt32(6),
                    KluczLicencji = czytnik.IsDBNull(7) ? null : czytnik.GetString(7),
                    IdKlienta = czytnik.IsDBNull(8) ? 0 : czytnik.GetInt32(8),
                    ZajetePrzez = czytnik.IsDBNull(9) ? null : czytnik.GetString(9),
                });
            }
            return niewyslane;
        }

        public async Task OznaczRozliczoneAsync(long id, bool przyjete, string? odpowiedz,
            CancellationToken cancellationToken = default)
        {
            using var polaczenie = await OtworzAsync(cancellationToken).ConfigureAwait(false);
            using var cmd = polaczenie.CreateCommand();
            // The synced_to_api = 0 condition makes a repeat call for the same id change nothing,
            // so the first outcome stays. The claim owner is not checked.
            cmd.CommandText =
                "UPDATE pridefen_offline_usage_buffer SET "
                + "  synced_to_api = 1, "
                + "  synced_at = @kiedy, "
                + "  accepted = @przyjete, "
                + "  response = @odpowiedz "
                + "WHERE id = @id AND synced_to_api = 0";
            cmd.Parameters.AddWithValue("@id", id);
            cmd.Parameters.AddWithValue("@kiedy", DateTime.UtcNow);
            cmd.Parameters.AddWithValue("@przyjete", przyjete);
            // A blank response is stored as NULL, and a longer one is cut to its first 400
            // characters.
            cmd.Parameters.AddWithValue("@odpowiedz", Skroc(odpowiedz));
            await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<int> SumaNiewyslanychAsync(string kodFunkcji, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(kodFunkcji))
            {
                return 0;
            }
            using var polaczenie = await OtworzAsync(cancellationToken).ConfigureAwait(false);
            using var cmd = polaczenie.CreateCommand();
            // Counts every unsent row, including rows another station currently holds. ISNULL
            // turns an empty set into 0.
            cmd.CommandText =
                "SELECT ISNULL(SUM(quantity), 0) FROM pridefen_offline_usage_buffer "
                + "WHERE synced_to_api = 0 AND feature_code = @kod";
            cmd.Parameters.AddWithValue("@kod", kodFunkcji);
            object? suma = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            return suma is null or DBNull ? 0 : Convert.ToInt32(suma);
        }

        private async Task<SqlConnection> OtworzAsync(CancellationToken cancellationToken)
        {
            SqlConnection polaczenie = _fabrykaPolaczen();
            try
            {
                // The factory may return a connection that is already open, and then opening is
                // skipped.
                if (polaczenie.State != System.Data.ConnectionState.Open)
                {
                    await polaczenie.OpenAsync(cancellationToken).ConfigureAwait(false);
                }
                await ZapewnijSchematAsync(polaczenie, cancellationToken).ConfigureAwait(false);
                return polaczenie;
            }
            catch
            {
                // The caller never receives the connection when opening, schema setup or
                // cancellation fails, so it is disposed here before the exception is rethrown.
                polaczenie.Dispose();
                throw;
            }
        }

        private async Task ZapewnijSchematAsync(SqlConnection polaczenie, CancellationToken cancellationToken)
        {
            // Fast path that skips the semaphore once setup has succeeded.
            if (_schematGotowy)
            {
                return;
            }
            await _brama.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Checked again inside the gate, because another caller may have finished setup
                // while this one was waiting.
                if (_schematGotowy)
                {
                    return;
                }
                await new SchemaManager(polaczenie).EnsureSchemaAsync().ConfigureAwait(false);
                _schematGotowy = true;
            }
            finally
            {
                _brama.Release();
            }
        }

        /// <summary>
        /// Cuts the text to 200 characters, for example keeping the first 200 of a 250-character
        /// identity.
        /// </summary>
        private static string Skroc200(string tekst) => tekst.Length > MaksymalnaPaczka ? tekst.Substring(0, MaksymalnaPaczka) : tekst;

        private static object Skroc(string? tekst)
        {
            if (string.IsNullOrWhiteSpace(tekst))
            {
                return DBNull.Value;
            }
            return tekst.Length > 400 ? tekst.Substring(0, 400) : tekst;
        }

        private static readonly TimeSpan WaznoscZajecia = TimeSpan.FromMinutes(15);
    }
}
