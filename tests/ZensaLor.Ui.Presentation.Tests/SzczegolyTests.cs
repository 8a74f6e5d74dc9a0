using Moq;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation.Tests;

/// <summary>Szczegóły licencji: kiedy wolno płacić, dokupić pakiet i moduł, i co dzieje się po płatności.</summary>
public class SzczegolyTests
{
    private static Mock<IZrodloLicencji> Zrodlo(PozycjaLicencji poSynchronizacji)
    {
        var zrodlo = new Mock<IZrodloLicencji>();
        // Only PobierzAsync(true, …) is set up, and other calls on this loose mock return the
        // default value.
        zrodlo.Setup(z => z.PobierzAsync(true, It.IsAny<CancellationToken>())).ReturnsAsync(new[] { poSynchronizacji });
        return zrodlo;
    }

    private static Mock<IObslugaPlatnosci> Platnosc(WynikPlatnosci wynik)
    {
        var platnosc = new Mock<IObslugaPlatnosci>();
        // Answers any entry with the same result, so the tests control how a payment ends.
        platnosc.Setup(p => p.ZaplacAsync(It.IsAny<PozycjaLicencji>(), It.IsAny<CancellationToken>())).ReturnsAsync(wynik);
        return platnosc;
    }

    [Fact]
    public void PlacicMoznaTylkoZaPelnaLicencjeZKluczemIObslugaPlatnosci()
    {
        var platnosc = Platnosc(WynikPlatnosci.Porzucenie()).Object;
        var zrodlo = Zrodlo(Dane.Pozycja()).Object;

        // Payment needs a payment handler, a non-empty key and an entry that can be extended.
        // Leaving out any of the three turns MoznaPlacic off.
        Assert.True(new StanSzczegolow(Dane.Pozycja(), zrodlo, null, platnosc).MoznaPlacic);
        Assert.False(new StanSzczegolow(Dane.Pozycja(), zrodlo).MoznaPlacic);
        Assert.False(new StanSzczegolow(Dane.Pozycja(klucz: ""), zrodlo, null, platnosc).MoznaPlacic);
        Assert.False(new StanSzczegolow(Dane.Pozycja(moznaPrzedluzyc: false), zrodlo, null, platnosc).MoznaPlacic);

        // A demo entry cannot be paid for, and its Zaplac command refuses to run, but it offers a
        // way to the full version.
        var demo = new StanSzczegolow(Dane.Pozycja(demo: true), zrodlo, null, platnosc);
        Assert.False(demo.MoznaPlacic);
        Assert.False(demo.Zaplac.CanExecute(null));
        Assert.NotNull(demo.DrogaDoWersjiPelnej);
    }

    [Fact]
    public async Task UdanaPlatnoscOdswiezaKarteZSerwera()
    {
        // The entry the source returns after payment has 465 days left and can no longer be
        // extended, which turns MoznaPlacic off after the refresh.
        var poPlatnosci = Dane.Pozycja(dniDoKonca: 465, moznaPrzedluzyc: false);
        var zrodlo = Zrodlo(poPlatnosci);
        var platnosc = Platnosc(WynikPlatnosci.Powodzenie("Licencja przedłużona."));
        using var stan = new StanSzczegolow(Dane.Pozycja(), zrodlo.Object, null, platnosc.Object);
        var odswiezono = false;
        stan.Odswiezono += (_, _) => odswiezono = true;

        await stan.Zaplac.WykonajAsync();

        // After a successful payment the card is replaced by the entry synced from the source, not
        // kept as it was.
        Assert.Same(poPlatnosci, stan.Pozycja);
        Assert.True(odswiezono);
        Assert.Equal("Licencja przedłużona.", stan.Komunikat);
        Assert.True(stan.KomunikatJestDobry);
        Assert.False(stan.MoznaPlacic);
    }

    [Fact]
    public async Task OdmowaWymagajacaKontaktuChowaPlatnoscDoUdanejSynchronizacji()
    {
        var zrodlo = Zrodlo(Dane.Pozycja());
        // A refusal that needs contact marks PotrzebnaWycena and hides payment without syncing.
        var platnosc = Platnosc(WynikPlatnosci.Odmowa("Napisz do nas.", wymagaKontaktu: true));
        using var stan = new StanSzczegolow(Dane.Pozycja(), zrodlo.Object, null, platnosc.Object);

        await stan.Zaplac.WykonajAsync();

        Assert.True(stan.PotrzebnaWycena);
        Assert.False(stan.MoznaPlacic);
        Assert.False(stan.KomunikatJestDobry);
        zrodlo.Verify(z => z.PobierzAsync(It.IsAny<bool>(), It.IsAny<CancellationToken>()), Times.Never);

        // Only a successful sync clears PotrzebnaWycena and brings back payment.
        await stan.Synchronizuj.WykonajAsync();

        Assert.False(stan.PotrzebnaWycena);
        Assert.True(stan.MoznaPlacic);
    }

