using System;
using System.Data.SqlClient;

namespace Priretia.MigrationAssistant.Data
{
    /// <summary>
    /// Ustawienia połączenia do Symfonii GT — dwa osobne connection stringi.
    /// Analiza nigdy nie dostaje poświadczeń do zapisu.
    /// </summary>
    public sealed class GtConnectionSettings
    {
        /// <summary>
        /// Only the analysis string is required; a null or blank write string is accepted and
        /// simply leaves the settings without a write channel.
        /// </summary>
        public GtConnectionSettings(string analiza, string zapis)
        {
            if (string.IsNullOrWhiteSpace(analiza)) throw new ArgumentException("Brak connection stringa analizy.", nameof(analiza));
            Analiza = analiza;
            Zapis = zapis;
        }

        public string Analiza { get; }
        public string Zapis { get; }

        /// <summary>Asystent bez uprawnień zapisu technicznie nie ma kanału zapisu.</summary>
        public bool MaZapis => !string.IsNullOrWhiteSpace(Zapis);

        /// <summary>
        /// Server and database are read from the analysis string alone, so a write string pointing
        /// elsewhere is never reflected here.
        /// </summary>
        public string Serwer => new SqlConnectionStringBuilder(Analiza).DataSource;
        public string Baza => new SqlConnectionStringBuilder(Analiza).InitialCatalog;

        /// <summary>
        /// Ta sama instancja, baza msdb. Należy do analizy, nie do zapisu.
        /// </summary>
        public string Msdb
        {
            // Built from the analysis credentials, so msdb is always reached with read-side
            // rights, never with the write login.
            get
            {
                var builder = new SqlConnectionStringBuilder(Analiza) { InitialCatalog = "msdb" };
                return builder.ConnectionString;
            }
        }

        /// <summary>
        /// Dwa stringi zintegrowane. Wariant z jawnymi SQL Loginami to
        /// <see cref="ZLoginami"/>.
        /// </summary>
        public static GtConnectionSettings Zintegrowana(string serwer, string baza, bool zZapisem = true)
        {
            var analiza = new SqlConnectionStringBuilder
            {
                DataSource = serwer, InitialCatalog = baza,
                IntegratedSecurity = true, ApplicationName = "Asystent Migracji GT (analiza)",
                ConnectTimeout = 30,
            }.ConnectionString;
            // With zZapisem false the write string is null, which makes MaZapis false.
            if (!zZapisem) return new GtConnectionSettings(analiza, null);

            // The write string differs from the analysis one only by ApplicationName, so under
            // integrated security both run as the same Windows account.
            var zapis = new SqlConnectionStringBuilder
            {
                DataSource = serwer, InitialCatalog = baza,
                IntegratedSecurity = true, ApplicationName = "Asystent Migracji GT (zapis)",
                ConnectTimeout = 30,
            }.ConnectionString;
            return new GtConnectionSettings(analiza, zapis);
        }

        /// <summary>
        /// Wariant z jawnymi SQL Loginami. Kanał zapisu powstaje tylko wtedy,
        /// gdy podano login zapisu.
        /// </summary>
        public static GtConnectionSettings ZLoginami(
            string serwer, string baza,
            string loginAnalizy, string hasloAnalizy,
            string loginZapisu, string hasloZapisu)
        {
            var analiza = new SqlConnectionStringBuilder
            {
                DataSource = serwer, InitialCatalog = baza,
                UserID = loginAnalizy, Password = hasloAnalizy,
                ApplicationName = "Asystent Migracji GT (analiza)", ConnectTimeout = 30,
            }.ConnectionString;

            // A blank write login leaves this null, so MaZapis is false even if a write password
            // was given.
            string? zapis = null;
            if (!string.IsNullOrWhiteSpace(loginZapisu))
            {
                zapis = new SqlConnectionStringBuilder
                {
                    DataSource = serwer, InitialCatalog = baza,
                    UserID = loginZapisu, Password = hasloZapisu,
                    ApplicationName = "Asystent Migracji GT (zapis)", ConnectTimeout = 30,
                }.ConnectionString;
            }
            return new GtConnectionSettings(analiza, zapis);
        }
    }
}
