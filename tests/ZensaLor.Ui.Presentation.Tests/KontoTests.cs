/*
 * Tests the sign-in, registration, email verification and password reset view models against
 * mocked ILicenseSession and IKontoApi. Each test runs a command through WykonajAsync and then
 * checks the state's flags, messages, cleared password fields and the events raised. Server error
 * codes, together with their JSON detail payloads, are expected to turn into either a move to
 * address confirmation (PrzejscieDoPotwierdzenia) or a message. Strict mocks prove where no
 * request may be sent at all.
 */
using Moq;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.Ui.Presentation;

namespace ZensaLor.Ui.Presentation.Tests;

/// <summary>Logowanie, zakładanie konta, potwierdzanie adresu i odzyskiwanie hasła.</summary>
public class KontoTests
{
    [Fact]
    public async Task LogowanieUdaneZglaszaZalogowanoICzyszciHaslo()
    {
        var sesja = new Mock<ILicenseSession>();
        // The setup expects the trimmed address and Zapamietaj forwarded as true. The address
        // passed to the state has spaces around it.
        sesja.Setup(s => s.LoginAsync("jan@firma.pl", "tajne-haslo-123", true, It.IsAny<CancellationToken>()))
            .ReturnsAsync(SessionResult.Ok());
        using var stan = new StanLogowania(sesja.Object, " jan@firma.pl ", () => true) { Haslo = "tajne-haslo-123", Zapamietaj = true };
        var zalogowano = false;
        stan.Zalogowano += (_, _) => zalogowano = true;

        await stan.Zaloguj.WykonajAsync();

        Assert.True(stan.Udalo);
        Assert.True(zalogowano);
        // The password is cleared after a successful sign-in.
        Assert.Equal(string.Empty, stan.Haslo);
    }

