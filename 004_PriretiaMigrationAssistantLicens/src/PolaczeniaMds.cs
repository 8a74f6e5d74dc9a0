using Microsoft.Data.SqlClient;

namespace Priretia.MigrationAssistant.Licensing;

/// <summary>
/// Poprawki połączenia SQL dla połączeń licencji.
///
/// TrustServerCertificate — certyfikat serwera bywa samopodpisany; bez niego połączenie
/// pada w handshake TLS. ApplicationName — żeby połączenie licencji dało się odróżnić
/// od właściwego przetwarzania.
/// </summary>
internal static class PolaczeniaMds
{
    /// <summary>
    /// Other settings in the string are kept and only these two are overridden. An invalid string
    /// throws from the builder.
    /// </summary>
    public static string Dla(string connectionString, string nazwaAplikacji) =>
        new SqlConnectionStringBuilder(connectionString)
        {
            TrustServerCertificate = true,
            ApplicationName = nazwaAplikacji,
        }.ConnectionString;
}
