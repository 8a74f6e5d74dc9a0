/*
 * Payload of a field prompt; subscribers fill Resposta, Validado and Cancelado, which are sent
 * back together.
 */
using Cybevia.Framework.TCP.TEF.Data;

namespace Cybevia.Framework.TCP.TEF.Events
{
    public class QuandoPerguntarCampoEventArgs
    {
        public TefDefinicaoCampo DefinicaoCampo { get; set; }
        public string Resposta { get; set; }
        public bool Validado { get; set; }
        public bool Cancelado { get; set; }
    }
}
