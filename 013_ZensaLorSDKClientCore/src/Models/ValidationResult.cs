/*
 * Holds one validation answer. Server flags and counters are plain settable properties, while
 * HasWarnings, IsBlocked, ShouldShowDialog and GracePeriodInfo.IsInGracePeriod are recomputed from
 * Status or the day counts on each read.
 */
using System;

namespace ZensaLor.SDK.Client.Core.Models;

public class ValidationResult
{
    public bool IsValid { get; set; }

    public LicenseStatus Status { get; set; }

    public LicenseInfo? License { get; set; }

    public string? ErrorCode { get; set; }

    public string? ErrorMessage { get; set; }

    public int DaysSinceLastSync { get; set; }

    public int DaysUntilExpiration { get; set; }

    public bool RequiresSynchronization { get; set; }

    public GracePeriodInfo? GracePeriod { get; set; }

    public bool HasWarnings => Status == LicenseStatus.Warning;

    public string? WarningMessage { get; set; }

    public bool IsOffline { get; set; }

    /// <summary>
    /// Serwer licencji nie odpowiedział.
    /// </summary>
    public bool ServerNieodpowiedzial { get; set; }

    public int OfflineMaxDays { get; set; }

    public int OfflineDaysRemaining { get; set; }

    /// <summary>
    /// Porównanie zegara stanowiska z czasem odniesienia.
    /// </summary>
    public ZegarOdniesienia? ZegarOdniesienia { get; set; }

    /// <summary>
    /// Four statuses count as blocked; Warning and every other status do not. ShouldShowDialog is
    /// therefore true for exactly Warning plus these four.
    /// </summary>
    public bool IsBlocked => Status == LicenseStatus.Blocked ||
                            Status == LicenseStatus.Invalid ||
                            Status == LicenseStatus.Suspended ||
                            Status == LicenseStatus.Expired;

    public bool ShouldShowDialog => HasWarnings || IsBlocked;
}

public class GracePeriodInfo
{
    public int DaysRemaining { get; set; }

    public int TotalDays { get; set; }

    public DateTime Deadline { get; set; }

    /// <summary>
    /// True only when 1 to TotalDays days remain. For example, with TotalDays 7, a value of 0 or 8
    /// gives false.
    /// </summary>
    public bool IsInGracePeriod => DaysRemaining > 0 && DaysRemaining <= TotalDays;

    public string Reason { get; set; } = string.Empty;
}
