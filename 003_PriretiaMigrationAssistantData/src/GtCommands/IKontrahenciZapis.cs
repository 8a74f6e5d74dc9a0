using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;

namespace Priretia.MigrationAssistant.Data.GtCommands;

/// <summary>
/// Wynik dezaktywacji kontrahenta. Trzy stany, bo "nic nie zmieniono" ma dwie różne przyczyny:
/// kartoteka już nieaktywna albo taka, której nie ma - ujednolicenie ich w jedno byłoby
/// tym samym błędem co ujednolicanie braku NIP-u z "poprawnym" (patrz kontrahenci.md).
/// </summary>
public interface IKontrahenciZapis
{
    /// <summary>
    /// Returns one of three outcomes, so the caller can tell a changed row from a row that was
    /// already inactive or missing.
    /// </summary>
    Task<WynikDezaktywacji> DezaktywujAsync(IGtSqlSession sql, int khId, CancellationToken ct);
}

/// <summary>
/// Keep the three values separate. Both non-changes report that nothing was written, but for
/// different reasons.
/// </summary>
public enum WynikDezaktywacji
{
    /// <summary>
    /// Only the case where an active record was actually switched off.
    /// </summary>
    Dezaktywowano,

    /// <summary>Kartoteka istnieje, ale już nie jest aktywna - nic do zrobienia, nie błąd.</summary>
    JuzNieaktywna,

    /// <summary>Nie ma takiej kartoteki. Nie utworzono jej ani nie zlecono niczego GT.</summary>
    BrakKartoteki
}
