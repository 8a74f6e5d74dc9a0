namespace ZensaLor.SDK.Client.Core.Models;

/// <summary>
/// Decyzja startu widoku — od czego program ma zacząć pracę.
/// </summary>
public enum DecyzjaStartu
{
    /// <summary>Program pracuje bez blokad.</summary>
    WolnoPracowac,

    /// <summary>Wymagane logowanie.</summary>
    TrzebaSieZalogowac,

    /// <summary>Wymagane załatwienie licencji.</summary>
    TrzebaZalatwicLicencje,

    /// <summary>Licencja zablokowana.</summary>
    LicencjaZablokowana,

    /// <summary>Stan nieustalony.</summary>
    NieWiadomo
}
