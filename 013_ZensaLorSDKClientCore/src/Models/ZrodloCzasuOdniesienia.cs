/*
 * Three reference time sources; SerwerLicencji is 0 and so the default.
 */
namespace ZensaLor.SDK.Client.Core.Models;

/// <summary>Źródło czasu odniesienia.</summary>
public enum ZrodloCzasuOdniesienia
{
    SerwerLicencji,
    SerwerSql,
    Ntp
}
