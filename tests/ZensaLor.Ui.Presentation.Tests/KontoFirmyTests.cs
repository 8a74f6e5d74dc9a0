/*
 * Tests the account view models: StanMojegoKonta for the user's own data and password,
 * StanKontPracowniczych for employee accounts and their access to company licenses, and
 * StanProgramuPracownika for the employee's view of this program. All of them receive one
 * UslugiKontaFirmy built from mocks held in fields. xUnit creates a new instance of the class for
 * each test, so the setups never leak between tests. The constructor signs the session in with the
 * token "token", and every API setup is keyed on that token.
 */
using Moq;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation;

namespace ZensaLor.Ui.Presentation.Tests;

/// <summary>Moje konto, konta pracowników i program pracownika.</summary>
public class KontoFirmyTests
{
    private readonly Mock<ILicenseSession> _sesja = new();
    private readonly Mock<IKontaPracowniczeApi> _konta = new();
    private readonly Mock<IMojeKontoApi> _mojeKonto = new();
    private readonly Mock<ILicencjeKonta> _licencje = new();
    private readonly Mock<IUrzadzeniaApi> _urzadzenia = new();

    public KontoFirmyTests()
    {
        _sesja.SetupGet(s => s.IsSignedIn).Returns(true);
        _sesja.Setup(s => s.GetAccessTokenAsync(It.IsAny<CancellationToken>())).ReturnsAsync("token");
    }

    /// <summary>
    /// zUrzadzeniami set to false passes null in place of the devices API, which the seat-release
    /// test uses. The fingerprint delegate returns a fixed value, and the last delegate always
    /// returns false.
    /// </summary>
    private UslugiKontaFirmy Uslugi(bool zUrzadzeniami = true) => new(_sesja.Object, _konta.Object, _mojeKonto.Object,
        _licencje.Object, zUrzadzeniami ? _urzadzenia.Object : null, () => "odcisk", "PC-BIURO", () => false);

    /// <summary>
    /// companyName is listed as editable even for employee accounts. The first test therefore shows
    /// that the account type, not this list, decides whether the company name is sent.
    /// </summary>
    private static DaneKonta Dane(string rodzaj = DaneKonta.KontoGlowne) => new()
    {
        Email = "jan@firma.pl",
        Imie = "Jan",
        Nazwisko = "Kowalski",
        NazwaFirmy = "Firma",
        Telefon = "601234567",
        RodzajKonta = rodzaj,
        PolaEdytowalne = new[] { "firstName", "lastName", "phone", "companyName" },
    };

    [Fact]
    public async Task MojeKontoWczytujeIZapisujeDaneZFirmaTylkoGdyEdytowalna()
    {
        _mojeKonto.Setup(m => m.PobierzDaneAsync("token", It.IsAny<CancellationToken>()))
            .ReturnsAsync(WynikOperacjiKonta.Sukces(Dane()));
        ZmianaDanychKonta? wyslana = null;
        // The callback keeps the last change passed to ZmienDaneAsync, so the test can check
        // exactly what was sent.
        _mojeKonto.Setup(m => m.ZmienDaneAsync("token", It.IsAny<ZmianaDanychKonta>(), It.IsAny<CancellationToken>()))
            .Callback<string, ZmianaDanychKonta, CancellationToken>((_, z, _) => wyslana = z)
            .ReturnsAsync(WynikOperacjiKonta.Sukces<DaneKonta>(null!));
        using var stan = new StanMojegoKonta(Uslugi());
        // Saving is disabled until the data has been loaded.
        Assert.False(stan.Zapisz.CanExecute(null));

        await stan.Wczytaj.WykonajAsync();
        // The name is typed with spaces around it, and the test expects it to be sent trimmed
        // ("Janusz").
        stan.Imie = " Janusz ";
        stan.NazwaFirmy = "Nowa Firma";
        await stan.Zapisz.WykonajAsync();

        Assert.True(stan.Zapisano);
        Assert.Equal("Janusz", wyslana!.Imie);
        Assert.Equal("Nowa Firma", wyslana.NazwaFirmy);

        // Reloads the data as an employee account. The next save sends NazwaFirmy as null even
        // though the field is still in the editable list.
        _mojeKonto.Setup(m => m.PobierzDaneAsync("token", It.IsAny<CancellationToken>()))
            .ReturnsAsync(WynikOperacjiKonta.Sukces(Dane(DaneKonta.KontoPracownika)));
        await stan.Wczytaj.WykonajAsync();
        await stan.Zapisz.WykonajAsync();
        Assert.Null(wyslana.NazwaFirmy);
    }

