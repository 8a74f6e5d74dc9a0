/*
 * Checks the licensing facade's start gate against a shared test server. A valid licence lets work
 * proceed, while a server refusal demands licence action and blocks writes. A clock found behind
 * the last recorded work locks the workstation. Without the company database, licensing reports
 * itself unavailable and refuses budgets and usage. Facades built with DlaTestow take an in-memory
 * client and in-memory markers, so a test can change the verdict or the stored marker between
 * calls.
 */
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.SDK.Client.Core.Storage;
using Xunit;

namespace ZensaLor.SDK.Client.Core.Tests;

/// <summary>
/// One SerwerTestowy instance is shared by every test in this class.
/// </summary>
public class FasadaLicencjonowaniaTests : IClassFixture<SerwerTestowy>
{
    private readonly SerwerTestowy _serwer;

    public FasadaLicencjonowaniaTests(SerwerTestowy serwer) => _serwer = serwer;

    /// <summary>
    /// The database connection targets a server not expected to answer, with a 1-second timeout, so
    /// anything that needs it fails fast. HTTPS and an active account session are not required, and
    /// the billing interval is zero.
    /// </summary>
    private static KonfiguracjaLicencjonowania Konfiguracja(string adres) => new()
    {
        NazwaProgramu = "PROGRAM_TESTOWY",
        SekretProgramu = "sekret-testowy",
        PolaczenieBazy = "Server=127.0.0.1,1;Database=brak;Connect Timeout=1",
        AdresApi = adres,
        WymagajHttps = false,
        WymagajCzynnejSesjiKonta = false,
        OdstepRozliczania = TimeSpan.Zero,
    };

    /// <summary>
    /// An active perpetual licence, synced now and expiring in 300 days.
    /// </summary>
    private static LicenseInfo Licencja(string klucz) => new()
    {
        LicenseKey = klucz,
        Status = "active",
        LicenseType = "perpetual",
        LastSyncAt = DateTime.UtcNow,
        ExpirationDate = DateTime.UtcNow.AddDays(300),
    };

    [Fact]
    public async Task BramaStartu_WaznaPozwala_OdmowaSerweraKazeZalatwicLicencje()
    {
        var licencja = Licencja("KLUCZ-WAZNY");
        using var klient = new KlientBezBazy(_serwer.Adres, licencja, LicensePolicy.BuildOnlineResult(licencja, 14));
        var fasada = LicencjonowaniePridefen.DlaTestow(Konfiguracja(_serwer.Adres), klient, new ZnacznikiWPamieci());

        var wymog = await fasada.WymagajZalogowaniaAsync();
        Assert.Equal(DecyzjaStartu.WolnoPracowac, wymog.Decyzja);
        Assert.True(fasada.Stan.Wazna);

        // Setting Werdykt makes the client's next check return this refusal.
        klient.Werdykt = new ValidationResult { IsValid = false, Status = LicenseStatus.Invalid, ErrorCode = "LICENSE_NOT_FOUND", License = licencja };
        wymog = await fasada.WymagajZalogowaniaAsync();
        Assert.Equal(DecyzjaStartu.TrzebaZalatwicLicencje, wymog.Decyzja);
        Assert.Equal("LICENSE_NOT_FOUND", wymog.Stan.KodPowodu);
        Assert.True(wymog.Stan.BlokujeZapis);
    }

    [Fact]
    public async Task CofniecieZegara_BlokujeStanowisko_ZgloszenieIdzieNaSerwer_ABlokadaZostaje()
    {
        // A unique key keeps the lock this test causes on the shared server away from other tests
        // and runs.
        var licencja = Licencja("KLUCZ-ZEGAR-" + Guid.NewGuid().ToString("N"));
        using var klient = new KlientBezBazy(_serwer.Adres, licencja, LicensePolicy.BuildOnlineResult(licencja, 14));
        var teraz = DateTime.UtcNow;
        // The last recorded work lies three hours ahead of the workstation's clock now.
        var znaczniki = new ZnacznikiWPamieci
        {
            Znacznik = new ZnacznikPracy(teraz.AddHours(2), teraz.AddHours(3), null, teraz.AddHours(3), kluczLicencji: licencja.LicenseKey),
        };
        var fasada = LicencjonowaniePridefen.DlaTestow(Konfiguracja(_serwer.Adres), klient, znaczniki);

        var wymog = await fasada.WymagajZalogowaniaAsync();
        Assert.Equal(DecyzjaStartu.LicencjaZablokowana, wymog.Decyzja);
        // The lock is also written into the local work marker.
        Assert.True(znaczniki.Znacznik!.Zablokowane);

        // A new start on the same workstation: the server still holds the lock, so it stays.
        var ponownie = LicencjonowaniePridefen.DlaTestow(Konfiguracja(_serwer.Adres), klient, znaczniki);
        Assert.Equal(DecyzjaStartu.LicencjaZablokowana, (await ponownie.WymagajZalogowaniaAsync()).Decyzja);
    }

    [Fact]
    public async Task BezBazyFirmy_LicencjonowanieNiedostepne_BudzetyIZuzycieOdmowione()
    {
        // Uruchom uses the real configuration, whose database does not answer, so the facade
        // starts without licensing.
        var fasada = LicencjonowaniePridefen.Uruchom(Konfiguracja(_serwer.Adres));

        Assert.False(fasada.Stan.Dostepne);
        Assert.True(fasada.Stan.BlokujeZapis);
        Assert.Equal(DecyzjaStartu.NieWiadomo, (await fasada.WymagajZalogowaniaAsync()).Decyzja);

        var budzet = await fasada.BudzetAsync("OCR");
        // Without licensing, the budget is reported as exhausted with a refusal reason rather than
        // by an exception.
        Assert.True(budzet.Wyczerpany);
        Assert.NotNull(budzet.Odmowa);

        var zuzycie = await fasada.ZuzyjAsync("OCR", 1);
        Assert.Equal(StanZuzycia.Odmowa, zuzycie.Stan);
    }
}
