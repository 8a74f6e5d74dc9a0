/*
 * Tests demo licensing. RejestracjaDemoZApi decides from a mocked product catalog whether the
 * program has a demo tier, and ZapisDemoNaStanowisku stores a demo key on this workstation, either
 * by activating it or by keeping it only when the server confirms the license. The second class
 * runs the whole path: a demo is issued on the account through a real CustomerApiService over
 * OdpowiedzJson, and then the issued key is written to the workstation.
 */
using Moq;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation;

namespace ZensaLor.Ui.Presentation.Tests;

/// <summary>Dostępność demo na koncie i zapis klucza demo na tym stanowisku.</summary>
public class DemoTests
{
    /// <summary>
    /// The catalog always holds one product with id 4. Tiers are answered only for
    /// GetProductTiersAsync(4, true, ...), so the code under test must first resolve the product id
    /// from the catalog by symbol. For any other id the loose mock returns its default value.
    /// </summary>
    private static Mock<IProductCatalogApi> Katalog(params TierInfo[] poziomy)
    {
        var katalog = new Mock<IProductCatalogApi>();
        katalog.Setup(k => k.GetCatalogAsync(It.IsAny<CancellationToken>()))
            .ReturnsAsync(new List<ProductCatalogItem> { new() { ProductId = 4, Name = "Kadry", Symbol = "KADRY" } });
        katalog.Setup(k => k.GetProductTiersAsync(4, true, It.IsAny<CancellationToken>())).ReturnsAsync(poziomy.ToList());
        return katalog;
    }

    [Fact]
    public async Task DemoJestDostepneTylkoZPoziomemDemoDlaZnanegoProgramu()
    {
        // The symbol is given in lowercase here and in uppercase below, so the test expects the
        // symbol lookup to ignore case. One tier flagged IsDemoTier, among other tiers, is enough
        // to make the demo available.
        var zDemo = new RejestracjaDemoZApi(Katalog(new TierInfo { TierName = "Pro" }, new TierInfo { TierName = "Demo", IsDemoTier = true }).Object,
            "kadry", () => "odcisk");
        Assert.Equal(DostepnoscDemo.Jest, await zDemo.CzyDostepneAsync(CancellationToken.None));

        var bezDemo = new RejestracjaDemoZApi(Katalog(new TierInfo { TierName = "Pro" }).Object, "KADRY", () => "odcisk");
        Assert.Equal(DostepnoscDemo.Brak, await bezDemo.CzyDostepneAsync(CancellationToken.None));

        // A symbol that is not in the catalog is a definite Brak, not Nieznana.
        var obcy = new RejestracjaDemoZApi(Katalog().Object, "FAKT", () => "odcisk");
        Assert.Equal(DostepnoscDemo.Brak, await obcy.CzyDostepneAsync(CancellationToken.None));
    }

    [Fact]
    public async Task NieudaneSprawdzenieDajeNieznanaAUruchomienieWymagaKonta()
    {
        var katalog = new Mock<IProductCatalogApi>();
        // The catalog call fails with a transport error, which is how a lost connection shows up.
        katalog.Setup(k => k.GetCatalogAsync(It.IsAny<CancellationToken>())).ThrowsAsync(new TransportException("Brak połączenia"));
        var demo = new RejestracjaDemoZApi(katalog.Object, "KADRY", () => "odcisk");

        // A failed check gives Nieznana, not Brak, and keeps the exception message. Starting a
        // demo on the account afterwards is expected to throw InvalidOperationException instead of
        // calling the server.
        Assert.Equal(DostepnoscDemo.Nieznana, await demo.CzyDostepneAsync(CancellationToken.None));
        Assert.Equal("Brak połączenia", demo.OstatniBladDostepnosci);
        await Assert.ThrowsAsync<InvalidOperationException>(() => demo.UruchomNaKoncieAsync(CancellationToken.None));
    }

    [Fact]
    public async Task KluczDemoAktywowanyNaStanowisku()
    {
        var klient = new Mock<ILicenseClient>();
        // The setup matches only this exact key, this identifier and two nulls. A call with any
        // other arguments returns the loose mock's default, so the test also checks what is
        // forwarded.
        klient.Setup(k => k.ActivateLicenseAsync("DEMO-1", "1234567890", null, null, It.IsAny<CancellationToken>()))
            .ReturnsAsync(new ActivationResult { Success = true });

        var wynik = await ZapisDemoNaStanowisku.ZapiszAsync(klient.Object, "DEMO-1", "1234567890", null, null);

        Assert.Equal(SposobZapisuDemo.Aktywowane, wynik.Sposob);
        // A successful activation must not fall back to fetching the license.
        klient.Verify(k => k.FetchAndCacheLicenseAsync(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<CancellationToken>()), Times.Never);
    }

