using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.SDK.Client.Core.Storage;

/// <summary>
/// Przechowalnia znaczników pracy.
/// </summary>
public interface IZnacznikiPracy
{
    /// <summary>Odczyt zapisu; null, gdy brak znacznika.</summary>
    Task<ZnacznikPracy?> OdczytajAsync(CancellationToken anulowanie = default);

    /// <summary>Zapis znacznika.</summary>
    Task ZapiszAsync(ZnacznikPracy znacznik, CancellationToken anulowanie = default);

    /// <summary>Czyści znaczniki.</summary>
    Task WyczyscAsync(CancellationToken anulowanie = default);
}
