/*
 * Supplies the list of PozycjaLicencji; the boolean flag asks the source to force a
 * synchronization first.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation
{
    public interface IZrodloLicencji
    {
        Task<IReadOnlyList<PozycjaLicencji>> PobierzAsync(bool wymusSynchronizacje, CancellationToken anulowanie);
    }
}
