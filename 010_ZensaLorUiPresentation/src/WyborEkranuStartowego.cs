using System;
using System.Collections.Generic;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Wynik wyboru ekranu startowego: który ekran pokazać i, gdy trzeba, licencja własnego programu.
/// </summary>
public readonly struct WyborStartu
{
    internal WyborStartu(EkranStartowy ekran, PozycjaLicencji? wlasna)
    {
        Ekran = ekran;
        Wlasna = wlasna;
    }

    public EkranStartowy Ekran { get; }
    public PozycjaLicencji? Wlasna { get; }
}

/// <summary>
/// Sama decyzja, bez okna ani serwera, żeby dało się ją sprawdzić testem.
///
/// Gdy jest licencja własnego programu, pokazujemy ją najpierw — także wygasłą, żeby użytkownik
/// od razu widział, co się z nią dzieje.
/// </summary>
public static class WyborEkranuStartowego
{
    /// <param name="licencje">licencje z werdyktu serwera</param>
    /// <param name="nazwaWlasnegoProgramu">nazwa programu bieżącego okna</param>
    public static WyborStartu Wybierz(IReadOnlyList<PozycjaLicencji> licencje,
                                      string? nazwaWlasnegoProgramu,
                                      bool jestCzynnaSesjaKonta = true)
    {
        if (licencje == null) throw new ArgumentNullException(nameof(licencje));

        // brak sesji konta: licencji nie pokazujemy, tylko logowanie
        if (!jestCzynnaSesjaKonta) return new WyborStartu(EkranStartowy.Logowanie, null);

        // An empty list goes to the desktop and never reaches the own-program search.
        if (licencje.Count == 0) return new WyborStartu(EkranStartowy.Pulpit, null);

        var własna = Najlepsza(licencje, nazwaWlasnegoProgramu);
        if (własna != null)
        {
            return new WyborStartu(EkranStartowy.WlasnaLicencja, własna);
        }

        return new WyborStartu(EkranStartowy.Pulpit, null);
    }

    private static PozycjaLicencji? Najlepsza(IReadOnlyList<PozycjaLicencji> licencje,
                                              string? nazwaWlasnegoProgramu)
    {
        if (string.IsNullOrWhiteSpace(nazwaWlasnegoProgramu)) return null;

        PozycjaLicencji? najlepsza = null;
        foreach (var pozycja in licencje)
        {
            // nie string.Contains — „Kadry" nie może złapać licencji „Kadry Plus"
            if (!string.Equals(pozycja.NazwaProgramu, nazwaWlasnegoProgramu, StringComparison.OrdinalIgnoreCase)) continue;

            // Only a strictly better entry replaces the current one, so among equal licences the
            // earliest in the list wins.
            if (najlepsza == null || Lepsza(pozycja, najlepsza)) najlepsza = pozycja;
        }
        return najlepsza;
    }

    /// <summary>
    /// Dwie licencje tego samego programu: działająca wygrywa z zablokowaną, potem ta, której
    /// zostało więcej dni.
    /// </summary>
    private static bool Lepsza(PozycjaLicencji pierwsza, PozycjaLicencji druga)
    {
        // działająca przed zablokowaną
        var dzialajaca = Dziala(pierwsza);
        var drugaDziala = Dziala(druga);
        // Any state other than Zablokowana counts as working, including expired ones.
        if (dzialajaca != drugaDziala) return dzialajaca;

        // potem ta, której zostało więcej dni
        return pierwsza.DniDoKonca > druga.DniDoKonca;
    }

    private static bool Dziala(PozycjaLicencji pozycja) => pozycja.Stan != StanPanelu.Zablokowana;
}
