/*
 * Reads details about verification-code resends from the JSON body of a failed API call and turns
 * them into display text. Every field is nullable, so missing JSON keys stay null. Both reading
 * methods return null instead of throwing when the body is blank or not valid JSON.
 */
using ZensaLor.SDK.Client.Core.Exceptions;
using Newtonsoft.Json;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Co serwer mówi o wysyłkach kodów potwierdzających, odczytane z treści odpowiedzi.
    /// </summary>
    public sealed class InfoOWysylkach
    {
        public const string AdresPomocyZapasowy = "pomoc@pomoc-programu.example";

        [JsonProperty("canResendVerification")]
        public bool? MoznaWyslacPonownie { get; set; }

        [JsonProperty("resendCount")]
        public int? Wyslanych { get; set; }

        [JsonProperty("maxResends")]
        public int? Limit { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("daysSinceLastVerification")]
        public int? DniOdPotwierdzenia { get; set; }

        [JsonProperty("supportEmail")]
        public string AdresPomocy { get; set; }

        public static InfoOWysylkach Odczytaj(ApiException blad)
        {
            // A null exception gives a null body, which the next method turns into null.
            return OdczytajZTresci(blad?.ResponseBody);
        }

        public static InfoOWysylkach OdczytajZTresci(string tresc)
        {
            if (string.IsNullOrWhiteSpace(tresc))
                return null;

            try
            {
                // A body holding the JSON literal null also comes back as null.
                return JsonConvert.DeserializeObject<InfoOWysylkach>(tresc);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public string OpisLicznika()
        {
            // Needs both numbers: a count of 2 with a limit of 3 gives "Wysłane kody: 2 z 3."; if
            // either is missing, the result is an empty string.
            return Wyslanych.HasValue && Limit.HasValue
                ? "Wysłane kody: " + Wyslanych.Value + " z " + Limit.Value + "."
                : string.Empty;
        }

        /// <summary>
        /// A blank or whitespace-only server address falls back to the built-in constant.
        /// </summary>
        public string PomocDoPokazania() => !string.IsNullOrWhiteSpace(AdresPomocy) ? AdresPomocy : AdresPomocyZapasowy;
    }
}
