/*
 * Turns the body of a refused HTTP response into a code and a message. It parses the body as a
 * JSON object and looks inside an optional "error" envelope, keeping the caller's fallback code
 * and message for anything it cannot find. The local 429 body built by BramkaLimituZapytan and the
 * refusals handled in LicenseApiService both use this errorCode/message shape.
 */
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Kod i opis odmowy z ciała odpowiedzi serwera (<c>errorCode</c>/<c>message</c>),
    /// a gdy ich nie ma - wartości zastępcze podane przez wywołującego.
    /// </summary>
    internal static class BladOdpowiedzi
    {
        internal readonly struct Rozpoznany
        {
            public Rozpoznany(string kod, string opis)
            {
                Kod = kod;
                Opis = opis;
            }

            public string Kod { get; }

            public string Opis { get; }
        }

        internal static Rozpoznany Rozpoznaj(HttpResponseMessage odpowiedz, string cialo, string kodZastepczy, string opisZastepczy)
        {
            string kod = kodZastepczy;
            string opis = opisZastepczy;
            // An empty or whitespace body, text that is not valid JSON, and the literal JSON null
            // all end with the fallback pair unchanged.
            if (string.IsNullOrWhiteSpace(cialo))
            {
                return new Rozpoznany(kod, opis);
            }

            JObject? obiekt;
            try
            {
                obiekt = JsonConvert.DeserializeObject<JObject>(cialo);
            }
            catch (JsonException)
            {
                return new Rozpoznany(kod, opis);
            }

            if (obiekt == null)
            {
                return new Rozpoznany(kod, opis);
            }

            // Odmowa bywa też w kopercie: { "error": { "errorCode": ..., "message": ... } }.
            JObject zrodlo = obiekt.GetValue("error", System.StringComparison.OrdinalIgnoreCase) as JObject ?? obiekt;
            // Example: {"error":{"code":"E1","message":"m"}} gives E1 and m. For {"error":"BAD"}
            // there is no object envelope, so the search stays on the top level and falls back to
            // the string BAD. Values that are not strings, such as "errorCode": 42, are ignored.
            string? kodSerwera = Tekst(zrodlo, "errorCode") ?? Tekst(zrodlo, "code") ?? Tekst(obiekt, "error");
            string? opisSerwera = Tekst(zrodlo, "message");
            if (!string.IsNullOrWhiteSpace(kodSerwera))
            {
                // The code is trimmed but the message is kept as sent, and blank values never
                // replace the fallbacks.
                kod = kodSerwera!.Trim();
            }

            if (!string.IsNullOrWhiteSpace(opisSerwera))
            {
                opis = opisSerwera!;
            }

            return new Rozpoznany(kod, opis);
        }

        private static string? Tekst(JObject obiekt, string nazwa)
        {
            JToken? wartosc = obiekt.GetValue(nazwa, System.StringComparison.OrdinalIgnoreCase);
            return wartosc != null && wartosc.Type == JTokenType.String ? (string?)wartosc : null;
        }
    }
}
