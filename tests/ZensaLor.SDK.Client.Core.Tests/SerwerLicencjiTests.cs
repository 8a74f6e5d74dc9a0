/*
 * Runs the SDK's licence, account, payment, product and usage-reporting calls against the test
 * licence server, which rejects the licence keys used here. IClassFixture shares one server
 * instance across every test in the class, so tests create fresh e-mail addresses instead of
 * relying on run order. Each test builds and disposes its own ApiClientFactory. The asserted codes
 * show how refusals reach callers: as exceptions from validation, activation and most API calls,
 * and as result objects from sessions, device deactivation and usage reports.
 */
using System.Net.Http.Json;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.SDK.Client.Core.Security;
using Xunit;

namespace ZensaLor.SDK.Client.Core.Tests;

/// <summary>The SDK's licence and account calls against the refusing stand-in server.</summary>
public class SerwerLicencjiTests : IClassFixture<SerwerTestowy>
{
    private readonly SerwerTestowy _serwer;

    public SerwerLicencjiTests(SerwerTestowy serwer) => _serwer = serwer;

    /// <summary>
    /// OdciskStanowiska is given the fingerprint-hash method itself rather than a computed value.
    /// The last constructor argument is null.
    /// </summary>
    private LicenseApiService ApiLicencji(ApiClientFactory fabryka)
        => new(fabryka.GetClient(), "PROGRAM_TESTOWY", "1.0.0", ApiClientFactory.GetPolicy(), null)
        {
            OdciskStanowiska = HardwareFingerprint.GetFingerprintHash
        };

    /// <summary>
    /// Creates a verified, logged-in account and returns its access token. Eight hex characters
    /// from a new GUID make the address unique on the shared server. The verification code is read
    /// back from the server's verification-code endpoint.
    /// </summary>
    private async Task<string> ZalozIZalogujAsync(ApiClientFactory fabryka)
    {
        string email = "konto" + Guid.NewGuid().ToString("N")[..8] + "@firma.example";
        var auth = new AuthApiService(fabryka.GetClient());
        await auth.RegisterAsync(email, "Haslo-1234", "Jan", "Nowak");
        var kod = await fabryka.GetClient().GetFromJsonAsync<Dictionary<string, string>>("/_stub/verification-code?email=" + email);
        await auth.VerifyEmailAsync(email, kod!["code"]);
        return (await auth.LoginAsync(email, "Haslo-1234")).AccessToken;
    }

    [Fact]
    public async Task WalidacjaKlucza_OdrzuconaZKodemSerwera_DajeStanBlokady()
    {
        using var fabryka = _serwer.Fabryka();
        var api = ApiLicencji(fabryka);

        // The unknown key surfaces as a ValidationException carrying LICENSE_NOT_FOUND. The test
        // then builds the ValidationResult by hand through the same mapper to show the refusal
        // blocks.
        var odmowa = await Assert.ThrowsAsync<ValidationException>(
            () => api.ValidateLicenseAsync("KLUCZ-NIEZNANY", "1234563218", HardwareFingerprint.Generate()));
        Assert.Equal("LICENSE_NOT_FOUND", odmowa.ErrorCode);

        var wynik = new ValidationResult { IsValid = false, Status = LicenseStatusMapper.FromErrorCode(odmowa.ErrorCode), ErrorCode = odmowa.ErrorCode, ErrorMessage = odmowa.Message };
        Assert.True(wynik.IsBlocked);
        var stan = StanLicencji.ZWyniku(wynik);
        Assert.False(stan.Wazna);
        Assert.Equal("LICENSE_NOT_FOUND", stan.KodPowodu);

        // The reply's Date header becomes the reference clock for the tamper check.
        Assert.NotNull(api.OstatniCzasSerwera);
        // Server and tests share this machine's clock, so the recorded server time must be within
        // a minute of local UTC.
        Assert.True((api.OstatniCzasSerwera!.Value.Serwer - DateTime.UtcNow).Duration() < TimeSpan.FromMinutes(1));
    }

