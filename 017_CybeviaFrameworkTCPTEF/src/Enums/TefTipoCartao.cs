/*
 * Enum with NaoDefinido as 0, then six members from Credito (1) to Outros (6).
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefTipoCartao
{
    NaoDefinido,
    Credito,
    Debito,
    Voucher,
    Frota,
    PrivateLabel,
    Outros
}
