namespace ZensaLor.SDK.Client.Core.Models;

/// <summary>Powód odmowy zgłoszenia zużycia ilościowego (v1.1).</summary>
public enum PowodOdmowyZuzycia
{
    /// <summary>
    /// Brak is the value used when the usage report was not refused.
    /// </summary>
    Brak,
    LimitWyczerpany,
    LicencjaNiewazna,
    NipNieprzypisany,
    Inny,
    ModulPoTerminie
}
