/*
 * Four usage modes numbered 0 to 3; TimeBased is the default value.
 */
namespace ZensaLor.SDK.Client.Core.Models;

public enum UsageType
{
    TimeBased,
    UsageBased,
    Hybrid,
    PeriodBased
}
