using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation;

/// <summary>Pobiera licencje programu.</summary>
public interface IZrodloLicencji
{
    /// <summary>Pobiera licencje; <paramref name="wymusSynchronizacje"/> wymusza synchronizację z serwerem.</summary>
    Task<IReadOnlyList<PozycjaLicencji>> PobierzAsync(bool wymusSynchronizacje, CancellationToken anulowanie);
}
