/*
 * Account-service calls use two steps in this order: WyslijAsync runs inside
 * ApiTransport.WrapAsync, builds and sends one HTTP message with the caller's HttpClient, and
 * returns only the raw body text. Czytaj<T> then turns that text into a typed object. Neither
 * method keeps any state between calls.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZensaLor.SDK.Client.Core.Exceptions;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Wspólne wysłanie zapytania usług konta (logowanie, rejestracja, licencje klienta):
    /// brak odpowiedzi to <see cref="TransportException"/>, odmowa serwera to
    /// <see cref="ApiException"/> z kodem i opisem serwera, a odpowiedź 2xx wraca jako tekst.
    /// </summary>
    internal static class ZapytaniaKonta
    {
        /// <summary>
        /// tresc set to null sends no body. A null or whitespace tokenKonta sends no Authorization
        /// header. kodZastepczy is handed unchanged to BladOdpowiedzi.Rozpoznaj on a non-2xx reply.
        /// </summary>
        internal static Task<string> WyslijAsync(
            HttpClient http,
            HttpMethod metoda,
            string adres,
            object? tresc,
            string? tokenKonta,
            string kodZastepczy,
            CancellationToken anulowanie)
        {
            return ApiTransport.WrapAsync(async () =>
            {
                // The message is created inside the delegate, so every run of the delegate sends a
                // message of its own.
                var zadanie = new HttpRequestMessage(metoda, adres);
                if (tresc != null)
                {
                    // The body is the Newtonsoft JSON of tresc, sent as UTF-8 with the
                    // application/json media type.
                    zadanie.Content = new StringContent(JsonConvert.SerializeObject(tresc), Encoding.UTF8, "application/json");
                }

                if (!string.IsNullOrWhiteSpace(tokenKonta))
                {
                    zadanie.Headers.Authorization = new AuthenticationHeaderValue("Bearer", tokenKonta);
                }

                using (HttpResponseMessage odpowiedz = await http.SendAsync(zadanie, anulowanie).ConfigureAwait(false))
                {
                    // The body is read before the status check so the error path can hand it to
                    // both BladOdpowiedzi.Rozpoznaj and ApiException. A response with null Content
                    // yields an empty string.
                    string cialo = odpowiedz.Content == null ? string.Empty : await odpowiedz.Content.ReadAsStringAsync(anulowanie).ConfigureAwait(false);
                    if (!odpowiedz.IsSuccessStatusCode)
                    {
                        // For example, a 403 reply gives an ApiException with status 403 and the
                        // Kod and Opis returned by Rozpoznaj, and the raw body is kept in the
                        // exception.
                        var blad = BladOdpowiedzi.Rozpoznaj(odpowiedz, cialo, kodZastepczy, "Request failed: " + odpowiedz.ReasonPhrase);
                        throw new ApiException((int)odpowiedz.StatusCode, blad.Kod, blad.Opis, cialo);
                    }

                    return cialo;
                }
            }, anulowanie);
        }

        /// <summary>Treść odpowiedzi jako obiekt; pusta odpowiedź to błąd INVALID_RESPONSE.</summary>
        internal static T Czytaj<T>(string cialo) where T : class
        {
            // A blank body skips deserialization. A body of JSON null also deserializes to null.
            // Both cases end in the INVALID_RESPONSE exception below.
            T? wynik = string.IsNullOrWhiteSpace(cialo) ? null : JsonConvert.DeserializeObject<T>(cialo);
            return wynik ?? throw new ApiException("INVALID_RESPONSE", "Serwer zwrócił pustą odpowiedź.");
        }
    }
}
