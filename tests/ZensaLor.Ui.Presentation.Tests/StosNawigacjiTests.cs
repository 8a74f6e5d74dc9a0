using ZensaLor.Ui.Presentation;

namespace ZensaLor.Ui.Presentation.Tests;

/// <summary>Stos stronic okna licencji (012 OknoPanelu): ile zdjąć przy powrocie, korzeń zostaje zawsze.</summary>
public class StosNawigacjiTests
{
    [Theory]
    [InlineData(4, 1, 2)]   // okruszek drugiej stronicy: zdejmujemy dwie nad nią
    [InlineData(4, 3, 0)]   // bieżąca stronica: nic
    [InlineData(4, 7, 0)]   // indeks spoza stosu: nic
    [InlineData(4, -1, 0)]
    public void PowrotDoPoziomuZdejmujeTylkoStroniceNadNim(int liczba, int indeks, int ile) =>
        Assert.Equal(ile, StosNawigacji.IleZdjacDoPoziomu(liczba, indeks));

    [Fact]
    public void PowrotNaPulpitZostawiaKorzen()
    {
        Assert.Equal(3, StosNawigacji.IleZdjacPonadKorzeniem(4));
        Assert.Equal(0, StosNawigacji.IleZdjacPonadKorzeniem(1));
    }

    [Fact]
    public void ZwiniecieSciezkiLiczyTylkoKolejneOdWierzchuINieRuszaKorzenia()
    {
        // korzeń logowania, pulpit, potem ścieżka logowania: zdejmujemy trzy z wierzchu, pulpit i korzeń zostają
        var stos = new[] { "logowanie", "pulpit", "logowanie", "rejestracja", "reset" };
        bool logowanie(string s) => s is "logowanie" or "rejestracja" or "reset";

        Assert.Equal(3, StosNawigacji.IleZdjac(stos, logowanie));
        Assert.Equal(0, StosNawigacji.IleZdjac(new[] { "logowanie" }, logowanie));
    }
}
