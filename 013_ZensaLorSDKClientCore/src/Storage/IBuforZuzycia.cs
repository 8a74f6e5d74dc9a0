using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.SDK.Client.Core.Storage;

/// <summary>
/// Bufor niewysłanych zgłoszeń zużycia.
/// </summary>
public interface IBuforZuzycia
{
    /// <summary>
    /// Adds a usage entry for a later send; it stays unsent until OznaczRozliczoneAsync records a
    /// result for its id.
    /// </summary>
    Task DopiszAsync(PozycjaBuforaZuzycia pozycja, CancellationToken cancellationToken = default);

    /// <summary>Pozycje jeszcze niewysłane — kandydaci do kolejnej próby wysyłki.</summary>
    Task<IReadOnlyList<PozycjaBuforaZuzycia>> NiewyslaneAsync(CancellationToken cancellationToken = default);

    /// <summary>Zapisuje rozstrzygnięcie dla pozycji.</summary>
    Task OznaczRozliczoneAsync(long id, bool przyjete, string? odpowiedz, CancellationToken cancellationToken = default);

    /// <summary>
    /// Suma niewysłanych zużyć funkcji w buforze.
    /// </summary>
    Task<int> SumaNiewyslanychAsync(string kodFunkcji, CancellationToken cancellationToken = default);
}
