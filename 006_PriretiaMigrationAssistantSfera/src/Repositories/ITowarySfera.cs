/*
 * Contract for goods records, implemented by TowarySfera. It covers deactivation with a flag,
 * sales and purchase units, and VAT rate ids with a CN code, all by record id.
 */
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Sfera.Repositories
{
    /// <summary>Kartoteki towarów.</summary>
    public interface ITowarySfera
    {
        Task<bool> DezaktywujAsync(ISferaSession sesja, int twId, TrybDezaktywacji tryb, string nazwaFlagi,
            CancellationToken ct);

        Task<string> UstawJednostkiAsync(ISferaSession sesja, int twId, string jmSprzedazy, string jmZakupu,
            CancellationToken ct);

        /// <summary>
        /// Nullable rate ids let a caller leave either rate as stored.
        /// </summary>
        Task<string> UstawVatICnAsync(ISferaSession sesja, int twId, int? vatSprzedazyId, int? vatZakupuId,
            string kodCn, CancellationToken ct);
    }
}
