using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cybevia.Framework.TCP
{
    /// <summary>
    /// One message of the broker protocol, written as one JSON object per line. RequestId keys the
    /// pending-reply table, so each new message gets its own id; a reply carries the id of the
    /// request it answers.
    /// </summary>
    public class BrokerMessage
    {
        public string RequestId { get; set; } = Guid.NewGuid().ToString();
        public string Component { get; set; } = string.Empty;
        public string Function { get; set; } = string.Empty;

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public JsonElement Payload { get; set; }

        public string ToJson() => JsonSerializer.Serialize(this);

        public static BrokerMessage FromJson(string json)
            => JsonSerializer.Deserialize<BrokerMessage>(json) ?? throw new JsonException("Mensagem vazia.");
    }
}
