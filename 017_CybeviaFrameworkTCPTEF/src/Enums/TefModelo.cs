/*
 * Enum with Nenhum as 0, so an unset field reads as Nenhum.
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefModelo
{
    Nenhum,
    PayGoWeb,
    CliSiTEF
}
