using Polly;
using Polly.Extensions.Http;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ZensaLor.SDK.Client.Core.Api;

/// <summary>
/// Fabryka klientów HTTP skonfigurowanych dla API licencyjnego
/// </summary>
public class ApiClientFactory : IDisposable
{
    private readonly HttpClient _httpClient;
    private readonly bool _ownsClient;
    private readonly LimiterZapytan? _limiterDoZwolnienia;
    private bool _disposed;

    public string ApiUrl { get; }

    public string ProgramSecret { get; }

    /// <summary>
    /// Limiter, przez który idzie to połączenie.
    /// </summary>
    public LimiterZapytan Limiter { get; }

    /// <summary>
    /// Konstruktor z parametrami produkcyjnymi (URL i sekret), z timeoutem 30 sekund.
    /// Tworzy własny HttpClient.
    /// </summary>
    /// <param name="apiUrl">URL bazowy API (bez końcowego /)</param>
    /// <param name="xPridefenSecret">Sekret programu do weryfikacji</param>
    public ApiClientFactory(string apiUrl, string xPridefenSecret)
        : this(apiUrl, xPridefenSecret, TimeSpan.FromSeconds(30), null)
    {
    }

    /// <summary>
    /// The policy is built separately for each instance, so circuit-breaker state is not shared
    /// between factories. Nothing in this class attaches it to _httpClient.
    /// </summary>
    public IAsyncPolicy<HttpResponseMessage> ResiliencePolicy { get; } = GetPolicy();

    /// <summary>
    /// Tworzy własny HttpClient z limiterem zapytań.
    /// </summary>
    /// <param name="apiUrl">URL bazowy API (bez końcowego /)</param>
    /// <param name="xPridefenSecret">Sekret programu do weryfikacji</param>
    /// <param name="timeout">Timeout żądań HTTP. Limiter połączenia dostaje pół timeoutu,
    /// a przy nieskończonym czeka bez limitu.</param>
    /// <param name="handler">Handler HTTP do użycia. Dostarczony handler dostaje własny limiter
    /// zamiast wspólnego dla adresu.</param>
    public ApiClientFactory(string apiUrl, string xPridefenSecret, TimeSpan timeout, HttpMessageHandler? handler)
    {
        ApiUrl = apiUrl?.TrimEnd('/') ?? throw new ArgumentNullException(nameof(apiUrl));
        ProgramSecret = xPridefenSecret ?? throw new ArgumentNullException(nameof(xPridefenSecret));

        var innerHandler = handler ?? new HttpClientHandler();
        // Infinite timeout is -1 ms, and halving it would give a negative wait. It therefore maps
        // to TimeSpan.MaxValue. For example, a 30 s timeout gives the limiter 15 s.
        var zwrot = timeout == Timeout.InfiniteTimeSpan ? TimeSpan.MaxValue : TimeSpan.FromTicks(timeout.Ticks / 2);

        // Bez handlera połączenie idzie przez wspólny limiter adresu; własny limiter
        // dostarczonego handlera zwalnia ta fabryka.
        var bufor = new BramkaLimituZapytan(
            innerHandler,
            handler == null ? LimiterZapytan.Wspolny(ApiUrl) : new LimiterZapytan(),
            zwrot);
        Limiter = bufor.Limiter;
        // Only a limiter created for a caller's handler is disposed here. The shared limiter for
        // the address belongs to all factories using that address.
        _limiterDoZwolnienia = handler == null ? null : bufor.Limiter;
        // disposeHandler is true only when this factory created the inner handler. With a supplied
        // handler, the handler chain is not disposed along with the client.
        _httpClient = new HttpClient(bufor, handler == null);
        _ownsClient = true;

        // The trailing '/' on BaseAddress makes relative paths without a leading '/' resolve under
        // the API path.
        _httpClient.BaseAddress = new Uri(ApiUrl + "/");
        _httpClient.Timeout = timeout;
        _httpClient.DefaultRequestHeaders.Accept.Add(
            new MediaTypeWithQualityHeaderValue("application/json"));
        _httpClient.DefaultRequestHeaders.Add("X-Pridefen-Secret", ProgramSecret);
        _httpClient.DefaultRequestHeaders.Add("User-Agent", "ZensaLor.SDK/1.0.0");
    }

    /// <summary>
    /// Konstruktor z wstrzykniętym HttpClient
    /// Uwaga: wstrzykiwany klient musi mieć skonfigurowaną politykę Polly samodzielnie
    /// </summary>
    /// <param name="httpClient">Gotowy klient HTTP</param>
    /// <param name="xPridefenSecret">Sekret programu do weryfikacji</param>
    public ApiClientFactory(HttpClient httpClient, string xPridefenSecret)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        ProgramSecret = xPridefenSecret ?? throw new ArgumentNullException(nameof(xPridefenSecret));
        // BaseAddress może być null - wtedy bazą jest pusta.
        ApiUrl = httpClient.BaseAddress?.ToString().TrimEnd('/') ?? string.Empty;
        // The injected client is not disposed by Dispose. Its owner disposes it.
        _ownsClient = false;

        // Dodaj sekret tylko jeśli nie ma
        if (!_httpClient.DefaultRequestHeaders.Contains("X-Pridefen-Secret"))
        {
            _httpClient.DefaultRequestHeaders.Add("X-Pridefen-Secret", ProgramSecret);
        }
    }

    /// <summary>
    /// Zwraca skonfigurowany klient HTTP
    /// </summary>
    public HttpClient GetClient()
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(ApiClientFactory));

        return _httpClient;
    }

    public static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy()
    {
        // Three retries with waits of 2, 4 and 8 seconds. Only HttpRequestException, 5xx and 408
        // responses are retried.
        return HttpPolicyExtensions
            .HandleTransientHttpError()
            .WaitAndRetryAsync(3, retryAttempt =>
              TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
    }

    public static IAsyncPolicy<HttpResponseMessage> GetCircuitBreakerPolicy()
    {
        // After 5 transient failures in a row, the circuit opens for 30 seconds. Calls made during
        // that time fail at once with BrokenCircuitException.
        return HttpPolicyExtensions
            .HandleTransientHttpError()
            .CircuitBreakerAsync(5, TimeSpan.FromSeconds(30));
    }

    public static IAsyncPolicy<HttpResponseMessage> GetPolicy()
    {
        // Retry is the outer policy, so every attempt goes through the breaker. The retry does not
        // handle an open-circuit exception, so that exception ends the call.
        return Policy.WrapAsync(GetRetryPolicy(), GetCircuitBreakerPolicy());
    }

    public void Dispose()
    {
        // Repeated calls do nothing. After the first call, GetClient throws
        // ObjectDisposedException.
        if (!_disposed)
        {
            _disposed = true;
            if (_ownsClient)
            {
                _httpClient.Dispose();
            }
            _limiterDoZwolnienia?.Dispose();
        }
    }
}
