using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>Katalog ofert licencji w sklepie.</summary>
    public interface IKatalogOfert
    {
        /// <summary>
        /// Neither method gives the CancellationToken a default value, so every caller must pass
        /// one explicitly.
        /// </summary>
        Task<IReadOnlyList<PozycjaOferty>> PobierzAsync(CancellationToken anulowanie);

        /// <summary>Szczegoly oferty produktu <paramref name="idProduktu"/>.</summary>
        Task<SzczegolyOferty> PobierzSzczegolyAsync(int idProduktu, CancellationToken anulowanie);
    }
}