    [Fact]
    public async Task NiepotwierdzonyAdresProwadziDoPotwierdzeniaAWyczerpanyLimitKoduTegoNieOferuje()
    {
        var sesja = new Mock<ILicenseSession>();
        // The details JSON says that no further code may be sent and that 3 of 3 codes are used.
        sesja.Setup(s => s.LoginAsync(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<bool>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(SessionResult.Fail("EMAIL_NOT_VERIFIED", "Not verified",
                "{\"canResendVerification\":false,\"resendCount\":3,\"maxResends\":3,\"email\":\"jan@firma.pl\"}"));
        using var stan = new StanLogowania(sesja.Object, "JAN@firma.pl", () => true) { Haslo = "tajne-haslo-123" };
        PrzejscieDoPotwierdzenia? przejscie = null;
        stan.TrzebaPotwierdzicAdres += (_, p) => przejscie = p;

        await stan.Zaloguj.WykonajAsync();

        Assert.False(stan.Udalo);
        Assert.NotNull(przejscie);
        // The transition carries the address in lowercase although the typed value has capitals.
        // The details payload carries the same lowercase address.
        Assert.Equal("jan@firma.pl", przejscie!.Email);
        // Because the resend flag is false, the confirmation screen must not send a code on entry,
        // and the message shows the counts from the payload.
        Assert.False(przejscie.WyslacKodNaWejsciu);
        Assert.Contains("Wysłane kody: 3 z 3.", stan.Komunikat);
    }

    [Fact]
    public async Task BezSieciLogowanieNieWysylaZadania()
    {
        // With a strict mock any session call would throw, so the test proves that nothing is sent
        // while the network delegate returns false. The password is cleared even then.
        var sesja = new Mock<ILicenseSession>(MockBehavior.Strict);
        using var stan = new StanLogowania(sesja.Object, "jan@firma.pl", () => false) { Haslo = "tajne-haslo-123" };

        await stan.Zaloguj.WykonajAsync();

        Assert.False(stan.Udalo);
        Assert.Equal(stan.OstrzezenieOBrakuSieci, stan.Komunikat);
        Assert.Equal(string.Empty, stan.Haslo);
    }

    [Fact]
    public async Task OdmowaKontaPracownikaPokazujeWstazkeZamiastZdania()
    {
        var sesja = new Mock<ILicenseSession>();
        sesja.Setup(s => s.LoginAsync(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<bool>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(SessionResult.Fail("SUBACCOUNT_SUSPENDED", "Suspended"));
        using var stan = new StanLogowania(sesja.Object, "jan@firma.pl", () => true) { Haslo = "tajne-haslo-123" };

        await stan.Zaloguj.WykonajAsync();

        // A suspended employee account is shown as a blocked ribbon instead of a message sentence.
        Assert.Null(stan.Komunikat);
        Assert.Equal(StanPanelu.Zablokowana, stan.Wstazka.Stan);
    }

    /// <summary>
    /// A complete, valid form, so each test breaks only the field it checks. The constructor takes
    /// the address and a second identifier string, both of which the registration test expects in
    /// the request.
    /// </summary>
    private static StanRejestracji Rejestracja(IKontoApi konto) => new(konto, "jan@firma.pl", "123-456-78-90")
    {
        Haslo = "tajne-haslo-123",
        PowtorzHaslo = "tajne-haslo-123",
        Imie = "Jan",
        Nazwisko = "Kowalski",
        Firma = "Firma sp. z o.o.",
        Adres = "Prosta 1",
        Miasto = "Kraków",
        KodPocztowy = "30-001",
        Telefon = "601 234 567",
        ZgodaRegulamin = true,
        ZgodaPrywatnosc = true,
        BiuroRachunkowe = true,
    };

    [Fact]
    public async Task ZalozenieKontaWysylaDaneIProwadziDoPotwierdzenia()
    {
        var konto = new Mock<IKontoApi>();
        var stan = Rejestracja(konto.Object);
        PrzejscieDoPotwierdzenia? przejscie = null;
        stan.TrzebaPotwierdzicAdres += (_, p) => przejscie = p;

        await stan.Zaloz.WykonajAsync();

        Assert.True(stan.Udalo);
        Assert.Equal("jan@firma.pl", przejscie!.Email);
        // The phone typed as "601 234 567" is expected to be sent without spaces and with the
        // "+48" prefix, as "+48601234567".
        konto.Verify(k => k.RegisterAsync("jan@firma.pl", "tajne-haslo-123", "Jan", "Kowalski", "Firma sp. z o.o.",
            "123-456-78-90", "Prosta 1", "Kraków", "30-001", true, false, false, "+48601234567"));
        Assert.Equal(string.Empty, stan.Haslo);
    }

    [Fact]
    public async Task NiekompletnychDanychNieWysylaIWskazujePierwszeBlednePole()
    {
        // With a strict mock any API call would throw, so invalid data must stop before sending.
        var konto = new Mock<IKontoApi>(MockBehavior.Strict);
        var stan = Rejestracja(konto.Object);
        // Two fields are broken, the consent and the first name. The event reports Imie, so the
        // first name is checked before the consent. ProbaWyslania stays set, so the view can show
        // the errors.
        stan.ZgodaRegulamin = false;
        stan.Imie = " ";
        string? pole = null;
        stan.TrzebaWskazacPole += (_, p) => pole = p;

        await stan.Zaloz.WykonajAsync();

        Assert.False(stan.Udalo);
        Assert.Equal(nameof(StanRejestracji.Imie), pole);
        Assert.True(stan.ProbaWyslania);
    }

    [Fact]
    public async Task IstniejaceNiepotwierdzoneKontoProwadziDoPonownegoKodu()
    {
        var konto = new Mock<IKontoApi>();
        // Registering an address that exists but is not confirmed returns 409 with permission to
        // resend. The test expects a move to confirmation that sends a code on entry, while Udalo
        // stays false.
        konto.Setup(k => k.RegisterAsync(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(),
                It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(),
                It.IsAny<bool>(), It.IsAny<bool>(), It.IsAny<bool>(), It.IsAny<string>()))
            .ThrowsAsync(new ApiException(409, "EMAIL_EXISTS_UNVERIFIED", "exists", "{\"canResendVerification\":true}"));
        var stan = Rejestracja(konto.Object);
        PrzejscieDoPotwierdzenia? przejscie = null;
        stan.TrzebaPotwierdzicAdres += (_, p) => przejscie = p;

        await stan.Zaloz.WykonajAsync();

        Assert.False(stan.Udalo);
        Assert.True(przejscie!.WyslacKodNaWejsciu);
    }

    [Fact]
    public async Task PotwierdzenieAdresuWysylaSameCyfryKodu()
    {
        var konto = new Mock<IKontoApi>();
        // The code typed with a space is sent as digits only, and the address is trimmed.
        // Potwierdzono carries the trimmed address.
        konto.Setup(k => k.VerifyEmailAsync("jan@firma.pl", "12345678")).ReturnsAsync(true);
        using var stan = new StanWeryfikacji(konto.Object, " jan@firma.pl ") { Kod = "1234 5678" };
        string? potwierdzono = null;
        stan.Potwierdzono += (_, adres) => potwierdzono = adres;

        await stan.Potwierdz.WykonajAsync();

        Assert.True(stan.Udalo);
        Assert.Equal("jan@firma.pl", potwierdzono);
    }

    [Fact]
    public async Task ZlyKodIWyczerpanyLimitWysylekSaOdmowa()
    {
        var konto = new Mock<IKontoApi>();
        konto.Setup(k => k.VerifyEmailAsync(It.IsAny<string>(), It.IsAny<string>()))
            .ThrowsAsync(new ApiException(400, "INVALID_VERIFICATION_CODE", "bad code"));
        konto.Setup(k => k.ResendVerificationCodeAsync(It.IsAny<string>()))
            .ThrowsAsync(new ApiException(429, "MAX_RESENDS_REACHED", "limit", "{\"resendCount\":5,\"maxResends\":5}"));
        using var stan = new StanWeryfikacji(konto.Object, "jan@firma.pl") { Kod = "12345678" };

        await stan.Potwierdz.WykonajAsync();
        Assert.False(stan.Udalo);
        Assert.False(string.IsNullOrWhiteSpace(stan.Komunikat));

        await stan.WyslijPonownie.WykonajAsync();
        Assert.False(stan.Udalo);
        Assert.EndsWith("Wysłane kody: 5 z 5.", stan.Komunikat);
        // A failed resend keeps the code the user typed.
        Assert.Equal("12345678", stan.Kod);

        // A four-digit code keeps the confirm command disabled, while the eight-digit code above
        // was accepted.
        stan.Kod = "1234";
        Assert.False(stan.Potwierdz.CanExecute(null));
    }

    [Fact]
    public async Task OdzyskanieHaslaPrzechodziDwaKroki()
    {
        var konto = new Mock<IKontoApi>();
        konto.Setup(k => k.RequestPasswordResetAsync("jan@firma.pl")).ReturnsAsync(true);
        konto.Setup(k => k.ResetPasswordAsync("jan@firma.pl", "12345678", "nowe-haslo-1234")).ReturnsAsync(true);
        using var stan = new StanResetuHasla(konto.Object, "jan@firma.pl ");

        // Asking for a code moves the flow to the new-password step.
        await stan.PoprosOKod.WykonajAsync();
        Assert.Equal(KrokResetu.NoweHaslo, stan.Krok);

        // The code with a dash is sent as "12345678", and the command stays disabled while the two
        // passwords differ.
        stan.Kod = "1234-5678";
        stan.NoweHaslo = "nowe-haslo-1234";
        stan.PowtorzHaslo = "nowe-haslo-12345";
        Assert.False(stan.UstawHaslo.CanExecute(null));
        stan.PowtorzHaslo = "nowe-haslo-1234";
        string? ustawiono = null;
        stan.Ustawiono += (_, adres) => ustawiono = adres;

        await stan.UstawHaslo.WykonajAsync();

        // On success, Ustawiono carries the trimmed address and the new password is cleared.
        Assert.True(stan.Udalo);
        Assert.Equal("jan@firma.pl", ustawiono);
        Assert.Equal(string.Empty, stan.NoweHaslo);
    }

    [Fact]
    public async Task OdmowaKoduResetuZostawiaNaDrugimKroku()
    {
        var konto = new Mock<IKontoApi>();
        konto.Setup(k => k.RequestPasswordResetAsync(It.IsAny<string>())).ReturnsAsync(true);
        // A rejected reset code leaves the flow on the new-password step with a message, so the
        // user can correct the code.
        konto.Setup(k => k.ResetPasswordAsync(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>()))
            .ThrowsAsync(new ApiException(400, "INVALID_RESET_TOKEN", "bad"));
        using var stan = new StanResetuHasla(konto.Object, "jan@firma.pl");
        await stan.PoprosOKod.WykonajAsync();
        stan.Kod = "12345678";
        stan.NoweHaslo = stan.PowtorzHaslo = "nowe-haslo-1234";

        await stan.UstawHaslo.WykonajAsync();

        Assert.False(stan.Udalo);
        Assert.Equal(KrokResetu.NoweHaslo, stan.Krok);
        Assert.False(string.IsNullOrWhiteSpace(stan.Komunikat));
    }
}
