using System.Collections.Generic;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Plan/poziom produktu z cenami i uprawnieniami.
    /// </summary>
    public class TierInfo
    {
        /// <summary>ID w bazie.</summary>
        public int Id { get; set; }

        /// <summary>Kod poziomu.</summary>
        public string TierCode { get; set; } = string.Empty;

        /// <summary>Nazwa poziomu.</summary>
        public string TierName { get; set; } = string.Empty;

        /// <summary>Opis poziomu.</summary>
        public string? Description { get; set; }

        /// <summary>Limit NIP-ów (null = bez limitu).</summary>
        public int? MaxNips { get; set; }

        /// <summary>Limit urządzeń (null = bez limitu).</summary>
        public int? MaxDevices { get; set; }

        /// <summary>Kolejność wyświetlania.</summary>
        public int DisplayOrder { get; set; }

        /// <summary>Czy poziom jest domyślny.</summary>
        public bool IsDefault { get; set; }

        /// <summary>Czy poziom jest demonstracyjny.</summary>
        public bool IsDemoTier { get; set; }

        /// <summary>Czas trwania wersji demonstracyjnej w dniach.</summary>
        public int? DemoDurationDays { get; set; }

        /// <summary>ID produktu Stripe.</summary>
        public string? StripeProductId { get; set; }

        /// <summary>Ceny poziomu.</summary>
        public List<PriceInfo> Prices { get; set; } = new List<PriceInfo>();

        /// <summary>Funkcje objęte poziomem.</summary>
        public List<string> IncludedFeatures { get; set; } = new List<string>();

        /// <summary>Funkcje wyłączone z poziomu.</summary>
        public List<string> ExcludedFeatures { get; set; } = new List<string>();
    }
}
