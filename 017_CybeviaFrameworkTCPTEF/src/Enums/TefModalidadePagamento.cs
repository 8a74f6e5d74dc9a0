/*
 * Enum whose zero default, NaoDefinido, comes before Cartao (1) through CarteiraVirtual (4).
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefModalidadePagamento
{
    NaoDefinido,
    Cartao,
    Dinheiro,
    Cheque,
    CarteiraVirtual
}
