using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Priretia.MigrationAssistant.Data
{
    /// <summary>
    /// Pomocnicze odkrywanie połączenia z GT do ekranu logowania (ADR-0018): serwery SQL w sieci,
    /// instancje zainstalowane lokalnie (rejestr) oraz lista baz podmiotów instancji GT.
    /// </summary>
    public static class OdkrywanieGt
    {
        /// <summary>Instancja domyślna GT (ADR-0014) — podpowiedź pustego pola.</summary>
        public const string InstancjaDomyslna = @".\INSERTGT";

        /// <summary>
        /// Connection string połączenia GT dla ekranu logowania.
        /// </summary>
        public static string ConnectionString(
            string serwer,
            string baza,
            bool autentykacjaWindows,
            string login,
            string haslo,
            int timeoutSekund = 15)
        {
            // Builds a connection string with only these settings; the ApplicationName lets the
            // server show which sessions belong to the login screen.
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = serwer,
                InitialCatalog = baza,
                ApplicationName = "Asystent Migracji GT (logowanie)",
                ConnectTimeout = timeoutSekund,
            };
            // With Windows authentication, login and password are ignored and never placed in the
            // connection string.
            if (autentykacjaWindows)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                // Null login or password become empty strings because the builder does not accept
                // null.
                builder.UserID = login ?? string.Empty;
                builder.Password = haslo ?? string.Empty;
            }
            return builder.ConnectionString;
        }

        /// <summary>Instancje SQL zainstalowane na tym komputerze (rejestr, oba widoki — 64 i 32 bit).</summary>
        public static IReadOnlyList<string> InstancjeLokalne()
        {
            var wynik = new List<string>();
            string komputer = Environment.MachineName;
            // The 64-bit view is read first, then the 32-bit one, so that a 32-bit process still
            // finds instances registered in the 64-bit view; duplicates across the views are added
            // once.
            foreach (RegistryView widok in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                try
                {
                    using RegistryKey baza = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, widok);
                    using RegistryKey? klucz = baza.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL");
                    if (klucz is null)
                    {
                        continue;
                    }
                    foreach (string nazwa in klucz.GetValueNames())
                    {
                        // The default instance MSSQLSERVER is reached by the machine name alone;
                        // named ones become "MACHINE\NAME".
                        string instancja = string.Equals(nazwa, "MSSQLSERVER", StringComparison.OrdinalIgnoreCase)
                            ? komputer
                            : $"{komputer}\\{nazwa}";
                        if (!wynik.Contains(instancja))
                        {
                            wynik.Add(instancja);
                        }
                    }
                }
                catch (Exception)
                {
                    // Rejestr niedostępny — ten widok jest pomijany.
                }
            }
            return wynik;
        }

        /// <summary>
        /// Serwery SQL widoczne w sieci (SQL Browser). Operacja wyliczająca — może trwać kilka sekund;
        /// awaria (sterownik bez odkrywania sieci) = pusta lista, bez wyjątku.
        /// </summary>
        public static IReadOnlyList<string> InstancjeWSieci()
        {
            // A row without ServerName is skipped; an empty InstanceName means the default
            // instance, so the server name is used by itself.
            var wynik = new List<string>();
            // Any failure, including an enumerator that is not supported, yields the names
            // gathered so far instead of an exception.
            try
            {
                var zrodla = Microsoft.Data.Sql.SqlDataSourceEnumerator.Instance.GetDataSources();
                foreach (System.Data.DataRow wiersz in zrodla.Rows)
                {
                    string? serwer = wiersz["ServerName"] as string;
                    if (string.IsNullOrWhiteSpace(serwer))
                    {
                        continue;
                    }
                    string? instancja = wiersz["InstanceName"] as string;
                    string nazwa = string.IsNullOrWhiteSpace(instancja) ? serwer : $"{serwer}\\{instancja}";
                    if (!wynik.Contains(nazwa))
                    {
                        wynik.Add(nazwa);
                    }
                }
            }
            catch (Exception)
            {
                // Odkrywanie sieciowe jest wygodą, nie wymogiem
            }
            return wynik;
        }

        /// <summary>
        /// Bazy podmiotów GT działające na serwerze (po właściwości rozszerzonej
        /// inspdmQuattro/inspdm — ADR-0012). Dostęp wyłącznie do odczytu.
        /// </summary>
        public static async Task<IReadOnlyList<string>> BazyPodmiotowAsync(
            string serwer,
            bool autentykacjaWindows,
            string login,
            string haslo,
            CancellationToken ct)
        {
            // Connects to master because the query goes through all databases; a blank server
            // fails here before any connection attempt.
            if (string.IsNullOrWhiteSpace(serwer))
            {
                throw new ArgumentException("Nie podano serwera SQL.", nameof(serwer));
            }
            string cs = ConnectionString(serwer, "master", autentykacjaWindows, login, haslo);
            var wynik = new List<string>();
            using var polaczenie = new SqlConnection(cs);
            await polaczenie.OpenAsync(ct).ConfigureAwait(false);
            // The 60-second timeout covers the cursor that visits every user database, which can
            // be slow on a server with many of them.
            using var komenda = new SqlCommand(SqlBazyPodmiotow, polaczenie) { CommandTimeout = 60 };
            using var czytnik = await komenda.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await czytnik.ReadAsync(ct).ConfigureAwait(false))
            {
                wynik.Add(czytnik.GetString(0));
            }
            return wynik;
        }

        /// <summary>
        /// Aktywni operatorzy programu z bazy podmiotu (tabela <c>pd_Uzytkownik</c>, status aktywny).
        /// Dostęp wyłącznie do odczytu.
        /// </summary>
        public static async Task<IReadOnlyList<OperatorPodmiotu>> OperatorzyAsync(
            string serwer,
            string baza,
            bool autentykacjaWindows,
            string login,
            string haslo,
            CancellationToken ct)
        {
            // Użytkownicy programu (aktywni, ze zdefiniowanym nazwiskiem lub imieniem).
            const string sqlOperatorzy =
@"
SELECT  u.uz_Id,
        LTRIM(RTRIM(ISNULL(u.uz_Nazwisko, '') + ' ' + ISNULL(u.uz_Imie, ''))) AS Nazwa,
        ISNULL(u.uz_Login, '')                                                AS Login
FROM    pd_Uzytkownik u
WHERE   ISNULL(u.uz_Status, 0) = 1
        AND LTRIM(RTRIM(ISNULL(u.uz_Nazwisko, '') + ' ' + ISNULL(u.uz_Imie, ''))) <> ''
ORDER BY u.uz_Nazwisko, u.uz_Imie;";

            // Rows without a surname or first name are filtered out in SQL; an empty login stays
            // an empty string.
            string cs = ConnectionString(serwer, baza, autentykacjaWindows, login, haslo);
            var wynik = new List<OperatorPodmiotu>();
            using var polaczenie = new SqlConnection(cs);
            await polaczenie.OpenAsync(ct).ConfigureAwait(false);
            using var komenda = new SqlCommand(sqlOperatorzy, polaczenie) { CommandTimeout = 30 };
            using var czytnik = await komenda.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await czytnik.ReadAsync(ct).ConfigureAwait(false))
            {
                wynik.Add(new OperatorPodmiotu(czytnik.GetInt32(0), czytnik.GetString(1), czytnik.IsDBNull(2) ? null : czytnik.GetString(2)));
            }
            return wynik;
        }

        /// <summary>
        /// Czy operator ma prawo zapisu do bazy PODMIOTU: rola db_datawriter/db_owner na bazie lub
        /// rola serwerowa sysadmin.
        /// </summary>
        public static async Task<bool> MaPrawoZapisuAsync(
            string serwer,
            string baza,
            bool autentykacjaWindows,
            string login,
            string haslo,
            CancellationToken ct)
        {
            // IS_ROLEMEMBER uwzględnia także członkostwo pośrednie przez zagnieżdżone role.
            const string sqlMaPrawoZapisu =
                "SELECT CASE WHEN IS_ROLEMEMBER('db_owner') = 1"
                + "             OR IS_ROLEMEMBER('db_datawriter') = 1"
                + "             OR IS_SRVROLEMEMBER('sysadmin') = 1 THEN 1 ELSE 0 END;";

            // The check runs on the connection to the target database because IS_ROLEMEMBER is
            // evaluated in the current database context.
            string cs = ConnectionString(serwer, baza, autentykacjaWindows, login, haslo);
            using var polaczenie = new SqlConnection(cs);
            await polaczenie.OpenAsync(ct).ConfigureAwait(false);
            using var komenda = new SqlCommand(sqlMaPrawoZapisu, polaczenie) { CommandTimeout = 15 };
            object? wynik = await komenda.ExecuteScalarAsync(ct).ConfigureAwait(false);
            // Only an exact 1 means write rights; null or DBNull count as no rights.
            return wynik is not null && wynik is not DBNull && Convert.ToInt32(wynik) == 1;
        }

        /// <summary>
        /// Wszystkie bazy użytkownika (dostępne i online) z właściwością rozszerzoną
        /// inspdmQuattro/inspdm o wartości 'true' — to wskaźnik bazy podmiotu GT.
        /// Bazy, których nie da się odczytać, są pomijane.
        /// </summary>
        private const string SqlBazyPodmiotow =
