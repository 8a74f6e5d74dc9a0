namespace ZensaLor.SDK.Client.Core.Models;

/// <summary>Waga powiadomienia.</summary>
public enum WagaPowiadomienia
{
    /// <summary>
    /// Two levels only: Pilne ranks above Informacja.
    /// </summary>
    Informacja,
    Pilne
}