    [Fact]
    public async Task PakietTylkoDoCzynnejPelnejLicencjiABrakOfertyNieZmieniaKarty()
    {
        var zakup = new Mock<IObslugaZakupuPakietu>();
        // BrakOfert stands for a package that is not on sale yet.
        zakup.Setup(z => z.KupPakietAsync(It.IsAny<PozycjaLicencji>(), "OCR", It.IsAny<CancellationToken>()))
            .ReturnsAsync(PotwierdzeniePakietu.BrakOfert());
        var zrodlo = Zrodlo(Dane.Pozycja());

        // Packages are offered only for a running full licence: demo, ended and zero-days entries
        // are each refused.
        Assert.False(new StanSzczegolow(Dane.Pozycja(demo: true), zrodlo.Object, null, null, zakup.Object).MoznaDokupicPakiet);
        Assert.False(new StanSzczegolow(Dane.Pozycja(zakonczona: true), zrodlo.Object, null, null, zakup.Object).MoznaDokupicPakiet);
        Assert.False(new StanSzczegolow(Dane.Pozycja(dniDoKonca: 0), zrodlo.Object, null, null, zakup.Object).MoznaDokupicPakiet);

        using var stan = new StanSzczegolow(Dane.Pozycja(), zrodlo.Object, null, null, zakup.Object);
        Assert.True(stan.MoznaDokupicPakiet);
        await stan.DokupPakiet.WykonajAsync("OCR");

        Assert.False(stan.KomunikatJestDobry);
        Assert.Contains("nie jest jeszcze w sprzedaży", stan.Komunikat);
        // With no offer the card is not refreshed and the source is never asked.
        zrodlo.Verify(z => z.PobierzAsync(It.IsAny<bool>(), It.IsAny<CancellationToken>()), Times.Never);
    }

    [Fact]
    public async Task ModulKupowanyWOkresieZPrzelacznikaIOfertaPonownieZSerwera()
    {
        // Prices are in minor units, so the yearly 49000 PLN is shown as "490,00 zł … / rok".
        var modul = new ModulDoKupienia("OCR", "Odczyt faktur", null, StanModulu.DoKupienia, null, new[]
        {
            new OkresModulu("monthly", 4900, "PLN", DateTime.UtcNow.AddMonths(1), true),
            new OkresModulu("yearly", 49000, "PLN", DateTime.UtcNow.AddYears(1), true),
        });
        var zakup = new Mock<IObslugaZakupuFunkcji>();
        zakup.Setup(z => z.PobierzOferteAsync(It.IsAny<PozycjaLicencji>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(new[] { modul });
        zakup.Setup(z => z.KupModulAsync(It.IsAny<PozycjaLicencji>(), modul, "monthly", It.IsAny<CancellationToken>()))
            .ReturnsAsync(WynikPlatnosci.Powodzenie("Moduł dokupiony."));
        using var stan = new StanSzczegolow(Dane.Pozycja(), Zrodlo(Dane.Pozycja()).Object, null, null, null, zakup.Object);

        // The offer is loaded explicitly. The test expects the yearly price while
        // RozliczenieRoczne is left at its default.
        await stan.WczytajOferteModulowAsync();
        var wiersz = Assert.Single(stan.WierszeModulow);
        Assert.Equal("Dokup", wiersz.NapisPrzycisku);
        Assert.True(wiersz.PrzyciskAktywny);
        Assert.StartsWith("490,00 zł", wiersz.Cena);
        Assert.EndsWith("/ rok", wiersz.Cena);

        stan.RozliczenieRoczne = false;
        // The lowercase "ocr" still finds module "OCR". Turning yearly billing off before buying
        // makes the purchase ask for "monthly".
        await stan.DokupModul.WykonajAsync("ocr");

        Assert.Equal("Moduł dokupiony.", stan.Komunikat);
        zakup.Verify(z => z.KupModulAsync(It.IsAny<PozycjaLicencji>(), modul, "monthly", It.IsAny<CancellationToken>()), Times.Once);
        // The offer is fetched twice: once by WczytajOferteModulowAsync and once more after the
        // purchase.
        zakup.Verify(z => z.PobierzOferteAsync(It.IsAny<PozycjaLicencji>(), It.IsAny<CancellationToken>()), Times.Exactly(2));
    }

    [Fact]
    public void ModulNieDoKupieniaDoDemoAPrzyciskGasnieZaDalekoNaprzod()
    {
        // An active module paid up two years ahead, whose only period carries a false last flag.
        var zaDaleko = new ModulDoKupienia("OCR", "Odczyt faktur", null, StanModulu.Aktywny, DateTime.UtcNow.AddYears(2),
            new[] { new OkresModulu("yearly", 49000, "PLN", null, false) });

        // Even with rocznie and zakupMozliwy both true, the row's button stays off with the
        // ZaDalekoNaprzod hint, and the pill shows Aktywna.
        var wiersz = Mapowanie.ZdaniaModulow.Wiersz(zaDaleko, rocznie: true, zakupMozliwy: true);
        Assert.False(wiersz.PrzyciskAktywny);
        Assert.Equal(Mapowanie.ZdaniaModulow.ZaDalekoNaprzod, wiersz.Podpowiedz);
        Assert.Equal(StanPanelu.Aktywna, wiersz.StanPastylki);

        // A demo licence does not accept modules.
        Assert.False(Mapowanie.ZdaniaModulow.LicencjaPrzyjmieModul(Dane.Pozycja(demo: true)));
    }
}
