/*
 * Three-member enum, and TelaTodas is 0, so it is the default value.
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefApiTela
{
    TelaTodas,
    TelaOperador,
    TelaCliente
}
