using System;
using Microsoft.Extensions.Logging;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// Konfiguracja klienta i walidatora licencji.
    /// </summary>
    public class LicenseClientOptions
    {
        /// <summary>Twardy sufit narzucony przez serwer. Gorna granica dla
        /// <see cref="FallbackOfflineMaxDays"/> sprawdzana w <see cref="Validate"/>.</summary>
        public const int MaksymalneDniBezPolaczenia = 30;
        /// <summary>
        /// ApiUrl (adres serwera API licencji) jest wymagany.
        /// 
        /// ProgramName (nazwa programu) jest wymagany.
        /// Przyklad: "ModulWZ-Edytor"
        /// 
        /// ProgramSecret (klucz autoryzacji SDK) jest wymagany.
        /// Przyklad: "ABC123XYZ789"
        /// </summary>
        public string ApiUrl { get; set; } = string.Empty;

        /// <summary>
        /// ProgramName, ProgramSecret and ApiUrl must be non-blank or Validate throws; the empty
        /// defaults therefore fail validation until the caller sets them.
        /// </summary>
        public string ProgramName { get; set; } = string.Empty;
        public string ProgramSecret { get; set; } = string.Empty;
        public string ProgramVersion { get; set; } = "1.0.0";
        public int ProductId { get; set; } = 1;
        public string? NipPodmiotu { get; set; }

        /// <summary>
        /// Freshness window for feature counters; no code here reads it, so its effect depends on
        /// the consumer.
        /// </summary>
        public TimeSpan SwiezoscLicznikowFunkcji { get; set; } = TimeSpan.FromSeconds(15);

        public TimeSpan HttpTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Ile dni program moze dzialac bez polaczenia, gdy serwer nie podal wlasnego limitu.
        /// </summary>
        public int FallbackOfflineMaxDays { get; set; } = 14;
        /// <summary>
        /// Na ile dni przed wyczerpaniem limitu pracy bez polaczenia wynik walidacji przechodzi w ostrzezenie.
        /// </summary>
        public int OfflineWarningLeadDays { get; set; } = 3;

        /// <summary>
        /// How long a validation result may be reused before the server is asked again.
        /// </summary>
        public TimeSpan ValidationCacheDuration { get; set; } = TimeSpan.FromSeconds(60);
        public bool EnableNtpValidation { get; set; } = true;
        public TimeSpan NtpTimeout { get; set; } = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Allowed drift between the local clock and the NTP reference before the clock counts as
        /// wrong.
        /// </summary>
        public TimeSpan NtpTolerance { get; set; } = TimeSpan.FromMinutes(30);
        public bool RequireHttps { get; set; } = true;

        public bool EnableAntiDebug { get; set; }

        /// <summary>
        /// Obsluga HTTP wszystkich wywolan API do serwera licencji. Domyslnie null.
        /// </summary>
        public System.Net.Http.HttpMessageHandler? HttpMessageHandler { get; set; }

        /// <summary>
        /// Defaults to the null logger so callers never have to null-check Logger.
        /// </summary>
        public ILogger Logger { get; set; } = Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;

        /// <summary>
        /// Sprawdza skladnie i zalecenia BEZ zadnej operacji sieciowej. Domyslne
        /// <see cref="RequireHttps"/> = true zapobiega przypadkowemu uzyciu
        /// niezaszyfrowanego polaczenia HTTP.
        /// </summary>
        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(ApiUrl))
            {
                throw new ArgumentException("ApiUrl jest wymagany.", nameof(ApiUrl));
            }
            if (string.IsNullOrWhiteSpace(ProgramName))
            {
                throw new ArgumentException("ProgramName jest wymagany.", nameof(ProgramName));
            }
            if (string.IsNullOrWhiteSpace(ProgramSecret))
            {
                throw new ArgumentException("ProgramSecret jest wymagany.", nameof(ProgramSecret));
            }
            // The HTTPS check is a prefix test only; a URL with leading spaces passes the blank
            // check but fails here.
            if (RequireHttps
                && !ApiUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                throw new System.Security.SecurityException(
                    "API URL must use HTTPS protocol. HTTP is not allowed for security reasons.");
            }
            // The allowed range is 0..MaksymalneDniBezPolaczenia inclusive; 0 means every start
            // needs the server.
            if (FallbackOfflineMaxDays < 0)
            {
                throw new ArgumentException("FallbackOfflineMaxDays nie moze byc ujemny.", nameof(FallbackOfflineMaxDays));
            }
            if (FallbackOfflineMaxDays > MaksymalneDniBezPolaczenia)
            {
                throw new ArgumentException(
                    "FallbackOfflineMaxDays nie moze przekraczac " + MaksymalneDniBezPolaczenia
                        + " dni - taka sama granice wymusza serwer.", nameof(FallbackOfflineMaxDays));
            }
            // There is no upper bound on the lead; a lead at or above the offline limit puts every
            // offline result into Warning.
            if (OfflineWarningLeadDays < 0)
            {
                throw new ArgumentException("OfflineWarningLeadDays nie moze byc ujemny.", nameof(OfflineWarningLeadDays));
            }
        }
    }
}
