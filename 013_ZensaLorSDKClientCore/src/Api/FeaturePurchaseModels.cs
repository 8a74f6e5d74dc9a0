/*
 * Defines the Newtonsoft.Json shapes exchanged with the feature-purchase endpoints: an offer
 * listing features and their paid periods, a created payment session, and a session's status.
 * JsonProperty attributes map the camelCase wire names onto the properties. Apart from list
 * defaults, the default for Available and the two computed flags on FeatureStatus, the classes
 * hold data only and apply no checks of their own.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>Opcje płatności dostępne dla danej licencji i cechy.</summary>
    public sealed class FeatureOffer
    {
        /// <summary>Termin ważności licencji.</summary>
        [JsonProperty("licenseValidTo")]
        public DateTime? LicenseValidTo { get; set; }

        /// <summary>
        /// The default empty list covers an omitted field only; an explicit JSON null overwrites
        /// it, which FeaturePurchaseApiService repairs after deserializing.
        /// </summary>
        [JsonProperty("features")]
        public List<FeatureOfferItem> Features { get; set; } = new List<FeatureOfferItem>();
    }

    public sealed class FeatureOfferItem
    {
        [JsonProperty("featureCode")]
        public string FeatureCode { get; set; }

        [JsonProperty("featureName")]
        public string FeatureName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>Stan cechy: not_owned, active, expired.</summary>
        [JsonProperty("state")]
        public string State { get; set; }

        /// <summary>Data wygaśnięcia posiadanej cechy, gdy jest aktywna.</summary>
        [JsonProperty("validTo")]
        public DateTime? ValidTo { get; set; }

        [JsonProperty("periods")]
        public List<FeatureOfferPeriod> Periods { get; set; } = new List<FeatureOfferPeriod>();
    }

    public sealed class FeatureOfferPeriod
    {
        /// <summary>Kod okresu ważności.</summary>
        [JsonProperty("priceType")]
        public string PriceType { get; set; }

        /// <summary>
        /// A plain integer amount that nothing in this code converts. FeatureSession.Amount is a
        /// decimal, so the two amounts are not interchangeable.
        /// </summary>
        [JsonProperty("amountGrosze")]
        public int AmountGrosze { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("validToAfterPurchase")]
        public DateTime? ValidToAfterPurchase { get; set; }

        /// <summary>False gdy wybranie okresu nie wydłużyłoby dostępu.</summary>
        [JsonProperty("available")]
        public bool Available { get; set; } = true;
    }

    /// <summary>Sesja płatności zwrócona przez backend.</summary>
    public sealed class FeatureSession
    {
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        /// <summary>Tajny klucz, używany po stronie klienta.</summary>
        [JsonProperty("clientSecret")]
        public string ClientSecret { get; set; }

        /// <summary>
        /// Required by CreateSessionAsync in every mode except "embedded", where ClientSecret is
        /// required instead.
        /// </summary>
        [JsonProperty("checkoutUrl")]
        public string CheckoutUrl { get; set; }

        /// <summary>
        /// Nothing in this code checks it for presence.
        /// </summary>
        [JsonProperty("publishableKey")]
        public string PublishableKey { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("priceType")]
        public string PriceType { get; set; }

        [JsonProperty("featureCode")]
        public string FeatureCode { get; set; }

        [JsonProperty("validToAfterPurchase")]
        public DateTime? ValidToAfterPurchase { get; set; }
    }

    /// <summary>Wynik sprawdzenia postępu sesji.</summary>
    public sealed class FeatureStatus
    {
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("paymentStatus")]
        public string PaymentStatus { get; set; }

        [JsonProperty("featureGranted")]
        public bool FeatureGranted { get; set; }

        [JsonProperty("featureCode")]
        public string FeatureCode { get; set; }

        [JsonProperty("priceType")]
        public string PriceType { get; set; }

        [JsonProperty("validTo")]
        public DateTime? ValidTo { get; set; }

        /// <summary>True gdy Stripe potwierdził płatność. Status "complete" bez tego to sesja zamknięta bez zapłaty.</summary>
        public bool IsPaid => PaymentStatus == "paid" || PaymentStatus == "no_payment_required";

        /// <summary>
        /// The match is exact, so only the lowercase "expired" counts; a status of "unknown" gives
        /// false.
        /// </summary>
        public bool IsExpired => Status == "expired";
    }
}
