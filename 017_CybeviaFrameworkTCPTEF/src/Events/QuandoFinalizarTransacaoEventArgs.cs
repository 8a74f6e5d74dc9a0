/*
 * Holds a TEF response object and a status string, which defaults to empty.
 */
using Cybevia.Framework.TCP.TEF.Data;

namespace Cybevia.Framework.TCP.TEF.Events;

public class QuandoFinalizarTransacaoEventArgs
{
    public TefACBrTEFResp RespostaTEF { get; set; }
    public string Status { get; set; } = string.Empty;
}
