using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// Rozliczanie zużycia funkcji licencji.
    /// </summary>
    public interface IRozliczenieFunkcji
    {
        /// <summary>Zwraca budżet funkcji.</summary>
        Task<Models.BudzetFunkcji> BudzetFunkcjiAsync(string kodFunkcji, CancellationToken cancellationToken = default);

        /// <summary>Rejestruje zużycie funkcji.</summary>
        Task<Models.WynikZuzycia> ZglosZuzycieAsync(string kodFunkcji, int ilosc, string nip = null, CancellationToken cancellationToken = default);

        /// <summary>Rejestruje zużycie funkcji rozbite w tokenach.</summary>
        Task<Models.WynikZuzycia> ZglosZuzycieTokenowAsync(string kodFunkcji, Models.ZuzycieTokenow tokeny, string nip = null, string kluczIdempotencji = null, CancellationToken cancellationToken = default);

        /// <summary>Rozlicza zaległe zużycie.</summary>
        Task<int> RozliczZaleglosciAsync(CancellationToken cancellationToken = default);

        /// <summary>Rozlicza zaległe zużycie i zwraca szczegółowy raport.</summary>
        Task<Models.WynikRozliczeniaZaleglosci> RozliczZaleglosciSzczegolowoAsync(CancellationToken cancellationToken = default);

        /// <summary>Liczy zaległości funkcji.</summary>
        Task<int> ZaleglosciFunkcjiAsync(string kodFunkcji, CancellationToken cancellationToken = default);
    }
}
