using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using Dapper;

namespace Priretia.MigrationAssistant.Data
{
    /// <summary>
    /// Strażnik kopii zapasowej (ADR R5) — czyta historię backupów Microsoft SQL Server z
    /// tabel <c>msdb.dbo.backupset</c> / <c>msdb.dbo.backupmediafamily</c> instancji, na której
    /// stoi baza GT.
    ///
    /// <para>
    /// Odczyt jest best-effort — brak historii lub błąd SQL (np. brak uprawnień do msdb) nie
    /// przerywają niczego, tylko zwracają <see cref="KopiaBazyInfo.Brak"/>.
    /// </para>
    /// </summary>
    public sealed class KopiaBazyGuard : IKopiaBazyGuard
    {
        /// <summary>
        /// TOP (1) with backup_finish_date DESC picks the newest full backup; a set written to
        /// several media families yields one row per device, and any one of them may be returned.
        /// </summary>
        private const string SqlOstatniaKopia = @"
SELECT TOP (1)
       bmf.physical_device_name AS NazwaPliku,
       bs.backup_finish_date    AS Data,
       bs.backup_size           AS RozmiarBajtow,
       bs.server_name           AS Serwer
FROM msdb.dbo.backupset bs
JOIN msdb.dbo.backupmediafamily bmf ON bmf.media_set_id = bs.media_set_id
WHERE bs.database_name = @baza
  AND bs.type = 'D'                 -- D = kopia pełna
ORDER BY bs.backup_finish_date DESC;";

        private readonly GtConnectionSettings _ustawienia;

        public KopiaBazyGuard(GtConnectionSettings ustawienia)
        {
            _ustawienia = ustawienia ?? throw new ArgumentNullException(nameof(ustawienia));
        }

        /// <summary>
        /// An empty or whitespace name falls back to the configured database; only SqlException is
        /// caught, so cancellation and other errors still propagate.
        /// </summary>
        public async Task<KopiaBazyInfo> OstatniaKopiaAsync(string baza, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(baza))
            {
                baza = _ustawienia.Baza;
            }

            try
            {
                // Connects through the Msdb connection string rather than the analysis one, since
                // backup history lives in msdb on the same instance.
                using var polaczenie = new SqlConnection(_ustawienia.Msdb);
                await polaczenie.OpenAsync(ct).ConfigureAwait(false);

                var wiersz = await polaczenie.QueryAsync<WierszKopii>(
                    new CommandDefinition(SqlOstatniaKopia, new { baza }, commandTimeout: 60, cancellationToken: ct)).ConfigureAwait(false);

                // No backup history for the database gives an empty result, reported the same way
                // as a failed read: not found, with the configured server.
                WierszKopii? ostatnia = wiersz.FirstOrDefault();
                if (ostatnia is null)
                {
                    return KopiaBazyInfo.Brak(_ustawienia.Serwer);
                }

                // Only the file name of the device path is kept, e.g. "D:\Kopie\gt.bak" becomes
                // "gt.bak"; the full path is used when no file name can be taken from it.
                return new KopiaBazyInfo(
                    znaleziona: true,
                    nazwaPliku: Path.GetFileName(ostatnia.NazwaPliku) ?? ostatnia.NazwaPliku,
                    data: ostatnia.Data,
                    rozmiarBajtow: (long)ostatnia.RozmiarBajtow,
                    serwer: ostatnia.Serwer ?? _ustawienia.Serwer);
            }
            catch (SqlException)
            {
                // Strażnik jest poradnikiem, nigdy powodem błędu: brak dostępu do msdb itp.
                // → informacja "nie udało się sprawdzić".
                return KopiaBazyInfo.Brak(_ustawienia.Serwer);
            }
        }

        /// <summary>Wiersz z SQL — wartości surowe; tekstowe formatowanie należy do KopiaBazyInfo.</summary>
        private sealed class WierszKopii
        {
            public string? NazwaPliku { get; set; }
            public DateTime? Data { get; set; }
            /// <summary>
            /// backup_size is numeric in msdb, so it is read as decimal and cast to long for the
            /// result.
            /// </summary>
            public decimal RozmiarBajtow { get; set; }
            public string? Serwer { get; set; }
        }
    }
}
