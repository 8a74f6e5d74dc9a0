using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Kontrakt HTTP zarządzania kontami pracowników z konta klienta.
    /// </summary>
    /// <remarks>
    /// Każda metoda bierze token jawnie z wołania i nie zapamiętuje go.
    /// </remarks>
    public interface IKontaPracowniczeApi
    {
        /// <summary>
        /// tokenKonta is the signed-in customer's token. idKonta below always names an employee
        /// account and idLicencji a license.
        /// </summary>
        Task<WynikOperacjiKonta<ListaKontPracowniczych>> ListaAsync(string tokenKonta, CancellationToken anulowanie = default);

        Task<WynikOperacjiKonta<KontoPracownicze>> DodajAsync(string tokenKonta, NoweKontoPracownicze dane, CancellationToken anulowanie = default);

        /// <summary>
        /// Ponawia zaproszenie dla konta pracownika.
        /// </summary>
        Task<WynikOperacjiKonta<DateTime?>> PonowZaproszenieAsync(string tokenKonta, int idKonta, CancellationToken anulowanie = default);

        /// <summary>
        /// Removing an account returns the same type as unpinning a license, so both revocations
        /// can be handled alike.
        /// </summary>
        Task<WynikOperacjiKonta<WynikOdebraniaDostepu>> UsunAsync(string tokenKonta, int idKonta, CancellationToken anulowanie = default);

        /// <summary>
        /// Suspending and restoring both return the resulting access state.
        /// </summary>
        Task<WynikOperacjiKonta<StanDostepuPracownika>> WstrzymajDostepAsync(string tokenKonta, int idKonta, CancellationToken anulowanie = default);

        Task<WynikOperacjiKonta<StanDostepuPracownika>> PrzywrocDostepAsync(string tokenKonta, int idKonta, CancellationToken anulowanie = default);

        /// <summary>
        /// Non-generic result: success carries no payload.
        /// </summary>
        Task<WynikOperacjiKonta> PrzypiszLicencjeAsync(string tokenKonta, int idKonta, int idLicencji, CancellationToken anulowanie = default);

        /// <summary>
        /// Odbiera pracownikowi przypisaną licencję.
        /// </summary>
        Task<WynikOperacjiKonta<WynikOdebraniaDostepu>> OdepnijLicencjeAsync(string tokenKonta, int idKonta, int idLicencji, CancellationToken anulowanie = default);

        /// <summary>
        /// Keyed by license alone, with no employee account id.
        /// </summary>
        Task<WynikOperacjiKonta> UniewaznijKluczLicencjiAsync(string tokenKonta, int idLicencji, CancellationToken anulowanie = default);
    }
}
