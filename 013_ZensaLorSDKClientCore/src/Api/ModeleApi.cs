/*
 * Plain data classes that Newtonsoft.Json fills from server responses: a checkout session, product
 * and feature catalogue items, and the heartbeat reply with its prompts and keys. Classes with
 * JsonProperty attributes bind to those exact camelCase names. HeartbeatPrompt and
 * HeartbeatBedrockKey rely on Newtonsoft's default case-insensitive matching of property names
 * when reading.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Sesja płatności Stripe Checkout utworzona przez serwer.
    /// </summary>
    public class CheckoutSession
    {
        /// <summary>
        /// The non-null string defaults mean a field missing from the response reads as empty
        /// rather than null.
        /// </summary>
        public string SessionId { get; set; } = string.Empty;

        public string CheckoutUrl { get; set; } = string.Empty;
    }

    /// <summary>
    /// Pozycja katalogu produktów (<c>/api/v1/products</c>).
    /// </summary>
    public class ProductCatalogItem
    {
        [JsonProperty("productId")]
        public int ProductId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("symbol")]
        public string Symbol { get; set; } = string.Empty;

        [JsonProperty("description")]
        public string? Description { get; set; }

        [JsonProperty("currentVersion")]
        public string? CurrentVersion { get; set; }
    }

    /// <summary>
    /// Funkcja produktu w katalogu (<c>/api/v1/features/product/{id}</c>).
    /// </summary>
    public class FeatureCatalogItem
    {
        [JsonProperty("featureCode")]
        public string FeatureCode { get; set; } = string.Empty;

        [JsonProperty("featureName")]
        public string FeatureName { get; set; } = string.Empty;

        [JsonProperty("description")]
        public string? Description { get; set; }
    }

    /// <summary>
    /// Odpowiedź <c>/api/v1/bedrock/heartbeat</c>.
    /// </summary>
    public class HeartbeatResponse
    {
        /// <summary>
        /// Prompts, BedrockKey and Keys are all nullable, so any of them may be absent from a
        /// reply.
        /// </summary>
        [JsonProperty("prompts")]
        public List<HeartbeatPrompt>? Prompts { get; set; }

        [JsonProperty("bedrockKey")]
        public HeartbeatBedrockKey? BedrockKey { get; set; }

        [JsonProperty("keys")]
        public List<HeartbeatBedrockKey>? Keys { get; set; }
    }

    public class HeartbeatPrompt
    {
        public int PromptId { get; set; }
        public string? FeatureCode { get; set; }
        public string? DocumentType { get; set; }
        public string? PromptName { get; set; }
        public string? SystemPrompt { get; set; }
        public string? UserPrompt { get; set; }
        /// <summary>
        /// Nullable numbers and flags keep a missing value apart from 0 or false.
        /// </summary>
        public int? MaxTokens { get; set; }
        public decimal? Temperature { get; set; }
        public int? Version { get; set; }
        public bool? IsActive { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }

    public class HeartbeatBedrockKey
    {
        public int KeyId { get; set; }
        public string? Region { get; set; }
        public string? AccessKeyId { get; set; }
        public string? SecretKey { get; set; }
        public DateTime? ExpiresAt { get; set; }
        public bool? IsActive { get; set; }
    }
}
