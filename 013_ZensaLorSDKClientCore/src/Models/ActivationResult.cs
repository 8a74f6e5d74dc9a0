using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Activation result from server
    /// </summary>
    public class ActivationResult
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
        public string? ErrorCode { get; set; }

        /// <summary>
        /// Activation ID
        /// </summary>
        public int? ActivationId { get; set; }

        /// <summary>
        /// License key that was activated
        /// </summary>
        public string? LicenseKey { get; set; }

        /// <summary>
        /// Activation date
        /// </summary>
        public DateTime? ActivationDate { get; set; }

        /// <summary>
        /// Complete license information
        /// </summary>
        public LicenseInfo? License { get; set; }

        public int DeviceId { get; set; }

        public string? DeviceFingerprint { get; set; }

        public int CurrentActivations { get; set; }

        public int MaxActivations { get; set; }

        /// <summary>
        /// With a MaxActivations of zero or less there is no limit, so this is always false; for
        /// example 3 of 3 is reached and 2 of 3 is not.
        /// </summary>
        public bool IsLimitReached => MaxActivations > 0 && CurrentActivations >= MaxActivations;
    }
}
