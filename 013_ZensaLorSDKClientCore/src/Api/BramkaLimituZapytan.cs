/*
 * Throttles outgoing requests through a shared LimiterZapytan. Each send first asks the limiter
 * for permission, waiting at most the configured time, and then either forwards the request or
 * answers with a locally built 429. A 429 that comes back from the server is reported to the
 * limiter, so later requests wait.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Handler HTTP, który przed każdym zapytaniem czeka na zgodę <see cref="LimiterZapytan"/>
    /// (najwyżej przez podany czas), a po odpowiedzi 429 wstrzymuje limiter na czas z Retry-After.
    /// Brak zgody w czasie daje lokalną odpowiedź 429 bez wysyłania zapytania.
    /// </summary>
    public sealed class BramkaLimituZapytan : DelegatingHandler
    {
        private readonly TimeSpan _maksCzekania;

        public BramkaLimituZapytan(HttpMessageHandler wewnetrzny, LimiterZapytan limiter, TimeSpan maksCzekania)
            : base(wewnetrzny ?? throw new ArgumentNullException(nameof(wewnetrzny)))
        {
            Limiter = limiter ?? throw new ArgumentNullException(nameof(limiter));
            _maksCzekania = maksCzekania;
        }

        public LimiterZapytan Limiter { get; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // A null result means permission was granted; any other value is taken as the
            // remaining wait.
            TimeSpan? czekaj = await Limiter.SprobujUzyskacZgodeAsync(_maksCzekania, cancellationToken).ConfigureAwait(false);
            if (czekaj != null)
            {
                // The local refusal copies the errorCode/message body of server refusals, so
                // BladOdpowiedzi reads it as RATE_LIMITED. Its Retry-After header is set to the
                // wait the limiter reported.
                var odmowa = new HttpResponseMessage((HttpStatusCode)429)
                {
                    RequestMessage = request,
                    Content = new StringContent("{\"errorCode\":\"RATE_LIMITED\",\"message\":\"Za dużo zapytań do serwera licencji - spróbuj ponownie za chwilę.\"}"),
                };
                odmowa.Headers.RetryAfter = new RetryConditionHeaderValue(czekaj.Value);
                return odmowa;
            }

            HttpResponseMessage odpowiedz = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if ((int)odpowiedz.StatusCode == 429)
            {
                // Delta is null when the server omits Retry-After or sends it as a date, and the
                // limiter then receives null.
                Limiter.ZapamietajOdmowe(odpowiedz.Headers.RetryAfter?.Delta);
            }

            return odpowiedz;
        }
    }
}
