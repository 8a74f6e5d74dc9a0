using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation.Mapowanie;

/// <summary>
/// Zdania widoku modułów - gdzie i za ile można dokupić im dodatkowy czas. Po polsku, bez słów
/// technicznych.
/// </summary>
public static class ZdaniaModulow
{
    /// <summary>Polska kultura - daty w zdaniach jak w polskim tekście.</summary>
    private static readonly CultureInfo Polski = new("pl-PL");

    /// <summary>Podpowiedź przycisku, gdy zakup modułu jest możliwy.</summary>
    public const string ZakupWPrzegladarce =
        "Pokażemy cenę modułu, a płatność otworzy się w przeglądarce.";

    /// <summary>Podpowiedź przycisku, gdy licencja nie przyjmie modułu.</summary>
    public const string ModulTylkoDoCzynnejLicencji = "Moduł dokupisz tylko do czynnej licencji pełnej.";

    /// <summary>
    /// Moduł opłacony tak daleko naprzód, że kolejnego okresu nie da się jeszcze dokupić.
    /// </summary>
    public const string ZaDalekoNaprzod =
        "Moduł jest już opłacony daleko naprzód. Kolejny okres dokupisz bliżej jego terminu.";

    /// <summary>Zdanie dla modułu, którego nie da się kupić w panelu.</summary>
    public const string NieDoKupieniaWPanelu =
        "Tego modułu nie da się kupić w panelu. Napisz na pomoc@wsparcie.example - przygotujemy ofertę.";

    /// <summary>
    /// Oferta modułów z odpowiedzi serwera. Pozycja bez miesięcznego ani rocznego okresu z ceną
    /// nie trafia do widoku.
    /// </summary>
    public static IReadOnlyList<ModulDoKupienia> Moduly(FeatureOffer? oferta)
    {
        var moduly = new List<ModulDoKupienia>();

        // A missing offer or feature list gives an empty list, never null, so callers can iterate
        // without checks.
        if (oferta?.Features is null)
        {
            return moduly;
        }

        foreach (var pozycja in oferta.Features)
        {
            // The feature code identifies the module and is stored trimmed, so entries without one
            // are skipped.
            if (pozycja is null || string.IsNullOrWhiteSpace(pozycja.FeatureCode))
            {
                continue;
            }

            var okresy = new List<OkresModulu>();

            foreach (var okres in pozycja.Periods ?? new List<FeatureOfferPeriod>())
            {
                // Periods with a zero or negative price, or with no price type, are dropped before
                // the type is checked.
                if (okres is null || okres.AmountGrosze <= 0 || string.IsNullOrWhiteSpace(okres.PriceType))
                {
                    continue;
                }

                // Do zakupu idą tylko okresy miesięczne i roczne.
                if (!OpisPlatnosci.TenSamOkres(okres.PriceType, "monthly")
                    && !OpisPlatnosci.TenSamOkres(okres.PriceType, "yearly"))
                {
                    continue;
                }

                // The price type is stored trimmed, so surrounding spaces from the server never
                // reach the purchase call.
                okresy.Add(new OkresModulu(
                    okres.PriceType.Trim(),
                    okres.AmountGrosze,
                    okres.Currency,
                    okres.ValidToAfterPurchase,
                    okres.Available));
            }

            // A module left with no usable monthly or yearly period is omitted from the view, even
            // though the server listed it.
            if (okresy.Count == 0)
            {
                continue;
            }

            // bool.CompareTo puts false before true, so monthly periods come before yearly ones.
            okresy.Sort((pierwszy, drugi) => pierwszy.Roczny.CompareTo(drugi.Roczny));

            // Matching ignores case and surrounding spaces. Any other state, including a null or
            // empty one, is shown as available to buy.
            var stan = (pozycja.State ?? string.Empty).Trim().ToLowerInvariant() switch
            {
                "active" => StanModulu.Aktywny,
                "expired" => StanModulu.Wygasly,
                _ => StanModulu.DoKupienia
            };

            moduly.Add(new ModulDoKupienia(
                pozycja.FeatureCode.Trim(),
                pozycja.FeatureName ?? string.Empty,
                pozycja.Description,
                stan,
                pozycja.ValidTo,
                okresy));
        }

        return moduly;
    }

