using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Licencje konta zalogowanego użytkownika.
/// </summary>
public interface ILicencjeKonta
{
    /// <summary>Pobiera licencje konta.</summary>
    Task<IReadOnlyList<LicencjaKonta>> PobierzAsync(CancellationToken anulowanie = default);

    /// <summary>Wybiera wskazaną licencję konta.</summary>
    Task<WynikWyboruLicencji> WybierzAsync(LicencjaKonta licencja, CancellationToken anulowanie = default);
}
