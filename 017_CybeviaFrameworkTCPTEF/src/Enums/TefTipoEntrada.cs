/*
 * Enum whose zero default is ApenasLeitura, and AlfaNumerico comes last with value 4.
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefTipoEntrada
{
    ApenasLeitura,
    Todos,
    Numerico,
    Alfabetico,
    AlfaNumerico
}