    [Fact]
    public async Task Aktywacja_KluczemIZKonta_Odrzucona()
    {
        using var fabryka = _serwer.Fabryka();
        var api = ApiLicencji(fabryka);

        // A key refusal carries LICENSE_NOT_FOUND, and StanowiskoCzekaNaZwolnienie stays false for
        // it.
        var kluczem = await Assert.ThrowsAsync<ActivationException>(
            () => api.ActivateLicenseAsync("KLUCZ-NIEZNANY", null, HardwareFingerprint.Generate(), "BAZA", "SUBIEKT_GT"));
        Assert.Equal("LICENSE_NOT_FOUND", kluczem.ErrorCode);
        Assert.False(kluczem.StanowiskoCzekaNaZwolnienie);

        // A made-up token gives LOGIN_REQUIRED. A real token reaches the licence lookup and gets
        // LICENSE_NOT_FOUND, since the new account owns no licence.
        var bezLogowania = await Assert.ThrowsAsync<ActivationException>(
            () => api.AktywujZKontaAsync("zly-token", 5, null, HardwareFingerprint.Generate(), null, null));
        Assert.Equal("LOGIN_REQUIRED", bezLogowania.ErrorCode);

        string token = await ZalozIZalogujAsync(fabryka);
        var zKonta = await Assert.ThrowsAsync<ActivationException>(
            () => api.AktywujZKontaAsync(token, 5, null, HardwareFingerprint.Generate(), null, null));
        Assert.Equal("LICENSE_NOT_FOUND", zKonta.ErrorCode);
    }

    [Fact]
    public async Task Konto_RejestracjaWeryfikacjaILogowanieSesji()
    {
        using var fabryka = _serwer.Fabryka();
        var auth = new AuthApiService(fabryka.GetClient());
        var sklad = new TokenyWPamieci();
        using var sesja = new LicenseSession(new AuthApiSessionAdapter(auth), sklad);
        string email = "nowy" + Guid.NewGuid().ToString("N")[..8] + "@firma.example";

        // These steps depend on one another and must run in this order. An unknown address gives
        // INVALID_CREDENTIALS and registering asks for verification. A second registration of the
        // same unverified address fails, and logging in before verification reports
        // EMAIL_NOT_VERIFIED.
        var nieznane = await sesja.LoginAsync(email, "Haslo-1234");
        Assert.False(nieznane.Success);
        Assert.Equal("INVALID_CREDENTIALS", nieznane.ErrorCode);

        var rejestracja = await auth.RegisterAsync(email, "Haslo-1234", "Anna", "Kowalska", nip: "1234563218");
        Assert.True(rejestracja.RequiresVerification);
        var powtorka = await Assert.ThrowsAsync<ApiException>(() => auth.RegisterAsync(email, "Haslo-1234", "Anna", "Kowalska"));
        Assert.Equal("EMAIL_EXISTS_UNVERIFIED", powtorka.ErrorCode);

        var niepotwierdzone = await sesja.LoginAsync(email, "Haslo-1234");
        Assert.Equal("EMAIL_NOT_VERIFIED", niepotwierdzone.ErrorCode);

        // A wrong code is refused with INVALID_CODE, and the real code fetched afterwards is still
        // accepted.
        var zlyKod = await Assert.ThrowsAsync<ApiException>(() => auth.VerifyEmailAsync(email, "000000"));
        Assert.Equal("INVALID_CODE", zlyKod.ErrorCode);
        var kod = await fabryka.GetClient().GetFromJsonAsync<Dictionary<string, string>>("/_stub/verification-code?email=" + email);
        Assert.True(await auth.VerifyEmailAsync(email, kod!["code"]));

        // A wrong password fails as a result, not an exception. With rememberMe: true the tokens
        // end up in the in-memory store.
        Assert.False((await sesja.LoginAsync(email, "zle-haslo")).Success);
        var zalogowano = await sesja.LoginAsync(email, "Haslo-1234", rememberMe: true);
        Assert.True(zalogowano.Success);
        Assert.True(sesja.IsSignedIn);
        Assert.Equal(email, sesja.Email);
        Assert.NotNull(sklad.Zapisane);

        // TokenKonta.JestKontemPracownika is false for the token of this self-registered account.
        string? token = await sesja.GetAccessTokenAsync();
        Assert.False(string.IsNullOrEmpty(token));
        Assert.False(TokenKonta.JestKontemPracownika(token!));

        // Logging out ends the session and clears the stored tokens.
        Assert.True(await sesja.LogoutAsync());
        Assert.False(sesja.IsSignedIn);
        Assert.Null(sklad.Zapisane);
    }

