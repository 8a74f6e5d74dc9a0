/*
 * Six license states, implicitly numbered 0 to 5 in declared order.
 */
namespace ZensaLor.SDK.Client.Core.Models;

public enum LicenseStatus
{
    Valid,
    Warning,
    Blocked,
    Invalid,
    Suspended,
    Expired
}
