using System;
using System.Collections.Generic;
using System.Linq;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Pełne informacje o licencji pobrane z serwera.
    /// </summary>
    public class LicenseInfo
    {
        // === Identyfikacja ===
        /// <summary>ID licencji.</summary>
        public int LicenseId { get; set; }
        
        /// <summary>Klucz licencji (np. XXXX-XXXX-XXXX).</summary>
        public string LicenseKey { get; set; } = string.Empty;
        
        /// <summary>ID klienta (licencjobiorcy).</summary>
        public int CustomerId { get; set; }
        
        // === Typ licencji ===
        /// <summary>Typ licencji: "demo", "subscription", "perpetual".</summary>
        public string LicenseType { get; set; } = string.Empty;
        
        /// <summary>Poziom licencji: "demo", "basic", "standard", "premium", "enterprise".</summary>
        public string Tier { get; set; } = string.Empty;
        
        // === Status ===
        /// <summary>Status licencji: "active", "expired", "suspended", "terminated".</summary>
        public string Status { get; set; } = string.Empty;
        
        /// <summary>Czy produkt jest demonstracyjny.</summary>
        public bool IsDemo => LicenseType.Equals("demo", StringComparison.OrdinalIgnoreCase);
        
        /// <summary>Czy licencja jest subskrypcyjna.</summary>
        public bool IsSubscription => LicenseType.Equals("subscription", StringComparison.OrdinalIgnoreCase);
        
        /// <summary>
        /// Czy licencja jest wieczysta (Perpetual).
        /// Licencja uznawana za wieczystą gdy: brak daty wygaśnięcia LUB rok wygaśnięcia >= 2099.
        /// </summary>
        public bool IsPerpetual => !ExpirationDate.HasValue || ExpirationDate.Value.Year >= 2099;
        
        /// <summary>Czy licencja wygasła.</summary>
        public bool IsExpired => ExpirationDate.HasValue && DateTime.UtcNow > ExpirationDate.Value;
        
        /// <summary>Dni do wygaśnięcia (0 = wygasła, int.MaxValue = bez daty wygaśnięcia).</summary>
        public int DaysUntilExpiration
        {
            get
            {
                // No expiration date means "never expires", reported as int.MaxValue so
                // comparisons like "days left < threshold" stay false without a null check.
                if (!ExpirationDate.HasValue) return int.MaxValue;
                // Whole calendar days in UTC, floored at 0. Expiry at 2024-05-10 23:00 checked on
                // 2024-05-10 gives 0 even though the licence is still valid for hours, so 0 does
                // not by itself mean expired.
                return Math.Max(0, (int)(ExpirationDate.Value.Date - DateTime.UtcNow.Date).TotalDays);
            }
        }

        /// <summary>Dni od ostatniej synchronizacji.</summary>
        public int DaysSinceLastSync => (int)(DateTime.UtcNow - LastSyncAt).TotalDays;
        
        // === Wielostanowiskowość / NIP-y ===
        /// <summary>Czy licencja jest wielostanowiskowa (mulit-NIP).</summary>
        public bool IsMultiNip { get; set; }
        
        /// <summary>Limit NIP-ów (1 dla single-NIP, N dla multi-NIP).</summary>
        public int NipLimit { get; set; }
        
        /// <summary>Aktualna liczba NIP-ów w licencji.</summary>
        public int CurrentNipCount { get; set; }
        
        /// <summary>Lista przypisanych NIP-ów.</summary>
        public List<NipAssignment> AssignedNips { get; set; } = new List<NipAssignment>();
        
        /// <summary>NIP licencjobiorcy.</summary>
        public string? Nip { get; set; }
        
        // === Aktywacje ===
        /// <summary>Maksymalna liczba aktywacji.</summary>
        public int MaxActivations { get; set; }
        
        /// <summary>Aktualna liczba aktywacji.</summary>
        public int CurrentActivations { get; set; }
        
        /// <summary>
        /// Czy licencja jest aktywowana na tym stanowisku. null = brak informacji,
        /// false = nie aktywowana na tym stanowisku, true = aktywowana.
        /// </summary>
        public bool? IsActivatedHere { get; set; }
        
        // === Daty ===
        /// <summary>Data aktywacji licencji (pierwszej).</summary>
        public DateTime? ActivationDate { get; set; }
        
        /// <summary>Data wygaśnięcia licencji (null = bezterminowa).</summary>
        public DateTime? ExpirationDate { get; set; }
        
        /// <summary>Ostatnia synchronizacja z serwerem (UTC).</summary>
        public DateTime LastSyncAt { get; set; }
        
        // === Aktualizacje ===
        /// <summary>Czy licencja obejmuje aktualizacje.</summary>
        public bool AllowsUpdates { get; set; }
        
        /// <summary>Wersja, w której zakupiono licencję (major.minor).</summary>
        public string? PurchasedVersion { get; set; }
        
        // === ROZLICZENIA OPARTE NA OPERACJACH ===
        
        /// <summary>
        /// Łączna liczba operacji w aktywnej paczce licencji. Null dla licencji bez paczek operacji.
        /// </summary>
        public int? PackageTotalOperations { get; set; }
        
        /// <summary>Liczba operacji zużytych w bieżącej paczce.</summary>
        public int PackageUsedOperations { get; set; }
        
        /// <summary>
        /// Liczba operacji pozostałych w bieżącej paczce.
        /// Obliczane jako PackageTotalOperations - PackageUsedOperations. Null gdy PackageTotalOperations jest null.
        /// </summary>
        public int? PackageRemainingOperations
        {
            get
            {
                // Without a package total there is nothing to subtract from, so null is returned
                // rather than a negative count.
                if (!PackageTotalOperations.HasValue) return null;
                // Not clamped: if used exceeds total (e.g. 100 total, 103 used) the result is -3,
                // which callers must treat as exhausted.
                return PackageTotalOperations.Value - PackageUsedOperations;
            }
        }
        
        // === STRIPE SUBSCRIPTION INFO ===
        /// <summary>ID Subskrypcji Stripe.</summary>
        public string? StripeSubscriptionId { get; set; }

        /// <summary>Status subskrypcji Stripe (np. active, canceled, past_due).</summary>
        public string? StripeSubscriptionStatus { get; set; }

        /// <summary>Data końca bieżącego okresu płatności Stripe.</summary>
        public DateTime? SubscriptionCurrentPeriodEnd { get; set; }

        // === LIMITY OFFLINE ===

        /// <summary>
        /// Maksymalna liczba dni offline przekazana przez serwer. Null = wartość nieznana.
        /// </summary>
        public int? OfflineMaxDaysZSerwera { get; set; }

        /// <summary>Liczba dni przed wygaśnięciem, od której należy ostrzegać.</summary>
        public int ExpirationWarningDays { get; set; }

        /// <summary>
        /// Null means the renewal setting is unknown, not that it is off.
        /// </summary>
        public bool? AutoRenew { get; set; }

        // === Funkcje i okresy ===
        /// <summary>Funkcje objęte licencją.</summary>
        public List<FeatureInfo> Features { get; set; } = new List<FeatureInfo>();

        /// <summary>Okres karencji w dniach.</summary>
        public int GracePeriodDays { get; set; } = 7;

        /// <summary>Maksymalna liczba dni pracy bez połączenia.</summary>
        public int OfflineMaxDays { get; set; } = 30;
    }
}
