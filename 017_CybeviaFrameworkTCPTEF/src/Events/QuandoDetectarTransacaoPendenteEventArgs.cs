/*
 * Carries a pending-transaction callback. StatusTransacao is skipped when reading the payload, so
 * it keeps its default until a subscriber sets it for the reply.
 */
using Cybevia.Framework.TCP.TEF.Data;
using Cybevia.Framework.TCP.TEF.Enums;
using System.Text.Json.Serialization;

namespace Cybevia.Framework.TCP.TEF.Events
{
    public class QuandoDetectarTransacaoPendenteEventArgs
    {
        [JsonIgnore] public TefStatusTransacao StatusTransacao { get; set; }
        public string MsgErro { get; set; } = "";
        public TefACBrTEFResp RespostaTEF { get; set; }
        public bool Cancelado { get; set; }
    }
}
