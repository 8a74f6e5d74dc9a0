/*
 * Registration reply; the "licenca" key fills License.
 */
using System.Text.Json.Serialization;

namespace Cybevia.License.Data
{
    public class RegisterInstanceResponse
    {
        [JsonPropertyName("licenca")]
        public string? License { get; set; }
    }
}
