/*
 * Carries the license state read from the licensing service and derives flags and counters from
 * it, while NipAssignment describes one tax number bound to the license. Stored values stay as
 * received, and only the computed properties apply rules. Every computed property that depends on
 * time reads DateTime.UtcNow on each access, so two reads can differ. Only KluczStanowiska and
 * OsobnyTerminPodstawy carry JsonIgnore, so Newtonsoft.Json writes the other get-only properties
 * when the object is serialized.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZensaLor.SDK.Client.Core.Models
{
    public class LicenseInfo
    {
        public int LicenseId { get; set; }
        public int CustomerId { get; set; }
        public string LicenseKey { get; set; } = string.Empty;

        public RodzajKluczaLicencji RodzajKlucza { get; set; }

        /// <summary>
        /// Zgodność wsteczna ze starszą właściwością. Pozostaje <c>true</c> tylko
        /// dla klucza <see cref="RodzajKluczaLicencji.KluczStanowiska"/>.
        /// </summary>
        [JsonIgnore]
        public bool KluczStanowiska => RodzajKlucza == RodzajKluczaLicencji.KluczStanowiska;

        public AktywacjaZKonta? AktywacjaZKonta { get; set; }
        public string? Nip { get; set; }
        public bool IsMultiNip { get; set; }
        public int NipLimit { get; set; }
        public int CurrentNipCount { get; set; }
        public int MaxActivations { get; set; }
        public int CurrentActivations { get; set; }
        public bool? IsActivatedHere { get; set; }
        public bool AllowsUpdates { get; set; }
        public string? PurchasedVersion { get; set; }
        public DateTime? ActivationDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string LicenseType { get; set; } = string.Empty;
        public string Tier { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public DateTime LastSyncAt { get; set; }

        public int? PackageTotalOperations { get; set; }
        public int PackageUsedOperations { get; set; }
        /// <summary>
        /// Null when the package total is unknown. The value is not clamped, so a total of 100 with
        /// 120 used gives -20.
        /// </summary>
        public int? PackageRemainingOperations
        {
            get
            {
                var total = PackageTotalOperations;
                return total.HasValue ? total.Value - PackageUsedOperations : (int?)null;
            }
        }

        public string? StripeSubscriptionId { get; set; }
        public string? StripeSubscriptionStatus { get; set; }
        public DateTime? SubscriptionCurrentPeriodEnd { get; set; }

        public int? OfflineMaxDaysZSerwera { get; set; }
        public int ExpirationWarningDays { get; set; }
        public bool? AutoRenew { get; set; }
        public DateTime? BaseExpirationDate { get; set; }

        /// <summary>
        /// Termin podstawowych funkcji, jeżeli jest wcześniejszy niż termin całej licencji.
        /// <see langword="null"/> w każdym innym przypadku.
        /// </summary>
        [JsonIgnore]
        public DateTime? OsobnyTerminPodstawy =>
            BaseExpirationDate is { } podstawa && ExpirationDate is { } termin && podstawa < termin
                ? podstawa : null;

        public bool IsDemo => LicenseType.Equals("demo", StringComparison.OrdinalIgnoreCase);
        public bool IsSubscription => LicenseType.Equals("subscription", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// A missing expiration date, or one in year 2099 or later, counts as perpetual. This does
        /// not change IsExpired or DaysUntilExpiration.
        /// </summary>
        public bool IsPerpetual => ExpirationDate == null || ExpirationDate.Value.Year >= 2099;
        /// <summary>
        /// Compares the raw ExpirationDate with the UTC clock whatever its DateTimeKind. A null
        /// date never counts as expired.
        /// </summary>
        public bool IsExpired => ExpirationDate.HasValue && DateTime.UtcNow > ExpirationDate.Value;
        /// <summary>
        /// Counts calendar days between the date parts only. An expiration at 08:00 on the 10th,
        /// read at 23:00 on the 8th, gives 2. A past date gives 0, and a missing date gives
        /// int.MaxValue.
        /// </summary>
        public int DaysUntilExpiration => ExpirationDate.HasValue ? Math.Max(0, (int)(ExpirationDate.Value.Date - DateTime.UtcNow.Date).TotalDays) : int.MaxValue;
        /// <summary>
        /// Truncates toward zero, so 47 hours gives 1. An unset LastSyncAt (DateTime.MinValue)
        /// yields a very large count, and a sync time in the future yields zero or a negative
        /// number.
        /// </summary>
        public int DaysSinceLastSync => (int)(DateTime.UtcNow - LastSyncAt).TotalDays;

        public List<NipAssignment> AssignedNips { get; set; } = new();
        public List<FeatureInfo> Features { get; set; } = new();
        /// <summary>
        /// These defaults stay in effect only when the incoming data does not supply a value.
        /// </summary>
        public int GracePeriodDays { get; set; } = 7;
        public int OfflineMaxDays { get; set; } = 30;
    }

    public class NipAssignment
    {
        public int Id { get; set; }
        public string Nip { get; set; } = string.Empty;
        public string? CompanyName { get; set; }
        public DateTime ActivationDate { get; set; }
        public bool IsActive { get; set; }
    }
}
