using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Sprawdza dostępność i uruchamia demo produktu na koncie.
/// </summary>
public interface IRejestracjaDemo
{
    /// <summary>Czy demo jest dostępne.</summary>
    Task<DostepnoscDemo> CzyDostepneAsync(CancellationToken anulowanie);

    /// <summary>Uruchamia demo na zalogowanym koncie.</summary>
    Task<WynikDemo> UruchomNaKoncieAsync(CancellationToken anulowanie);
}
