/*
 * Turns a license and its functions into display rows for a panel, with Polish labels, badges,
 * sentences and add-on package controls. The row builder walks the license's functions and drops
 * any that fall outside the license. For each remaining function it works out the state relative
 * to the license, then the term that applies, then the badge and the term sentence. Usage-limited
 * rows then get their usage fields, which may replace the term badge. The package button is
 * decided last. All date and money text goes through one shared pl-PL culture, and two percentage
 * thresholds tune the usage warnings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation.Mapowanie;

/// <summary>
/// Zdania, którymi panel komunikuje funkcje i pakiety.
/// </summary>
public static class ZdaniaFunkcji
{
    /// <summary>Poniżej limitu nie mówimy o nim nic — panel ciszy, gdy nie ma problemu.</summary>
    public const double ProgKonczacegoSieLimitu = 75;

    /// <summary>Od tego zużycia przycisk „Dokup pakiet" idzie z akcentem, bez alarmu.</summary>
    public const double ProgPrzyciskuGlownego = 80;

    /// <summary>
    /// Used as the footer of every usage-limited row.
    /// </summary>
    public const string KolejnoscZuzycia =
        "Najpierw zużywany jest limit z licencji, potem pakiet.";

    /// <summary>
    /// Starting value of both purchase hints on every row. It stays in place whenever package
    /// purchase is reported as unavailable.
    /// </summary>
    public const string ZakupPoWdrozeniu =
        "Zakup w panelu uruchomimy razem z płatnościami za funkcje i pakiety. "
        + "Do tego czasu napisz do nas: pomoc@panel-licencji.example.";

    public const string ZakupPakietuWPrzegladarce =
        "Pokażemy cenę pakietu, a płatność otworzy się w przeglądarce.";

    public const string PakietTylkoDoCzynnejLicencji =
        "Pakiet dokupisz tylko do czynnej licencji pełnej.";

    public const string PakietNieDlaTejFunkcji =
        "Do tej funkcji nie sprzedajemy pakietów — działa w okresie modułu.";

    /// <summary>
    /// One shared culture for all number, date and month-name formatting, so output does not depend
    /// on the machine's culture.
    /// </summary>
    private static readonly CultureInfo Polski = new CultureInfo("pl-PL");

    /// <summary>Czy do funkcji wolno dokupić pakiet — pakiet jest tylko do funkcji z limitem wolumenu.</summary>
    public static bool FunkcjaPrzyjmiePakiet(PozycjaFunkcji funkcja)
    {
        if (funkcja is null)
        {
            throw new ArgumentNullException(nameof(funkcja));
        }
        // Only a function with a volume limit and no term of its own qualifies. A limited function
        // that has its own term is refused.
        return funkcja.MaLimit && !funkcja.MaTermin;
    }

    /// <summary>
    /// Czy do licencji można w ogóle dokupić pakiet — pełna, z kluczem, czynna.
    /// </summary>
    public static bool LicencjaPrzyjmiePakiet(PozycjaLicencji licencja)
    {
        if (licencja is null)
        {
            throw new ArgumentNullException(nameof(licencja));
        }
        // Every condition must hold. A license with no end date passes the date check. With an end
        // date, at least one day must remain, so DniDoKonca of 0 is refused.
        return licencja.MaLicencje
            && !string.IsNullOrWhiteSpace(licencja.Klucz)
            && !licencja.JestDemo
            && !licencja.Zakonczona
            && !licencja.WymagaNowejLicencji
            && (!licencja.WaznaDo.HasValue || licencja.DniDoKonca > 0);
    }

    /// <summary>
    /// Wiersze funkcji w kolejności z pokazu: najpierw te żyjące datą i terminem, potem liczniki.
    /// </summary>
    public static IReadOnlyList<WierszFunkcji> Wiersze(PozycjaLicencji licencja)
    {
        // Purchase treated as unavailable, so any package button shown keeps the after-rollout
        // hint and stays inactive.
        return Wiersze(licencja, zakupPakietuDostepny: false);
    }

    /// <summary>
    /// Wiersze funkcji w kolejności z pokazu, z podpowiedziami ramki dźwigni już wyliczonymi.
    /// </summary>
    public static IReadOnlyList<WierszFunkcji> Wiersze(PozycjaLicencji licencja, bool zakupPakietuDostepny)
    {
        if (licencja is null)
        {
            throw new ArgumentNullException(nameof(licencja));
        }

        // Two buckets, each keeping the source order. With functions A(usage), B, C(usage), D, the
        // result is B, D, A, C.
        var pozostale = new List<WierszFunkcji>();
        var zuzycia = new List<WierszFunkcji>();
        foreach (var funkcja in licencja.Funkcje)
        {
            var wiersz = Wiersz(funkcja, licencja, zakupPakietuDostepny);
            // A null row means the function is outside this license; it is skipped, not shown.
            if (wiersz is null)
            {
                continue;
            }
            (wiersz.Rodzaj == RodzajWierszaFunkcji.Zuzycie ? zuzycia : pozostale).Add(wiersz);
        }
        pozostale.AddRange(zuzycia);
        return pozostale;
    }

    /// <summary>
    /// Wiersz funkcji, a gdy funkcja nie wchodzi w rachubę — <c>null</c>. Rozstrzyga razem
    /// stan modułu w tej licencji (<see cref="StanWLicencji"/>) i stan ramy (termin, wygaśnięcie,
    /// tokeny), żeby wiersz powiedział jedno zdanie zamiast dwóch sprzecznych.
    /// </summary>
    public static WierszFunkcji? Wiersz(PozycjaFunkcji funkcja, PozycjaLicencji licencja)
    {
        // Same as the other overload with purchase unavailable.
        return Wiersz(funkcja, licencja, zakupPakietuDostepny: false);
    }

    public static WierszFunkcji? Wiersz(PozycjaFunkcji funkcja, PozycjaLicencji licencja, bool zakupPakietuDostepny)
    {
        if (funkcja is null)
        {
            throw new ArgumentNullException(nameof(funkcja));
        }
        if (licencja is null)
        {
            throw new ArgumentNullException(nameof(licencja));
        }

        // The displayed state is resolved first because every later step (badge, sentence, action,
        // package) branches on it.
        var stan = StanWLicencji(funkcja, licencja);
        if (stan == StanFunkcji.PozaLicencja)
        {
            return null;
        }

        // Token-billed functions with a limit get their own kind. Any other limited function is a
        // usage row, and everything else, including token-billed without a limit, is Figura.
        var wiersz = new WierszFunkcji(funkcja)
        {
            Stan = stan,
            Rodzaj = funkcja.RozliczanaWTokenach && funkcja.MaLimit
                ? RodzajWierszaFunkcji.RozliczanaWTokenach
                : funkcja.MaLimit ? RodzajWierszaFunkcji.Zuzycie : RodzajWierszaFunkcji.Figura,
            PodpowiedzZakupu = ZakupPoWdrozeniu,
            PodpowiedzDokupPakietu = ZakupPoWdrozeniu
        };

        // The term comes from the module when it has its own, otherwise from the license.
        var (dataTerminu, dniTerminu) = Termin(funkcja, licencja);
        // For usage rows this badge may be overwritten in UzupelnijZuzycie when the limit is being
        // counted.
        var (stanPastylki, pastylka) = PastylkaTerminu(stan, dataTerminu, dniTerminu);
        wiersz.StanPastylki = stanPastylki;
        wiersz.TekstPastylki = pastylka;

        var (zdanie, waga) = ZdanieTerminu(stan, funkcja, dataTerminu, dniTerminu);
        wiersz.ZdanieTerminu = zdanie;
        wiersz.WagaTerminu = waga;

        // Only an expired function with its own term gets a resume action; one that expired with
        // the license has none.
        if (stan == StanFunkcji.Wygasla && funkcja.MaTermin)
        {
            wiersz.NapisAkcji = "Wznów";
        }

        if (wiersz.Rodzaj == RodzajWierszaFunkcji.Zuzycie)
        {
            UzupelnijZuzycie(wiersz, funkcja, licencja, stan, dataTerminu);
        }

        // Usage rows always show the button. Other kinds show it only when purchase is available
        // and the function accepts packages.
        wiersz.PokazDokupPakiet = wiersz.Rodzaj == RodzajWierszaFunkcji.Zuzycie
            || (zakupPakietuDostepny && FunkcjaPrzyjmiePakiet(funkcja));
        if (wiersz.PokazDokupPakiet)
        {
            UzupelnijDokupPakietu(wiersz, funkcja, licencja, stan, zakupPakietuDostepny);
            // ProgPrzyciskuGlownego is 80, so 80.0 percent makes the button primary and 79.9 does
            // not. A null percentage never matches the pattern, so only an exhausted limit can
            // then make it primary.
            wiersz.DokupPakietGlowny = funkcja.LimitWykorzystany
                || (funkcja.ProcentZuzycia is >= ProgPrzyciskuGlownego);
        }

        return wiersz;
    }

    /// <summary>
    /// Stan do pokazania dla modułu w tej licencji. Moduł z własnym terminem i moduł nieaktywny
    /// mają własny stan; aktywny bez terminu idzie za terminem licencji.
    /// </summary>
    public static StanFunkcji StanWLicencji(PozycjaFunkcji funkcja, PozycjaLicencji licencja)
    {
        // A module that is not active, or has its own term, keeps its own state unchanged.
        if (funkcja.Stan != StanFunkcji.Aktywna || funkcja.MaTermin)
        {
            return funkcja.Stan;
        }
        // An active module under a license without an end date is simply active.
        if (!licencja.WaznaDo.HasValue)
        {
            return StanFunkcji.Aktywna;
        }
        if (licencja.DniDoKonca <= 0)
        {
            return StanFunkcji.Wygasla;
        }
        // More than 7 days left stays Aktywna; 1 to 7 days gives KonczySie, so 7 days left is
        // already ending.
        return licencja.DniDoKonca > 7 ? StanFunkcji.Aktywna : StanFunkcji.KonczySie;
    }

    /// <summary>
    /// Pastylka wiersza wolumenu.
    /// </summary>
    public static (StanPanelu Stan, string Tekst) PastylkaZuzycia(PozycjaFunkcji funkcja)
    {
        // Once the limit is used up, a package still feeding the function gives a warning;
        // otherwise the function is blocked.
        if (funkcja.LimitWykorzystany)
        {
            return funkcja.DzialaZPakietu
                ? (StanPanelu.Ostrzezenie, "Działa z pakietu")
                : (StanPanelu.Zablokowana, "Limit wykorzystany");
        }
        // From 75 percent up the badge warns. A null percentage skips this and reads as active.
        if (funkcja.ProcentZuzycia is >= ProgKonczacegoSieLimitu)
        {
            return (StanPanelu.Ostrzezenie, "Limit się kończy");
        }
        return (StanPanelu.Aktywna, "Aktywna");
    }

    /// <summary>Procent wykorzystania limitu do pokazania obok paska.</summary>
    public static string ProcentTekst(PozycjaFunkcji funkcja)
    {
        // The percentage is floored, not rounded, so 99.9 shows as 99%. An unknown percentage
        // shows "?".
        return funkcja.ProcentZuzycia is { } procent
            ? $"{((int)Math.Floor(procent)).ToString(Polski)}%"
            : "?";
    }

    /// <summary>Podpis okna limitu pod paskiem — najpierw fakt, potem kiedy dany.</summary>
    public static string PodpisWskaznika(PozycjaFunkcji funkcja)
    {
        // Exhaustion is checked first. The renewal day is then shown as the day the limit is used
        // up until, or otherwise as the day it renews.
        if (funkcja.LimitWykorzystany)
        {
            if (funkcja.DzialaZPakietu)
            {
                return "Limit wykorzystany, działa pakiet.";
            }
            return funkcja.DzienOdnowienia is { } wykorzystany
                ? $"Limit wykorzystany do {Dzien(wykorzystany)}."
                : "Limit wykorzystany.";
        }
        return funkcja.DzienOdnowienia is { } odnowienie
            ? $"Odnowi się {Dzien(odnowienie)}."
            : "Limit na cały okres licencji.";
    }

    /// <summary>
    /// Grouped thousands and two decimals in Polish format, e.g. 1234.5 gives "1 234,50 zł".
    /// </summary>
    public static string Kwota(decimal kwota) => kwota.ToString("#,0.00", Polski) + " zł";

    public static string Data(DateTime data) => data.ToString("dd.MM.yyyy", Polski);

    /// <summary>Dzień bez roku.</summary>
    public static string Dzien(DateTime data) => data.ToString("d MMMM", Polski);

    /// <summary>
    /// A module with its own term but no remaining-days value counts as 0 days.
    /// </summary>
    private static (DateTime? Data, int Dni) Termin(PozycjaFunkcji funkcja, PozycjaLicencji licencja)
    {
        return funkcja.MaTermin
            ? (funkcja.OstatniDzienModulu, funkcja.PozostaloDniModulu ?? 0)
            : (licencja.WaznaDo, licencja.DniDoKonca);
    }

    /// <summary>
    /// States not listed here, including Aktywna, fall to the active badge.
    /// </summary>
    private static (StanPanelu, string) PastylkaTerminu(StanFunkcji stan, DateTime? data, int dni)
        => stan switch
        {
            StanFunkcji.KonczySie => (StanPanelu.Ostrzezenie, $"Kończy się za {OdmianaPolska.Dni(dni)}"),
            StanFunkcji.Wygasla => (StanPanelu.Zablokowana, data is { } koniec ? $"Wygasła {Data(koniec)}" : "Wygasła"),
            StanFunkcji.CzekaNaPlatnosc => (StanPanelu.Ostrzezenie, "Czeka na płatność"),
            StanFunkcji.PozaLicencja => (StanPanelu.Spokoj, "Poza licencją"),
            _ => (StanPanelu.Aktywna, "Aktywna")
        };

    private static (string, WagaTekstu) ZdanieTerminu(
        StanFunkcji stan, PozycjaFunkcji funkcja, DateTime? data, int dni)
    {
        switch (stan)
        {
            case StanFunkcji.CzekaNaPlatnosc:
                return ("Dokończ płatność w przeglądarce. Panel sam sprawdzi, kiedy przyjdzie.", WagaTekstu.Zwykla);
            case StanFunkcji.PozaLicencja:
                return ("Dołączy do tej licencji, bez nowego klucza i bez ponownej aktywacji.", WagaTekstu.Zwykla);
            // Both expired sentences carry alarm weight. A module with its own term is told its
            // renewal starts from today; one tied to the license waits for the license extension.
            case StanFunkcji.Wygasla:
                return (funkcja.MaTermin
                        ? "Nie została przedłużona razem z licencją. Wznowienie liczymy od dziś, dni po terminie przepadają."
                        : "Wygasła razem z licencją. Wróci po przedłużeniu licencji.",
                    WagaTekstu.Alarm);
            default:
                // Token-billed text says monthly when a renewal day exists, otherwise whole
                // license period. The end date is appended only when known.
                if (funkcja.RozliczanaWTokenach && funkcja.MaLimit)
                {
                    var wTokenach = funkcja.DzienOdnowienia is { }
                        ? "W cenie poziomu, z limitem miesięcznym."
                        : "W cenie poziomu, z limitem na cały okres licencji.";
                    return (data is { } koniec
                            ? $"{wTokenach} Ważna do {Data(koniec)}."
                            : wTokenach,
                        stan == StanFunkcji.KonczySie ? WagaTekstu.Ostrzezenie : WagaTekstu.Zwykla);
                }
                // No end date means the function just runs with the license.
                if (data is not { } koniecTerminu)
                {
                    return ("Bez terminu, działa razem z licencją.", WagaTekstu.Zwykla);
                }
                // Warning weight only in the ending state; the days phrase comes from the Polish
                // declension helper.
                return ($"Ważna do {Data(koniecTerminu)}, {OdmianaPolska.Zostalo(dni)}. Przedłużysz ją razem z licencją.",
                    stan == StanFunkcji.KonczySie ? WagaTekstu.Ostrzezenie : WagaTekstu.Zwykla);
        }
    }

    private static void UzupelnijZuzycie(
        WierszFunkcji wiersz,
        PozycjaFunkcji funkcja,
        PozycjaLicencji licencja,
        StanFunkcji stan,
        DateTime? dataTerminu)
    {
        // True when the license ends before the renewal day, comparing dates only. For example,
        // license to the 10th and renewal on the 15th adds ", po przedłużeniu" to the renewal
        // sentence.
        var okresZaPrzedluzony = licencja.WaznaDo.HasValue
            && funkcja.DzienOdnowienia is { } odnowienie
            && licencja.WaznaDo.Value.Date < odnowienie.Date;
        // Moduł wygasły ani czekający na płatność nie dostaje pastylki zużycia.
        var liczyLimit = stan is not (StanFunkcji.Wygasla or StanFunkcji.CzekaNaPlatnosc)
            && !funkcja.BrakDanych;

        // When counted, the usage badge replaces the term badge set earlier. When not counted, the
        // term badge stays.
        if (liczyLimit)
        {
            var (stanPastylki, pastylka) = PastylkaZuzycia(funkcja);
            wiersz.StanPastylki = stanPastylki;
            wiersz.TekstPastylki = pastylka;
        }

        var okienkoOdnowienia = funkcja.DzienOdnowienia.HasValue;
        wiersz.ProcentTekst = ProcentTekst(funkcja);
        // Without server data the header says so instead of showing "?" as a percentage.
        wiersz.NaglowekZuzycia = funkcja.BrakDanych
            ? "Zużycie pokażemy po połączeniu z serwerem"
            : $"Wykorzystano {wiersz.ProcentTekst}" + (okienkoOdnowienia ? " limitu miesięcznego" : " limitu");

        if (okienkoOdnowienia)
        {
            var dzien = funkcja.DzienOdnowienia!.Value;
            wiersz.ZdanieOdnowienia = "odnowi się " + Dzien(dzien)
                + (okresZaPrzedluzony ? ", po przedłużeniu" : string.Empty);
        }

        // When the limit is not exhausted, the exhaustion sentence and weight are left untouched.
        if (funkcja.LimitWykorzystany)
        {
            if (funkcja.DzialaZPakietu)
            {
                wiersz.ZdanieWyczerpania = "Limit miesięczny wykorzystany, teraz zużywany jest pakiet dodatkowy.";
                wiersz.WagaWyczerpania = WagaTekstu.Zwykla;
            }
            else
            {
                // Without a package, the row points to the renewal day when there is one,
                // otherwise only to buying a package.
                wiersz.ZdanieWyczerpania = okienkoOdnowienia
                    ? "Funkcje AI wrócą " + Dzien(funkcja.DzienOdnowienia!.Value) + " albo po dokupieniu pakietu."
                    : "Funkcje AI wrócą po dokupieniu pakietu.";
                wiersz.WagaWyczerpania = WagaTekstu.Alarm;
            }
        }

        // Package details are filled for every usage row, whether or not a package exists.
        UzupelnijPakiet(wiersz, funkcja.Pakiet);
        wiersz.DokupPakietGlowny = funkcja.LimitWykorzystany
            || (funkcja.ProcentZuzycia is >= ProgPrzyciskuGlownego);
        // Every usage row ends with the rule that license limit is consumed before the package.
        wiersz.StopkaZuzycia = KolejnoscZuzycia;
    }

    private static void UzupelnijDokupPakietu(
        WierszFunkcji wiersz,
        PozycjaFunkcji funkcja,
        PozycjaLicencji licencja,
        StanFunkcji stan,
        bool zakupPakietuDostepny)
    {
        // Checks run in order: purchase availability, then function eligibility, then license and
        // state. The first failing check picks the hint.
        if (!zakupPakietuDostepny)
        {
            wiersz.DokupPakietAktywny = false;
            wiersz.PodpowiedzDokupPakietu = ZakupPoWdrozeniu;
            return;
        }
        // A usage row with its own term reaches this branch, so its button shows but stays
        // inactive.
        if (!FunkcjaPrzyjmiePakiet(funkcja))
        {
            wiersz.DokupPakietAktywny = false;
            wiersz.PodpowiedzDokupPakietu = PakietNieDlaTejFunkcji;
            return;
        }

        // Przy stanie Wygasla lub CzekaNaPlatnosc dokup pakietu jest nieaktywny.
        wiersz.DokupPakietAktywny = LicencjaPrzyjmiePakiet(licencja)
            && stan is not (StanFunkcji.Wygasla or StanFunkcji.CzekaNaPlatnosc);
        // Any refusal at this step, whether from the license or from the function state, shows the
        // active-full-license hint.
        wiersz.PodpowiedzDokupPakietu = wiersz.DokupPakietAktywny
            ? ZakupPakietuWPrzegladarce
            : PakietTylkoDoCzynnejLicencji;
    }

    private static void UzupelnijPakiet(WierszFunkcji wiersz, PakietDodatkowy? pakiet)
    {
        // The no-package case still fills caption, sentence and weight so the row never shows
        // stale text.
        if (pakiet is null)
        {
            wiersz.MaPakiet = false;
            wiersz.PodpisPakietu = "Brak pakietu dodatkowego";
            wiersz.ZdanieBrakuPakietu = "Pakiet dokupisz, gdy limit z licencji przestanie wystarczać. Jest ważny 12 miesięcy.";
            wiersz.WagaPakietu = WagaTekstu.Zwykla;
            return;
        }

        wiersz.MaPakiet = true;
        wiersz.UdzialPakietu = pakiet.UdzialWykorzystany;
        wiersz.WagaPakietu = pakiet.Wyczerpany ? WagaTekstu.Alarm : WagaTekstu.Zwykla;
        // With amounts, an exhausted package shows its full value as both used and total;
        // otherwise the remaining amount of the total is shown. Without amounts only the status
        // word is shown.
        var stan = pakiet.MaKwoty
            ? pakiet.Wyczerpany
                ? $"wykorzystano {Kwota(pakiet.WartoscZl!.Value)} z {Kwota(pakiet.WartoscZl.Value)}"
                : $"zostało {Kwota(pakiet.PozostaloZl!.Value)} z {Kwota(pakiet.WartoscZl!.Value)}"
            : pakiet.Wyczerpany ? "pakiet wykorzystany" : "pakiet aktywny";
        // The validity date is appended after a middle dot only when known.
        wiersz.PodpisPakietu = pakiet.WaznyDo is { } waznyDo
            ? $"{stan} · ważny do {Data(waznyDo)}"
            : stan;
    }
}
