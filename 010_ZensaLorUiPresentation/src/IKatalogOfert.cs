using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Czyta katalog ofert serwera licencji - produkty i ceny.
/// </summary>
public interface IKatalogOfert
{
    /// <summary>
    /// Pobiera pozycje oferty.
    /// </summary>
    Task<IReadOnlyList<PozycjaOferty>> PobierzAsync(CancellationToken anulowanie);

    /// <summary>
    /// Pobiera szczegóły oferty wskazanego produktu.
    /// </summary>
    Task<SzczegolyOferty> PobierzSzczegolyAsync(int idProduktu, CancellationToken anulowanie);
}
