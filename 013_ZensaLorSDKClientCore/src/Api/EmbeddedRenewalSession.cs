/*
 * Holds an embedded renewal checkout session, mapped by Newtonsoft.Json from camelCase JSON names;
 * every string property is nullable, so an absent field stays null.
 */
using System.Net.Http;

namespace ZensaLor.SDK.Client.Core.Api
{
    public sealed class EmbeddedRenewalSession
    {
        [Newtonsoft.Json.JsonProperty("sessionId")]
        public string? SessionId { get; set; }

        [Newtonsoft.Json.JsonProperty("clientSecret")]
        public string? ClientSecret { get; set; }

        [Newtonsoft.Json.JsonProperty("checkoutUrl")]
        public string? CheckoutUrl { get; set; }

        [Newtonsoft.Json.JsonProperty("publishableKey")]
        public string? PublishableKey { get; set; }

        /// <summary>
        /// Amount is a non-nullable decimal, so a missing amount field deserializes as 0 rather
        /// than null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("amount")]
        public decimal Amount { get; set; }

        [Newtonsoft.Json.JsonProperty("currency")]
        public string? Currency { get; set; }

        [Newtonsoft.Json.JsonProperty("priceType")]
        public string? PriceType { get; set; }
    }
}
