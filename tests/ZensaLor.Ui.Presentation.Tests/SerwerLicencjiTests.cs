/*
 * Runs the panel's view-models end to end against a real SerwerLicencji on loopback HTTP. The
 * SerwerZKatalogiem fixture writes a one-product catalogue to a temporary JSON file, starts the
 * server on a free port and builds an ApiClientFactory aimed at it. Through IClassFixture, xUnit
 * gives every test in SerwerLicencjiTests the same fixture and disposes it after the last one.
 * Tests register fresh accounts under unique addresses, read the mailed codes from the server's
 * /_stub/ endpoints, run commands through WykonajAsync and then check both view-model state and
 * the server's own answers. The last test starts a second server with no catalogue file to check
 * the default prices.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using Moq;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation;

namespace ZensaLor.Ui.Presentation.Tests;

/// <summary>Stand-in licence server started with the tests' own catalogue file, stopped after them.</summary>
public sealed class SerwerZKatalogiem : IDisposable
{
    /// <summary>
    /// The Guid in "N" format gives 32 hex digits with no dashes, so each fixture gets its own file
    /// name. Dispose deletes the file.
    /// </summary>
    private readonly string _plik = Path.Combine(Path.GetTempPath(), "katalog-" + Guid.NewGuid().ToString("N") + ".json");

    public SerwerZKatalogiem()
    {
        // Product 7 has feature OCR, a demo tier 70 with no prices, and a pro tier 71 with a
        // monthly and a yearly price. The purchase test expects tier 71 to be the only tier shown,
        // and the yearly price to be the one chosen.
        File.WriteAllText(_plik, """
            [{ "productId": 7, "name": "Faktury", "symbol": "FAKT",
               "features": [{ "featureCode": "OCR", "featureName": "Odczyt faktur" }],
               "tiers": [
                 { "id": 70, "tierCode": "demo", "tierName": "Demo", "isDemoTier": true, "prices": [] },
                 { "id": 71, "tierCode": "pro", "tierName": "Pro", "displayOrder": 1, "includedFeatures": ["OCR"],
                   "prices": [{ "priceType": "monthly", "displayPrice": "99 zł" }, { "priceType": "yearly", "displayPrice": "990 zł" }] }] }]
            """);
        // The file is written first because the server is constructed with its path.
        Serwer = new SerwerLicencji(WolnyPort(), _plik);
        Serwer.Start();
        // The base address uses Serwer.Port, which is read after Start. Every HttpClient the tests
        // use comes from this factory.
        Fabryka = new ApiClientFactory("http://127.0.0.1:" + Serwer.Port, "sekret-testowy");
    }

    public static int WolnyPort()
    {
        // Port 0 makes the OS pick a free loopback port. The listener is stopped straight away so
        // the server can bind that number.
        var wolny = new TcpListener(IPAddress.Loopback, 0);
        wolny.Start();
        int port = ((IPEndPoint)wolny.LocalEndpoint).Port;
        wolny.Stop();
        return port;
    }

    public SerwerLicencji Serwer { get; }

    public ApiClientFactory Fabryka { get; }

    public HttpClient Http => Fabryka.GetClient();

    /// <summary>
    /// The factory is disposed first, then the server is stopped, then the catalogue file is
    /// deleted.
    /// </summary>
    public void Dispose()
    {
        Fabryka.Dispose();
        Serwer.Stop();
        File.Delete(_plik);
    }
}

/// <summary>The panel's view-models against the stand-in licence server (013 over loopback HTTP).</summary>
public class SerwerLicencjiTests : IClassFixture<SerwerZKatalogiem>
{
    /// <summary>
    /// Every account these tests register uses this password, so a login only needs the address.
    /// </summary>
    private const string Haslo = "Haslo-startowe-1";
    private readonly SerwerZKatalogiem _serwer;

    public SerwerLicencjiTests(SerwerZKatalogiem serwer) => _serwer = serwer;

    /// <summary>
    /// Builds a new AuthApiService on each access, over the fixture's shared client.
    /// </summary>
    private AuthApiService Auth => new(_serwer.Http);

    /// <summary>
    /// The token store is a loose Moq mock, so nothing a session stores outlives the test.
    /// </summary>
    private LicenseSession Sesja() => new(new AuthApiSessionAdapter(Auth), Mock.Of<ISessionTokenStore>());

    private static string NowyAdres() => "konto" + Guid.NewGuid().ToString("N")[..8] + "@firma.example";

    /// <summary>
    /// Asks the server for the code it would have mailed and reads the "code" key of the returned
    /// JSON object. A missing key throws KeyNotFoundException.
    /// </summary>
    private async Task<string> KodAsync(string rodzaj, string email)
        => (await _serwer.Http.GetFromJsonAsync<Dictionary<string, string>>("/_stub/" + rodzaj + "?email=" + email))!["code"];

    /// <summary>
    /// Registers and then verifies with the server's code, so the returned address can log in at
    /// once.
    /// </summary>
    private async Task<string> PotwierdzoneKontoAsync()
    {
        string email = NowyAdres();
        await Auth.RegisterAsync(email, Haslo, "Jan", "Nowak");
        await Auth.VerifyEmailAsync(email, await KodAsync("verification-code", email));
        return email;
    }

    private static async Task<bool> ZalogujAsync(LicenseSession sesja, string email, string haslo)
    {
        // The callback always returns true. The state is disposed once the command has run, and
        // only Udalo is returned.
        using var logowanie = new StanLogowania(sesja, email, () => true) { Haslo = haslo };
        await logowanie.Zaloguj.WykonajAsync();
        return logowanie.Udalo;
    }

    [Fact]
    public async Task RejestracjaPotwierdzonaKodemSerweraPozwalaSieZalogowac()
    {
        string email = NowyAdres();
        using var rejestracja = new StanRejestracji(Auth)
        {
            Email = email, Haslo = Haslo, PowtorzHaslo = Haslo, Imie = "Anna", Nazwisko = "Kowalska",
            Firma = "Firma", Nip = "1234563218", Adres = "Polna 1", Miasto = "Kraków", KodPocztowy = "30-001",
            Telefon = "601 234 567", ZgodaRegulamin = true, ZgodaPrywatnosc = true,
        };
        PrzejscieDoPotwierdzenia? przejscie = null;
        // The handler is attached before Zaloz runs, so the event raised during registration is
        // caught.
        rejestracja.TrzebaPotwierdzicAdres += (_, p) => przejscie = p;
        await rejestracja.Zaloz.WykonajAsync();
        Assert.NotNull(przejscie);

        // Uses the address carried by the event rather than the local one, which also checks that
        // the event carries it.
        using var weryfikacja = new StanWeryfikacji(Auth, przejscie!.Email) { Kod = await KodAsync("verification-code", email) };
        // The test expects no code hint when working against this server.
        Assert.Null(weryfikacja.PodpowiedzKodu);
        await weryfikacja.Potwierdz.WykonajAsync();
        Assert.True(weryfikacja.Udalo, weryfikacja.Komunikat);

        using var sesja = Sesja();
        Assert.True(await ZalogujAsync(sesja, email, Haslo));
        Assert.True(sesja.IsSignedIn);
    }

    [Fact]
    public async Task ResetKodemSerweraZmieniaHaslo()
    {
        string email = await PotwierdzoneKontoAsync();
        const string nowe = "Haslo-po-resecie-2";
        // Logs in before the reset to hold tokens whose revocation is checked afterwards.
        var stare = await Auth.LoginAsync(email, Haslo);
        using var reset = new StanResetuHasla(Auth, email);
        string? ustawiono = null;
        reset.Ustawiono += (_, adres) => ustawiono = adres;

        // Asking for a code must move the flow to the KrokResetu.NoweHaslo step before a code and
        // a new password can be set.
        await reset.PoprosOKod.WykonajAsync();
        Assert.Equal(KrokResetu.NoweHaslo, reset.Krok);
        reset.Kod = await KodAsync("reset-code", email);
        reset.NoweHaslo = nowe;
        reset.PowtorzHaslo = nowe;
        await reset.UstawHaslo.WykonajAsync();
        Assert.Equal(email, ustawiono);
        // The reset ends the sessions opened before it.
        Assert.Equal(401, (await Assert.ThrowsAsync<ApiException>(() => new CustomerApiService(_serwer.Http).GetMyLicensesAsync(stare.AccessToken))).StatusCode);
        // The refresh token from before the reset is rejected with 401 too, so the old session
        // cannot be renewed.
        Assert.Equal(401, (await Assert.ThrowsAsync<ApiException>(() => Auth.RefreshTokenAsync(stare.RefreshToken))).StatusCode);

        using var sesja = Sesja();
        // The same session first fails with the old password and then succeeds with the new one.
        Assert.False(await ZalogujAsync(sesja, email, Haslo));
        Assert.True(await ZalogujAsync(sesja, email, nowe));
    }

    [Fact]
    public async Task NieznaneKontoPracownikaMaZdanieONieznalezieniu_ZaproszenieOdmowione()
    {
        using var sesja = Sesja();
        Assert.True(await ZalogujAsync(sesja, await PotwierdzoneKontoAsync(), Haslo));
        // The license client is an empty Moq mock. Only the HTTP client and the signed-in session
        // carry these calls.
        using var konta = new StanKontPracowniczych(UslugiKontaFirmy.ZKlientaHttp(_serwer.Http, sesja, Mock.Of<ILicenseClient>()));

        // A newly confirmed account has no sub-accounts. The test expects suspending id 5 to fail
        // with SUBACCOUNT_NOT_FOUND and with the sentence ZdaniaKontaPracownika gives for that
        // code.
        var wstrzymanie = await konta.WstrzymajDostepAsync(5);
        Assert.False(wstrzymanie.Udalo);
        Assert.Equal("SUBACCOUNT_NOT_FOUND", wstrzymanie.Kod);
        Assert.Equal(ZdaniaKontaPracownika.Opis("SUBACCOUNT_NOT_FOUND"), wstrzymanie.Zdanie);

        // The test expects inviting an employee from such an account to fail with
        // SUBACCOUNT_LIMIT_REACHED.
        var zaproszenie = await konta.ZaprosAsync(new NoweKontoPracownicze { Email = NowyAdres() });
        Assert.Equal("SUBACCOUNT_LIMIT_REACHED", zaproszenie.KodBledu);
    }

    /// <summary>The payment window the WPF panel would open: creates the session, then the buyer closes it unpaid.</summary>
    private sealed class PlatnoscPorzucona(ILicenseSession sesja, HttpClient http) : IZakupLicencji
    {
        public ZamowienieZakupu? Zamowienie { get; private set; }

        public string? IdSesji { get; private set; }

        /// <summary>
        /// Records the order, creates a real checkout session on the server and keeps its id, then
        /// reports the payment as abandoned.
        /// </summary>
        public async Task<WynikPlatnosci> KupAsync(ZamowienieZakupu zamowienie, CancellationToken anulowanie)
        {
            Zamowienie = zamowienie;
            // Needs a signed-in session, because CustomerId!.Value throws when there is no
            // customer id. The order's RodzajCeny must be set.
            IdSesji = (await new StripeCheckoutService(http).CreateSessionAsync((await sesja.GetAccessTokenAsync(anulowanie))!,
                sesja.CustomerId!.Value, zamowienie.IdProduktu, zamowienie.Poziom.IdPoziomu, zamowienie.Poziom.RodzajCeny!, anulowanie)).SessionId;
            return WynikPlatnosci.Porzucenie();
        }
    }

    [Fact]
    public async Task ProduktZPlikuKataloguDochodziPrzezSklepIPoziomyDoNieoplaconejPlatnosci()
    {
        using var sesja = Sesja();
        Assert.True(await ZalogujAsync(sesja, await PotwierdzoneKontoAsync(), Haslo));
        var katalog = new KatalogZApi(new ProductApiService(_serwer.Http));
        var zakup = new PlatnoscPorzucona(sesja, _serwer.Http);

        // No owned programs are passed, so the one catalogue product is offered.
        using var sklep = new StanZakupu(katalog, Mock.Of<IOtwieraczAdresu>(), null, true);
        await sklep.Wczytaj.WykonajAsync();
        var pozycja = Assert.Single(sklep.Pozycje);
        Assert.Equal("Faktury", pozycja.NazwaProgramu);

        // The login check reads IsSignedIn at the moment of purchase, not when the state is built.
        using var poziomy = new StanPoziomow(katalog, pozycja, zakup, () => sesja.IsSignedIn);
        await poziomy.Wczytaj.WykonajAsync();
        Assert.Null(poziomy.Komunikat);
        var pro = Assert.Single(poziomy.Poziomy);
        await poziomy.Kup.WykonajAsync(pro);

        Assert.Equal(7, zakup.Zamowienie!.IdProduktu);
        Assert.Equal(71, zakup.Zamowienie.Poziom.IdPoziomu);
        Assert.Equal("yearly", zakup.Zamowienie.Poziom.RodzajCeny);
        // An abandoned payment leaves no good-news message.
        Assert.Null(poziomy.DobraWiadomosc);
        // Asks the server directly, with the session's bearer token, for the state of the checkout
        // session that was created.
        var stan = new HttpRequestMessage(HttpMethod.Get, "/api/v1/stripe/checkout/session/" + zakup.IdSesji + "/status");
        stan.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await sesja.GetAccessTokenAsync());
        var odpowiedz = await (await _serwer.Http.SendAsync(stan)).Content.ReadFromJsonAsync<Dictionary<string, object>>();
        Assert.Equal("unpaid", odpowiedz!["paymentStatus"].ToString());
    }

    [Fact]
    public async Task DomyslnyKatalogPokazujeCenyRazZOkresem()
    {
        // Built without a catalogue path, so the server falls back to its default catalogue.
        var serwer = new SerwerLicencji(SerwerZKatalogiem.WolnyPort());
        serwer.Start();
        try
        {
            var katalog = new KatalogZApi(new ProductApiService(new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + serwer.Port) }));
            using var sklep = new StanZakupu(katalog, Mock.Of<IOtwieraczAdresu>(), null, true);
            await sklep.Wczytaj.WykonajAsync();
            using var poziomy = new StanPoziomow(katalog, Assert.Single(sklep.Pozycje));
            await poziomy.Wczytaj.WykonajAsync();
            // With yearly billing the test expects both tiers' prices as net yearly amounts, and
            // clearing RozliczenieRoczne switches them to monthly ones.
            Assert.Equal(new[] { "490 zł netto + VAT / rok", "990 zł netto + VAT / rok" }, poziomy.Poziomy.Select(p => p.CenaZOkresem));
            poziomy.RozliczenieRoczne = false;
            Assert.Equal(new[] { "49 zł netto + VAT / miesiąc", "99 zł netto + VAT / miesiąc" }, poziomy.Poziomy.Select(p => p.CenaZOkresem));
        }
        finally
        {
            // Runs even when an assertion fails, so this server does not outlive the test.
            serwer.Stop();
        }
    }
}
