/*
 * Enum whose zero default, Qualquer, comes before Digitado (1) and Leitor (2).
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefTipoBarras
{
    Qualquer,
    Digitado,
    Leitor
}
