using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Zakup i przedłużenie modułów - funkcji doliczanych do licencji.
/// </summary>
public interface IObslugaZakupuFunkcji
{
    /// <summary>
    /// Oferta modułów dla licencji.
    /// </summary>
    Task<IReadOnlyList<ModulDoKupienia>> PobierzOferteAsync(PozycjaLicencji pozycja, CancellationToken anulowanie);

    /// <summary>
    /// Rozpoczyna zakup modułu na okres o podanym rodzaju ceny i zwraca wynik płatności.
    /// </summary>
    Task<WynikPlatnosci> KupModulAsync(
        PozycjaLicencji pozycja, ModulDoKupienia modul, string rodzajCeny, CancellationToken anulowanie);
}
