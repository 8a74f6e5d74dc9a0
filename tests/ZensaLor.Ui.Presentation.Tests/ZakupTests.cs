/*
 * Tests the shop (StanZakupu), a program's tiers (StanPoziomow) and the rules that confirm a
 * renewal or a purchase. The catalogue comes from a Moq IProductCatalogApi wrapped in KatalogZApi.
 * It has two products: tiers for product 1 throw, and product 2 has four ordered tiers, the last
 * with no prices. Purchases go through a mocked IZakupLicencji, whose calls are checked to see
 * whether a payment was attempted. The confirmation tests feed RenewalStatus values and key lists
 * to the static resolvers and check when they settle.
 */
using Moq;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation.Tests;

/// <summary>Sklep, poziomy programu i potwierdzanie płatności.</summary>
public class ZakupTests
{
    /// <summary>
    /// When cena is null the tier has no prices. Otherwise the yearly display price is the monthly
    /// one followed by " rocznie".
    /// </summary>
    private static TierInfo Poziom(int id, string kod, string nazwa, int kolejnosc, string? cena = "99 zł") => new()
    {
        Id = id,
        TierCode = kod,
        TierName = nazwa,
        DisplayOrder = kolejnosc,
        IncludedFeatures = new List<string> { "OCR" },
        Prices = cena == null ? new List<PriceInfo>() : new List<PriceInfo>
        {
            new() { PriceType = "monthly", DisplayPrice = cena },
            new() { PriceType = "yearly", DisplayPrice = cena + " rocznie" },
        },
    };

    private static Mock<IProductCatalogApi> Api()
    {
        var api = new Mock<IProductCatalogApi>();
        api.Setup(a => a.GetCatalogAsync(It.IsAny<CancellationToken>())).ReturnsAsync(new List<ProductCatalogItem>
        {
            new() { ProductId = 1, Name = "Kadry", Symbol = "KADRY" },
            new() { ProductId = 2, Name = "Faktury", Symbol = "FAKT", Description = "Faktury i paragony" },
        });
        // Product 1's tiers fail. The shop tests own "kadry" or expect a message, so this call's
        // result is never shown.
        api.Setup(a => a.GetProductTiersAsync(1, It.IsAny<CancellationToken>())).ThrowsAsync(new HttpRequestException());
        api.Setup(a => a.GetProductTiersAsync(2, It.IsAny<CancellationToken>())).ReturnsAsync(new List<TierInfo>
        {
            Poziom(10, "basic", "Basic", 1),
            Poziom(11, "pro", "Pro", 2),
            Poziom(12, "max", "Max", 3),
            Poziom(13, "enterprise", "Enterprise", 4, cena: null),
        });
        api.Setup(a => a.GetProductFeaturesAsync(2, It.IsAny<CancellationToken>())).ReturnsAsync(new List<FeatureCatalogItem>
        {
            new() { FeatureCode = "OCR", FeatureName = "Odczyt faktur" },
        });
        return api;
    }

    [Fact]
    public async Task SklepPokazujeTylkoNieposiadaneProgramyZCenaOd()
    {
        // The owned name " kadry " has spaces and a different case, yet Kadry is left out, so the
        // test expects names to be trimmed and compared without case.
        using var sklep = new StanZakupu(new KatalogZApi(Api().Object), Mock.Of<IOtwieraczAdresu>(), new[] { " kadry " }, true);

        await sklep.Wczytaj.WykonajAsync();

        var pozycja = Assert.Single(sklep.Pozycje);
        Assert.Equal("Faktury", pozycja.NazwaProgramu);
        // The shop line is expected to start with "od" and then the tier price, which is 99 zł for
        // every priced tier of Faktury.
        Assert.StartsWith("od 99 zł", pozycja.CenaTekst);
        Assert.True(pozycja.MaPoziomy);
        Assert.Null(sklep.Komunikat);
        Assert.False(sklep.MaWszystko);
    }

    [Fact]
    public async Task AwariaKataloguZostawiaKomunikatZamiastPustejOferty()
    {
        var api = new Mock<IProductCatalogApi>();
        // A failing catalogue must leave an empty list with a non-blank message, and MaWszystko
        // must stay false so the view does not read "owns everything".
        api.Setup(a => a.GetCatalogAsync(It.IsAny<CancellationToken>())).ThrowsAsync(new HttpRequestException("down"));
        using var sklep = new StanZakupu(new KatalogZApi(api.Object), Mock.Of<IOtwieraczAdresu>());

        await sklep.Wczytaj.WykonajAsync();

        Assert.Empty(sklep.Pozycje);
        Assert.False(string.IsNullOrWhiteSpace(sklep.Komunikat));
        Assert.False(sklep.MaWszystko);
    }

