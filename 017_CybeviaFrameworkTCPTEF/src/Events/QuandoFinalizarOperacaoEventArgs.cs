/*
 * Wraps the final TEF response of an operation, raised with no reply.
 */
using Cybevia.Framework.TCP.TEF.Data;

namespace Cybevia.Framework.TCP.TEF.Events
{
    public class QuandoFinalizarOperacaoEventArgs
    {
        public TefACBrTEFResp RespostaTEF { get; set; }
    }
}
