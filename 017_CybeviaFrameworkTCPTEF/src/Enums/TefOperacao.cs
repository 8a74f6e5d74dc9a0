/*
 * Enum of sixteen members numbered 0 to 15 in declared order, and its zero default is Nenhuma, so
 * an unset field reads as Nenhuma.
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefOperacao
{
    Nenhuma,
    Pagamento,
    Administrativo,
    TesteComunicacao,
    Versao,
    Fechamento,
    Cancelamento,
    Reimpressao,
    PrePago,
    PreAutorizacao,
    ConsultaSaldo,
    ConsultaCheque,
    PagamentoConta,
    RelatResumido,
    RelatSintetico,
    RelatDetalhado
}
