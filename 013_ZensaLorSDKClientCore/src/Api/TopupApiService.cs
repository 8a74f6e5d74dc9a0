using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using ZensaLor.SDK.Client.Core.Exceptions;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// One quota-feature group on a license's offer page.
    /// </summary>
    public sealed class TopupOffer
    {
        /// <summary>
        /// When "offers" is absent from the JSON, Offers stays an empty list.
        /// </summary>
        [JsonProperty("featureCode")]
        public string FeatureCode { get; set; }

        [JsonProperty("featureName")]
        public string FeatureName { get; set; }

        [JsonProperty("unit")]
        public string Unit { get; set; }

        /// <summary>Packages offered.</summary>
        [JsonProperty("offers")]
        public List<TopupOfferItem> Offers { get; set; } = new List<TopupOfferItem>();
    }

    /// <summary>
    /// One credit package for a quota feature.
    /// </summary>
    public sealed class TopupOfferItem
    {
        [JsonProperty("priceId")]
        public int PriceId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Quantity is a long, so package sizes above int range deserialize without overflow.
        /// </summary>
        [JsonProperty("quantity")]
        public long Quantity { get; set; }

        [JsonProperty("amountGrosze")]
        public int AmountGrosze { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("validMonths")]
        public int ValidMonths { get; set; }
    }

    /// <summary>
    /// Non-subscription package purchase session.
    /// </summary>
    public sealed class TopupSession
    {
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        [JsonProperty("clientSecret")]
        public string ClientSecret { get; set; }

        [JsonProperty("checkoutUrl")]
        public string CheckoutUrl { get; set; }

        [JsonProperty("publishableKey")]
        public string PublishableKey { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("priceType")]
        public string PriceType { get; set; }

        [JsonProperty("quantity")]
        public long Quantity { get; set; }

        [JsonProperty("validMonths")]
        public int ValidMonths { get; set; }
    }

    /// <summary>
    /// Payment status of a top-up session, including whether the package
    /// has been granted (PackageGranted) or the session has expired.
    /// </summary>
    public sealed class TopupStatus
    {
        /// <summary>
        /// IsPaid and IsExpired use exact, case-sensitive comparisons; a missing status or payment
        /// status makes both false.
        /// </summary>
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("paymentStatus")]
        public string PaymentStatus { get; set; }

        /// <summary>
        /// IsPaid does not read PackageGranted, so a paid session can still report the package as
        /// not granted.
        /// </summary>
        [JsonProperty("packageGranted")]
        public bool PackageGranted { get; set; }

        /// <summary>
        /// PackageId, Quantity and ValidTo stay null when the server omits them.
        /// </summary>
        [JsonProperty("packageId")]
        public int? PackageId { get; set; }

        [JsonProperty("quantity")]
        public long? Quantity { get; set; }

        [JsonProperty("validTo")]
        public DateTime? ValidTo { get; set; }

        /// <summary>
        /// True when the session is paid or needed no payment.
        /// </summary>
        public bool IsPaid => PaymentStatus == "paid" || PaymentStatus == "no_payment_required";

        /// <summary>
        /// True once the server has expired the session.
        /// </summary>
        public bool IsExpired => Status == "expired";
    }
}
