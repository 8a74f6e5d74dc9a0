using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Konto klienta Pridefen: logowanie, odświeżenie i unieważnienie tokenów, rejestracja,
    /// weryfikacja adresu e-mail i reset hasła. Ścieżki <c>/api/v1/auth/...</c>.
    /// Odmowa serwera to <see cref="Exceptions.ApiException"/> z kodem serwera (np.
    /// INVALID_CREDENTIALS, EMAIL_EXISTS), brak połączenia to <see cref="Exceptions.TransportException"/>.
    /// </summary>
    public class AuthApiService : IKontoApi
    {
        /// <summary>
        /// The leading slash resolves this path from the host root, so any path in the HttpClient
        /// base address is dropped.
        /// </summary>
        private const string Sciezka = "/api/v1/auth";
        private readonly HttpClient _httpClient;

        public AuthApiService(HttpClient httpClient)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        public async Task<LoginResponse> LoginAsync(string email, string password, CancellationToken cancellationToken = default)
        {
            // No account token is sent, because login is the call that obtains one.
            string cialo = await ZapytaniaKonta.WyslijAsync(_httpClient, HttpMethod.Post, Sciezka + "/login",
                new { email, password }, null, "LOGIN_FAILED", cancellationToken).ConfigureAwait(false);
            return ZapytaniaKonta.Czytaj<LoginResponse>(cialo);
        }

        public async Task<LoginResponse> RefreshTokenAsync(string refreshToken, CancellationToken cancellationToken = default)
        {
            string cialo = await ZapytaniaKonta.WyslijAsync(_httpClient, HttpMethod.Post, Sciezka + "/refresh",
                new { refreshToken }, null, "REFRESH_FAILED", cancellationToken).ConfigureAwait(false);
            return ZapytaniaKonta.Czytaj<LoginResponse>(cialo);
        }

        /// <summary>
        /// The Task is returned without awaiting it, and no response body is read.
        /// </summary>
        public Task LogoutAsync(string refreshToken, CancellationToken cancellationToken = default)
            => ZapytaniaKonta.WyslijAsync(_httpClient, HttpMethod.Post, Sciezka + "/logout",
                new { refreshToken }, null, "LOGOUT_FAILED", cancellationToken);

        public async Task<RegisterResponse> RegisterAsync(
            string email,
            string password,
            string firstName,
            string lastName,
            string companyName = null,
            string nip = null,
            string address = null,
            string city = null,
            string postalCode = null,
            bool isAccountingOffice = false,
            bool consentMarketingEmails = true,
            bool consentAnalytics = true,
            string phone = null)
        {
            // Each member name here is a request field name, so renaming a parameter renames the
            // field in the request.
            var tresc = new
            {
                email,
                password,
                firstName,
                lastName,
                companyName,
                nip,
                address,
                city,
                postalCode,
                isAccountingOffice,
                consentMarketingEmails,
                consentAnalytics,
                phone
            };
            // Registration takes no cancellation token, so once started it cannot be cancelled by
            // the caller.
            string cialo = await ZapytaniaKonta.WyslijAsync(_httpClient, HttpMethod.Post, Sciezka + "/register",
                tresc, null, "REGISTRATION_FAILED", CancellationToken.None).ConfigureAwait(false);
            return ZapytaniaKonta.Czytaj<RegisterResponse>(cialo);
        }

        public async Task<bool> VerifyEmailAsync(string email, string verificationCode)
        {
            await ZapytaniaKonta.WyslijAsync(_httpClient, HttpMethod.Post, Sciezka + "/verify-email",
                new { email, code = verificationCode }, null, "VERIFICATION_FAILED", CancellationToken.None).ConfigureAwait(false);
            // This is always true when it returns, because a refusal arrives as an exception and
            // never as false.
            return true;
        }

        public async Task<bool> ResendVerificationCodeAsync(string email)
        {
            await ZapytaniaKonta.WyslijAsync(_httpClient, HttpMethod.Post, Sciezka + "/resend-verification",
                new { email }, null, "RESEND_FAILED", CancellationToken.None).ConfigureAwait(false);
            // This is always true when it returns, because a refusal arrives as an exception and
            // never as false.
            return true;
        }

        public async Task<bool> RequestPasswordResetAsync(string email)
        {
            await ZapytaniaKonta.WyslijAsync(_httpClient, HttpMethod.Post, Sciezka + "/forgot-password",
                new { email }, null, "RESET_REQUEST_FAILED", CancellationToken.None).ConfigureAwait(false);
            return true;
        }

        public async Task<bool> ResetPasswordAsync(string email, string token, string newPassword)
        {
            await ZapytaniaKonta.WyslijAsync(_httpClient, HttpMethod.Post, Sciezka + "/reset-password",
                new { email, token, newPassword }, null, "RESET_FAILED", CancellationToken.None).ConfigureAwait(false);
            return true;
        }

        /// <summary>Para tokenów po zalogowaniu albo odświeżeniu; czasy życia w sekundach.</summary>
        public class LoginResponse
        {
            [JsonProperty("customerId")]
            public int CustomerId { get; set; }

            [JsonProperty("email")]
            public string Email { get; set; } = string.Empty;

            [JsonProperty("accessToken")]
            public string AccessToken { get; set; } = string.Empty;

            [JsonProperty("refreshToken")]
            public string RefreshToken { get; set; } = string.Empty;

            [JsonProperty("expiresIn")]
            public int ExpiresIn { get; set; }

            [JsonProperty("refreshExpiresIn")]
            public int RefreshExpiresIn { get; set; }
        }

        /// <summary>Odpowiedź rejestracji: konto czeka na weryfikację adresu.</summary>
        public class RegisterResponse
        {
            [JsonProperty("customerId")]
            public int CustomerId { get; set; }

            [JsonProperty("email")]
            public string Email { get; set; } = string.Empty;

            /// <summary>
            /// This defaults to true, so a reply without the field still counts as needing
            /// verification.
            /// </summary>
            [JsonProperty("requiresVerification")]
            public bool RequiresVerification { get; set; } = true;

            [JsonProperty("message")]
            public string? Message { get; set; }
        }

        /// <summary>Odpowiedź dawnej rejestracji demo bez konta (droga odcięta, C1-06).</summary>
        public class DemoRegistrationResponse
        {
            /// <summary>
            /// These members have no JsonProperty names, so they rely on Newtonsoft's
            /// case-insensitive name matching, for example licenseKey to LicenseKey.
            /// </summary>
            public string LicenseKey { get; set; } = string.Empty;
            public DateTime ExpirationDate { get; set; }
            public int Days { get; set; }
            public string? TierCode { get; set; }
            public string Email { get; set; } = string.Empty;
        }
    }
}
