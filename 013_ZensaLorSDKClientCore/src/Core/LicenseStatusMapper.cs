/*
 * Translates server-side strings into the SDK's LicenseStatus. Error codes and license status
 * values are trimmed and upper-cased before they are compared, so case and surrounding spaces do
 * not matter. DotyczyLicencji tells whether an error code concerns the license at all,
 * FromErrorCode turns such a code into a status, and FromLicenseStatusField reads the Status field
 * of license data, which LicensePolicy.BuildOnlineResult uses to decide on a blocked result.
 * IsBlocking says which statuses stop the program.
 */
using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// Mapuje odpowiedz serwera (pole <c>Status</c> w Data plus pole <c>ErrorCode</c> w Error) na
    /// <see cref="LicenseStatus"/>.
    /// </summary>
    public static class LicenseStatusMapper
    {
        /// <summary>
        /// Czy kod bledu serwera dotyczy licencji.
        /// </summary>
        public static bool DotyczyLicencji(string? errorCode)
        {
            // Null, empty and whitespace-only codes are not license errors.
            if (string.IsNullOrWhiteSpace(errorCode))
            {
                return false;
            }
            // Example: " license_expired " becomes "LICENSE_EXPIRED" and matches.
            switch (errorCode.Trim().ToUpperInvariant())
            {
                case "LICENSE_SUSPENDED":
                case "NIP_LIMIT_REACHED":
                case "LICENSE_NOT_FOUND":
                case "SUSPENDED":
                case "PAYMENT_REQUIRED":
                case "NIP_NOT_ASSIGNED":
                case "PROGRAM_MISMATCH":
                case "PAYMENT_FAILED":
                case "DEVICE_BLOCKED":
                case "SUBSCRIPTION_PAST_DUE":
                case "SUBSCRIPTION_CANCELED":
                case "LICENSE_NOT_YET_VALID":
                case "DEVICE_LIMIT_EXCEEDED":
                case "NIP_DATABASE_MISMATCH":
                case "LICENSE_EXPIRED":
                case "EXPIRED":
                case "DEVICE_NOT_ACTIVATED":
                case "FINGERPRINT_MISMATCH":
                case "NIP_MISMATCH":
                case "TIME_MANIPULATION_DETECTED":
                case "SYNC_REQUIRED":
                case "NO_LICENSE":
                case "INVALID_LICENSE_KEY":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Mapuje kod bledu serwera na status licencji. Nieznany albo pusty kod daje <c>Invalid</c>.
        /// </summary>
        public static LicenseStatus FromErrorCode(string? errorCode)
        {
            // An absent code maps to Invalid, the same as an unknown one.
            if (string.IsNullOrWhiteSpace(errorCode))
            {
                return LicenseStatus.Invalid;
            }
            // The same normalization as DotyczyLicencji, so both methods treat a code the same
            // regardless of case or spacing.
            switch (errorCode.Trim().ToUpperInvariant())
            {
                // Payment and subscription arrears count as Suspended.
                case "LICENSE_SUSPENDED":
                case "SUSPENDED":
                case "PAYMENT_REQUIRED":
                case "PAYMENT_FAILED":
                case "SUBSCRIPTION_PAST_DUE":
                    return LicenseStatus.Suspended;
                // A canceled subscription is reported as Expired, not Suspended.
                case "SUBSCRIPTION_CANCELED":
                case "LICENSE_EXPIRED":
                case "EXPIRED":
                    return LicenseStatus.Expired;
                // Device, tax-number, fingerprint, time and sync problems all become Blocked.
                case "NIP_LIMIT_REACHED":
                case "NIP_NOT_ASSIGNED":
                case "DEVICE_BLOCKED":
                case "DEVICE_LIMIT_EXCEEDED":
                case "NIP_DATABASE_MISMATCH":
                case "DEVICE_NOT_ACTIVATED":
                case "FINGERPRINT_MISMATCH":
                case "NIP_MISMATCH":
                case "TIME_MANIPULATION_DETECTED":
                case "SYNC_REQUIRED":
                    return LicenseStatus.Blocked;
                // These explicit cases give the same result as the default. Codes that
                // DotyczyLicencji accepts but this switch does not list, such as
                // LICENSE_NOT_YET_VALID, also end up as Invalid.
                case "LICENSE_NOT_FOUND":
                case "PROGRAM_MISMATCH":
                case "NO_LICENSE":
                case "INVALID_LICENSE_KEY":
                    return LicenseStatus.Invalid;
                default:
                    return LicenseStatus.Invalid;
            }
        }

        /// <summary>
        /// Status z pola licencji. <c>null</c>, kiedy serwer nie przyslal pola Status albo ma ono wartosc "Active".
        /// </summary>
        public static LicenseStatus? FromLicenseStatusField(string? licenseStatus)
        {
            // A missing field gives null, which callers treat as no blocking status.
            if (string.IsNullOrWhiteSpace(licenseStatus))
            {
                return null;
            }

            // Example: "revoked" maps to Blocked; any value not listed here maps to null, like
            // "Active".
            switch (licenseStatus.Trim().ToUpperInvariant())
            {
                case "SUSPENDED":
                    return LicenseStatus.Suspended;
                case "EXPIRED":
                    return LicenseStatus.Expired;
                case "BLOCKED":
                case "REVOKED":
                    return LicenseStatus.Blocked;
                case "ACTIVE":
                    // Serwer potwierdza aktywnosc.
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Czy status licencji blokuje prace programu.
        /// </summary>
        public static bool IsBlocking(LicenseStatus status)
        {
            // Any other status, such as Valid or Warning, does not block.
            return status == LicenseStatus.Blocked ||
                   status == LicenseStatus.Invalid ||
                   status == LicenseStatus.Suspended ||
                   status == LicenseStatus.Expired;
        }
    }
}