    [Fact]
    public async Task MojeLicencje_PustaListaDlaZalogowanego_BezTokenaOdmowa()
    {
        using var fabryka = _serwer.Fabryka();
        var konto = new CustomerApiService(fabryka.GetClient());
        string token = await ZalozIZalogujAsync(fabryka);

        // A fresh account has no licences, and an unknown token is refused with HTTP 401 and
        // LOGIN_REQUIRED. Starting a demo is refused with DEMO_NOT_AVAILABLE. Releasing a device
        // for an unknown key comes back as an unsuccessful result instead of an exception.
        Assert.Empty(await konto.GetMyLicensesAsync(token));

        var obcy = await Assert.ThrowsAsync<ApiException>(() => konto.GetMyLicensesAsync("obcy-token"));
        Assert.Equal("LOGIN_REQUIRED", obcy.ErrorCode);
        Assert.Equal(401, obcy.StatusCode);

        var demo = await Assert.ThrowsAsync<ApiException>(() => konto.UruchomDemoNaKoncieAsync(token, 1, HardwareFingerprint.GetFingerprintHash()));
        Assert.Equal("DEMO_NOT_AVAILABLE", demo.ErrorCode);

        var zwolnienie = await konto.DeactivateDeviceAsync(token, "KLUCZ-NIEZNANY", HardwareFingerprint.GetFingerprintHash());
        Assert.False(zwolnienie.Success);
    }

    [Fact]
    public async Task Platnosci_OdnowienieDoladowanieIModul_NieoplaconeNieZmieniajaLicencji()
    {
        using var fabryka = _serwer.Fabryka();
        var http = fabryka.GetClient();
        string token = await ZalozIZalogujAsync(fabryka);

        var odnowienie = new RenewalApiService(http);
        // Renewal, top-up and module purchase each open a checkout session that starts unpaid and
        // changes nothing on the licence.
        var sesjaOdnowienia = await odnowienie.CreateSessionAsync(token, "KLUCZ-1");
        Assert.False(string.IsNullOrEmpty(sesjaOdnowienia.CheckoutUrl));
        var stanOdnowienia = await odnowienie.GetStatusAsync(token, sesjaOdnowienia.SessionId);
        Assert.False(stanOdnowienia.IsPaid);
        Assert.False(stanOdnowienia.LicenseUpdated);

        var doladowanie = new TopupApiService(http);
        var sesjaDoladowania = await doladowanie.CreateSessionAsync(token, "KLUCZ-1", "OCR", 1);
        Assert.False((await doladowanie.GetStatusAsync(token, sesjaDoladowania.SessionId)).IsPaid);

        var modul = new FeaturePurchaseApiService(http);
        var sesjaModulu = await modul.CreateSessionAsync(token, "KLUCZ-1", "OCR", "yearly");
        var stanModulu = await modul.GetStatusAsync(token, sesjaModulu.SessionId);
        Assert.False(stanModulu.IsPaid);
        Assert.False(stanModulu.FeatureGranted);

        // Only the test's own call marks a session paid; the licence still does not change.
        (await http.PostAsync("/_stub/checkout/" + sesjaOdnowienia.SessionId + "/paid", null)).EnsureSuccessStatusCode();
        var oplacone = await odnowienie.GetStatusAsync(token, sesjaOdnowienia.SessionId);
        Assert.True(oplacone.IsPaid);
        Assert.False(oplacone.LicenseUpdated);

        // Creating a session needs a valid account token; otherwise ApiException is thrown with
        // status 401.
        var bezLogowania = await Assert.ThrowsAsync<ApiException>(() => odnowienie.CreateSessionAsync("obcy-token", "KLUCZ-1"));
        Assert.Equal(401, bezLogowania.StatusCode);
    }

