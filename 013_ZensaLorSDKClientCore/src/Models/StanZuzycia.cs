/*
 * Five outcomes of a usage report, implicitly numbered 0 to 4.
 */
namespace ZensaLor.SDK.Client.Core.Models;

/// <summary>Stan zgłoszenia zużycia.</summary>
public enum StanZuzycia
{
    Zgloszone,
    Odmowa,
    Zbuforowane,
    Utracone,
    Pominiete
}
