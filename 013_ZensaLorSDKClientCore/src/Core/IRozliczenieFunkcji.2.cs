using System.Threading;
using System.Threading.Tasks;

using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.SDK.Client.Core.Core;

/// <summary>
/// Rozliczanie funkcji z licencji (v1.1):
/// budżet do odczytu, zgłaszanie zużycia ilościowego i tokenów oraz rozliczanie zaległości.
/// </summary>
public interface IRozliczenieFunkcji
{
    /// <summary>Budżet funkcji do odczytu; null, gdy brak.</summary>
    Task<BudzetFunkcji?> BudzetFunkcjiAsync(string kodFunkcji, CancellationToken cancellationToken = default);

    /// <summary>Zgłasza zużycie ilościowe funkcji.</summary>
    Task<WynikZuzycia> ZglosZuzycieAsync(string kodFunkcji, int ilosc, string? nip = null,
        CancellationToken cancellationToken = default);

    /// <summary>Zgłasza zużycie wyrażone tokenami.</summary>
    Task<WynikZuzycia> ZglosZuzycieTokenowAsync(string kodFunkcji, ZuzycieTokenow tokeny,
        string? nip = null, string? kluczIdempotencji = null, CancellationToken cancellationToken = default);

    /// <summary>Rozlicza zaległości; zwraca liczbę rozliczonych pozycji.</summary>
    Task<int> RozliczZaleglosciAsync(CancellationToken cancellationToken = default);

    /// <summary>Ta sama operacja co RozliczZaleglosciAsync, ze szczegółowym wynikiem.</summary>
    Task<WynikRozliczeniaZaleglosci> RozliczZaleglosciSzczegolowoAsync(CancellationToken cancellationToken = default);

    /// <summary>Liczba zaległości dla funkcji.</summary>
    Task<int> ZaleglosciFunkcjiAsync(string kodFunkcji, CancellationToken cancellationToken = default);
}