    [Fact]
    public async Task Produkt_PoIdWersjachISymbolu_ZKatalogu_NieznanyNieZnaleziony()
    {
        using var fabryka = _serwer.Fabryka();
        var produkty = new ProductApiService(fabryka.GetClient());

        // The catalogue maps symbol KADRY to id 1, with tiers in the order standard then pro and
        // no versions. Any other symbol or id gives 404.
        Assert.Equal(1, await produkty.GetProductIdBySymbolAsync("KADRY"));
        var kadry = await produkty.GetProductAsync(1);
        Assert.Equal(("Kadry", "KADRY"), (kadry.DisplayName, kadry.InternalName));
        Assert.Equal(new[] { "standard", "pro" }, kadry.Tiers.Select(t => t.TierCode));
        Assert.Empty(kadry.Versions);
        Assert.Empty(await produkty.GetProductVersionsAsync(1));

        Assert.Equal(404, (await Assert.ThrowsAsync<ApiException>(() => produkty.GetProductIdBySymbolAsync("BRAK"))).StatusCode);
        Assert.Equal(404, (await Assert.ThrowsAsync<ApiException>(() => produkty.GetProductAsync(99))).StatusCode);
        Assert.Equal(404, (await Assert.ThrowsAsync<ApiException>(() => produkty.GetProductVersionsAsync(99))).StatusCode);
    }

    /// <summary>
    /// In-memory licence for the usage tests: one OCR feature with a monthly limit of 100 and 1
    /// unit already used, under a key the server does not know.
    /// </summary>
    private static LicenseInfo LicencjaZLimitem() => new()
    {
        LicenseKey = "KLUCZ-NIEZNANY",
        Status = "active",
        LicenseType = "perpetual",
        LastSyncAt = DateTime.UtcNow,
        Features = new List<FeatureInfo>
        {
            new() { FeatureCode = "OCR", FeatureName = "Rozpoznawanie", IsAvailable = true, MonthlyLimit = 100, CurrentUsage = 1 }
        }
    };

    [Fact]
    public async Task ZuzycieFunkcji_SerwerOdmawia_OdmowaZKodem_ABudzetBezSwiezychLicznikowZamkniety()
    {
        // The cached licence comes from the KlientBezBazy property, but the usage report goes to
        // the real test server, which refuses the key.
        using var klient = new KlientBezBazy(_serwer.Adres, LicencjaZLimitem());
        var rozliczenie = new RozliczenieFunkcji(klient);

        // Reporting 2 units is refused with the server's code, and the local counter stays at 1,
        // not 3. The budget is then reported as exhausted even though the cached counter shows 99
        // of 100 left.
        var wynik = await rozliczenie.ZglosZuzycieAsync("OCR", 2);
        Assert.Equal(StanZuzycia.Odmowa, wynik.Stan);
        Assert.Equal("LICENSE_NOT_FOUND", wynik.KodOdmowy);
        Assert.Equal(1, klient.Licencja!.Features[0].CurrentUsage);

        var budzet = await rozliczenie.BudzetFunkcjiAsync("OCR");
        Assert.NotNull(budzet);
        Assert.True(budzet!.Wyczerpany);
    }

    [Fact]
    public async Task BrakSerwera_ZuzycieUtracone()
    {
        // Nothing listens on a freshly found free port, so the report cannot be delivered. It
        // comes back as lost and flagged as needing attention.
        using var klient = new KlientBezBazy("http://127.0.0.1:" + Porty.Wolny(), LicencjaZLimitem());
        var rozliczenie = new RozliczenieFunkcji(klient);

        var wynik = await rozliczenie.ZglosZuzycieAsync("OCR", 1);
        Assert.Equal(StanZuzycia.Utracone, wynik.Stan);
        Assert.True(wynik.WymagaUwagi);
    }
}
