/*
 * Tests the dashboard. ZrodloZKlienta reads this workstation's license through ILicenseClient,
 * ZrodloZKontem merges it with the account's licenses, and StanPulpitu loads them, synchronizes
 * them and reports messages and retry options. MapowanieStanu and StanPowiadomienia turn verdicts
 * and notifications into panel states, labels, icons and buttons. The second class runs
 * StanLicencjiKonta over a real CustomerApiService fed by OdpowiedzJson, covering parsing of the
 * account list, masked keys and picking this program's license.
 */
using Moq;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation.Tests;

/// <summary>Pulpit: licencje z klienta SDK i z konta, scalone i przełożone na stany panelu.</summary>
public class PulpitTests
{
    /// <summary>
    /// Every validation returns the given verdict, and the features list is always empty.
    /// </summary>
    private static Mock<ILicenseClient> Klient(ValidationResult werdykt)
    {
        var klient = new Mock<ILicenseClient>();
        klient.SetupGet(k => k.ProgramName).Returns("Kadry");
        klient.Setup(k => k.ValidateLicenseAsync(It.IsAny<string>(), It.IsAny<CancellationToken>())).ReturnsAsync(werdykt);
        klient.Setup(k => k.GetLicenseFeaturesAsync(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(new List<FeatureUsageInfo>());
        return klient;
    }

    private static Mock<ILicencjeKonta> Konto(params LicencjaKonta[] licencje)
    {
        var konto = new Mock<ILicencjeKonta>();
        konto.Setup(k => k.PobierzAsync(It.IsAny<CancellationToken>())).ReturnsAsync(licencje);
        return konto;
    }

    [Fact]
    public async Task PulpitScalaLicencjeZKlientaIKontaIMapujeIchStany()
    {
        var klient = Klient(Dane.Werdykt(LicenseStatus.Valid));
        // The first account license repeats the client's key in lowercase. The dashboard still
        // shows two entries, not three, so that license is merged into the client's entry by key,
        // ignoring case, and its name and tier replace the client's.
        var konto = Konto(
            new LicencjaKonta("aaaa-bbbb-cccc", "Kadry Pro", "KADRY", "Premium", "active", DateTime.UtcNow.AddDays(50), 1, 3),
            new LicencjaKonta("DDDD-EEEE", "Faktury", "FAKT", "Standard", "suspended", DateTime.UtcNow.AddDays(50), 0, 2));
        // The arguments are the client source with the identifier forwarded to validation, the
        // account licenses, a network check that always returns true, and this program's symbol.
        var zrodlo = new ZrodloZKontem(new ZrodloZKlienta(klient.Object, "1234567890"), konto.Object, () => true, "KADRY");
        using var pulpit = new StanPulpitu(zrodlo);

        await pulpit.WczytajPoczatkowoAsync();

        Assert.Null(pulpit.Komunikat);
        Assert.Equal(2, pulpit.Licencje.Count);
        var wlasna = pulpit.Licencje[0];
        Assert.Equal(StanPanelu.Aktywna, wlasna.Stan);
        Assert.Equal("Aktywna", wlasna.EtykietaStanu);
        Assert.Equal("Kadry Pro", wlasna.NazwaDoPokazania);
        Assert.Equal("Premium", wlasna.Poziom);
        // The suspended license from another program is blocked, marked as coming from the account
        // list, and names its program in InnyProgram. It is the only entry counted as needing
        // attention.
        var zKonta = pulpit.Licencje[1];
        Assert.Equal(StanPanelu.Zablokowana, zKonta.Stan);
        Assert.True(zKonta.ZListyKonta);
        Assert.Equal("Faktury", zKonta.InnyProgram);
        Assert.Equal(1, pulpit.WymagajaceUwagi);
        klient.Verify(k => k.ValidateLicenseAsync("1234567890", It.IsAny<CancellationToken>()));
    }

    [Fact]
    public async Task SynchronizacjaBezPolaczeniaZostawiaListeIPozwalaPonowic()
    {
        var klient = Klient(Dane.Werdykt(LicenseStatus.Valid));
        using var pulpit = new StanPulpitu(new ZrodloZKlienta(klient.Object));
        await pulpit.WczytajPoczatkowoAsync();
        // After a successful load, both sync and validation lose the connection.
        klient.Setup(k => k.SyncOfflineDataAsync(It.IsAny<CancellationToken>()))
            .ThrowsAsync(new TransportException("Brak połączenia"));
        klient.Setup(k => k.ValidateLicenseAsync(It.IsAny<string>(), It.IsAny<CancellationToken>()))
            .ThrowsAsync(new TransportException("Brak połączenia"));

        await pulpit.Synchronizuj.WykonajAsync();

        // The list already loaded is kept, a message is shown and a retry is offered.
        Assert.Single(pulpit.Licencje);
        Assert.False(string.IsNullOrWhiteSpace(pulpit.Komunikat));
        Assert.True(pulpit.MoznaPonowic);
    }

    [Fact]
    public async Task OdmowaSynchronizacjiWaznejLicencjiJestPokazanaBezPonawiania()
    {
        var klient = Klient(Dane.Werdykt(LicenseStatus.Valid));
        // Without an earlier load, the server refuses the sync with a validation error. The list
        // stays empty, the server's text is shown and no retry is offered, because the refusal is
        // final.
        klient.Setup(k => k.SyncOfflineDataAsync(It.IsAny<CancellationToken>()))
            .ThrowsAsync(new ValidationException("LICENSE_SUSPENDED", "Licencja zawieszona"));
        using var pulpit = new StanPulpitu(new ZrodloZKlienta(klient.Object));

        await pulpit.Synchronizuj.WykonajAsync();

        Assert.Empty(pulpit.Licencje);
        Assert.Contains("Licencja zawieszona", pulpit.Komunikat);
        Assert.False(pulpit.MoznaPonowic);
    }

    [Fact]
    public async Task BrakLicencjiZKontaNaWymuszonejSynchronizacjiMowiOBrakuLicencji()
    {
        var klient = Klient(Dane.Werdykt(LicenseStatus.Invalid, "NO_LICENSE"));
        var miejscowe = new Mock<IZrodloLicencji>();
        // Only the forced fetch throws NO_LICENSE, while the normal fetch returns nothing.
        // Synchronizuj is expected to force the fetch and to report that there is no license yet,
        // with no retry.
        miejscowe.Setup(z => z.PobierzAsync(true, It.IsAny<CancellationToken>()))
            .ThrowsAsync(new LicenseException("NO_LICENSE", "Brak licencji"));
        miejscowe.Setup(z => z.PobierzAsync(false, It.IsAny<CancellationToken>()))
            .ReturnsAsync(Array.Empty<PozycjaLicencji>());
        using var pulpit = new StanPulpitu(new ZrodloZKontem(miejscowe.Object, Konto().Object));

        await pulpit.Synchronizuj.WykonajAsync();

        Assert.StartsWith("Nie ma jeszcze licencji", pulpit.Komunikat);
        Assert.False(pulpit.MoznaPonowic);
    }

    /// <summary>
    /// Reading each row: Warning and demo each have their own state, and expiry outranks the demo
    /// type (Expired demo is blocked). The two blocking codes choose different labels.
    /// </summary>
    [Theory]
    [InlineData(LicenseStatus.Valid, null, "standard", StanPanelu.Aktywna, "Aktywna")]
    [InlineData(LicenseStatus.Warning, null, "standard", StanPanelu.Ostrzezenie, "Kończy się ważność")]
    [InlineData(LicenseStatus.Valid, null, "demo", StanPanelu.Demo, "Demo")]
    [InlineData(LicenseStatus.Expired, null, "demo", StanPanelu.Zablokowana, "Wygasła")]
    [InlineData(LicenseStatus.Invalid, null, "standard", StanPanelu.Zablokowana, "Brak licencji")]
    [InlineData(LicenseStatus.Blocked, MapowanieStanu.KodCofnietegoZegara, "standard", StanPanelu.Zablokowana, "Zmiana czasu")]
    [InlineData(LicenseStatus.Blocked, "NIP_MISMATCH", "standard", StanPanelu.Zablokowana, "Inna firma")]
    public void WerdyktSerweraDajeStanIEtykiete(LicenseStatus status, string? kod, string typ, StanPanelu stan, string etykieta)
    {
        var werdykt = Dane.Werdykt(status, kod, typ);

        Assert.Equal(stan, MapowanieStanu.StanZWerdyktu(werdykt));
        Assert.Equal(etykieta, MapowanieStanu.EtykietaStanu(werdykt));
    }

    [Fact]
    public void PrzedluzenieIDoplataWykluczajaSieASynchronizacjaWylaczaObie()
    {
        // A valid license can be topped up but not extended, and an expired one the other way
        // round.
        var dziala = Dane.Werdykt(LicenseStatus.Valid);
        Assert.False(MapowanieStanu.CzyPrzedluzenieMaSens(dziala));
        Assert.True(MapowanieStanu.CzyDoplataMaSens(dziala));

        var wygasla = Dane.Werdykt(LicenseStatus.Expired);
        Assert.True(MapowanieStanu.CzyPrzedluzenieMaSens(wygasla));
        Assert.False(MapowanieStanu.CzyDoplataMaSens(wygasla));

        // A pending synchronization also rules out extension, even for an expired license.
        wygasla.RequiresSynchronization = true;
        Assert.False(MapowanieStanu.CzyPrzedluzenieMaSens(wygasla));
    }

    [Fact]
    public void PowiadomienieDobieraPrzyciskDoRodzaju()
    {
        // The time-change notice has no action button, only an acknowledge button, and uses the
        // shield icon.
        var zegar = new StanPowiadomienia(PowiadomienieLicencji.ZmianaCzasu(""));
        Assert.Null(zegar.EtykietaAkcji);
        Assert.Equal("Rozumiem", zegar.EtykietaZamkniecia);
        Assert.Equal(ZnakPowiadomienia.Tarcza, zegar.Znak);

        // An expiring demo offers buying a full license, and a regular license offers extension.
        // With one day left the alarm icon is used and the notice does not hide by itself.
        var demo = new StanPowiadomienia(PowiadomienieLicencji.Wygasa(3, 7, DateTime.UtcNow.AddDays(3), demo: true));
        Assert.Equal("Kup pełną licencję", demo.EtykietaAkcji);
        Assert.Equal("Później", demo.EtykietaZamkniecia);

        var wygasa = new StanPowiadomienia(PowiadomienieLicencji.Wygasa(1, 7, DateTime.UtcNow.AddDays(1), demo: false));
        Assert.Equal("Przedłuż licencję", wygasa.EtykietaAkcji);
        Assert.Equal(ZnakPowiadomienia.Alarm, wygasa.Znak);
        Assert.Null(wygasa.SekundDoSchowania);

        // The end of offline work offers a connection check.
        var offline = new StanPowiadomienia(PowiadomienieLicencji.KoniecPracyBezPolaczenia(2, 3, null));
        Assert.Equal("Sprawdź połączenie", offline.EtykietaAkcji);
    }
}

/// <summary>Licencje konta: lista z serwera i wybór licencji własnego programu na ten komputer.</summary>
public class LicencjeKontaTests
{
    /// <summary>
    /// License 1 belongs to this program and has free device slots (1 of 3). License 2 has a masked
    /// key and belongs to another program. License 3 belongs to this program but is full (2 of 2).
    /// </summary>
    private const string Lista = """
        [
          { "licenseId": 1, "licenseKey": "AAAA-1111", "productName": "Kadry", "productSymbol": "KADRY", "tierName": "Pro",
            "status": "active", "validTo": "2099-01-01T00:00:00Z", "activeDevices": 1, "maxDevices": 3 },
          { "licenseId": 2, "licenseKey": "BBBB-****", "keyMasked": true, "productName": "Faktury", "productSymbol": "FAKT",
            "status": "active", "validTo": "2099-01-01T00:00:00Z", "activeDevices": 0, "maxDevices": 3, "employeeAccess": true },
          { "licenseId": 3, "licenseKey": "CCCC-3333", "productName": "Kadry", "productSymbol": "KADRY",
            "status": "active", "validTo": "2099-01-01T00:00:00Z", "activeDevices": 2, "maxDevices": 2 }
        ]
        """;

    [Fact]
    public async Task WlasnaLicencjaZKontaJestPobieranaNaTenKomputer()
    {
        var http = new OdpowiedzJson(Lista);
        var sesja = new Mock<ILicenseSession>();
        sesja.Setup(s => s.GetAccessTokenAsync(It.IsAny<CancellationToken>())).ReturnsAsync("token");
        var klient = new Mock<ILicenseClient>();
        klient.Setup(k => k.FetchAndCacheLicenseAsync("AAAA-1111", "1234567890", It.IsAny<CancellationToken>()))
            .ReturnsAsync(new ValidationResult { IsValid = true, Status = LicenseStatus.Valid });
        using var stan = new StanLicencjiKonta(
            new LicencjeKontaZApi(new CustomerApiService(http.Klient()), sesja.Object, klient.Object, "1234567890"), "KADRY");

        // Only license 1 qualifies, so it is fetched with the identifier and cached. The request
        // carries the session token as a Bearer header, and license 3 cannot be picked because its
        // devices are full.
        var wciagnieta = await stan.WciagnijWlasnaAsync();

        Assert.Equal("AAAA-1111", wciagnieta?.Klucz);
        Assert.True(stan.KomunikatJestDobry);
        Assert.Equal("Bearer token", http.Zapytania[0].Headers.Authorization?.ToString());
        Assert.False(stan.Licencje.Single(l => l.IdLicencji == 3).MoznaWybrac);

        // A masked key is exposed as empty, and picking it fails without a second fetch, so the
        // fetch count stays at one.
        var zamaskowana = stan.Licencje.Single(l => l.IdLicencji == 2);
        Assert.Equal(string.Empty, zamaskowana.Klucz);
        await stan.WybierzAsync(zamaskowana);
        Assert.False(stan.KomunikatJestDobry);
        klient.Verify(k => k.FetchAndCacheLicenseAsync(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<CancellationToken>()), Times.Once);
    }

    [Fact]
    public async Task BezZalogowaniaListaKontaNieJestPobierana()
    {
        var http = new OdpowiedzJson(Lista);
        // The session mock has no setups, so it reports no sign-in and no token. No HTTP request
        // is made, and the message asks the user to sign in.
        var sesja = new Mock<ILicenseSession>();
        using var stan = new StanLicencjiKonta(
            new LicencjeKontaZApi(new CustomerApiService(http.Klient()), sesja.Object, Mock.Of<ILicenseClient>()), "KADRY");

        Assert.Null(await stan.WciagnijWlasnaAsync());

        Assert.Empty(http.Zapytania);
        Assert.StartsWith("Zaloguj się", stan.Komunikat);
    }
}