    [Fact]
    public async Task ZmianaHaslaSprawdzaRegulyPrzedWyslaniemIBlokujePoZablokowaniu()
    {
        _mojeKonto.Setup(m => m.PobierzDaneAsync(It.IsAny<string>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(WynikOperacjiKonta.Sukces(Dane()));
        // The server answers the password change with 429 and a lock code.
        _mojeKonto.Setup(m => m.ZmienHasloAsync("token", "stare-haslo-123", "nowe-haslo-1234", It.IsAny<CancellationToken>()))
            .ReturnsAsync(WynikOperacjiKonta.Odmowa<WynikZmianyHasla>(429, "PASSWORD_CHANGE_LOCKED"));
        using var stan = new StanMojegoKonta(Uslugi());
        await stan.Wczytaj.WykonajAsync();

        stan.ObecneHaslo = "stare-haslo-123";
        // A new password equal to the account email, ignoring case, is rejected locally.
        // BladNowegoHasla is set and the API is never called.
        stan.NoweHaslo = stan.PowtorzHaslo = "JAN@firma.pl";
        await stan.ZmienHaslo.WykonajAsync();
        Assert.NotNull(stan.BladNowegoHasla);
        _mojeKonto.Verify(m => m.ZmienHasloAsync(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<CancellationToken>()), Times.Never);

        stan.ObecneHaslo = "stare-haslo-123";
        stan.NoweHaslo = stan.PowtorzHaslo = "nowe-haslo-1234";
        await stan.ZmienHaslo.WykonajAsync();

        // After the lock, the state shows the lock, disables the command and clears the
        // new-password field.
        Assert.NotNull(stan.BlokadaHasla);
        Assert.False(stan.ZmienHaslo.CanExecute(null));
        Assert.Equal(string.Empty, stan.NoweHaslo);
    }

    /// <summary>
    /// Seeds one active employee (id 7) with access to license 1, and two account licenses. The
    /// second license has an empty key and different trailing arguments, and the loading test
    /// expects only one license in Licencje.
    /// </summary>
    private void KontaIPracownik()
    {
        _konta.Setup(k => k.ListaAsync("token", It.IsAny<CancellationToken>())).ReturnsAsync(WynikOperacjiKonta.Sukces(
            new ListaKontPracowniczych
            {
                Limit = 5,
                Uzyte = 1,
                Konta = new List<KontoPracownicze>
                {
                    new()
                    {
                        Id = 7, Email = "anna@firma.pl", Imie = "Anna", Nazwisko = "Nowak", Status = KontoPracownicze.StatusCzynne,
                        Licencje = new List<LicencjaKontaPracowniczego> { new() { IdLicencji = 1, NazwaProduktu = "Kadry" } },
                        Stanowiska = new List<StanowiskoKontaPracowniczego>(),
                    },
                },
            }));
        _licencje.Setup(l => l.PobierzAsync(It.IsAny<CancellationToken>())).ReturnsAsync(new[]
        {
            new LicencjaKonta("AAAA-1111", "Kadry", "KADRY", "Standard", "active", DateTime.UtcNow.AddDays(30), 2, 3, 1, false),
            new LicencjaKonta("", "Faktury", "FAKT", "Standard", "active", DateTime.UtcNow.AddDays(30), 1, 3, 2, true),
        });
    }

    [Fact]
    public async Task KontaPracownikowWczytaneZLicencjamiFirmyIOdebranieDostepu()
    {
        KontaIPracownik();
        // Removing license 1 from employee 7 succeeds.
        _konta.Setup(k => k.OdepnijLicencjeAsync("token", 7, 1, It.IsAny<CancellationToken>()))
            .ReturnsAsync(WynikOperacjiKonta.Sukces(new WynikOdebraniaDostepu()));
        using var stan = new StanKontPracowniczych(Uslugi());

        await stan.Wczytaj.WykonajAsync();
        Assert.True(stan.CzyWczytano);
        Assert.Equal(1, stan.Uzyte);
        Assert.Single(stan.Licencje);
        // OsobZDostepem counts the employees who hold the given license. Here that is 1, employee
        // 7.
        Assert.Equal(1, stan.OsobZDostepem(1));

        // An empty selection for license 1 is compared with the current holders: employee 7 loses
        // access and nobody is assigned. After saving, the list is reloaded, which explains the
        // two ListaAsync calls.
        var wynik = await stan.ZapiszDostepAsync(1, new int[0]);

        Assert.True(wynik.Udalo);
        Assert.Contains("Anna", wynik.Zdanie);
        _konta.Verify(k => k.PrzypiszLicencjeAsync(It.IsAny<string>(), It.IsAny<int>(), It.IsAny<int>(), It.IsAny<CancellationToken>()), Times.Never);
        _konta.Verify(k => k.ListaAsync("token", It.IsAny<CancellationToken>()), Times.Exactly(2));
    }

    [Fact]
    public async Task OdmowaSerweraIPustyWyborWracajaJakoWynikOdmowy()
    {
        KontaIPracownik();
        _konta.Setup(k => k.PrzypiszLicencjeAsync("token", 7, 1, It.IsAny<CancellationToken>()))
            .ReturnsAsync(WynikOperacjiKonta.Odmowa<object>(409, "SUBACCOUNTS_BUSY"));
        using var stan = new StanKontPracowniczych(Uslugi());
        await stan.Wczytaj.WykonajAsync();

        // Assigning with an empty selection comes back as a refusal result rather than throwing.
        var pusty = await stan.PrzypiszAsync(7, Array.Empty<int>());
        Assert.False(pusty.Udalo);

        // A 409 refusal comes back as a result that carries the server code and the sentence that
        // ZdaniaKontaPracownika.Opis gives for that code. Trwa must be false again once the call
        // ends.
        var odmowa = await stan.PrzypiszAsync(7, new[] { 1 });
        Assert.False(odmowa.Udalo);
        Assert.Equal("SUBACCOUNTS_BUSY", odmowa.Kod);
        Assert.Equal(ZdaniaKontaPracownika.Opis("SUBACCOUNTS_BUSY"), odmowa.Zdanie);
        Assert.False(stan.Trwa);
    }

    [Fact]
    public async Task ZwolnienieStanowiskaProsiOWyborOsobyGdySerwerGoWymaga()
    {
        KontaIPracownik();
        // The release call gets license 1's key, this workstation's fingerprint and no chosen
        // person. The server answers that a choice is needed and lists employees 7 and 8.
        _urzadzenia.Setup(u => u.ZwolnijStanowiskoAsync("token", "AAAA-1111", "odcisk", null, It.IsAny<string>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(WynikOperacjiKonta.Odmowa<WynikZwolnieniaStanowiska>(409, "SEAT_CHOICE_REQUIRED", idKontPracownikow: new[] { 7, 8 }));
        using var stan = new StanKontPracowniczych(Uslugi());
        await stan.Wczytaj.WykonajAsync();

        var wynik = await stan.ZwolnijStanowiskoAsync(1, null);

        // The choice is passed through as WymagajaceWyboruOsoby with the ids the server offered,
        // so the view can ask which person to pick.
        Assert.True(wynik.WymagaWyboruOsoby);
        Assert.Equal(new[] { 7, 8 }, wynik.WyborOsob);

        // Without the devices API, release is refused and MoznaZwalniac is false, even without
        // loading first.
        var bezUrzadzen = new StanKontPracowniczych(Uslugi(zUrzadzeniami: false));
        Assert.False((await bezUrzadzen.ZwolnijStanowiskoAsync(1, null)).Udalo);
        Assert.False(bezUrzadzen.MoznaZwalniac);
    }

    [Fact]
    public async Task ProgramPracownikaPokazujeAktywacjeIBezTokenuOdmawiaZLogowaniem()
    {
        KontaIPracownik();
        _mojeKonto.Setup(m => m.PobierzDaneAsync(It.IsAny<string>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(WynikOperacjiKonta.Sukces(Dane(DaneKonta.KontoPracownika)));
        var klient = new Mock<ILicenseClient>();
        klient.SetupGet(k => k.ProgramName).Returns("KADRY");
        // The client's program symbol matches the seeded license. The last argument is the
        // identifier that the other test expects to be forwarded to ValidateLicenseAsync.
        using var stan = new StanProgramuPracownika(Uslugi(), klient.Object, "1234567890");

        await stan.Wczytaj.WykonajAsync();

        // No cached license is set up, so the loose mock returns null and the view offers
        // workstation activation. Exactly one card can be activated.
        Assert.Equal(WidokProgramuPracownika.AktywacjaStanowiska, stan.Widok);
        var karta = Assert.Single(stan.Karty, k => k.MoznaAktywowac);

        // A null token stands in for a lost session. Activation then shows a LOGIN_REQUIRED ribbon
        // and never reaches the client.
        _sesja.Setup(s => s.GetAccessTokenAsync(It.IsAny<CancellationToken>())).ReturnsAsync((string)null!);
        await stan.Aktywuj.WykonajAsync(karta);

        Assert.Equal("LOGIN_REQUIRED", stan.Wstazka.Kod);
        klient.Verify(k => k.AktywujZKontaAsync(It.IsAny<string>(), It.IsAny<int>(), It.IsAny<string>(), It.IsAny<string>(),
            It.IsAny<string>(), It.IsAny<CancellationToken>()), Times.Never);
    }

    [Fact]
    public async Task ProgramPracownikaZeStanowiskiemTutajPokazujeWlasciwaLicencje()
    {
        KontaIPracownik();
        var klient = new Mock<ILicenseClient>();
        klient.SetupGet(k => k.ProgramName).Returns("KADRY");
        // A cached station key for license 1 that the server also confirms selects the view of the
        // correct license, with no ribbon.
        klient.Setup(k => k.GetCachedLicenseAsync(It.IsAny<CancellationToken>()))
            .ReturnsAsync(new LicenseInfo { LicenseId = 1, RodzajKlucza = RodzajKluczaLicencji.KluczStanowiska });
        klient.Setup(k => k.ValidateLicenseAsync("1234567890", It.IsAny<CancellationToken>()))
            .ReturnsAsync(new ValidationResult { IsValid = true, Status = LicenseStatus.Valid });
        using var stan = new StanProgramuPracownika(Uslugi(), klient.Object, "1234567890");

        await stan.Wczytaj.WykonajAsync();

        Assert.Equal(WidokProgramuPracownika.Wlasciwia, stan.Widok);
        Assert.Equal(1, stan.Aktywna!.Licencja.Id);
        Assert.Null(stan.Wstazka);
    }
}
