/*
 * Status enum in which members 1 to 5 carry Description attributes and SucessoAutomatico (0) has
 * none.
 */
using System.ComponentModel;

namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefStatusTransacao
{
    SucessoAutomatico,
    /// <summary>
    /// Each description's leading number matches the member's underlying value, so ErroDiverso is
    /// 5.
    /// </summary>
    [Description("1 - Confirmação Manual")]
    SucessoManual,
    [Description("2 - Estorno, Erro na Impressão")]
    ErroImpressao,
    [Description("3 - Estorno, Erro no Dispensador")]
    ErroDispesador,
    [Description("4 - Estorno, Falta de Energia")]
    ErroEnergia,
    [Description("5 - Estorno Manual")]
    ErroDiverso
}
