namespace ZensaLor.SDK.Client.Core.Models;

/// <summary>Rodzaj klucza zapisanego na stanowisku.</summary>
public enum RodzajKluczaLicencji
{
    /// <summary>Klucz licencji wpisany albo pobrany z konta właściciela.</summary>
    KluczLicencji,

    /// <summary>Klucz stanowiska wydany przy aktywacji z konta (konto pracownika).</summary>
    KluczStanowiska
}
