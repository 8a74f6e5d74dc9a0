namespace ZensaLor.SDK.Client.Core.Models;

/// <summary>Rodzaj wyniku zwolnienia stanowiska.</summary>
public enum ZwolnienieStanowiska
{
    /// <summary>Stanowisko zwolnione od razu.</summary>
    Released,

    /// <summary>Prośba o zwolnienie czeka na decyzję Pridefen.</summary>
    RequestPending
}
