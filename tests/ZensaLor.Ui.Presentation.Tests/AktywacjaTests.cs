/*
 * Tests StanAktywacjiUrzadzenia, which activates this computer with a licence key through
 * ILicenseClient and then reloads the licence entry from IZrodloLicencji. Moq mocks both
 * interfaces, and Dane.Pozycja builds the licence entries. Each test checks the outcome flags, the
 * message, and whether the Aktywuj command may run again.
 */
using Moq;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation.Tests;

/// <summary>Aktywacja tego komputera kluczem licencji.</summary>
public class AktywacjaTests
{
    /// <summary>
    /// When PobierzAsync is called with false, the mocked source returns a one-element list holding
    /// the given entry. That entry is the one the state should adopt after a successful activation.
    /// </summary>
    private static Mock<IZrodloLicencji> Zrodlo(PozycjaLicencji po)
    {
        var zrodlo = new Mock<IZrodloLicencji>();
        zrodlo.Setup(z => z.PobierzAsync(false, It.IsAny<CancellationToken>())).ReturnsAsync(new[] { po });
        return zrodlo;
    }

    [Fact]
    public async Task AktywacjaWysylaNipJakoDziesiecCyfrIOdswiezaStanowiska()
    {
        var klient = new Mock<ILicenseClient>();
        // The mock matches only the NIP reduced to its ten digits, so the dashed form passed to
        // the constructor must be normalised before the call.
        klient.Setup(k => k.ActivateLicenseAsync("AAAA-BBBB-CCCC", "1234567890", "Firma", "KP", It.IsAny<CancellationToken>()))
            .ReturnsAsync(new ActivationResult { Success = true, CurrentActivations = 2, MaxActivations = 3 });
        var po = Dane.Pozycja(urzadzeniaUzyte: 2);
        using var stan = new StanAktywacjiUrzadzenia(klient.Object, Dane.Pozycja(aktywowanaTutaj: false), Zrodlo(po).Object,
            "123-456-78-90", "Firma", "KP");
        var aktywowano = false;
        stan.Aktywowano += (_, _) => aktywowano = true;

        await stan.Aktywuj.WykonajAsync();

        Assert.True(stan.Udalo);
        Assert.True(aktywowano);
        // After success the entry is the one reloaded from the source. The message shows 2 of the
        // 3 activations, and the command is disabled.
        Assert.Same(po, stan.Pozycja);
        Assert.Contains("2 z 3", stan.Komunikat);
        Assert.False(stan.Aktywuj.CanExecute(null));
    }

    [Fact]
    public async Task OdmowaZPowoduBrakuNipuBlokujeKolejneProby()
    {
        var klient = new Mock<ILicenseClient>();
        // With no NIP, company or last value given, the client is called with nulls. The
        // NIP_REQUIRED refusal sets BrakNipuWBazie and disables further attempts.
        klient.Setup(k => k.ActivateLicenseAsync(It.IsAny<string>(), null, null, null, It.IsAny<CancellationToken>()))
            .ThrowsAsync(new ActivationException("NIP_REQUIRED", "NIP is required for this license"));
        using var stan = new StanAktywacjiUrzadzenia(klient.Object, Dane.Pozycja(aktywowanaTutaj: false), Zrodlo(Dane.Pozycja()).Object);

        await stan.Aktywuj.WykonajAsync();

        Assert.False(stan.Udalo);
        Assert.True(stan.BrakNipuWBazie);
        Assert.False(string.IsNullOrWhiteSpace(stan.Komunikat));
        Assert.False(stan.Aktywuj.CanExecute(null));
    }

    [Fact]
    public async Task BrakPolaczeniaNieBlokujePonownejProby()
    {
        var klient = new Mock<ILicenseClient>();
        // A transport failure leaves the command enabled, and the message mentions the internet
        // connection so the user can retry.
        klient.Setup(k => k.ActivateLicenseAsync(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<CancellationToken>()))
            .ThrowsAsync(new TransportException("Brak połączenia"));
        using var stan = new StanAktywacjiUrzadzenia(klient.Object, Dane.Pozycja(aktywowanaTutaj: false), Zrodlo(Dane.Pozycja()).Object);

        await stan.Aktywuj.WykonajAsync();

        Assert.False(stan.Udalo);
        Assert.Contains("internetem", stan.Komunikat);
        Assert.True(stan.Aktywuj.CanExecute(null));
    }

    [Fact]
    public void BezKluczaPoZmianieCzasuIDlaInnegoProgramuAktywacjiNieMa()
    {
        var klient = new Mock<ILicenseClient>().Object;
        var zrodlo = Zrodlo(Dane.Pozycja()).Object;

        // An empty key, an entry blocked after a clock change, or an entry for a different program
        // disables activation from the start.
        Assert.False(new StanAktywacjiUrzadzenia(klient, Dane.Pozycja(klucz: ""), zrodlo).Aktywuj.CanExecute(null));
        Assert.False(new StanAktywacjiUrzadzenia(klient, Dane.Pozycja(zablokowanaZmianaCzasu: true), zrodlo).Aktywuj.CanExecute(null));
        Assert.False(new StanAktywacjiUrzadzenia(klient, Dane.Pozycja(innyProgram: "Faktury"), zrodlo).Aktywuj.CanExecute(null));
    }
}
