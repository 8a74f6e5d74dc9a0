/*
 * Wraps the customer API's sub-account endpoints. Each public method builds a route from the
 * shared base path and the account or license id, then picks the HTTP verb and body. It hands
 * these, with the caller's account token, to ZadaniaKonta.WyslijAsync, along with a callback that
 * turns the response body into the typed result. The HttpClient given to the constructor is reused
 * by every call and is the class's only state, so calls are independent and need no particular
 * order.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Models;
using Newtonsoft.Json;

namespace ZensaLor.SDK.Client.Core.Api
{
    // Zarzadzanie kontami pracowniczymi (sub-accounts) w ZensaLor API.
    public sealed class KontaPracowniczeApiService : IKontaPracowniczeApi
    {
        /// <summary>
        /// Base route for sub-accounts; per-account routes append "/{id}" and an action, so account
        /// 42 is suspended via "/api/v1/customer/subaccounts/42/suspend".
        /// </summary>
        private const string Sciezka = "/api/v1/customer/subaccounts";
        private readonly HttpClient _http;

        public KontaPracowniczeApiService(HttpClient http)
        {
            // A null client is rejected here, so the error surfaces at construction rather than on
            // the first request.
            _http = http ?? throw new ArgumentNullException(nameof(http));
        }

        /// <summary>
        /// When the body parses to null, the callback substitutes an empty list object, so the list
        /// callback never yields null.
        /// </summary>
        public Task<WynikOperacjiKonta<ListaKontPracowniczych>> ListaAsync(
            string tokenKonta, CancellationToken anulowanie = default)
            => ZadaniaKonta.WyslijAsync(_http, HttpMethod.Get, Sciezka, tokenKonta, null,
                (cialo, _) => ZadaniaKonta.Json<ListaKontPracowniczych>(cialo) ?? new ListaKontPracowniczych(),
                anulowanie);

        public Task<WynikOperacjiKonta<KontoPracownicze>> DodajAsync(
            string tokenKonta, NoweKontoPracownicze dane, CancellationToken anulowanie = default)
        {
            if (dane == null) throw new ArgumentNullException(nameof(dane));

            // Email is only trimmed, while blank first or last names become null. For example,
            // Imie "  Jan " is sent as "Jan" and Imie "   " as null. A missing license list is
            // sent as an empty list.
            var cialo = new
            {
                email = dane.Email?.Trim(),
                firstName = string.IsNullOrWhiteSpace(dane.Imie) ? null : dane.Imie.Trim(),
                lastName = string.IsNullOrWhiteSpace(dane.Nazwisko) ? null : dane.Nazwisko.Trim(),
                licenseIds = dane.IdLicencji ?? new List<int>(),
            };

            return ZadaniaKonta.WyslijAsync(_http, HttpMethod.Post, Sciezka, tokenKonta, cialo,
                (json, _) => ZadaniaKonta.Json<KontoPracownicze>(json)!, anulowanie);
        }

        /// <summary>
        /// Sent as a POST with an empty object body, and only the invitation expiry date is kept
        /// from the response. It is null when the body parses to null or has no such field.
        /// </summary>
        public Task<WynikOperacjiKonta<DateTime?>> PonowZaproszenieAsync(
            string tokenKonta, int idKonta, CancellationToken anulowanie = default)
            => ZadaniaKonta.WyslijAsync(_http, HttpMethod.Post,
                Sciezka + "/" + idKonta + "/invitation", tokenKonta, new { },
                (cialo, _) => ZadaniaKonta.Json<OdpowiedzZaproszenia>(cialo)?.InvitationExpiresAt,
                anulowanie);

        public Task<WynikOperacjiKonta<WynikOdebraniaDostepu>> UsunAsync(
            string tokenKonta, int idKonta, CancellationToken anulowanie = default)
            => ZadaniaKonta.WyslijAsync(_http, HttpMethod.Delete, Sciezka + "/" + idKonta, tokenKonta, null,
                (cialo, _) => ZadaniaKonta.Json<WynikOdebraniaDostepu>(cialo) ?? new WynikOdebraniaDostepu(),
                anulowanie);

        /// <summary>
        /// Unlike ListaAsync and UsunAsync, the parsed state is passed on without a fallback, so it
        /// may be null. PrzywrocDostepAsync follows the same pattern with "/resume".
        /// </summary>
        public Task<WynikOperacjiKonta<StanDostepuPracownika>> WstrzymajDostepAsync(
            string tokenKonta, int idKonta, CancellationToken anulowanie = default)
            => ZadaniaKonta.WyslijAsync(_http, HttpMethod.Post,
                Sciezka + "/" + idKonta + "/suspend", tokenKonta, new { },
                (cialo, _) => ZadaniaKonta.Json<StanDostepuPracownika>(cialo), anulowanie);

        public Task<WynikOperacjiKonta<StanDostepuPracownika>> PrzywrocDostepAsync(
            string tokenKonta, int idKonta, CancellationToken anulowanie = default)
            => ZadaniaKonta.WyslijAsync(_http, HttpMethod.Post,
                Sciezka + "/" + idKonta + "/resume", tokenKonta, new { },
                (cialo, _) => ZadaniaKonta.Json<StanDostepuPracownika>(cialo), anulowanie);

        /// <summary>
        /// The callback ignores the body and yields null, and the awaited result is returned as the
        /// non-generic WynikOperacjiKonta.
        /// </summary>
        public async Task<WynikOperacjiKonta> PrzypiszLicencjeAsync(
            string tokenKonta, int idKonta, int idLicencji, CancellationToken anulowanie = default)
        {
            return await ZadaniaKonta.WyslijAsync(_http, HttpMethod.Put,
                Sciezka + "/" + idKonta + "/licenses/" + idLicencji, tokenKonta, new { },
                (_, __) => (object?)null, anulowanie).ConfigureAwait(false);
        }

        /// <summary>
        /// Same route as PrzypiszLicencjeAsync but sent with DELETE; a null parse falls back to an
        /// empty WynikOdebraniaDostepu.
        /// </summary>
        public Task<WynikOperacjiKonta<WynikOdebraniaDostepu>> OdepnijLicencjeAsync(
            string tokenKonta, int idKonta, int idLicencji, CancellationToken anulowanie = default)
            => ZadaniaKonta.WyslijAsync(_http, HttpMethod.Delete,
                Sciezka + "/" + idKonta + "/licenses/" + idLicencji, tokenKonta, null,
                (cialo, _) => ZadaniaKonta.Json<WynikOdebraniaDostepu>(cialo) ?? new WynikOdebraniaDostepu(),
                anulowanie);

        /// <summary>
        /// Uses the license route rather than the sub-account base path, so only the license id
        /// appears in the URL.
        /// </summary>
        public async Task<WynikOperacjiKonta> UniewaznijKluczLicencjiAsync(
            string tokenKonta, int idLicencji, CancellationToken anulowanie = default)
        {
            return await ZadaniaKonta.WyslijAsync(_http, HttpMethod.Post,
                "/api/v1/customer/licenses/" + idLicencji + "/key/rotate", tokenKonta, new { },
                (_, __) => (object?)null, anulowanie).ConfigureAwait(false);
        }

        /// <summary>
        /// Private shape used only to read the invitation response; JsonProperty binds the
        /// camelCase field name.
        /// </summary>
        private sealed class OdpowiedzZaproszenia
        {
            [JsonProperty("invitationExpiresAt")]
            public DateTime? InvitationExpiresAt { get; set; }
        }
    }
}
