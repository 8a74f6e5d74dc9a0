/*
 * Subscribers set Cancelar, and its value is sent back to the server as the reply.
 */
namespace Cybevia.Framework.TCP.TEF.Events
{
    public class QuandoEsperarOperacaoEventArgs
    {
        public string Operacao { get; set; } = string.Empty;
        public bool Cancelar { get; set; }
    }
}
