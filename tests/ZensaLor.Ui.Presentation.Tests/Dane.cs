/*
 * Builds the test fixtures shared by the test classes: a panel license entry with overridable
 * defaults, a server validation verdict, and an HTTP handler that answers every request with one
 * fixed JSON body. The handler keeps each request it receives, so tests can plug Klient() into
 * real API services and then inspect the URLs, headers and bodies those services sent.
 */
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation.Tests;

/// <summary>Pozycje i werdykty do testów.</summary>
internal static class Dane
{
    /// <summary>
    /// Every parameter has a default, so each test overrides only the fields it checks. The expiry
    /// date and the days counter both come from dniDoKonca (100 gives UtcNow plus 100 days and a
    /// counter of 100), so the two never disagree. DateTime.UtcNow is read on each call, so two
    /// entries built one after another carry slightly different timestamps.
    /// </summary>
    public static PozycjaLicencji Pozycja(
        string program = "Kadry",
        StanPanelu stan = StanPanelu.Aktywna,
        string klucz = "AAAA-BBBB-CCCC",
        int dniDoKonca = 100,
        bool demo = false,
        bool moznaPrzedluzyc = true,
        bool moznaDoplacic = false,
        bool maLicencje = true,
        bool? aktywowanaTutaj = true,
        string? kodPoziomu = null,
        string poziom = "Standard",
        bool zablokowanaZmianaCzasu = false,
        bool zListyKonta = false,
        bool zakonczona = false,
        int urzadzeniaUzyte = 1,
        int urzadzeniaMax = 3,
        string? innyProgram = null) =>
        new(program, poziom, "Licencja", stan, "Aktywna", "Zdanie", klucz,
            DateTime.UtcNow.AddDays(dniDoKonca), dniDoKonca, 365, 0, 7, DateTime.UtcNow,
            urzadzeniaUzyte, urzadzeniaMax, demo, false, moznaPrzedluzyc, Array.Empty<PozycjaFunkcji>(),
            moznaDoplacic, false, maLicencje, aktywowanaTutaj, kodPoziomu, false, zablokowanaZmianaCzasu,
            zListyKonta, zakonczona, null, innyProgram);

    /// <summary>
    /// IsValid is true only for Valid and Warning, so Expired, Invalid and Blocked verdicts are
    /// invalid. typ lets a test choose between a demo and a standard license, and dni drives both
    /// DaysUntilExpiration and ExpirationDate.
    /// </summary>
    public static ValidationResult Werdykt(LicenseStatus status, string? kod = null, string typ = "standard",
        int dni = 100) => new()
    {
        IsValid = status is LicenseStatus.Valid or LicenseStatus.Warning,
        Status = status,
        ErrorCode = kod,
        DaysUntilExpiration = dni,
        License = new LicenseInfo
        {
            LicenseKey = "AAAA-BBBB-CCCC",
            LicenseType = typ,
            Tier = "Standard",
            ExpirationDate = DateTime.UtcNow.AddDays(dni),
            MaxActivations = 3,
            CurrentActivations = 1,
            IsActivatedHere = true,
            LastSyncAt = DateTime.UtcNow,
        },
    };
}

/// <summary>Odpowiada na każde zapytanie tą samą treścią JSON i zapamiętuje zapytania.</summary>
internal sealed class OdpowiedzJson : HttpMessageHandler
{
    private readonly string _json;

    public OdpowiedzJson(string json) => _json = json;

    public List<HttpRequestMessage> Zapytania { get; } = new();

    /// <summary>
    /// Each call creates a new HttpClient over this same handler, so every request from every
    /// client lands in one Zapytania list. BaseAddress lets relative request URIs resolve.
    /// </summary>
    public HttpClient Klient() => new(this) { BaseAddress = new Uri("http://panel.test/") };

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage zapytanie, CancellationToken anulowanie)
    {
        Zapytania.Add(zapytanie);
        // Every request gets status 200 with the same UTF-8 JSON body, whatever its method or
        // path, and each call builds a fresh response.
        return Task.FromResult(new HttpResponseMessage(System.Net.HttpStatusCode.OK)
        {
            Content = new StringContent(_json, System.Text.Encoding.UTF8, "application/json"),
        });
    }
}
