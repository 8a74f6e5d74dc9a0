namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Cena poziomu produktu.
    /// </summary>
    public class PriceInfo
    {
        /// <summary>ID w bazie.</summary>
        public int Id { get; set; }

        /// <summary>Rodzaj ceny.</summary>
        public string PriceType { get; set; } = string.Empty;

        /// <summary>Kwota.</summary>
        public decimal Amount { get; set; }

        /// <summary>Waluta.</summary>
        public string Currency { get; set; } = "PLN";

        /// <summary>Okres rozliczeniowy w miesiącach.</summary>
        public int? BillingPeriodMonths { get; set; }

        /// <summary>Procent rabatu.</summary>
        public decimal? DiscountPercentage { get; set; }

        /// <summary>Okres próbny w dniach.</summary>
        public int? TrialPeriodDays { get; set; }

        /// <summary>Tekst promocyjny.</summary>
        public string? PromoText { get; set; }

        /// <summary>ID ceny Stripe.</summary>
        public string? StripePriceId { get; set; }

        /// <summary>Cena do wyświetlenia przygotowana przez serwer.</summary>
        public string DisplayPrice { get; set; } = string.Empty;

        /// <summary>Etykieta do wyświetlenia.</summary>
        public string? DisplayLabel { get; set; }

        /// <summary>Częstotliwość rozliczeń.</summary>
        public string BillingFrequency { get; set; } = string.Empty;

        /// <summary>Cena do wyświetlenia; gdy serwer jej nie podał, kwota z walutą.</summary>
        public string FormattedPrice => DisplayPrice != string.Empty
            ? DisplayPrice
            : string.Format("{0:N2} {1}", Amount, Currency);
    }
}