@"
SET NOCOUNT ON;
IF OBJECT_ID('tempdb..#podmioty') IS NOT NULL DROP TABLE #podmioty;
CREATE TABLE #podmioty (nazwa sysname, wartosc nvarchar(50));

DECLARE @baza sysname, @sql nvarchar(max);
DECLARE kursor CURSOR LOCAL FAST_FORWARD FOR
    SELECT name FROM sys.databases
    WHERE database_id > 4 AND state = 0 AND HAS_DBACCESS(name) = 1;

OPEN kursor;
FETCH NEXT FROM kursor INTO @baza;
WHILE @@FETCH_STATUS = 0
BEGIN
    BEGIN TRY
        SET @sql = N'INSERT INTO #podmioty (nazwa, wartosc) SELECT ' + QUOTENAME(@baza, '''')
            + N', CAST(value AS NVARCHAR(50)) FROM ' + QUOTENAME(@baza)
            + N'.sys.extended_properties WHERE class = 0 AND major_id = 0 AND minor_id = 0 '
            + N'AND name IN (''inspdmQuattro'', ''inspdm'')';
        EXEC sp_executesql @sql;
    END TRY
    BEGIN CATCH
    END CATCH
    FETCH NEXT FROM kursor INTO @baza;
END
CLOSE kursor;
DEALLOCATE kursor;

SELECT DISTINCT nazwa FROM #podmioty
WHERE LTRIM(RTRIM(LOWER(wartosc))) = 'true'
ORDER BY nazwa;
DROP TABLE #podmioty;";
    }
}
