/*
 * Sends one account request and returns its outcome as a WynikOperacjiKonta<T>. WyslijAsync
 * refuses a blank token without sending and sends through ApiTransport.WrapAsync. A success is
 * mapped through the caller's czytaj delegate and a refusal through Odmowa. Odmowa combines
 * BladOdpowiedzi's recognized code, a status-based fallback code, numbers read from the error body
 * and the Retry-After header. ZdaniaKontaPracownika.Dla then turns these into the user sentence.
 * TransportException, non-success statuses and JsonException from the reader come back as
 * unsuccessful results rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Wspólny schemat żądania do endpointów konta: token konta w nagłówku, a każda odmowa
    /// zamieniana na <see cref="WynikOperacjiKonta{T}"/> z kodem i zdaniem dla użytkownika.
    /// </summary>
    /// <remarks>
    /// Klient jest z założenia bezpaństwowy: access token niesie wywołujący, SDK nie zapisuje
    /// ani nie zna sesji konta. Brak tokena nie rzuca wyjątku — zwracamy odmowę 401/LOGIN_REQUIRED,
    /// żeby UI reagowało tymi samymi ścieżkami co na zwykłe nieudane wywołanie.
    /// </remarks>
    internal static class ZadaniaKonta
    {
        /// <summary>
        /// czytaj receives the body text and the numeric status; only a JsonException from it is
        /// converted into a result.
        /// </summary>
        internal static async Task<WynikOperacjiKonta<T>> WyslijAsync<T>(
            HttpClient http,
            HttpMethod metoda,
            string adres,
            string tokenKonta,
            object tresc,
            Func<string, int, T> czytaj,
            CancellationToken anulowanie)
        {
            if (string.IsNullOrWhiteSpace(tokenKonta))
            {
                // No details are attached, so Dla gets a null server sentence and null limit and
                // used counts.
                return Odmowa<T>(401, "LOGIN_REQUIRED", null, null);
            }

            HttpResponseMessage odpowiedz;
            try
            {
                // The message is built inside the lambda, so each invocation creates a new
                // HttpRequestMessage; one message cannot be sent twice.
                odpowiedz = await ApiTransport.WrapAsync(
                    () =>
                    {
                        var zadanie = new HttpRequestMessage(metoda, adres);
                        zadanie.Headers.Authorization = new AuthenticationHeaderValue("Bearer", tokenKonta);
                        if (tresc != null)
                        {
                            zadanie.Content = new StringContent(JsonConvert.SerializeObject(tresc), Encoding.UTF8, "application/json");
                        }
                        return http.SendAsync(zadanie, anulowanie);
                    },
                    anulowanie).ConfigureAwait(false);
            }
            catch (TransportException powod)
            {
                // Status 0 marks that no HTTP reply arrived. The code comes from the transport
                // exception, and its message goes in the last argument, not the user sentence.
                return new WynikOperacjiKonta<T>(
                    false,
                    0,
                    powod.ErrorCode,
                    "Nie udało się połączyć z serwerem licencji. Sprawdź połączenie z internetem i spróbuj ponownie.",
                    default,
                    powod.Message);
            }

            using (odpowiedz)
            {
                // A null Content is treated as an empty body instead of being dereferenced.
                var cialo = odpowiedz.Content == null ? string.Empty : await odpowiedz.Content.ReadAsStringAsync().ConfigureAwait(false);
                var status = (int)odpowiedz.StatusCode;

                if (!odpowiedz.IsSuccessStatusCode)
                {
                    return Odmowa<T>(odpowiedz, cialo);
                }

                try
                {
                    // A success carries a null code and empty sentence; the value may be default,
                    // e.g. when Json<T> reads an empty body.
                    return new WynikOperacjiKonta<T>(true, status, null, string.Empty, czytaj(cialo, status));
                }
                catch (JsonException)
                {
                    // Only JsonException is caught here; any other exception from czytaj
                    // propagates to the caller.
                    return new WynikOperacjiKonta<T>(
                        false,
                        status,
                        "PARSE_ERROR",
                        "Nie udało się wykonać operacji na koncie. Spróbuj ponownie za chwilę.",
                        default);
                }
            }
        }

        internal static T Json<T>(string cialo)
        {
            // A blank body gives default(T), e.g. null for a class or 0 for int, without a parse
            // attempt.
            return string.IsNullOrWhiteSpace(cialo) ? default(T) : JsonConvert.DeserializeObject<T>(cialo);
        }

        internal static WynikOperacjiKonta<T> Odmowa<T>(HttpResponseMessage odpowiedz, string cialo)
        {
            var status = (int)odpowiedz.StatusCode;
            // The status-derived code is the third argument, e.g. a 403 passes FORBIDDEN.
            var rozpoznana = BladOdpowiedzi.Rozpoznaj(odpowiedz, cialo, KodZeStatusu(status), string.Empty);

            var szczegoly = Szczegoly(cialo);
            // Only the delta form of Retry-After is used; a date form leaves Delta null and
            // PonowZaSekund unset. The cast truncates, so 90.7 becomes 90.
            var ponowZa = odpowiedz.Headers.RetryAfter?.Delta?.TotalSeconds;
            if (ponowZa.HasValue)
            {
                szczegoly.PonowZaSekund = (int)ponowZa.Value;
            }

            // A blank description becomes null, so Dla receives no server sentence rather than an
            // empty one.
            return Odmowa<T>(
                status,
                rozpoznana.Kod,
                string.IsNullOrWhiteSpace(rozpoznana.Opis) ? null : rozpoznana.Opis,
                szczegoly);
        }

        /// <summary>
        /// Both refusal paths end here. Dla builds the user sentence from the code, server
        /// sentence, limit and used count, and the raw server sentence and details are kept
        /// alongside it.
        /// </summary>
        internal static WynikOperacjiKonta<T> Odmowa<T>(int status, string kod, string zdanieSerwera, SzczegolyOdmowyKonta szczegoly)
        {
            return new WynikOperacjiKonta<T>(
                false,
                status,
                kod,
                ZdaniaKontaPracownika.Dla(kod, zdanieSerwera, szczegoly?.Limit, szczegoly?.Uzyte),
                default,
                zdanieSerwera,
                szczegoly);
        }

        /// <summary>
        /// Any status not listed maps to HTTP_ plus its number, e.g. 409 gives HTTP_409.
        /// </summary>
        private static string KodZeStatusu(int status)
        {
            switch (status)
            {
                case 401:
                    return "LOGIN_REQUIRED";
                case 403:
                    return "FORBIDDEN";
                case 404:
                    return "SUBACCOUNT_NOT_FOUND";
                default:
                    return "HTTP_" + status;
            }
        }

        /// <summary>
        /// Always returns an object, never null, so Odmowa can set PonowZaSekund without a check.
        /// An empty or non-JSON body, or a JSON null, yields empty details.
        /// </summary>
        private static SzczegolyOdmowyKonta Szczegoly(string cialo)
        {
            var wynik = new SzczegolyOdmowyKonta();
            if (string.IsNullOrWhiteSpace(cialo))
            {
                return wynik;
            }

            JObject obiekt;
            try
            {
                obiekt = JsonConvert.DeserializeObject<JObject>(cialo);
            }
            catch (JsonException)
            {
                return wynik;
            }

            if (obiekt == null)
            {
                return wynik;
            }

            // Keys match case-insensitively, so "Field" and "field" both count.
            wynik.Pole = (string)obiekt.GetValue("field", StringComparison.OrdinalIgnoreCase);
            // limit, used and retryAfterMinutes are read only as JSON integers; a string "5" or
            // 5.0 leaves them null.
            wynik.Limit = Liczba(obiekt, "limit");
            wynik.Uzyte = Liczba(obiekt, "used");
            wynik.PonowZaMinut = Liczba(obiekt, "retryAfterMinutes");

            // A subaccountIds value that is not an array leaves IdKontPracownikow unset.
            var lista = obiekt.GetValue("subaccountIds", StringComparison.OrdinalIgnoreCase) as JArray;
            if (lista != null)
            {
                var id = new List<int>();
                foreach (var element in lista)
                {
                    // Non-integer elements are skipped, e.g. [1, "2", 3] gives [1, 3].
                    if (element.Type == JTokenType.Integer)
                    {
                        id.Add(element.ToObject<int>());
                    }
                }
                wynik.IdKontPracownikow = id;
            }

            return wynik;
        }

        private static int? Liczba(JObject obiekt, string nazwa)
        {
            var wartosc = obiekt.GetValue(nazwa, StringComparison.OrdinalIgnoreCase);
            return wartosc != null && wartosc.Type == JTokenType.Integer ? wartosc.ToObject<int>() : (int?)null;
        }
    }
}
