/*
 * Declares DomknijZamowienieAsync, which acts on a document id inside an ISferaSession in one of
 * two TrybDomkniecia modes and yields a string.
 */
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;

namespace Priretia.MigrationAssistant.Sfera.Repositories
{
    public enum TrybDomkniecia
    {
        Anuluj,
        OznaczJakoZrealizowane
    }

    public interface IDokumentySfera
    {
        Task<string> DomknijZamowienieAsync(ISferaSession sesja, int dokId, TrybDomkniecia tryb, CancellationToken ct);
    }
}
