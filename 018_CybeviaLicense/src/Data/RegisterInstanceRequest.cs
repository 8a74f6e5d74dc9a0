/*
 * Request body for instance registration. The JsonPropertyName attributes fix the Portuguese JSON
 * keys, so renaming a C# property does not change the wire format.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Cybevia.License.Data
{
    public class RegisterInstanceRequest
    {
        [JsonPropertyName("identificacao")]
        public string? LicenseId { get; set; }

        [JsonPropertyName("cnpjCpf")]
        public string? Document { get; set; }

        [JsonPropertyName("produtoId")]
        public string? ProductCode { get; set; }

        [JsonPropertyName("servidorNome")]
        public string? ServerName { get; set; }

        [JsonPropertyName("servidorId")]
        public string? ServerId { get; set; }

        [JsonPropertyName("baseDadosNome")]
        public string? DatabaseName { get; set; }

        [JsonPropertyName("baseDadosId")]
        public string? DatabaseId { get; set; }

        /// <summary>
        /// Sent as a JSON object of string pairs.
        /// </summary>
        [JsonPropertyName("parametros")]
        public Dictionary<string, string>? Parameters { get; set; }
    }
}
