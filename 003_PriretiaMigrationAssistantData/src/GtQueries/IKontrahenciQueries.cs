using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;

namespace Priretia.MigrationAssistant.Data.GtQueries;

/// <summary>
/// Zapytania do kartotek kontrahentów.
/// </summary>
public interface IKontrahenciQueries
{
    /// <summary>
    /// Number of active customer records. How "active" is decided lies in the implementation, not
    /// in this contract.
    /// </summary>
    Task<int> LiczbaAktywnychAsync(IGtSqlSession sql, CancellationToken ct);

    /// <summary>
    /// Aktywni kontrahenci nie pojawiający się na żadnym dokumencie od granicy <c>granica</c>.
    ///
    /// <para><c>typyDokumentow</c>: lista dozwolona, nie zakazana - nie znamy listy wszystkich
    /// dokumentów ani tego, które nadal występują.</para>
    /// </summary>
    Task<IReadOnlyList<KontrahentBezDokumentow>> BezDokumentowOdAsync(
        IGtSqlSession sql, DateTime granica, IEnumerable<string> typyDokumentow, CancellationToken ct);

    /// <summary>
    /// Identyfikatory wszystkich kontrahentów z określoną cechą.
    /// </summary>
    Task<IReadOnlyList<int>> ZCechaAsync(IGtSqlSession sql, int cechaId, CancellationToken ct);
}
