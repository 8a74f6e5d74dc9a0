using System.Threading;
using System.Threading.Tasks;

namespace Priretia.MigrationAssistant.Core.Licencje
{
    /// <summary>Co zrobiono ze zgłoszonym zużyciem (<see cref="WynikZuzycia"/>).</summary>
    public enum StanZuzycia { Zgloszone, Zbuforowane, Odmowa, Pominiete, Utracone }

    /// <summary>Limit zapisu zadań wynikający z licencji — sprawdzany przed wykonaniem, zużycie zgłaszane po nim.</summary>
    public interface ILimitZadan
    {
        Task<LimitZadania> SprawdzAsync(string idZadania, CancellationToken ct);

        Task<WynikZuzycia> ZuzyjAsync(string idZadania, int ilosc, CancellationToken ct);
    }
}
