using System;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// Opcje klienta SDK
    /// </summary>
    public class LicenseClientOptions
    {
        /// <summary>
        /// Upper bound for FallbackOfflineMaxDays in Validate; its error message states that the
        /// server enforces the same limit.
        /// </summary>
        public const int MaksymalneDniBezPolaczenia = 30;

        public string ApiUrl { get; set; } = string.Empty;

        public string ProgramName { get; set; } = string.Empty;

        public string ProgramSecret { get; set; } = string.Empty;

        public string ProgramVersion { get; set; } = "1.0.0";

        public int ProductId { get; set; } = 1;

        public TimeSpan SwiezoscLicznikowFunkcji { get; set; } = TimeSpan.FromSeconds(15);

        public TimeSpan HttpTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Validate accepts 0 through MaksymalneDniBezPolaczenia, so 0 passes, 30 passes and 31
        /// throws.
        /// </summary>
        public int FallbackOfflineMaxDays { get; set; } = 14;

        /// <summary>
        /// Only rejected when negative; Validate sets no upper limit and does not compare it with
        /// FallbackOfflineMaxDays.
        /// </summary>
        public int OfflineWarningLeadDays { get; set; } = 3;

        public TimeSpan ValidationCacheDuration { get; set; } = TimeSpan.FromSeconds(60);

        public bool EnableNtpValidation { get; set; } = true;

        public TimeSpan NtpTimeout { get; set; } = TimeSpan.FromSeconds(3);

        public TimeSpan NtpTolerance { get; set; } = TimeSpan.FromMinutes(30);

        public bool RequireHttps { get; set; } = true;

        public string? NipPodmiotu { get; set; }

        public bool EnableAntiDebug { get; set; } = false;

        /// <summary>
        /// Null by default.
        /// </summary>
        public HttpMessageHandler? HttpMessageHandler { get; set; }

        /// <summary>
        /// Defaults to NullLogger.Instance, so code using it needs no null check unless a caller
        /// assigns null.
        /// </summary>
        public ILogger Logger { get; set; } = NullLogger.Instance;

        /// <summary>
        /// Checks run in a fixed order and the first failure throws, so settings with both ApiUrl
        /// and ProgramName blank report only ApiUrl.
        /// </summary>
        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(ApiUrl))
            {
                throw new System.ArgumentException("ApiUrl jest wymagany.", nameof(ApiUrl));
            }
            if (string.IsNullOrWhiteSpace(ProgramName))
            {
                throw new System.ArgumentException("ProgramName jest wymagany.", nameof(ProgramName));
            }
            if (string.IsNullOrWhiteSpace(ProgramSecret))
            {
                throw new System.ArgumentException("ProgramSecret jest wymagany.", nameof(ProgramSecret));
            }
            if (RequireHttps && !ApiUrl.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase))
            {
                throw new System.Security.SecurityException(
                    "API URL must use HTTPS protocol. HTTP is not allowed for security reasons.");
            }
            if (FallbackOfflineMaxDays < 0)
            {
                throw new System.ArgumentException("FallbackOfflineMaxDays nie moze byc ujemny.", nameof(FallbackOfflineMaxDays));
            }
            if (FallbackOfflineMaxDays > MaksymalneDniBezPolaczenia)
            {
                throw new System.ArgumentException(
                    $"FallbackOfflineMaxDays nie moze przekraczac {MaksymalneDniBezPolaczenia} dni - taka sama granice wymusza serwer.",
                    nameof(FallbackOfflineMaxDays));
            }
            if (OfflineWarningLeadDays < 0)
            {
                throw new System.ArgumentException("OfflineWarningLeadDays nie moze byc ujemny.", nameof(OfflineWarningLeadDays));
            }
        }
    }
}
