using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Kontrakt zarządzania urządzeniami licencji.
    /// </summary>
    public interface IUrzadzeniaApi
    {
        /// <summary>
        /// Zwalnia stanowisko licencji, także stanowisko pracownika.
        /// </summary>
        Task<WynikOperacjiKonta<WynikZwolnieniaStanowiska>> ZwolnijStanowiskoAsync(string jwtToken, string licenseKey, string deviceFingerprintHash, int? subaccountId = null, string reason = null, CancellationToken anulowanie = default);

        /// <summary>
        /// Dezaktywuje urządzenie wskazane odciskiem.
        /// </summary>
        Task<CustomerApiService.DeviceDeactivationResult> DeactivateDeviceAsync(
            string jwtToken,
            string licenseKey,
            string deviceFingerprintHash,
            string reason = null);
    }
}