    /// <summary>
    /// Czy choć jeden moduł ma do wyboru okres miesięczny i roczny.
    /// </summary>
    public static bool MaWyborOkresu(IEnumerable<ModulDoKupienia> moduly)
    {
        // A null collection gives false instead of throwing, unlike Wiersze, which rejects null.
        if (moduly is null)
        {
            return false;
        }

        foreach (var modul in moduly)
        {
            if (modul.MaMiesiacIRok)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Przygotowuje wiersze modułów pod widok - po jednym na moduł.
    /// </summary>
    public static IReadOnlyList<WierszModulu> Wiersze(
        IReadOnlyList<ModulDoKupienia> moduly,
        bool rocznie,
        bool zakupMozliwy)
    {
        if (moduly is null)
        {
            throw new ArgumentNullException(nameof(moduly));
        }

        var wiersze = new List<WierszModulu>(moduly.Count);

        foreach (var modul in moduly)
        {
            wiersze.Add(Wiersz(modul, rocznie, zakupMozliwy));
        }

        return wiersze;
    }

    /// <summary>
    /// Jeden wiersz dla wybranego okresu (miesiąc albo rok): okres, cena, zdanie o terminie,
    /// napis przycisku i jego dostępność, tekst pastylki i jej kolor, podpowiedź przycisku.
    /// </summary>
    public static WierszModulu Wiersz(ModulDoKupienia modul, bool rocznie, bool zakupMozliwy)
    {
        if (modul is null)
        {
            throw new ArgumentNullException(nameof(modul));
        }

        // This may be null when the module has no period of the chosen length. The price then
        // stays empty and the button stays inactive.
        var okres = modul.OkresDla(rocznie);

        // Za daleko naprzód serwer odmówi przedłużania - przycisk gaśnie z podpowiedzią zamiast
        // prowadzić do odmowy po przekierowaniu do strony płatności.
        var zaDalekoNaprzod = okres is not null && !okres.Dostepny;
        var wiersz = new WierszModulu(modul) { Okres = okres, Cena = okres?.Cena ?? string.Empty };

        // Termin ważności po zakupie, gdy serwer go podał.
        var terminPoKupnie = okres?.WaznyDoPoZakupie is { } termin ? Data(termin) : null;

        switch (modul.Stan)
        {
            case StanModulu.Aktywny:
                wiersz.StanPastylki = StanPanelu.Aktywna;
                wiersz.TekstPastylki = "Aktywny";
                wiersz.NapisPrzycisku = "Przedłuż moduł";
                // The "Ważny do" prefix appears only when the current end date is known. Paying
                // too far ahead replaces the whole extension sentence.
                wiersz.ZdanieTerminu = $"{(modul.WaznyDo is { } aktywnyDo ? $"Ważny do {Data(aktywnyDo)}. " : string.Empty)}"
                    + (zaDalekoNaprzod ? ZaDalekoNaprzod
                        : terminPoKupnie is null ? "Przedłużenie liczymy od końca obecnego terminu."
                        : $"Przedłużenie liczymy od końca obecnego terminu, po nim ważny do {terminPoKupnie}.");
                break;

            case StanModulu.Wygasly:
                wiersz.StanPastylki = StanPanelu.Zablokowana;
                wiersz.TekstPastylki = modul.WaznyDo is { } wygaslyDo ? $"Wygasł {Data(wygaslyDo)}" : "Wygasł";
                wiersz.NapisPrzycisku = "Wznów";
                wiersz.ZdanieTerminu = terminPoKupnie is null
                    ? "Wznowienie liczymy od dziś, dni po terminie przepadają."
                    : $"Wznowienie liczymy od dziś, po nim ważny do {terminPoKupnie}.";
                break;

            default:
                wiersz.StanPastylki = StanPanelu.Spokoj;
                wiersz.TekstPastylki = "Poza licencją";
                wiersz.NapisPrzycisku = "Dokup";
                wiersz.ZdanieTerminu = terminPoKupnie is { } nowyTermin
                    ? $"Po zakupie ważny do {nowyTermin}. Dołączy do tej licencji, bez nowego klucza."
                    : "Dołączy do tej licencji, bez nowego klucza.";
                break;
        }

        // All three conditions must hold: the licence accepts modules, a period of the chosen
        // length exists, and it is not too far ahead.
        wiersz.PrzyciskAktywny = zakupMozliwy && okres is not null && !zaDalekoNaprzod;
        // The licence refusal takes priority over the too-far-ahead hint, which takes priority
        // over the browser hint.
        wiersz.Podpowiedz = !zakupMozliwy
            ? ModulTylkoDoCzynnejLicencji
            : zaDalekoNaprzod ? ZaDalekoNaprzod : ZakupWPrzegladarce;

        return wiersz;
    }

    /// <summary>
    /// Czy licencja przyjmie moduł - te same warunki co dla pakietu modułów.
    /// </summary>
    public static bool LicencjaPrzyjmieModul(PozycjaLicencji licencja)
        => ZdaniaFunkcji.LicencjaPrzyjmiePakiet(licencja);

    /// <summary>
    /// Zapisuje moment w UTC jako polską datę ostatniego dnia ważności.
    /// </summary>
    public static string Data(DateTime terminUtc)
        => CzasPolski.OstatniDzien(terminUtc).ToString("dd.MM.yyyy", Polski);
}