    /// <summary>A view reads a property when its change is announced, so an empty result is announced after the load ends.</summary>
    [Fact]
    public async Task PustaOfertaIBrakPoziomowSaOgloszonePoWczytaniu()
    {
        // Owning both products makes MaWszystko true, and that change must be announced through
        // PropertyChanged after the load.
        using var sklep = new StanZakupu(new KatalogZApi(Api().Object), Mock.Of<IOtwieraczAdresu>(), new[] { "kadry", "faktury" }, true);
        var maWszystko = false;
        sklep.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(StanZakupu.MaWszystko)) maWszystko = sklep.MaWszystko; };
        await sklep.Wczytaj.WykonajAsync();
        Assert.True(maWszystko);

        var api = Api();
        // Overrides only product 2's tiers with an empty list to check that BrakPoziomow is
        // announced.
        api.Setup(a => a.GetProductTiersAsync(2, It.IsAny<CancellationToken>())).ReturnsAsync(new List<TierInfo>());
        using var poziomy = new StanPoziomow(new KatalogZApi(api.Object), new PozycjaOferty("Faktury", null, "", idProduktu: 2, symbol: "FAKT"));
        var brakPoziomow = false;
        poziomy.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(StanPoziomow.BrakPoziomow)) brakPoziomow = poziomy.BrakPoziomow; };
        await poziomy.Wczytaj.WykonajAsync();
        Assert.True(brakPoziomow);
    }

    private static async Task<(StanPoziomow stan, Mock<IZakupLicencji> zakup)> Poziomy(bool zalogowany, WynikPlatnosci wynik)
    {
        var zakup = new Mock<IZakupLicencji>();
        zakup.Setup(z => z.KupAsync(It.IsAny<ZamowienieZakupu>(), It.IsAny<CancellationToken>())).ReturnsAsync(wynik);
        var oferta = new PozycjaOferty("Faktury", null, "", idProduktu: 2, symbol: "FAKT");
        // The owned Faktury entry is on tier "pro", which ranks the tiers below and above it. The
        // lambda captures zalogowany.
        var stan = new StanPoziomow(new KatalogZApi(Api().Object), oferta, zakup.Object, () => zalogowany,
            Dane.Pozycja(program: "Faktury", kodPoziomu: "pro", poziom: "Pro"));
        await stan.Wczytaj.WykonajAsync();
        return (stan, zakup);
    }

    [Fact]
    public async Task NizszegoPoziomuNieDaSieKupic()
    {
        var (stan, zakup) = await Poziomy(true, WynikPlatnosci.Powodzenie("Kupiono"));
        var basic = stan.Poziomy.Single(p => p.KodPoziomu == "basic");

        // A tier below the owned one is shown as unavailable, and the owned tier offers renewal.
        Assert.Equal("Niedostępny", stan.NapisAkcji(basic));
        Assert.Equal("Przedłuż ten poziom", stan.NapisAkcji(stan.Poziomy.Single(p => p.KodPoziomu == "pro")));
        await stan.Kup.WykonajAsync(basic);

        // Buying the lower tier only sets a message naming the owned tier, and KupAsync is never
        // called.
        Assert.StartsWith("Masz wyższy poziom (Pro)", stan.Komunikat);
        zakup.Verify(z => z.KupAsync(It.IsAny<ZamowienieZakupu>(), It.IsAny<CancellationToken>()), Times.Never);
    }

    [Fact]
    public async Task ZakupWymagaZalogowaniaIPoziomuZCena()
    {
        var (stan, zakup) = await Poziomy(false, WynikPlatnosci.Powodzenie("Kupiono"));
        var trzebaSieZalogowac = false;
        stan.TrzebaSieZalogowac += (_, _) => trzebaSieZalogowac = true;

        // Enterprise has no price, so the message names it and no login is asked for, which puts
        // the price check before the login check.
        await stan.Kup.WykonajAsync(stan.Poziomy.Single(p => p.KodPoziomu == "enterprise"));
        Assert.False(trzebaSieZalogowac);
        Assert.Contains("Enterprise", stan.Komunikat);

        // A priced tier with nobody signed in raises TrzebaSieZalogowac instead of buying.
        await stan.Kup.WykonajAsync(stan.Poziomy.Single(p => p.KodPoziomu == "max"));
        Assert.True(trzebaSieZalogowac);
        zakup.Verify(z => z.KupAsync(It.IsAny<ZamowienieZakupu>(), It.IsAny<CancellationToken>()), Times.Never);
    }

    [Fact]
    public async Task KupionoTylkoPoPotwierdzonejPlatnosci()
    {
        var (odmowa, _) = await Poziomy(true, WynikPlatnosci.Odmowa("Płatność nie została przyjęta."));
        var kupionoPoOdmowie = false;
        odmowa.Kupiono += (_, _) => kupionoPoOdmowie = true;
        // A refused payment sets Komunikat to the refusal text, leaves DobraWiadomosc empty and
        // does not raise Kupiono.
        await odmowa.Kup.WykonajAsync(odmowa.Poziomy.Single(p => p.KodPoziomu == "max"));
        Assert.False(kupionoPoOdmowie);
        Assert.Equal("Płatność nie została przyjęta.", odmowa.Komunikat);
        Assert.Null(odmowa.DobraWiadomosc);

        var (stan, zakup) = await Poziomy(true, WynikPlatnosci.Powodzenie("Kupiono Max."));
        var kupiono = false;
        stan.Kupiono += (_, _) => kupiono = true;
        // Monthly billing makes the order carry RodzajCeny "monthly". The final Verify checks
        // product 2 and tier "max" as well.
        stan.RozliczenieRoczne = false;
        await stan.Kup.WykonajAsync(stan.Poziomy.Single(p => p.KodPoziomu == "max"));

        Assert.True(kupiono);
        Assert.Equal("Kupiono Max.", stan.DobraWiadomosc);
        zakup.Verify(z => z.KupAsync(It.Is<ZamowienieZakupu>(o => o.IdProduktu == 2 && o.Poziom.KodPoziomu == "max"
            && o.Poziom.RodzajCeny == "monthly"), It.IsAny<CancellationToken>()));
    }

    [Fact]
    public void PrzedluzenieJestPotwierdzoneDopieroZapisanaLicencja()
    {
        // A renewal counts as paid only when it is complete, paid and LicenseUpdated. Paid but not
        // yet saved returns null, meaning not settled yet, and so does open and unpaid.
        Assert.True(PotwierdzeniePrzedluzenia.SprobujRozstrzygnac(new RenewalStatus { Status = "complete", PaymentStatus = "paid", LicenseUpdated = true }).Zaplacono);
        Assert.Null(PotwierdzeniePrzedluzenia.SprobujRozstrzygnac(new RenewalStatus { Status = "complete", PaymentStatus = "paid" }));
        Assert.Null(PotwierdzeniePrzedluzenia.SprobujRozstrzygnac(new RenewalStatus { Status = "open", PaymentStatus = "unpaid" }));

        // Complete but unpaid settles as failed without needing contact, and expired settles as
        // not paid.
        var nieprzyjeta = PotwierdzeniePrzedluzenia.SprobujRozstrzygnac(new RenewalStatus { Status = "complete", PaymentStatus = "unpaid" });
        Assert.False(nieprzyjeta.Zaplacono);
        Assert.False(nieprzyjeta.WymagaKontaktu);
        Assert.False(PotwierdzeniePrzedluzenia.SprobujRozstrzygnac(new RenewalStatus { Status = "expired" }).Zaplacono);

        // PoCzasie settles a still-open case as not paid, with a message that points to
        // Synchronizuj.
        var poCzasie = PotwierdzeniePrzedluzenia.PoCzasie(new RenewalStatus { Status = "complete", PaymentStatus = "paid" });
        Assert.False(poCzasie.Zaplacono);
        Assert.Contains("Synchronizuj", poCzasie.Komunikat);
    }

    [Fact]
    public void ZakupJestPotwierdzonyDopieroNowymKluczemNaKoncie()
    {
        // A purchase is confirmed only by a key absent before. " aaaa-1111 " is taken as the old
        // key, so the result stays null, while BBBB-2222 is found as new.
        var przed = new[] { "AAAA-1111" };

        Assert.Null(PotwierdzenieZakupu.SprobujRozstrzygnac(przed, new[] { " aaaa-1111 " }, "Faktury", "Max"));
        Assert.True(PotwierdzenieZakupu.SprobujRozstrzygnac(przed, new[] { "AAAA-1111", "BBBB-2222" }, "Faktury", "Max").Zaplacono);
        Assert.Equal("BBBB-2222", PotwierdzenieZakupu.ZnajdzNowyKlucz(przed, new[] { "AAAA-1111", "BBBB-2222" }));
    }
}
