/*
 * Finds a digits-only identifier for activation. It takes it from the host configuration when that
 * value has any digits, and otherwise runs one SQL batch against the entity database. Both
 * `Odczytaj` overloads share the same query text, the same 15-second timeout and the same digit
 * filter. Both turn every failure into null, so callers only ever get a non-empty digit string or
 * null.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using System;
using System.Text;

namespace ZensaLor.SDK.Client.Core.Core
{
    public static class NipPodmiotuZBazy
    {
        private const string Zapytanie =
            @"DECLARE @NIP nvarchar(20) = '';
DECLARE @maPodmiot bit = CASE WHEN OBJECT_ID('dbo.pd__Podmiot') IS NULL THEN 0 ELSE 1 END;
DECLARE @maAdresy bit = CASE WHEN OBJECT_ID('dbo.adr__Ewid') IS NULL THEN 0 ELSE 1 END;

IF (@maPodmiot = 1)
    EXEC sp_executesql
        N'SELECT TOP 1 @wynik = ISNULL(pd_LicNIP, '''') FROM dbo.pd__Podmiot',
        N'@wynik nvarchar(20) OUTPUT', @wynik = @NIP OUTPUT;

IF (LEN(ISNULL(@NIP, '')) = 0 AND @maPodmiot = 1 AND @maAdresy = 1)
    EXEC sp_executesql
        N'SELECT TOP 1 @wynik = ISNULL(a.adr_NIP, '''')
          FROM dbo.adr__Ewid AS a
          JOIN dbo.pd__Podmiot AS p ON p.pd_Id = a.adr_IdObiektu
          WHERE a.adr_TypAdresu = 8',
        N'@wynik nvarchar(20) OUTPUT', @wynik = @NIP OUTPUT;

IF (LEN(ISNULL(@NIP, '')) = 0 AND @maAdresy = 1)
    EXEC sp_executesql
        N'SELECT TOP 1 @wynik = ISNULL(adr_NIP, '''') FROM dbo.adr__Ewid
          WHERE adr_TypAdresu = 8',
        N'@wynik nvarchar(20) OUTPUT', @wynik = @NIP OUTPUT;

SELECT @NIP;";

        /// <summary>
        /// This is the `CommandTimeout` in seconds, used by both overloads.
        /// </summary>
        private const int LimitCzasuSekundy = 15;

        /// <summary>
        /// Zwraca numer uzyty do aktywacji: z konfiguracji hosta (gdy zawiera cyfry),
        /// a gdy jej nie ma, z bazy podmiotu. Nie rzuca wyjatku.
        /// </summary>
        public static string Skuteczny(string zKonfiguracji, string polaczenieBazy, ILogger dziennik = null)
        {
            // For example, "PL 123-456" becomes "123456" and is returned without touching the
            // database. A value with no digits becomes "" and falls through to the database.
            string konfiguracja = SameCyfry(zKonfiguracji);
            if (konfiguracja.Length > 0)
            {
                return konfiguracja;
            }

            // This is null when the connection string is blank, the query failed, or the stored
            // value had no digits. A message is logged only when a logger was passed.
            string zBazy = Odczytaj(polaczenieBazy, dziennik);
            if (dziennik != null)
            {
                if (zBazy == null)
                {
                    dziennik.LogDebug("NIP podmiotu: host nie podal, " +
                        "a baza go nie ma. Licencja rozliczana na firme odmowi aktywacji - " +
                        "numer uzupelnia sie w danych firmy");
                }
                else
                {
                    dziennik.LogDebug("NIP podmiotu odczytany z bazy podmiotu");
                }
            }

            return zBazy;
        }

        /// <summary>
        /// It owns its connection: it opens it here and disposes it through `using` when the scope
        /// ends.
        /// </summary>
        public static string Odczytaj(string polaczenieBazy, ILogger dziennik = null)
        {
            // A blank connection string skips the database without logging anything.
            if (string.IsNullOrWhiteSpace(polaczenieBazy))
            {
                return null;
            }

            try
            {
                using var polaczenie = new SqlConnection(polaczenieBazy);
                using var polecenie = new SqlCommand(Zapytanie, polaczenie)
                {
                    CommandTimeout = LimitCzasuSekundy
                };

                polaczenie.Open();

                // `ExecuteScalar` returns the first column of the first row, which is the batch's
                // final `SELECT @NIP`.
                object wynik = polecenie.ExecuteScalar();
                // Null and `DBNull` both map to null. Any other value is stripped to digits, so a
                // value without digits also ends as null on the next line.
                string nip = wynik == null || wynik == DBNull.Value
                    ? null
                    : SameCyfry(Convert.ToString(wynik));

                return string.IsNullOrEmpty(nip) ? null : nip;
            }
            catch (Exception ex)
            {
                // Connection, timeout and permission errors alike are logged at Debug and reported
                // as null instead of being thrown.
                if (dziennik != null)
                {
                    dziennik.LogDebug(ex, "Odczyt NIP-u podmiotu z bazy nie udal sie: {Powod}", ex.Message);
                }

                return null;
            }
        }

        /// <summary>
        /// Wersja na istniejacym polaczeniu - otwiera je tylko wtedy, gdy jest zamkniete,
        /// i zamyka tylko to, ktore sama otworzyla.
        /// </summary>
        public static string Odczytaj(SqlConnection polaczenie, ILogger dziennik = null)
        {
            if (polaczenie == null)
            {
                return null;
            }

            // This records whether this call opened the connection, so `finally` closes only that
            // case and leaves a caller's already-open connection open.
            bool otwartoSwoje = false;

            try
            {
                if (polaczenie.State != System.Data.ConnectionState.Open)
                {
                    polaczenie.Open();
                    otwartoSwoje = true;
                }

                using var polecenie = new SqlCommand(Zapytanie, polaczenie)
                {
                    CommandTimeout = LimitCzasuSekundy
                };

                object wynik = polecenie.ExecuteScalar();
                string nip = wynik == null || wynik == DBNull.Value
                    ? null
                    : SameCyfry(Convert.ToString(wynik));

                return string.IsNullOrEmpty(nip) ? null : nip;
            }
            catch (Exception ex)
            {
                if (dziennik != null)
                {
                    dziennik.LogDebug(ex, "Odczyt NIP-u podmiotu z bazy nie udal sie: {Powod}", ex.Message);
                }

                return null;
            }
            finally
            {
                // Errors from `Close` are swallowed so that they cannot replace the value already
                // returned.
                if (otwartoSwoje)
                {
                    try
                    {
                        polaczenie.Close();
                    }
                    catch
                    {
                        // blad zamykania nie zmienia wyniku
                    }
                }
            }
        }

        /// <summary>
        /// Zostawia z wartosci same cyfry.
        /// </summary>
        private static string SameCyfry(string wartosc)
        {
            if (string.IsNullOrEmpty(wartosc))
            {
                return string.Empty;
            }

            // The input length is an upper bound on the result length.
            var sb = new StringBuilder(wartosc.Length);

            foreach (char znak in wartosc)
            {
                // Only ASCII '0' to '9' are kept; other Unicode digits are dropped.
                if (znak >= '0' && znak <= '9')
                {
                    sb.Append(znak);
                }
            }

            return sb.ToString();
        }
    }
}
