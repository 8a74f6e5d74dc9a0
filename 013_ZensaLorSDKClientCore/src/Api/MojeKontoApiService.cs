/*
 * Sends requests for the signed-in customer's own account: reading its data, updating it, and
 * changing its password, all under one base path. Each public method hands the shared HttpClient,
 * an HTTP method, the path, the account token, an optional body and a body parser to
 * ZadaniaKonta.WyslijAsync. The update strips company data for employee tokens. The password
 * change reply is mapped to a result that carries a new token pair only when the server returns
 * both tokens.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Models;
using Newtonsoft.Json;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>Domyślna implementacja <see cref="IMojeKontoApi"/> oparta na <see cref="HttpClient"/>.</summary>
    public sealed class MojeKontoApiService : IMojeKontoApi
    {
        /// <summary>
        /// The password change appends "/password", giving "/api/v1/customer/me/password".
        /// </summary>
        private const string Sciezka = "/api/v1/customer/me";

        private readonly HttpClient _http;

        public MojeKontoApiService(HttpClient http)
        {
            // A null client fails here at construction rather than on the first request.
            _http = http ?? throw new ArgumentNullException(nameof(http));
        }

        public Task<WynikOperacjiKonta<DaneKonta>> PobierzDaneAsync(
            string tokenKonta,
            CancellationToken anulowanie = default)
        {
            return ZadaniaKonta.WyslijAsync(
                _http,
                HttpMethod.Get,
                Sciezka,
                tokenKonta,
                null,
                static (cialo, _) => ZadaniaKonta.Json<DaneKonta>(cialo),
                anulowanie);
        }

        public Task<WynikOperacjiKonta<DaneKonta>> ZmienDaneAsync(
            string tokenKonta,
            ZmianaDanychKonta zmiana,
            CancellationToken anulowanie = default)
        {
            // The null check runs before any token inspection or request is made.
            if (zmiana == null)
            {
                throw new ArgumentNullException(nameof(zmiana));
            }

            // Employee tokens send the copy from BezDanychFirmy instead of the caller's object.
            var cialo = TokenKonta.JestKontemPracownika(tokenKonta)
                ? zmiana.BezDanychFirmy()
                : zmiana;

            return ZadaniaKonta.WyslijAsync(
                _http,
                HttpMethod.Put,
                Sciezka,
                tokenKonta,
                cialo,
                static (body, _) => ZadaniaKonta.Json<DaneKonta>(body),
                anulowanie);
        }

        public Task<WynikOperacjiKonta<WynikZmianyHasla>> ZmienHasloAsync(
            string tokenKonta,
            string obecneHaslo,
            string noweHaslo,
            CancellationToken anulowanie = default)
        {
            return ZadaniaKonta.WyslijAsync(
                _http,
                HttpMethod.Post,
                Sciezka + "/password",
                tokenKonta,
                new { currentPassword = obecneHaslo, newPassword = noweHaslo },
                static (cialo, _) => CzytajZmianeHasla(cialo),
                anulowanie);
        }

        private static WynikZmianyHasla CzytajZmianeHasla(string cialo)
        {
            // A null deserialization result falls back to an empty response, giving zero
            // signed-out devices and no tokens.
            var odpowiedz = ZadaniaKonta.Json<OdpowiedzZmianyHasla>(cialo) ?? new OdpowiedzZmianyHasla();
            // One timestamp is the base for both expiry times.
            var teraz = DateTime.UtcNow;
            // Tokens are set only if both are non-empty. For example, with expiresIn 0 and
            // refreshExpiresIn 7200, access expires one hour after now and refresh two hours after
            // now.
            return new WynikZmianyHasla
            {
                WylogowaneSesje = odpowiedz.SignedOutDevices,
                NoweTokeny = string.IsNullOrEmpty(odpowiedz.AccessToken) || string.IsNullOrEmpty(odpowiedz.RefreshToken)
                    ? null
                    : new Core.SessionTokens(
                        0,
                        string.Empty,
                        odpowiedz.AccessToken,
                        odpowiedz.RefreshToken,
                        teraz.AddSeconds(odpowiedz.ExpiresIn > 0 ? odpowiedz.ExpiresIn : 3600),
                        teraz.AddSeconds(odpowiedz.RefreshExpiresIn > 0 ? odpowiedz.RefreshExpiresIn : 3600)),
            };
        }

        /// <summary>Kształt odpowiedzi zmiany hasła z przejęciem sesji: para tokenów plus liczba wylogowanych urządzeń.</summary>
        private sealed class OdpowiedzZmianyHasla
        {
            [JsonProperty("accessToken")]
            public string? AccessToken { get; set; }

            [JsonProperty("refreshToken")]
            public string? RefreshToken { get; set; }

            [JsonProperty("expiresIn")]
            public int ExpiresIn { get; set; }

            [JsonProperty("refreshExpiresIn")]
            public int RefreshExpiresIn { get; set; }

            /// <summary>
            /// If this field is absent from the response, the count stays 0.
            /// </summary>
            [JsonProperty("signedOutDevices")]
            public int SignedOutDevices { get; set; }
        }
    }
}
