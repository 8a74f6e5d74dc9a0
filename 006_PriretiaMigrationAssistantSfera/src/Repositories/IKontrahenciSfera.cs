/*
 * Contract for contractor records in a session: DezaktywujAsync takes a TrybDezaktywacji mode and
 * flag name and yields a bool, and OpisKartotekiAsync yields a string per record id.
 */
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Sfera.Repositories
{
    /// <summary>Kartoteki kontrahentów.</summary>
    public interface IKontrahenciSfera
    {
        Task<bool> DezaktywujAsync(ISferaSession sesja, int khId, TrybDezaktywacji tryb, string nazwaFlagi,
            CancellationToken ct);

        Task<string> OpisKartotekiAsync(ISferaSession sesja, int khId, CancellationToken ct);
    }
}
