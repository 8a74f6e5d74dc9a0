/*
 * Payload of a display-message callback; the client raises the event and sends nothing back.
 */
using Cybevia.Framework.TCP.TEF.Enums;

namespace Cybevia.Framework.TCP.TEF.Events
{
    public class QuandoExibirMensagemEventArgs
    {
        public string Mensagem { get; set; }
        public TefApiTela Terminal { get; set; }
        public int MilissegundosExibicao { get; set; }
    }
}
