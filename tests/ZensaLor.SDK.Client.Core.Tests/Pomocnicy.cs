/*
 * Shared test helpers: a free-port finder and a class fixture that runs the licence server for one
 * test class. There is also a LicenseClient subclass whose cached licence and verdict come from
 * settable properties, and in-memory stores for work markers and session tokens. Tests set those
 * properties or read the stores directly to drive and inspect the code under test.
 */
using System.Net;
using System.Net.Sockets;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.SDK.Client.Core.Storage;

namespace ZensaLor.SDK.Client.Core.Tests;

internal static class Porty
{
    public static int Wolny()
    {
        // Binding to port 0 lets the OS choose a free loopback port; the listener is stopped at
        // once so the caller can bind that port itself.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }
}

/// <summary>Stand-in licence server started for the tests of one class, stopped after them.</summary>
public sealed class SerwerTestowy : IDisposable
{
    public SerwerTestowy()
    {
        // The address is plain http on the chosen port, which is why clients built on it turn
        // RequireHttps off.
        Serwer = new SerwerLicencji(Porty.Wolny());
        Serwer.Start();
        Adres = "http://127.0.0.1:" + Serwer.Port;
    }

    public SerwerLicencji Serwer { get; }

    public string Adres { get; }

    /// <summary>
    /// Each call returns a new factory with the same secret as the client options below, and
    /// callers dispose it.
    /// </summary>
    public ApiClientFactory Fabryka() => new ApiClientFactory(Adres, "sekret-testowy");

    public void Dispose() => Serwer.Stop();
}

/// <summary>
/// The SDK's own LicenseClient with the company-database cache replaced in memory (no SQL Server
/// here); every server call goes through the real client.
/// </summary>
internal sealed class KlientBezBazy : LicenseClient
{
    /// <summary>
    /// NTP checks are off, so clock checks rely only on the local clock and the server's replies.
    /// The connection string targets port 1 with a one-second timeout.
    /// </summary>
    public KlientBezBazy(string adresApi, LicenseInfo? licencja, ValidationResult? werdykt = null)
        : base(new LicenseClientOptions
        {
            ApiUrl = adresApi,
            ProgramName = "PROGRAM_TESTOWY",
            ProgramSecret = "sekret-testowy",
            RequireHttps = false,
            EnableNtpValidation = false,
        }, "Server=127.0.0.1,1;Database=brak;Connect Timeout=1")
    {
        Licencja = licencja;
        Werdykt = werdykt;
    }

    public LicenseInfo? Licencja { get; set; }

    public ValidationResult? Werdykt { get; set; }

    /// <summary>
    /// Only these two reads are replaced; other server calls still run through the base client.
    /// </summary>
    public override Task<LicenseInfo?> GetCachedLicenseAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(Licencja);

    /// <summary>
    /// Throws when a test reaches validation without having set Werdykt, instead of contacting the
    /// server.
    /// </summary>
    public override Task<ValidationResult> ValidateLicenseAsync(string? nip = null, CancellationToken cancellationToken = default)
        => Task.FromResult(Werdykt ?? throw new InvalidOperationException("test nie podal werdyktu"));
}

/// <summary>
/// Holds a single marker: saving replaces it, clearing sets it to null, and reading returns
/// whatever is current.
/// </summary>
internal sealed class ZnacznikiWPamieci : IZnacznikiPracy
{
    public ZnacznikPracy? Znacznik { get; set; }

    public Task<ZnacznikPracy?> OdczytajAsync(CancellationToken anulowanie = default) => Task.FromResult(Znacznik);

    public Task ZapiszAsync(ZnacznikPracy znacznik, CancellationToken anulowanie = default)
    {
        Znacznik = znacznik;
        return Task.CompletedTask;
    }

    public Task WyczyscAsync(CancellationToken anulowanie = default)
    {
        Znacznik = null;
        return Task.CompletedTask;
    }
}

internal sealed class TokenyWPamieci : ISessionTokenStore
{
    /// <summary>
    /// The setter is private, so only the store methods change it. Tests read it to see whether a
    /// session saved or cleared its tokens.
    /// </summary>
    public SessionTokens? Zapisane { get; private set; }

    public Task SaveAsync(SessionTokens tokens, CancellationToken cancellationToken = default)
    {
        Zapisane = tokens;
        return Task.CompletedTask;
    }

    public Task<SessionTokens?> LoadAsync(CancellationToken cancellationToken = default) => Task.FromResult(Zapisane);

    public Task ClearAsync(CancellationToken cancellationToken = default)
    {
        Zapisane = null;
        return Task.CompletedTask;
    }
}
