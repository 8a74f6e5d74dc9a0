/*
 * Reports a license status change. CurrentStatus is read from the required result, and the
 * previous status may be null.
 */
using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    public class LicenseStateChangedEventArgs : EventArgs
    {
        public LicenseStatus? PreviousStatus { get; }
        public ValidationResult Result { get; }

        public LicenseStatus CurrentStatus => Result.Status;

        public LicenseStateChangedEventArgs(LicenseStatus? previousStatus, ValidationResult result)
        {
            PreviousStatus = previousStatus;
            Result = result ?? throw new ArgumentNullException(nameof(result));
        }
    }
}
