/*
 * Five clock-check verdicts; WPorzadku is value 0 and so the default.
 */
namespace ZensaLor.SDK.Client.Core.Models;

/// <summary>Werdykt kontroli zegara.</summary>
public enum WerdyktZegara
{
    WPorzadku,
    CofnietyZegar,
    RozjazdZegarow,
    ZegarDoPrzodu,
    PowrotZPrzyszlosci
}
