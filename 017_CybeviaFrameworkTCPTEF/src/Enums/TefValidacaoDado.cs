/*
 * Enum of thirteen members valued 0 to 12, with Nenhuma as 0 and QuantidadeParcelas as 12.
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefValidacaoDado
{
    Nenhuma,
    NaoVazio,
    DigMod10,
    CPF,
    CNPJ,
    CPFCNPJ,
    MesAno,
    DiaMesAno,
    DuplaDigitacao,
    SenhaGerente,
    SenhaLojista,
    SenhaTecnica,
    QuantidadeParcelas
}
