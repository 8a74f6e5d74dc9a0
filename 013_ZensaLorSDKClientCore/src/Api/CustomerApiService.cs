/*
 * Calls the customer-account endpoints under /api/v1/customer using the caller's account token. It
 * lists licences, releases and deactivates workstations, and issues a demo for this workstation.
 * Sending and error mapping are handed to ZapytaniaKonta and ZadaniaKonta. This class only builds
 * request bodies, picks paths and fallback error codes, and turns empty bodies into empty results.
 * The nested DTOs mirror the server's JSON for licences, pending seat releases and deactivation
 * results.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Licencje i stanowiska zalogowanego klienta oraz demo na jego koncie
    /// (<c>/api/v1/customer/...</c>). Token konta niesie wywołujący.
    /// </summary>
    public class CustomerApiService : IUrzadzeniaApi
    {
        private const string Sciezka = "/api/v1/customer";
        private readonly HttpClient _httpClient;

        public CustomerApiService(HttpClient httpClient)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        /// <summary>Licencje konta (własne i udostępnione pracownikowi).</summary>
        public async Task<List<CustomerLicenseDto>> GetMyLicensesAsync(string jwtToken)
        {
            // A blank token fails with 401 before any request is sent, so callers see the same
            // shape as a server-side login refusal.
            if (string.IsNullOrWhiteSpace(jwtToken))
            {
                throw new ApiException(401, "LOGIN_REQUIRED", "Zaloguj się na konto Pridefen.");
            }

            // CancellationToken.None is passed here and in the other ZapytaniaKonta calls in this
            // class, so these requests cannot be cancelled through it.
            string cialo = await ZapytaniaKonta.WyslijAsync(_httpClient, HttpMethod.Get, Sciezka + "/licenses",
                null, jwtToken, "LICENSES_FAILED", CancellationToken.None).ConfigureAwait(false);
            // An empty body or a JSON null yields an empty list rather than null.
            return (string.IsNullOrWhiteSpace(cialo) ? null : JsonConvert.DeserializeObject<List<CustomerLicenseDto>>(cialo))
                ?? new List<CustomerLicenseDto>();
        }

        public Task<WynikOperacjiKonta<WynikZwolnieniaStanowiska>> ZwolnijStanowiskoAsync(string jwtToken, string licenseKey, string deviceFingerprintHash, int? subaccountId = null, string reason = null, CancellationToken anulowanie = default)
        {
            // The hash is sent under the field name deviceFingerprint; subaccountId and reason are
            // optional and may be null.
            var tresc = new { licenseKey, deviceFingerprint = deviceFingerprintHash, subaccountId, reason };
            // The second lambda argument is ignored, and an empty or null parse becomes a default
            // WynikZwolnieniaStanowiska instead of null.
            return ZadaniaKonta.WyslijAsync(_httpClient, HttpMethod.Post, Sciezka + "/devices/release", jwtToken, tresc,
                (cialo, _) => ZadaniaKonta.Json<WynikZwolnieniaStanowiska>(cialo) ?? new WynikZwolnieniaStanowiska(),
                anulowanie);
        }

        /// <summary>
        /// Odmowa serwera wraca jako wynik z <c>Success = false</c> i opisem serwera; brak
        /// połączenia jako <see cref="TransportException"/>.
        /// </summary>
        public async Task<DeviceDeactivationResult> DeactivateDeviceAsync(string jwtToken, string licenseKey, string deviceFingerprintHash, string reason = null)
        {
            try
            {
                string cialo = await ZapytaniaKonta.WyslijAsync(_httpClient, HttpMethod.Post, Sciezka + "/devices/deactivate",
                    new { licenseKey, deviceFingerprint = deviceFingerprintHash, reason }, jwtToken, "DEACTIVATION_FAILED", CancellationToken.None).ConfigureAwait(false);
                DeviceDeactivationResult wynik = (string.IsNullOrWhiteSpace(cialo) ? null : JsonConvert.DeserializeObject<DeviceDeactivationResult>(cialo))
                    ?? new DeviceDeactivationResult();
                // Success is set by the client, not read from the body. Reaching this line means
                // the call returned without ApiException, whatever the body contained.
                wynik.Success = true;
                return wynik;
            }
            catch (ApiException ex)
            {
                // Only ApiException is turned into a result, with the server's code and message
                // carried in ErrorCode and Message; any other exception propagates.
                return new DeviceDeactivationResult { Success = false, Message = ex.Message, ErrorCode = ex.ErrorCode };
            }
        }

        /// <summary>Wydaje wersję demo programu na konto zalogowanego klienta, dla tego stanowiska.</summary>
        public async Task<DemoNaKoncieResult> UruchomDemoNaKoncieAsync(string jwtToken, int productId, string deviceFingerprint)
        {
            string cialo = await ZapytaniaKonta.WyslijAsync(_httpClient, HttpMethod.Post, Sciezka + "/demo",
                new { productId, deviceFingerprint }, jwtToken, "DEMO_FAILED", CancellationToken.None).ConfigureAwait(false);
            return ZapytaniaKonta.Czytaj<DemoNaKoncieResult>(cialo);
        }

        public class CustomerLicenseDto
        {
            public int LicenseId { get; set; }
            public string? LicenseKey { get; set; }

            /// <summary>Klucz zamaskowany przez serwer (np. licencja pracownika).</summary>
            public bool KeyMasked { get; set; }
            public string ProductName { get; set; } = string.Empty;
            public string ProductSymbol { get; set; } = string.Empty;
            public string? TierName { get; set; }
            public string Status { get; set; } = string.Empty;
            public DateTime? ValidTo { get; set; }
            public int ActiveDevices { get; set; }
            public int MaxDevices { get; set; }

            /// <summary>
            /// Bound to the JSON field employeeAccess rather than to the property name.
            /// </summary>
            [JsonProperty("employeeAccess")]
            public bool DostepPracownika { get; set; }
            /// <summary>
            /// Null when the server sends no pending releases; each entry describes a release
            /// request for one device.
            /// </summary>
            public List<StanowiskoDoZwolnienia>? PendingSeatReleases { get; set; }
        }

        public class StanowiskoDoZwolnienia
        {
            public long RequestId { get; set; }
            public int DeviceId { get; set; }
            public string Hostname { get; set; } = string.Empty;
            public int? SubaccountId { get; set; }
            public DateTime RequestedAt { get; set; }
        }

        public class DeviceDeactivationResult
        {
            public bool Success { get; set; }
            public string? Message { get; set; }
            public string? ErrorCode { get; set; }
            /// <summary>
            /// These counters come from the server body only; on a refused deactivation they stay 0
            /// because that result is built without them.
            /// </summary>
            public int CurrentActivations { get; set; }
            public int MaxActivations { get; set; }
        }
    }

    /// <summary>Demo wydane na konto klienta.</summary>
    public class DemoNaKoncieResult
    {
        /// <summary>
        /// LicenseKey, Email and Features start non-null, so a field missing from the demo response
        /// reads as empty rather than null.
        /// </summary>
        public string LicenseKey { get; set; } = string.Empty;
        public DateTime ExpirationDate { get; set; }
        public int Days { get; set; }
        public string? TierCode { get; set; }
        public string Email { get; set; } = string.Empty;
        public List<string> Features { get; set; } = new List<string>();
    }
}