    [Fact]
    public async Task BezAktywacjiDemoZostajeTylkoGdySerwerPotwierdzaLicencje()
    {
        var klient = new Mock<ILicenseClient>();
        // Every activation is refused for the device limit, which forces the fallback path.
        klient.Setup(k => k.ActivateLicenseAsync(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<CancellationToken>()))
            .ThrowsAsync(new ActivationException("DEVICE_LIMIT_EXCEEDED", "Device limit exceeded"));
        klient.Setup(k => k.FetchAndCacheLicenseAsync("DEMO-1", null, It.IsAny<CancellationToken>()))
            .ReturnsAsync(new ValidationResult { IsValid = true, Status = LicenseStatus.Valid });

        var zapisane = await ZapisDemoNaStanowisku.ZapiszAsync(klient.Object, "DEMO-1", null, null, null);
        // The server confirms the license, so the key is kept without activation and the
        // activation refusal stays available in Odmowa.
        Assert.Equal(SposobZapisuDemo.ZapisaneBezAktywacji, zapisane.Sposob);
        Assert.NotNull(zapisane.Odmowa);

        // A new setup with the same arguments replaces the previous one, so the fetch now reports
        // the license as expired and the key is not stored.
        klient.Setup(k => k.FetchAndCacheLicenseAsync("DEMO-1", null, It.IsAny<CancellationToken>()))
            .ReturnsAsync(new ValidationResult { IsValid = false, Status = LicenseStatus.Expired });
        Assert.Equal(SposobZapisuDemo.NieZapisane, (await ZapisDemoNaStanowisku.ZapiszAsync(klient.Object, "DEMO-1", null, null, null)).Sposob);
        // A key made only of whitespace also ends as NieZapisane.
        Assert.Equal(SposobZapisuDemo.NieZapisane, (await ZapisDemoNaStanowisku.ZapiszAsync(klient.Object, " ", null, null, null)).Sposob);
    }
}

/// <summary>Uruchomienie demo na koncie i zapis jego klucza na tym komputerze.</summary>
public class DemoNaKoncieTests
{
    [Fact]
    public async Task DemoWydaneNaKontoTrafiaNaStanowisko()
    {
        // The body stands in for the server's answer to the demo request. Its key and its day
        // count of 14 are what the test expects to come back in the result.
        var http = new OdpowiedzJson("""{ "licenseKey": "DEMO-1", "expirationDate": "2099-01-01T00:00:00Z", "days": 14, "tierCode": "demo", "email": "jan@firma.pl" }""");
        var katalog = new Mock<IProductCatalogApi>();
        katalog.Setup(k => k.GetCatalogAsync(It.IsAny<CancellationToken>()))
            .ReturnsAsync(new List<ProductCatalogItem> { new() { ProductId = 4, Name = "Kadry", Symbol = "KADRY" } });
        var sesja = new Mock<ILicenseSession>();
        sesja.Setup(s => s.GetAccessTokenAsync(It.IsAny<CancellationToken>())).ReturnsAsync("token");
        // This constructor also receives the customer API service and a session with a token.
        // Without them, as in the tests above, starting a demo on the account is not possible.
        var demo = new RejestracjaDemoZApi(katalog.Object, "KADRY", () => "odcisk", new CustomerApiService(http.Klient()), sesja.Object);
        var klient = new Mock<ILicenseClient>();
        klient.Setup(k => k.ActivateLicenseAsync("DEMO-1", null, null, null, It.IsAny<CancellationToken>()))
            .ReturnsAsync(new ActivationResult { Success = true });

        var wynik = await demo.UruchomNaKoncieAsync(CancellationToken.None);
        var zapis = await ZapisDemoNaStanowisku.ZapiszAsync(klient.Object, wynik.KluczLicencji, null, null, null);

        Assert.Equal(14, wynik.Dni);
        Assert.Equal(SposobZapisuDemo.Aktywowane, zapis.Sposob);
        // The request body must carry the product id resolved from the catalog (4) and the
        // fingerprint returned by the delegate, which shows that both values are looked up rather
        // than fixed.
        var tresc = await http.Zapytania[0].Content!.ReadAsStringAsync();
        Assert.Contains("\"productId\":4", tresc);
        Assert.Contains("\"deviceFingerprint\":\"odcisk\"", tresc);
    }
}
