/*
 * Determines a company database's product line by querying the database-level extended properties
 * over ADO.NET. The settings overload builds a connection string and delegates to the string
 * overload, which runs the query. Every path returns LiniaErp.Nieznana with a reason in powod
 * instead of throwing. The overloads without powod discard that reason.
 */
using System;
using System.Data.SqlClient;

namespace Priretia.MigrationAssistant.Sfera
{
    /// <summary>
    /// Ustalenie linii produktu podmiotu z jego własnej bazy.
    /// <para>
    /// Linia jest zapisana w bazie podmiotu jako rozszerzona właściwość bazy:
    /// <c>inspdm</c> dla linii GT, <c>inspdmQuattro</c> dla Navireo.
    /// </para>
    /// </summary>
    public static class RozpoznanieLinii
    {
        /// <param name="ustawienia">Ustawienia podmiotu, z którego czytamy właściwość.</param>
        public static LiniaErp Linia(SferaSettings ustawienia)
        {
            return Linia(ustawienia, out _);
        }

        /// <param name="ustawienia">Ustawienia podmiotu, z którego czytamy właściwość.</param>
        /// <param name="powod">Przyczyna <see cref="LiniaErp.Nieznana"/> (brak wpisu albo baza nieosiągalna).</param>
        public static LiniaErp Linia(SferaSettings ustawienia, out string powod)
        {
            // powod stays null whenever a known line is returned.
            powod = null;
            if (ustawienia == null)
            {
                powod = "brak ustawień sesji";
                return LiniaErp.Nieznana;
            }

            try
            {
                var builder = new SqlConnectionStringBuilder
                {
                    DataSource = ustawienia.Serwer,
                    InitialCatalog = ustawienia.Baza,
                    IntegratedSecurity = ustawienia.AutentykacjaWindows,
                    ConnectTimeout = 15
                };
                // SQL credentials are added only for mixed authentication. A null password is
                // passed as an empty string.
                if (!ustawienia.AutentykacjaWindows)
                {
                    builder.UserID = ustawienia.Uzytkownik;
                    builder.Password = ustawienia.UzytkownikHaslo ?? string.Empty;
                }

                return Linia(builder.ConnectionString, out powod);
            }
            catch (Exception ex)
            {
                powod = ex.Message;
                return LiniaErp.Nieznana;
            }
        }

        /// <param name="connectionString">Tekst połączenia bazy podmiotu.</param>
        public static LiniaErp Linia(string connectionString)
        {
            return Linia(connectionString, out _);
        }

        /// <param name="connectionString">Tekst połączenia bazy podmiotu.</param>
        /// <param name="powod">Przyczyna <see cref="LiniaErp.Nieznana"/>.</param>
        public static LiniaErp Linia(string connectionString, out string powod)
        {
            powod = null;
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                powod = "pusty tekst połączenia";
                return LiniaErp.Nieznana;
            }

            try
            {
                using (var conn = new SqlConnection(connectionString))
                using (var cmd = conn.CreateCommand())
                {
                    // Class 0 with zero ids selects properties attached to the database itself,
                    // not to objects inside it. Only the two marker names can come back.
                    cmd.CommandText = "SELECT name FROM sys.extended_properties " +
                                      "WHERE class = 0 AND major_id = 0 AND minor_id = 0 " +
                                      "AND name IN ('inspdm', 'inspdmQuattro')";
                    cmd.CommandTimeout = 15;

                    conn.Open();
                    using (var reader = cmd.ExecuteReader())
                    {
                        var linia = LiniaErp.Nieznana;
                        // inspdmQuattro wins as soon as it is seen, whatever the row order. Any
                        // other row, which can only be inspdm, sets SubiektGt but keeps reading.
                        // Example: rows inspdm and inspdmQuattro give Navireo; a single inspdm row
                        // gives SubiektGt; no rows give Nieznana together with a reason.
                        while (reader.Read())
                        {
                            var nazwa = reader.GetString(0);
                            if (string.Equals(nazwa, "inspdmQuattro", StringComparison.OrdinalIgnoreCase))
                                return LiniaErp.Navireo;
                            linia = LiniaErp.SubiektGt;
                        }
                        if (linia == LiniaErp.Nieznana) powod = "baza nie ma właściwości inspdm ani inspdmQuattro";
                        return linia;
                    }
                }
            }
            catch (Exception ex)
            {
                powod = ex.Message;
                return LiniaErp.Nieznana;
            }
        }
    }
}
