/*
 * Tests the pure start-up rules. WyborEkranuStartowego picks the first screen from licence
 * entries, a program name and whether an account session exists. BramaLogowania decides whether
 * the login gate is closed. CzuwanieNadLicencjaProgramu keeps the last seen active state and
 * reports only a change from inactive to active. Entries come from the Dane.Pozycja builder, which
 * takes optional overrides.
 */
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation.Tests;

/// <summary>Wybór ekranu startowego, brama logowania i pytanie o przejście do programu.</summary>
public class StartTests
{
    [Fact]
    public void BezSesjiKontaStartujeLogowanie()
    {
        // Without an account session, login is chosen even when a matching entry exists, and no
        // own licence is returned.
        var wybor = WyborEkranuStartowego.Wybierz(new[] { Dane.Pozycja() }, "Kadry", jestCzynnaSesjaKonta: false);

        Assert.Equal(EkranStartowy.Logowanie, wybor.Ekran);
        Assert.Null(wybor.Wlasna);
    }

    [Fact]
    public void WlasnaLicencjaDzialajacaWygrywaZZablokowana()
    {
        var zablokowana = Dane.Pozycja(stan: StanPanelu.Zablokowana, dniDoKonca: 300);
        var dzialajaca = Dane.Pozycja(stan: StanPanelu.Ostrzezenie, dniDoKonca: 5);
        var obca = Dane.Pozycja(program: "Kadry Plus");

        // The test expects "Kadry Plus" not to match "kadry". Among the matching entries the
        // working one is chosen over the blocked one, even though it has 5 days left against 300.
        var wybor = WyborEkranuStartowego.Wybierz(new[] { obca, zablokowana, dzialajaca }, "kadry");

        Assert.Equal(EkranStartowy.WlasnaLicencja, wybor.Ekran);
        Assert.Same(dzialajaca, wybor.Wlasna);
    }

    [Fact]
    public void BezWlasnejLicencjiStartujePulpit()
    {
        Assert.Equal(EkranStartowy.Pulpit, WyborEkranuStartowego.Wybierz(Array.Empty<PozycjaLicencji>(), "Kadry").Ekran);
        Assert.Equal(EkranStartowy.Pulpit, WyborEkranuStartowego.Wybierz(new[] { Dane.Pozycja(program: "Faktury") }, "Kadry").Ekran);
    }

    [Fact]
    public void BramaLogowaniaZamknietaTylkoGdyHostPodalSesjeBezZalogowanego()
    {
        // The gate is closed only when the host passed a session and nobody is signed in.
        Assert.True(BramaLogowania.Zamknieta(hostPodalSesje: true, ktosZalogowany: false));
        Assert.False(BramaLogowania.Zamknieta(hostPodalSesje: true, ktosZalogowany: true));
        Assert.False(BramaLogowania.Zamknieta(hostPodalSesje: false, ktosZalogowany: false));
    }

    [Fact]
    public void PytanieOPrzejsciePadaTylkoPrzyPrzejsciuNaCzynna()
    {
        // Holds the previous state between calls, so a new instance is needed for each independent
        // sequence.
        var czuwanie = new CzuwanieNadLicencjaProgramu();
        var zablokowana = new[] { Dane.Pozycja(stan: StanPanelu.Zablokowana) };
        var zOstrzezeniem = new[] { Dane.Pozycja(stan: StanPanelu.Ostrzezenie) };

        // pierwszy odczyt, nawet czynny, tylko zapamiętuje stan
        Assert.False(czuwanie.Obserwuj(CzuwanieNadLicencjaProgramu.CzyCzynna(zOstrzezeniem)));
        // Going from active to blocked returns false, and the following step from blocked back to
        // active is the only one that returns true.
        Assert.False(czuwanie.Obserwuj(CzuwanieNadLicencjaProgramu.CzyCzynna(zablokowana)));
        Assert.True(czuwanie.Obserwuj(CzuwanieNadLicencjaProgramu.CzyCzynna(zOstrzezeniem)));
        Assert.False(czuwanie.Obserwuj(CzuwanieNadLicencjaProgramu.CzyCzynna(zOstrzezeniem)));
    }

    [Fact]
    public void LicencjaZKontaZakonczonaIZablokowanaZegaremNieSaCzynne()
    {
        // A demo entry counts as active. Entries from the account list, ended ones, ones blocked
        // by a clock change and ones in state Spokoj do not.
        Assert.True(CzuwanieNadLicencjaProgramu.CzyCzynna(new[] { Dane.Pozycja(stan: StanPanelu.Demo) }));
        Assert.False(CzuwanieNadLicencjaProgramu.CzyCzynna(new[] { Dane.Pozycja(zListyKonta: true) }));
        Assert.False(CzuwanieNadLicencjaProgramu.CzyCzynna(new[] { Dane.Pozycja(zakonczona: true) }));
        Assert.False(CzuwanieNadLicencjaProgramu.CzyCzynna(new[] { Dane.Pozycja(zablokowanaZmianaCzasu: true) }));
        Assert.False(CzuwanieNadLicencjaProgramu.CzyCzynna(new[] { Dane.Pozycja(stan: StanPanelu.Spokoj) }));
    }
}
