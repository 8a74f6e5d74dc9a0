/*
 * Describes the product catalogue: a product with its tiers and versions, and each tier with its
 * prices and included and excluded feature codes. Every list starts empty rather than null. The
 * only logic is FormattedPrice, which prefers the ready display text.
 */
using System.Collections.Generic;

namespace ZensaLor.SDK.Client.Core.Models
{
    public class ProductInfo
    {
        public int Id { get; set; }
        public string InternalName { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string? Description { get; set; }
        public string? IconUrl { get; set; }
        public bool IsActive { get; set; }
        public string? LicensingStrategy { get; set; }
        public List<TierInfo> Tiers { get; set; } = new();
        public List<VersionInfo> Versions { get; set; } = new();
    }

    public class TierInfo
    {
        public int Id { get; set; }
        public string TierCode { get; set; } = string.Empty;
        public string TierName { get; set; } = string.Empty;
        public string? Description { get; set; }
        public int? MaxNips { get; set; }
        public int? MaxDevices { get; set; }
        public int DisplayOrder { get; set; }
        public bool IsDefault { get; set; }
        public bool IsDemoTier { get; set; }
        public int? DemoDurationDays { get; set; }
        public string? StripeProductId { get; set; }
        public List<PriceInfo> Prices { get; set; } = new();
        public List<string> IncludedFeatures { get; set; } = new();
        public List<string> ExcludedFeatures { get; set; } = new();
    }

    public class PriceInfo
    {
        public int Id { get; set; }
        public string PriceType { get; set; } = string.Empty;
        public decimal Amount { get; set; }
        public string Currency { get; set; } = "PLN";
        public string DisplayPrice { get; set; } = string.Empty;
        public string BillingFrequency { get; set; } = string.Empty;
        public int? BillingPeriodMonths { get; set; }
        public decimal? DiscountPercentage { get; set; }
        public int? TrialPeriodDays { get; set; }
        public string? PromoText { get; set; }
        public string? StripePriceId { get; set; }

        /// <summary>
        /// Falls back only when DisplayPrice is exactly an empty string. The fallback uses
        /// current-culture N2 formatting, so 1234.5 PLN shows as "1,234.50 PLN" under en-US.
        /// </summary>
        public string FormattedPrice => DisplayPrice != string.Empty ? DisplayPrice : $"{Amount:N2} {Currency}";

        public string? DisplayLabel { get; set; }
    }
}
