/*
 * Creates and owns the HttpClient for the licensing API, or adopts one the caller supplies. The
 * main constructor wraps a handler in a BramkaLimituZapytan gate that uses either the shared or a
 * private LimiterZapytan, then sets the base address, timeout and default headers. GetClient hands
 * out the client until Dispose, which releases only the client and limiter this instance created.
 * Static methods build the retry and circuit-breaker policy that each instance exposes as
 * ResiliencePolicy.
 */
using Polly;

using Polly.Extensions.Http;

using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using ZensaLor.SDK.Client.Core.Core;

namespace ZensaLor.SDK.Client.Core.Api
{
    public class ApiClientFactory : IDisposable
    {
        private readonly HttpClient _httpClient;
        private readonly bool _ownsClient;
        /// <summary>
        /// Set only when a caller's handler is passed, because the shared limiter from
        /// LimiterZapytan.Wspolny must outlive this instance.
        /// </summary>
        private readonly LimiterZapytan _limiterDoZwolnienia;
        private bool _disposed = false;

        public string ApiUrl { get; }
        public string ProgramSecret { get; }
        /// <summary>Limiter zapytań tej instancji; przy domyślnym module roboczym współdzielony dla adresu usługi.</summary>
        public LimiterZapytan Limiter { get; }

        public ApiClientFactory(string apiUrl, string xPridefenSecret)
            : this(apiUrl, xPridefenSecret, TimeSpan.FromSeconds(30), null)
        {
        }

        public IAsyncPolicy<HttpResponseMessage> ResiliencePolicy { get; } = GetPolicy();

        public ApiClientFactory(string apiUrl, string xPridefenSecret, TimeSpan timeout, HttpMessageHandler handler)
        {
            ApiUrl = apiUrl?.TrimEnd('/') ?? throw new ArgumentNullException(nameof(apiUrl));
            ProgramSecret = xPridefenSecret ?? throw new ArgumentNullException(nameof(xPridefenSecret));

            // Bez jawnego modułu roboczego limit jest wspólny dla tego samego adresu usługi;
            // jawny moduł roboczy dostaje własny limit tej instancji.
            HttpMessageHandler raw = handler ?? new HttpClientHandler();
            // Górną granicą dla bramki limitu jest połowa czasu zapytania.
            TimeSpan upper = timeout == System.Threading.Timeout.InfiniteTimeSpan
                ? TimeSpan.MaxValue : TimeSpan.FromTicks(timeout.Ticks / 2);
            // With the default 30-second timeout the gate's upper bound is 15 seconds; an infinite
            // timeout maps to TimeSpan.MaxValue rather than halving the sentinel value.
            BramkaLimituZapytan bramka = new BramkaLimituZapytan(
                raw,
                handler == null ? LimiterZapytan.Wspolny(ApiUrl) : new LimiterZapytan(),
                upper);
            Limiter = bramka.Limiter;
            // Własny limit zwalniany jest razem z tą instancją, współdzielony zostaje dla innych.
            _limiterDoZwolnienia = handler == null ? null : bramka.Limiter;
            // disposeHandler is true only for the default handler, so the client then disposes the
            // gate; with a caller's handler the client leaves the gate undisposed.
            _httpClient = new HttpClient(bramka, handler == null);
            _ownsClient = true;
            _httpClient.BaseAddress = new Uri(ApiUrl + "/");
            _httpClient.Timeout = timeout;
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _httpClient.DefaultRequestHeaders.Add("X-Pridefen-Secret", ProgramSecret);
            _httpClient.DefaultRequestHeaders.Add("User-Agent", "ZensaLor.SDK/1.0.0");
        }

        public ApiClientFactory(HttpClient httpClient, string xPridefenSecret)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            ProgramSecret = xPridefenSecret ?? throw new ArgumentNullException(nameof(xPridefenSecret));
            // Without a BaseAddress, ApiUrl becomes an empty string; Limiter is not assigned in
            // this constructor and stays null.
            ApiUrl = httpClient.BaseAddress?.ToString().TrimEnd('/') ?? string.Empty;
            _ownsClient = false;

            if (!_httpClient.DefaultRequestHeaders.Contains("X-Pridefen-Secret"))
            {
                _httpClient.DefaultRequestHeaders.Add("X-Pridefen-Secret", ProgramSecret);
            }
        }

        public HttpClient GetClient()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(ApiClientFactory));
            }
            return _httpClient;
        }

        public static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy()
        {
            // Retries transient failures (5xx, 408 and HttpRequestException) up to three times,
            // waiting 2, 4 and then 8 seconds, because attempt n sleeps 2^n seconds.
            return HttpPolicyExtensions
                .HandleTransientHttpError()
                .WaitAndRetryAsync(
                    retryCount: 3,
                    sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
            );
        }

        public static IAsyncPolicy<HttpResponseMessage> GetCircuitBreakerPolicy()
        {
            return HttpPolicyExtensions
                .HandleTransientHttpError()
                .CircuitBreakerAsync(
                    handledEventsAllowedBeforeBreaking: 5,
                    durationOfBreak: TimeSpan.FromSeconds(30)
                );
        }

        public static IAsyncPolicy<HttpResponseMessage> GetPolicy()
        {
            // Retry is the outer policy, so each attempt passes through the breaker and counts
            // toward its failures; an open breaker's rejection is not a transient HTTP error, so
            // it is not retried.
            return Policy.WrapAsync(GetRetryPolicy(), GetCircuitBreakerPolicy());
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            if (_ownsClient)
            {
                _httpClient.Dispose();
            }

            _limiterDoZwolnienia?.Dispose();
        }
    }
}
