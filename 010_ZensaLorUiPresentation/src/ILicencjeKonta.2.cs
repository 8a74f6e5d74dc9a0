/*
 * License access for the account: PobierzAsync lists licenses and WybierzAsync takes one, both
 * with default tokens so callers may omit them.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Wszystkie licencje konta.
    /// </summary>
    public interface ILicencjeKonta
    {
        Task<IReadOnlyList<LicencjaKonta>> PobierzAsync(CancellationToken anulowanie = default);

        Task<WynikWyboruLicencji> WybierzAsync(LicencjaKonta licencja, CancellationToken anulowanie = default);
    }
}
