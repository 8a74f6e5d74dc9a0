using System.Threading;
using System.Threading.Tasks;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Płatność za przedłużenie licencji.
/// </summary>
public interface IObslugaPlatnosci
{
    /// <summary>
    /// Rozpoczyna płatność za wskazaną pozycję licencji i zwraca jej wynik.
    /// </summary>
    Task<WynikPlatnosci> ZaplacAsync(PozycjaLicencji pozycja, CancellationToken anulowanie);
}
