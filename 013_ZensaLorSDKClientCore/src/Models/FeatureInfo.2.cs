/*
 * Holds one feature's entitlement as exchanged in JSON through Newtonsoft. Keys are mapped onto
 * properties, and computed members are marked JsonIgnore so they are never written or read.
 * Limits, usage, package balances in grosze and period dates come straight from the payload. The
 * usage type is kept as a raw string and exposed through a normalizing enum view, and validity
 * figures are derived from ValidTo against the current UTC time through OkresModulu.
 */
using System;
using Newtonsoft.Json;
using ZensaLor.SDK.Client.Core.Core;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Information about a purchased/available feature
    /// </summary>
    public class FeatureInfo
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("featureCode")]
        public string FeatureCode { get; set; } = string.Empty;

        [JsonProperty("featureName")]
        public string FeatureName { get; set; } = string.Empty;

        [JsonProperty("description")]
        public string? Description { get; set; }

        [JsonProperty("category")]
        public string? Category { get; set; }
        /// <summary>
        /// Raw wire value for the usage type and the only form that is serialized, so any text the
        /// server sends is kept as is until UsageType interprets it.
        /// </summary>
        [JsonProperty("usageType")]
        public string UsageTypeString { get; set; } = "TimeBased";

        [JsonProperty("usageUnit")]
        public string UsageUnit { get; set; } = "operations";

        [JsonIgnore]
        public UsageType UsageType
        {
            get
            {
                // Underscores are stripped, then the text is trimmed and lowercased, so
                // "usage_based", "Usage_Based" and " UsageBased " all become "usagebased"; null
                // becomes an empty string.
                var normalized = (UsageTypeString ?? string.Empty)
                    .Replace("_", string.Empty)
                    .Trim()
                    .ToLowerInvariant();

                // Any text not listed here, including an empty string, falls back to TimeBased
                // instead of failing.
                return normalized switch
                {
                    "usagebased" => UsageType.UsageBased,
                    "hybrid" => UsageType.Hybrid,
                    "periodbased" => UsageType.PeriodBased,
                    _ => UsageType.TimeBased
                };
            }
            set
            {
                // Writes the PascalCase name, so assigning through the enum replaces a value such
                // as "usage_based" with "UsageBased"; an undefined enum value is stored as
                // "TimeBased".
                UsageTypeString = value switch
                {
                    UsageType.TimeBased => "TimeBased",
                    UsageType.UsageBased => "UsageBased",
                    UsageType.Hybrid => "Hybrid",
                    UsageType.PeriodBased => "PeriodBased",
                    _ => "TimeBased"
                };
            }
        }

        /// <summary>Miernik rozliczenia funkcji, np. <c>"tokens"</c>/<c>"requests"</c></summary>
        [JsonProperty("usageKind")]
        public string? UsageKind { get; set; }

        [JsonProperty("includedLimit")]
        public int? IncludedLimit { get; set; }

        [JsonProperty("packagesRemaining")]
        public int? PackagesRemaining { get; set; }

        [JsonProperty("packagesNearestExpiry")]
        public DateTime? PackagesNearestExpiry { get; set; }

        [JsonProperty("packagesTotal")]
        public int? PackagesTotal { get; set; }

        [JsonProperty("packagesValueGrosze")]
        public long? PackagesValueGrosze { get; set; }

        [JsonProperty("packagesRemainingValueGrosze")]
        public long? PackagesRemainingValueGrosze { get; set; }

        [JsonProperty("packagesCurrency")]
        public string? PackagesCurrency { get; set; }

        [JsonProperty("monthlyLimit")]
        public int? MonthlyLimit { get; set; }

        [JsonProperty("currentUsage")]
        public int CurrentUsage { get; set; }

        /// <summary>
        /// Remaining usage within the monthly limit; <see cref="int.MaxValue"/> when there is no limit
        /// </summary>
        [JsonIgnore]
        public int RemainingUsage => MonthlyLimit.HasValue 
            ? Math.Max(0, MonthlyLimit.Value - CurrentUsage) 
            : int.MaxValue;

        [JsonProperty("lastResetDate")]
        public DateTime? LastResetDate { get; set; }

        [JsonProperty("nextResetDate")]
        public DateTime? NextResetDate { get; set; }
        [JsonProperty("resetsMonthly")]
        public bool ResetsMonthly { get; set; } = true;

        [JsonProperty("validTo")]
        public DateTime? ValidTo { get; set; }

        /// <summary>
        /// Recomputed from DateTime.UtcNow on every read, so two reads can differ; null when
        /// ValidTo is missing.
        /// </summary>
        [JsonIgnore]
        public int? RemainingDays => ValidTo.HasValue 
            ? OkresModulu.PozostaloDni(DateTime.UtcNow, ValidTo.Value) 
            : null;

        [JsonIgnore]
        public DateTime? LastValidDay => ValidTo.HasValue
            ? OkresModulu.OstatniDzien(ValidTo.Value)
            : null;

        [JsonIgnore]
        public bool IsPeriodExpired => !OkresModulu.CzyWazny(DateTime.UtcNow, ValidTo);

        [JsonProperty("minTierCode")]
        public string? MinTierCode { get; set; }

        [JsonProperty("isAvailable")]
        public bool IsAvailable { get; set; }

        /// <summary>
        /// True once usage equals the limit, e.g. limit 50 and usage 50 gives true while
        /// RemainingUsage gives 0; with no MonthlyLimit it is always false.
        /// </summary>
        [JsonIgnore]
        public bool IsLimitReached => MonthlyLimit.HasValue && CurrentUsage >= MonthlyLimit.Value;

        /// <summary>
        /// Without a JsonProperty attribute, Newtonsoft uses the property names themselves as JSON
        /// keys for this and Icon.
        /// </summary>
        public int DisplayOrder { get; set; }
        public string? Icon { get; set; }
    }
}
