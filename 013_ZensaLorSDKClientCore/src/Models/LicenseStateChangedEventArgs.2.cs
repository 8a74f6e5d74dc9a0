/*
 * Event data pairing an optional previous license status with a required validation result, which
 * supplies the current status.
 */
using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    public class LicenseStateChangedEventArgs : EventArgs
    {
        public LicenseStateChangedEventArgs(LicenseStatus? previousStatus, ValidationResult result)
        {
            PreviousStatus = previousStatus;
            // A null result throws, so CurrentStatus never dereferences null.
            Result = result ?? throw new ArgumentNullException(nameof(result));
        }

        public LicenseStatus? PreviousStatus { get; }

        public ValidationResult Result { get; }

        public LicenseStatus CurrentStatus => Result.Status;
    }
}
