using System;
using Newtonsoft.Json;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Informacje o funkcji licencji z API.
    /// </summary>
    public class FeatureInfo
    {
        /// <summary>Identyfikator funkcji.</summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>Kod funkcji (np. "API_ACCESS", "EXPORT_PDF").</summary>
        [JsonProperty("featureCode")]
        public string FeatureCode { get; set; } = string.Empty;

        /// <summary>Nazwa funkcji do wyświetlenia.</summary>
        [JsonProperty("featureName")]
        public string FeatureName { get; set; } = string.Empty;

        /// <summary>Opis funkcji.</summary>
        [JsonProperty("description")]
        public string? Description { get; set; }

        /// <summary>Kategoria funkcji (np. "Reports", "Integration").</summary>
        [JsonProperty("category")]
        public string? Category { get; set; }

        /// <summary>Typ rozliczenia jako string ("TimeBased", "UsageBased", "Hybrid", "PeriodBased").</summary>
        [JsonProperty("usageType")]
        public string UsageTypeString { get; set; } = "TimeBased";

        /// <summary>Typ rozliczenia jako enum.</summary>
        [JsonIgnore]
        public UsageType UsageType
        {
            // Underscores are removed, then the text is trimmed and lowercased, so "USAGE_BASED",
            // "usage_based" and " UsageBased " all map to UsageBased. Null, "TimeBased" and any
            // unknown text give TimeBased.
            get => (UsageTypeString ?? string.Empty).Replace("_", string.Empty).Trim().ToLowerInvariant() switch
            {
                "usagebased" => UsageType.UsageBased,
                "hybrid" => UsageType.Hybrid,
                "periodbased" => UsageType.PeriodBased,
                _ => UsageType.TimeBased
            };
            // Writes the PascalCase form, so a value that is set reads back unchanged. Only
            // UsageTypeString is serialized, because the enum property is ignored by JSON. Values
            // outside the enum are stored as "TimeBased".
            set => UsageTypeString = value switch
            {
                UsageType.TimeBased => "TimeBased",
                UsageType.UsageBased => "UsageBased",
                UsageType.Hybrid => "Hybrid",
                UsageType.PeriodBased => "PeriodBased",
                _ => "TimeBased"
            };
        }

        /// <summary>Rodzaj zużycia funkcji.</summary>
        [JsonProperty("usageKind")]
        public string? UsageKind { get; set; }

        /// <summary>Limit użyć zawarty w licencji. Null = nieograniczone.</summary>
        [JsonProperty("includedLimit")]
        public int? IncludedLimit { get; set; }

        /// <summary>Ile pakietów tej funkcji jest jeszcze ważnych.</summary>
        [JsonProperty("packagesRemaining")]
        public int? PackagesRemaining { get; set; }

        /// <summary>Najbliższe wygaśnięcie spośród ważnych pakietów tej funkcji.</summary>
        [JsonProperty("packagesNearestExpiry")]
        public DateTime? PackagesNearestExpiry { get; set; }

        /// <summary>Łączna liczba pakietów tej funkcji.</summary>
        [JsonProperty("packagesTotal")]
        public int? PackagesTotal { get; set; }

        /// <summary>Wartość pakietów tej funkcji w groszach.</summary>
        [JsonProperty("packagesValueGrosze")]
        public long? PackagesValueGrosze { get; set; }

        /// <summary>Pozostała wartość pakietów tej funkcji w groszach.</summary>
        [JsonProperty("packagesRemainingValueGrosze")]
        public long? PackagesRemainingValueGrosze { get; set; }

        /// <summary>Waluta wartości pakietów tej funkcji.</summary>
        [JsonProperty("packagesCurrency")]
        public string? PackagesCurrency { get; set; }

        /// <summary>Miesięczny limit użyć.</summary>
        [JsonProperty("monthlyLimit")]
        public int? MonthlyLimit { get; set; }

        /// <summary>Aktualne zużycie w bieżącym okresie.</summary>
        [JsonProperty("currentUsage")]
        public int CurrentUsage { get; set; }

        /// <summary>Pozostałe użycia (MonthlyLimit - CurrentUsage).</summary>
        [JsonIgnore]
        public int RemainingUsage => MonthlyLimit == null ? int.MaxValue : Math.Max(0, MonthlyLimit.Value - CurrentUsage);

        /// <summary>Data ostatniego resetowania miesięcznego.</summary>
        [JsonProperty("lastResetDate")]
        public DateTime? LastResetDate { get; set; }

        /// <summary>Data kolejnego resetowania miesięcznego.</summary>
        [JsonProperty("nextResetDate")]
        public DateTime? NextResetDate { get; set; }

        /// <summary>Źródło dostępu do funkcji.</summary>
        [JsonProperty("source")]
        public string? Source { get; set; }

        /// <summary>Czy funkcja pochodzi z poziomu licencji.</summary>
        [JsonIgnore]
        public bool JestPodstawa =>
            string.Equals(Source, "poziom", StringComparison.OrdinalIgnoreCase);

        /// <summary>Czy limit funkcji odnawia się co miesiąc.</summary>
        [JsonProperty("resetsMonthly")]
        public bool ResetsMonthly { get; set; } = true;

        /// <summary>Jednostka użycia (np. "operations", "documents", "API calls").</summary>
        [JsonProperty("usageUnit")]
        public string UsageUnit { get; set; } = "operations";

        /// <summary>Data, do której funkcja jest ważna; null = bezterminowo.</summary>
        [JsonProperty("validTo")]
        public DateTime? ValidTo { get; set; }

        /// <summary>Ostatni dzień ważności funkcji wyliczony z <see cref="ValidTo"/>.</summary>
        [JsonIgnore]
        public DateTime? LastValidDay => null != ValidTo
            ? ZensaLor.SDK.Client.Core.Core.OkresModulu.OstatniDzien(ValidTo.Value)
            : (DateTime?)null;

        /// <summary>Ile dni do końca ważności funkcji; <c>null</c> = bezterminowa.</summary>
        [JsonIgnore]
        public int? RemainingDays => ValidTo.HasValue
            ? ZensaLor.SDK.Client.Core.Core.OkresModulu.PozostaloDni(DateTime.UtcNow, ValidTo.Value)
            : (int?)null;

        /// <summary>Czy okres ważności funkcji się skończył.</summary>
        [JsonIgnore]
        public bool IsPeriodExpired =>
            !ZensaLor.SDK.Client.Core.Core.OkresModulu.CzyWazny(DateTime.UtcNow, ValidTo);

        /// <summary>Kod najniższego planu wymaganego dla funkcji (np. "professional", "enterprise").</summary>
        [JsonProperty("minTierCode")]
        public string? MinTierCode { get; set; }

        /// <summary>Czy funkcja jest dostępna w ramach bieżącej licencji i planu?</summary>
        [JsonProperty("isAvailable")]
        public bool IsAvailable { get; set; }

        /// <summary>Czy osiągnięto miesięczny limit użyć funkcji?</summary>
        [JsonIgnore]
        public bool IsLimitReached => MonthlyLimit.HasValue && CurrentUsage >= MonthlyLimit.Value;

        /// <summary>Kolejność wyświetlania.</summary>
        public int DisplayOrder { get; set; }

        /// <summary>Ikona funkcji (opcjonalna).</summary>
        public string? Icon { get; set; }
    }
}
