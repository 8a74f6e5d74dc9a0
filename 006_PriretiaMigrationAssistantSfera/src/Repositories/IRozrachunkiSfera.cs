/*
 * Declares the asynchronous settlement operations on finance entries. Each one runs inside an
 * ISferaSession, accepts cancellation and yields a string. Most take a finance id, an amount and a
 * RodzajRozrachunku, and the Rozlicz and Uzupelnij methods add a date and title text. Each of
 * those two has a Proba counterpart with identical parameters.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;

namespace Priretia.MigrationAssistant.Sfera.Repositories
{
    /// <summary>Strona rozrachunku.</summary>
    public enum RodzajRozrachunku
    {
        Naleznosc,
        Zobowiazanie
    }

    public interface IRozrachunkiSfera
    {
        Task<string> ZamknijResztaAsync(ISferaSession sesja, int finId, decimal kwota,
            RodzajRozrachunku rodzaj, CancellationToken ct);

        Task<string> RozliczSplataAsync(ISferaSession sesja, int finId, decimal kwota,
            RodzajRozrachunku rodzaj, DateTime data, string tytulem, CancellationToken ct);

        Task<string> ProbaRozliczeniaAsync(ISferaSession sesja, int finId, decimal kwota,
            RodzajRozrachunku rodzaj, DateTime data, string tytulem, CancellationToken ct);

        Task<string> UzupelnijRozrachunekAsync(ISferaSession sesja, int finIdSplaty, decimal kwota,
            RodzajRozrachunku rodzaj, DateTime data, string tytulem, CancellationToken ct);

        Task<string> ProbaUzupelnieniaAsync(ISferaSession sesja, int finIdSplaty, decimal kwota,
            RodzajRozrachunku rodzaj, DateTime data, string tytulem, CancellationToken ct);

        /// <summary>
        /// Takes two finance ids, one per side, so the side of each id comes from its parameter
        /// rather than from a RodzajRozrachunku.
        /// </summary>
        Task<string> KompensujAsync(ISferaSession sesja, int finIdNaleznosci, int finIdZobowiazania, decimal kwota,
            CancellationToken ct);
    }
}
