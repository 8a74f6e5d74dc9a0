using System;
using System.Collections.Generic;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation.Mapowanie;

namespace ZensaLor.Ui.Presentation.Modele;

/// <summary>
/// Jeden okres rozliczeniowy modułu, jak stoi na serwerze: ile kosztuje i do kiedy moduł będzie ważny.
/// </summary>
public sealed class OkresModulu
{
    public OkresModulu(string rodzajCeny, int kwotaWGroszach, string waluta, DateTime? waznyDoPoZakupie, bool dostepny)
    {
        RodzajCeny = rodzajCeny ?? throw new ArgumentNullException(nameof(rodzajCeny));
        KwotaWGroszach = kwotaWGroszach;
        Waluta = waluta;
        WaznyDoPoZakupie = waznyDoPoZakupie;
        Dostepny = dostepny;
    }

    /// <summary>Kod okresu z serwera, np. 'monthly' albo 'yearly'.</summary>
    public string RodzajCeny { get; }

    public int KwotaWGroszach { get; }

    /// <summary>Waluta z serwera, np. 'PLN'.</summary>
    public string Waluta { get; }

    /// <summary>Do kiedy moduł dostajemy po zakupie w tym okresie rozliczeniowym.</summary>
    public DateTime? WaznyDoPoZakupie { get; }

    /// <summary>Czy serwer daje kupić ten okres.</summary>
    public bool Dostepny { get; }

    /// <summary>
    /// Cena appends ' / rok' only for this case; every other code, unknown ones included, is shown
    /// as ' / miesiąc'.
    /// </summary>
    public bool Roczny => OpisPlatnosci.TenSamOkres(RodzajCeny, "yearly");

    /// <summary>Cena w podanej walucie razem z okresem.</summary>
    public string Cena => OpisPlatnosci.Kwota(KwotaWGroszach, Waluta) + (Roczny ? " / rok" : " / miesiąc");
}

/// <summary>
/// Moduł, który da się dokupić bez zmiany poziomu licencji.
/// </summary>
public sealed class ModulDoKupienia
{
    public ModulDoKupienia(
        string kod,
        string nazwa,
        string? opis,
        StanModulu stan,
        DateTime? waznyDo,
        IReadOnlyList<OkresModulu> okresy)
    {
        // Kod and okresy are required. A blank name falls back to the code and is not trimmed; a
        // blank description becomes null and is otherwise trimmed.
        Kod = kod ?? throw new ArgumentNullException(nameof(kod));
        Nazwa = string.IsNullOrWhiteSpace(nazwa) ? kod : nazwa;
        Opis = string.IsNullOrWhiteSpace(opis) ? null : opis.Trim();
        Stan = stan;
        WaznyDo = waznyDo;
        Okresy = okresy ?? throw new ArgumentNullException(nameof(okresy));
    }

    /// <summary>Kod modułu.</summary>
    public string Kod { get; }

    /// <summary>Nazwa do ekranu; gdy serwer zostawił ją pustą, kod.</summary>
    public string Nazwa { get; }

    /// <summary>Co moduł daje; null, gdy opis jest pusty.</summary>
    public string? Opis { get; }

    public StanModulu Stan { get; }

    /// <summary>Do kiedy moduł jest włączony.</summary>
    public DateTime? WaznyDo { get; }

    public IReadOnlyList<OkresModulu> Okresy { get; }

    /// <summary>Czy moduł ma okres miesięczny i roczny.</summary>
    public bool MaMiesiacIRok => Okres("monthly") != null && Okres("yearly") != null;

    public OkresModulu? Okres(string rodzajCeny)
    {
        foreach (var okres in Okresy)
            if (OpisPlatnosci.TenSamOkres(okres.RodzajCeny, rodzajCeny))
                return okres;
        return null;
    }

    /// <summary>Okres wybrany w przełączniku (rok albo miesiąc); gdy serwer podał tylko jeden, bierze go. Null, gdy nie podał żadnego.</summary>
    public OkresModulu? OkresDla(bool rocznie)
    {
        // Falls back to the first entry in server order, which may be the other period or a code
        // that is neither. The result is null only when the list is empty.
        var okres = Okres(rocznie ? "yearly" : "monthly");
        if (okres != null)
            return okres;
        return Okresy.Count > 0 ? Okresy[0] : null;
    }
}

/// <summary>
/// Pakiet dodatkowy do funkcji: kupiony blok jednostek albo kwota w złotych.
/// </summary>
public sealed class PakietDodatkowy
{
    public PakietDodatkowy(int? pozostaloJednostek, decimal? wartoscZl, decimal? pozostaloZl, DateTime? waznyDo)
    {
        PozostaloJednostek = pozostaloJednostek;
        WartoscZl = wartoscZl;
        PozostaloZl = pozostaloZl;
        WaznyDo = waznyDo;
    }

    /// <summary>
    /// When set, this alone decides Wyczerpany, even if a zloty amount is present: 0 units with 50
    /// zł left counts as exhausted. When null, a missing PozostaloZl counts as 0, so a package with
    /// neither is exhausted.
    /// </summary>
    public int? PozostaloJednostek { get; }

    /// <summary>Wartość pakietu w złotych.</summary>
    public decimal? WartoscZl { get; }

    /// <summary>Niewykorzystana wartość w złotych.</summary>
    public decimal? PozostaloZl { get; }

    /// <summary>Data ważności pakietu.</summary>
    public DateTime? WaznyDo { get; }

    /// <summary>Pakiet ma wartość i pozostałą kwotę w złotych.</summary>
    public bool MaKwoty => WartoscZl > 0 && PozostaloZl != null;

    /// <summary>Nic nie zostało: ani jednostek, ani kwoty.</summary>
    public bool Wyczerpany => PozostaloJednostek != null ? PozostaloJednostek <= 0 : PozostaloZl.GetValueOrDefault() <= 0;

    /// <summary>Wykorzystana część wartości pakietu, od 0 do 1.</summary>
    public double? UdzialWykorzystany
    {
        get
        {
            // MaKwoty is false when WartoscZl is null, 0 or negative, which keeps the division
            // below off a zero value.
            if (!MaKwoty)
                return null;
            // Decimal division happens before the cast to double. Example: value 200 zł with 50 zł
            // left gives 1 - 0.25 = 0.75. A remainder above the value would go negative and one
            // below zero would exceed 1, hence the clamp.
            var udzial = 1.0 - (double)(PozostaloZl!.Value / WartoscZl!.Value);
            return udzial < 0 ? 0 : udzial > 1 ? 1 : udzial;
        }
    }
}

/// <summary>Jedna pozycja rozpiski funkcji poziomu: co licencja zawiera, a czego nie.</summary>
public sealed class FunkcjaPoziomu
{
    public FunkcjaPoziomu(string nazwa, string? opis, bool wliczona)
    {
        Nazwa = nazwa ?? throw new ArgumentNullException(nameof(nazwa));
        Opis = opis;
        Wliczona = wliczona;
    }

    public string Nazwa { get; }

    /// <summary>Objaśnienie, co funkcja daje.</summary>
    public string? Opis { get; }

    public bool Wliczona { get; }

    /// <summary>Znak do zrozumienia bez koloru: haczyk w środku, kreska poza.</summary>
    public string Znak => Wliczona ? "✓" : "-";
}

/// <summary>Jeden okres rozliczeniowy poziomu z jego ceną.</summary>
public sealed class OkresCeny
{
    public OkresCeny(string rodzajCeny, string cena)
    {
        RodzajCeny = rodzajCeny ?? throw new ArgumentNullException(nameof(rodzajCeny));
        Cena = cena ?? throw new ArgumentNullException(nameof(cena));
    }

    public string RodzajCeny { get; }

    public string Cena { get; }
}

/// <summary>
/// Jeden poziom licencji z tabeli poziomów: do porównania ofert i do kupienia.
/// </summary>
public sealed class PoziomOferty : Podstawy.ObiektObserwowalny
{
    private readonly IReadOnlyList<OkresCeny> _okresy;
    private readonly string? _inneOkresyPodane;
    private string? _cena;
    private string? _rodzajCeny;

    public PoziomOferty(
        int idPoziomu,
        string nazwa,
        string? opis,
        string? cena,
        string? rodzajCeny,
        bool polecany,
        int? limitUrzadzen,
        int? limitNipow,
        IReadOnlyList<FunkcjaPoziomu>? funkcje = null,
        string? inneOkresy = null,
        string? kodPoziomu = null,
        int kolejnosc = 0,
        IReadOnlyList<OkresCeny>? okresy = null)
    {
        KodPoziomu = kodPoziomu;
        Kolejnosc = kolejnosc;
        IdPoziomu = idPoziomu;
        Nazwa = nazwa ?? throw new ArgumentNullException(nameof(nazwa));
        Opis = opis;
        // The starting price and period come straight from the arguments and need not match any
        // entry in okresy until WybierzOkres is called.
        _cena = cena;
        _rodzajCeny = rodzajCeny;
        Polecany = polecany;
        LimitUrzadzen = limitUrzadzen;
        LimitNipow = limitNipow;
        Funkcje = funkcje ?? Array.Empty<FunkcjaPoziomu>();
        _inneOkresyPodane = inneOkresy;
        _okresy = okresy ?? Array.Empty<OkresCeny>();
    }

    /// <summary>
    /// MoznaKupic is false unless this is above 0 and both price and period are non-blank, so a
    /// tier with id 0 can be shown but not bought.
    /// </summary>
    public int IdPoziomu { get; }

    /// <summary>Systemowy kod poziomu.</summary>
    public string? KodPoziomu { get; }

    /// <summary>Kolejność z tabeli poziomów.</summary>
    public int Kolejnosc { get; }

    public string Nazwa { get; }

    /// <summary>Do czego ten poziom służy.</summary>
    public string? Opis { get; }

    /// <summary>Cena wybranego okresu.</summary>
    public string? Cena => _cena;

    /// <summary>Okres ceny, np. 'monthly' albo 'yearly'.</summary>
    public string? RodzajCeny => _rodzajCeny;

    /// <summary>Okresy tej oferty z ich cenami.</summary>
    public IReadOnlyList<OkresCeny> Okresy => _okresy;

    /// <summary>Czy oferta ma okres miesięczny i roczny.</summary>
    public bool MaMiesiacIRok => MaOkres("monthly") && MaOkres("yearly");

    /// <summary>
    /// Przestawia ofertę na podany okres i zwraca, czy był na liście. Gdy go nie ma, oferta zostaje bez zmian.
    /// </summary>
    public bool WybierzOkres(string rodzajCeny)
    {
        foreach (var okres in _okresy)
        {
            if (!OpisPlatnosci.TenSamOkres(okres.RodzajCeny, rodzajCeny))
                continue;
            // Both Ustaw calls run as separate statements, so the period is written even when the
            // price did not change. Joining them with || would skip the second once the first
            // returned true.
            var zmienionaCena = Ustaw(ref _cena, okres.Cena, nameof(Cena));
            var zmienionyOkres = Ustaw(ref _rodzajCeny, okres.RodzajCeny, nameof(RodzajCeny));
            if (zmienionaCena || zmienionyOkres)
            {
                // CenaZOkresem, MoznaKupic and InneOkresy have no setters and read the two fields.
                // Their change is therefore announced here, and only when Ustaw reported a change.
                Zglos(nameof(CenaZOkresem));
                Zglos(nameof(MoznaKupic));
                Zglos(nameof(InneOkresy));
            }
            // Returns true on the first matching entry even if nothing changed. The stored code is
            // the list's spelling, not the argument's.
            return true;
        }

        return false;
    }

    private bool MaOkres(string rodzajCeny)
    {
        foreach (var okres in _okresy)
            if (OpisPlatnosci.TenSamOkres(okres.RodzajCeny, rodzajCeny))
                return true;
        return false;
    }

    public bool Polecany { get; }

    /// <summary>Null oznacza brak limitu komputerów.</summary>
    public int? LimitUrzadzen { get; }

    /// <summary>Null oznacza brak limitu liczby firm.</summary>
    public int? LimitNipow { get; }

    /// <summary>Rozpiska: co wchodzi w cenę poziomu, a czego nie ma.</summary>
    public IReadOnlyList<FunkcjaPoziomu> Funkcje { get; }

    /// <summary>
    /// Zdanie o okresach innych niż wybrany; bez listy okresów tekst podany wprost.
    /// Gdy są miesięczny i roczny, te dwa się pomija.
    /// </summary>
    public string? InneOkresy
    {
        get
        {
            // Without a period list, the text given to the constructor is returned unchanged, even
            // when no price is set.
            if (_okresy.Count == 0)
                return _inneOkresyPodane;

            // With a list but no selected price there is nothing to contrast with, so there is no
            // sentence.
            if (string.IsNullOrWhiteSpace(_cena))
                return null;

            // When both monthly and yearly exist, the toggle already offers them, so both are left
            // out along with the selected period. Example: monthly, yearly and one other code with
            // monthly selected gives only the other code's name; yearly plus another code with the
            // other one selected lists yearly.
            var parMiesiecznyRoczny = MaMiesiacIRok;
            var inne = new List<string>();
            foreach (var okres in _okresy)
            {
                if (OpisPlatnosci.TenSamOkres(okres.RodzajCeny, _rodzajCeny) ||
                    parMiesiecznyRoczny && (OpisPlatnosci.TenSamOkres(okres.RodzajCeny, "monthly") ||
                                            OpisPlatnosci.TenSamOkres(okres.RodzajCeny, "yearly")))
                    continue;
                var nazwa = OpisPlatnosci.NazwaOkresu(okres.RodzajCeny);
                // Names are deduplicated, and codes for which NazwaOkresu gives an empty name are
                // skipped. An empty result yields null so the sentence can be hidden.
                if (!string.IsNullOrEmpty(nazwa) && !inne.Contains(nazwa))
                    inne.Add(nazwa);
            }

            return inne.Count == 0 ? null : "Dostępne też rozliczenie " + string.Join(" i ", inne) + " - napisz do nas.";
        }
    }

    /// <summary>Poziom z ceną i rodzajem płatności, potrzebnymi do zakupu.</summary>
    public bool MoznaKupic => IdPoziomu > 0 && !string.IsNullOrWhiteSpace(RodzajCeny) && !string.IsNullOrWhiteSpace(Cena);

    /// <summary>Cena wraz z okresem.</summary>
    public string CenaZOkresem => (!string.IsNullOrWhiteSpace(Cena))
        ? $"{Cena}{OpisPlatnosci.NaOkres(RodzajCeny)}"
        : "Cena zależy od zakresu";

    /// <summary>Limity zebrane w jeden wiersz, "bez limitu" tam gdzie licencja ich nie narzuca.</summary>
    public string Limity
    {
        get
        {
            // Null means no limit. A value of 0 is not treated as unlimited and goes through
            // Odmiana as '0 firm'.
            var nipy = LimitNipow != null ? Odmiana(LimitNipow.Value, "firma", "firmy", "firm") : "bez limitu firm";
            var urzadzenia = LimitUrzadzen != null
                ? Odmiana(LimitUrzadzen.Value, "komputer", "komputery", "komputerów")
                : "bez limitu komputerów";
            return $"{nipy}, {urzadzenia}";
        }
    }

    /// <summary>Poprawny polski dla liczebnika ("1 firma", "3 firmy", "7 firm").</summary>
    private static string Odmiana(int ile, string pojedyncza, string mnoga, string dopelniacz)
    {
        // Only exactly 1 takes the singular, so 21 and 101 get the genitive. Endings 2-4 take the
        // plural except 12-14: 3 gives 'komputery', 13 'komputerów', 22 'komputery', 112
        // 'komputerów'.
        if (ile == 1)
            return "1 " + pojedyncza;
        var jednosci = ile % 10;
        var dziesiatki = ile % 100;
        var forma = jednosci is >= 2 and <= 4 && dziesiatki is not (>= 12 and <= 14) ? mnoga : dopelniacz;
        return ile + " " + forma;
    }
}

/// <summary>
/// Jedna funkcja limitowana poziomu licencji wraz z poziomem wykorzystania.
/// </summary>
public sealed class PozycjaFunkcji
{
    /// <summary>
    /// Funkcja z licencji. <paramref name="limit"/> null oznacza brak limitu tej funkcji,
    /// <paramref name="brakDanych"/> brak pewnego poziomu użycia, <paramref name="dostepna"/> czy funkcja wchodzi w licencję.
    /// <paramref name="ostatniDzienModulu"/> ostatni dzień modułu, null dla funkcji bez terminu.
    /// </summary>
    public PozycjaFunkcji(
        string kod,
        string nazwa,
        int uzyte,
        int? limit,
        string jednostka,
        string podpis,
        bool brakDanych,
        bool dostepna,
        DateTime? ostatniDzienModulu = null,
        int? pozostaloDniModulu = null,
        bool modulKonczySie = false,
        string opisTerminu = "")
        : this(kod, nazwa, uzyte, limit, jednostka, podpis, brakDanych, dostepna,
            ostatniDzienModulu, pozostaloDniModulu, modulKonczySie, opisTerminu,
            StanZTerminu(dostepna, ostatniDzienModulu, pozostaloDniModulu, modulKonczySie))
    {
    }

    /// <summary>
    /// Funkcja z podanym wprost stanem <paramref name="stan"/>.
    /// <paramref name="rodzajZuzycia"/> i <paramref name="dzienOdnowienia"/> mówią, co odmierza licznik i kiedy się odnawia, <paramref name="pakiet"/> to kupiony pakiet dodatkowy.
    /// </summary>
    public PozycjaFunkcji(
        string kod,
        string nazwa,
        int uzyte,
        int? limit,
        string jednostka,
        string podpis,
        bool brakDanych,
        bool dostepna,
        DateTime? ostatniDzienModulu,
        int? pozostaloDniModulu,
        bool modulKonczySie,
        string opisTerminu,
        StanFunkcji stan,
        RodzajZuzyciaFunkcji rodzajZuzycia = RodzajZuzyciaFunkcji.Sztuki,
        DateTime? dzienOdnowienia = null,
        PakietDodatkowy? pakiet = null)
        : this(kod, nazwa, uzyte, limit, jednostka, podpis, brakDanych, dostepna,
            ostatniDzienModulu, pozostaloDniModulu, modulKonczySie, opisTerminu,
            stan, rodzajZuzycia, dzienOdnowienia, pakiet, null)
    {
    }

    /// <summary>
    /// Funkcja ze źródłem <paramref name="zrodlo"/>: z poziomu albo dokupiona.
    /// </summary>
    public PozycjaFunkcji(
        string kod,
        string nazwa,
        int uzyte,
        int? limit,
        string jednostka,
        string podpis,
        bool brakDanych,
        bool dostepna,
        DateTime? ostatniDzienModulu,
        int? pozostaloDniModulu,
        bool modulKonczySie,
        string opisTerminu,
        StanFunkcji stan,
        RodzajZuzyciaFunkcji rodzajZuzycia,
        DateTime? dzienOdnowienia,
        PakietDodatkowy? pakiet,
        string? zrodlo)
    {
        // A blank source becomes null and anything else is trimmed. JestPodstawa and JestDokupiona
        // compare it ignoring case and are both false for null or any other value.
        Zrodlo = string.IsNullOrWhiteSpace(zrodlo) ? null : zrodlo!.Trim();
        Stan = stan;
        RodzajZuzycia = rodzajZuzycia;
        DzienOdnowienia = dzienOdnowienia;
        Pakiet = pakiet;
        Kod = kod;
        Nazwa = nazwa;
        Uzyte = uzyte;
        Limit = limit;
        Jednostka = jednostka;
        Podpis = podpis;
        BrakDanych = brakDanych;
        Dostepna = dostepna;
        OstatniDzienModulu = ostatniDzienModulu;
        PozostaloDniModulu = pozostaloDniModulu;
        ModulKonczySie = modulKonczySie;
        // A null description is stored as empty, so the view can test its length without a null
        // check.
        OpisTerminu = opisTerminu ?? string.Empty;
    }

    public string Kod { get; }

    /// <summary>Skąd funkcja pochodzi; null, gdy nie podano.</summary>
    public string? Zrodlo { get; }

    public bool JestPodstawa => string.Equals(Zrodlo, "poziom", StringComparison.OrdinalIgnoreCase);

    public bool JestDokupiona => string.Equals(Zrodlo, "dokupiona", StringComparison.OrdinalIgnoreCase);

    public string Nazwa { get; }

    public int? Limit { get; }

    public string Jednostka { get; }

    public string Podpis { get; }

    public bool BrakDanych { get; }

    public bool Dostepna { get; }

    /// <summary>
    /// Null, zero and negative limits all mean no limit. ProcentZuzycia and FunkcjaGlowna rely on
    /// this to avoid dividing by zero.
    /// </summary>
    public bool MaLimit => Limit is > 0;

    /// <summary>Ostatni dzień modułu; null dla funkcji bez terminu.</summary>
    public DateTime? OstatniDzienModulu { get; }

    /// <summary>Dni do końca terminu modułu.</summary>
    public int? PozostaloDniModulu { get; }

    /// <summary>Moduł się kończy.</summary>
    public bool ModulKonczySie { get; }

    /// <summary>
    /// Opis terminu do wyświetlenia; pusty, gdy go nie podano.
    /// </summary>
    public string OpisTerminu { get; }

    /// <summary>Funkcja ma termin modułu.</summary>
    public bool MaTermin => OstatniDzienModulu != null;

    /// <summary>Termin modułu minął (zero dni do końca).</summary>
    public bool ModulWygasl => MaTermin && PozostaloDniModulu == 0;

    /// <summary>Stan funkcji zebrany do jednego pola, żeby widok nie zgadywał z <see cref="Dostepna"/> i <see cref="BrakDanych"/> co to znaczy.</summary>
    public StanFunkcji Stan { get; }

    /// <summary>Co odmierza licznik funkcji.</summary>
    public RodzajZuzyciaFunkcji RodzajZuzycia { get; }

    /// <summary>Czy zużycie liczone jest w tokenach, a nie w sztukach.</summary>
    public bool RozliczanaWTokenach => RodzajZuzycia == RodzajZuzyciaFunkcji.Tokeny;

    /// <summary>Kiedy licznik się odnawia; null dla funkcji bez odnawiania.</summary>
    public DateTime? DzienOdnowienia { get; }

    /// <summary>Kupiony pakiet dodatkowy; null bez pakietu.</summary>
    public PakietDodatkowy? Pakiet { get; }

    /// <summary>Ile zużyto.</summary>
    public int Uzyte { get; }

    /// <summary>Zużycie limitu w procentach, zaokrąglone w dół do dziesiątej części procentu, od 0 do 100.</summary>
    public double? ProcentZuzycia
    {
        get
        {
            // There is no percentage without a positive limit or when usage is uncertain; this
            // also keeps the division below off a zero limit.
            if (!MaLimit || BrakDanych)
                return null;
            // The value is floored, not rounded, to one decimal place, so 100 appears only when
            // the limit is truly reached. Example: 2 used of 3 gives 666.67, floored to 666, so
            // 66.6. Usage over the limit is capped at 100.
            var procent = Math.Floor(1000.0 * Uzyte / Limit!.Value) / 10.0;
            return Math.Min(100, Math.Max(0, procent));
        }
    }

    /// <summary>Zużycie doszło do limitu.</summary>
    public bool LimitWykorzystany => MaLimit && !BrakDanych && Uzyte >= Limit!.Value;

    /// <summary>Funkcja stanęła na limicie podstawy, ale działa dalej z dokupionego pakietu.</summary>
    public bool DzialaZPakietu => LimitWykorzystany && Pakiet is { Wyczerpany: false };

    /// <summary>
    /// Order matters. An expired term wins over everything, so a module at zero days shows Wygasla
    /// even if not dostepna; after that, being outside the license beats KonczySie. Negative days
    /// or a missing last day never count as expired.
    /// </summary>
    private static StanFunkcji StanZTerminu(
        bool dostepna,
        DateTime? ostatniDzienModulu,
        int? pozostaloDniModulu,
        bool modulKonczySie) =>
        ostatniDzienModulu is not null && pozostaloDniModulu == 0
            ? StanFunkcji.Wygasla
            : !dostepna
                ? StanFunkcji.PozaLicencja
                : !modulKonczySie
                    ? StanFunkcji.Aktywna
                    : StanFunkcji.KonczySie;
}

/// <summary>
/// Jedna pozycja w zakładce Licencje: nazwa, stan i teksty do wyświetlenia.
/// </summary>
public sealed class PozycjaLicencji
{
    /// <summary>
    /// A fixed pl-PL culture keeps month names and number formats Polish whatever the machine's
    /// culture is.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Polski = new("pl-PL");
    private readonly string? _nazwaDoPokazania;

    public PozycjaLicencji(
        string nazwaProgramu,
        string poziom,
        string typ,
        StanPanelu stan,
        string etykietaStanu,
        string zdanie,
        string? klucz,
        DateTime? waznaDo,
        int dniDoKonca,
        int dniOkresu,
        int dniOffline,
        int limitOffline,
        DateTime ostatniaSync,
        int urzadzeniaUzyte,
        int urzadzeniaMax,
        bool jestDemo,
        bool pracujeBezPolaczenia,
        bool moznaPrzedluzyc,
        IReadOnlyList<PozycjaFunkcji> funkcje,
        bool moznaDoplacic = false,
        bool odnawiaSieSama = false,
        bool maLicencje = true,
        bool? aktywowanaTutaj = null,
        string? kodPoziomu = null,
        bool wymagaNowejLicencji = false,
        bool zablokowanaZmianaCzasu = false,
        bool zListyKonta = false,
        bool zakonczona = false,
        string? nazwaDoPokazania = null,
        string? innyProgram = null)
    {
        // Kept raw and resolved on read by NazwaDoPokazania. ZNazwamiZKonta passes this raw value
        // on, so the fallback to the program name keeps working.
        _nazwaDoPokazania = nazwaDoPokazania;
        // Blank becomes null, which DotyczyInnegoProgramu and ZdanieInnegoProgramu read as
        // belonging to this program.
        InnyProgram = string.IsNullOrWhiteSpace(innyProgram) ? null : innyProgram.Trim();
        Zakonczona = zakonczona;
        ZListyKonta = zListyKonta;
        ZablokowanaZmianaCzasu = zablokowanaZmianaCzasu;
        WymagaNowejLicencji = wymagaNowejLicencji;
        KodPoziomu = kodPoziomu;
        NazwaProgramu = nazwaProgramu;
        Poziom = poziom;
        Typ = typ;
        Stan = stan;
        EtykietaStanu = etykietaStanu;
        Zdanie = zdanie;
        Klucz = klucz;
        WaznaDo = waznaDo;
        DniDoKonca = dniDoKonca;
        DniOkresu = dniOkresu;
        DniOffline = dniOffline;
        LimitOffline = limitOffline;
        OstatniaSync = ostatniaSync;
        UrzadzeniaUzyte = urzadzeniaUzyte;
        UrzadzeniaMax = urzadzeniaMax;
        JestDemo = jestDemo;
        PracujeBezPolaczenia = pracujeBezPolaczenia;
        MoznaPrzedluzyc = moznaPrzedluzyc;
        // Stored as given. FunkcjaGlowna and FunkcjeBezLimitu iterate it, so it must not be null.
        Funkcje = funkcje;
        MoznaDoplacic = moznaDoplacic;
        OdnawiaSieSama = odnawiaSieSama;
        MaLicencje = maLicencje;
        AktywowanaTutaj = aktywowanaTutaj;
    }

    /// <summary>Czy licencja jest aktywowana na tym komputerze; null, gdy nie wiadomo.</summary>
    public bool? AktywowanaTutaj { get; }

    /// <summary>Czy pozycja ma licencję.</summary>
    public bool MaLicencje { get; }

    /// <summary>Zakup wymaga nowej licencji.</summary>
    public bool WymagaNowejLicencji { get; }

    public bool ZablokowanaZmianaCzasu { get; }

    /// <summary>
    /// Nazwa innego programu, do którego należy licencja; null, gdy należy do tego.
    /// </summary>
    public string? InnyProgram { get; }

    public bool DotyczyInnegoProgramu => InnyProgram != null;

    /// <summary><see cref="InnyProgram"/> w formie zdania do pokazania na liście.</summary>
    public string? ZdanieInnegoProgramu =>
        InnyProgram is null ? null : ZdanieOInnymProgramie(InnyProgram);

    internal static string ZdanieOInnymProgramie(string nazwaProgramu) =>
        $"Ta licencja dotyczy innego programu: {nazwaProgramu}. Aktywujesz ją w tamtym programie.";

    /// <summary>Pozycja pochodzi z listy licencji na koncie.</summary>
    public bool ZListyKonta { get; }

    /// <summary>
    /// Licencja zakończona.
    /// </summary>
    public bool Zakonczona { get; }

    /// <summary>
    /// Zakończona licencja z listy konta, bez blokady zmiany czasu.
    /// </summary>
    public bool WHistorii => Zakonczona && ZListyKonta && !ZablokowanaZmianaCzasu;

    /// <summary>
    /// Nazwa programu.
    /// </summary>
    public string NazwaProgramu { get; }

    /// <summary>
    /// To, co użytkownik widzi jako nazwę licencji; gdy jej brak, <see cref="NazwaProgramu"/>.
    /// </summary>
    public string NazwaDoPokazania =>
        !string.IsNullOrWhiteSpace(_nazwaDoPokazania) ? _nazwaDoPokazania! : NazwaProgramu;

    /// <summary>Ta sama pozycja z nazwą handlową i poziomem z konta, o ile je podano.</summary>
    public PozycjaLicencji ZNazwamiZKonta(string? nazwaHandlowa, string? poziom) => new(
        NazwaProgramu,
        string.IsNullOrWhiteSpace(poziom) ? Poziom : poziom!.Trim(),
        Typ,
        Stan,
        EtykietaStanu,
        Zdanie,
        Klucz,
        WaznaDo,
        DniDoKonca,
        DniOkresu,
        DniOffline,
        LimitOffline,
        OstatniaSync,
        UrzadzeniaUzyte,
        UrzadzeniaMax,
        JestDemo,
        PracujeBezPolaczenia,
        MoznaPrzedluzyc,
        Funkcje,
        MoznaDoplacic,
        OdnawiaSieSama,
        MaLicencje,
        AktywowanaTutaj,
        KodPoziomu,
        WymagaNowejLicencji,
        ZablokowanaZmianaCzasu,
        ZListyKonta,
        Zakonczona,
        string.IsNullOrWhiteSpace(nazwaHandlowa) ? _nazwaDoPokazania : nazwaHandlowa!.Trim(),
        InnyProgram);

    /// <summary>Sam poziom, bez nazwy produktu.</summary>
    public string Poziom { get; }

    /// <summary>Kod poziomu z serwera.</summary>
    public string? KodPoziomu { get; }

    public string Typ { get; }

    public StanPanelu Stan { get; }

    public string EtykietaStanu { get; }
    public string Zdanie { get; }

    /// <summary>Klucz tej konkretnej licencji, null gdy brak.</summary>
    public string? Klucz { get; }

    public DateTime? WaznaDo { get; }
    public int DniDoKonca { get; }
    public int DniOkresu { get; }
    public int DniOffline { get; }
    public int LimitOffline { get; }
    public DateTime OstatniaSync { get; }
    public int UrzadzeniaUzyte { get; }
    public int UrzadzeniaMax { get; }
    public bool JestDemo { get; }
    public bool PracujeBezPolaczenia { get; }
    public bool MoznaPrzedluzyc { get; }

    /// <summary>Czy pokazać kupno lub dopłatę.</summary>
    public bool MoznaDoplacic { get; }

    /// <summary>
    /// Licencja odnawia się sama.
    /// </summary>
    public bool OdnawiaSieSama { get; }

    /// <summary>Funkcje limitowane licencji; pusta, gdy serwer ich nie zwrócił.</summary>
    public IReadOnlyList<PozycjaFunkcji> Funkcje { get; }

    // pochodne gotowe dla widoku, żeby liczyć je raz i nie w szablonie

    /// <summary>Dni pracy bez połączenia, które jeszcze zostały.</summary>
    public int DniOfflineZostalo => Math.Max(0, LimitOffline - DniOffline);

    /// <summary>0..1; pozycja bez licencji ma 0.</summary>
    public double UdzialWaznosci => MaLicencje ? Udzial(DniDoKonca, DniOkresu) : 0;
    /// <summary>
    /// A limit of 0 or less gives 1, a full bar, via Udzial. Example: a limit of 30 with 12 days
    /// offline leaves 18, so 0.6; beyond the limit the remaining days stop at 0.
    /// </summary>
    public double UdzialOffline => Udzial(DniOfflineZostalo, LimitOffline);

    /// <summary>Data ważności w formie czytelnej.</summary>
    public string WaznaDoTekst =>
        WaznaDo != null ? WaznaDo.Value.ToString("d MMMM yyyy", Polski) : "bez terminu";

    /// <summary>Ostatnia synchronizacja w czasie lokalnym, bez sekund.</summary>
    public string OstatniaSyncTekst
    {
        get
        {
            // DateTime.MinValue means no sync was recorded. Account-list entries then say there is
            // no data from this computer instead of 'nigdy'.
            if (OstatniaSync != DateTime.MinValue)
            {
                // Local values are converted to UTC, while Unspecified and Utc are both taken as
                // UTC before conversion to local time.
                return JakoUtc(OstatniaSync).ToLocalTime().ToString("dd.MM.yyyy, HH:mm", Polski);
            }

            return ZListyKonta ? "brak danych z tego komputera" : "nigdy";
        }
    }

    /// <summary>Czas bez strefy traktujemy jako UTC.</summary>
    private static DateTime JakoUtc(DateTime data) =>
        data.Kind == DateTimeKind.Local ? data.ToUniversalTime() : DateTime.SpecifyKind(data, DateTimeKind.Utc);

    /// <summary>
    /// Only the maximum is checked: 0 or less means no data, otherwise the text reads like '2 z 5'.
    /// </summary>
    public string UrzadzeniaTekst => UrzadzeniaMax <= 0
        ? "brak danych"
        : UrzadzeniaUzyte.ToString(Polski) + " z " + UrzadzeniaMax.ToString(Polski);

    /// <summary>Urządzenia do kółka; "?", gdy brak danych.</summary>
    public string UrzadzeniaWKolku => UrzadzeniaMax > 0 ? UrzadzeniaTekst : "?";

    public string DniDoKoncaTekst => DniDoKonca.ToString(Polski);
    public string DniOfflineZostaloTekst => DniOfflineZostalo.ToString(Polski);

    /// <summary>Funkcja najbliżej swojego limitu; funkcje bez limitu albo bez danych się pomija. Null, gdy żadnej takiej nie ma.</summary>
    public PozycjaFunkcji? FunkcjaGlowna
    {
        get
        {
            // Starting below 0 lets a function with no usage still be picked, and strict > keeps
            // the earlier function on a tie. The raw ratio is used rather than ProcentZuzycia, so
            // usage above the limit ranks higher instead of tying at 100.
            PozycjaFunkcji? najblizszy = null;
            var najwyzszy = -1d;
            foreach (var funkcja in Funkcje)
            {
                if (!funkcja.MaLimit || funkcja.BrakDanych)
                    continue;
                var udzial = (double)funkcja.Uzyte / funkcja.Limit!.Value;
                if (udzial > najwyzszy)
                {
                    najwyzszy = udzial;
                    najblizszy = funkcja;
                }
            }

            return najblizszy;
        }
    }

    /// <summary>Ile dostępnych funkcji nie ma ani limitu, ani terminu.</summary>
    public int FunkcjeBezLimitu
    {
        get
        {
            var ile = 0;
            // Counts only available functions with neither a limit nor a term; an empty list gives
            // 0.
            foreach (var funkcja in Funkcje)
                if (funkcja.Dostepna && !funkcja.MaLimit && !funkcja.MaTermin)
                    ile++;
            return ile;
        }
    }

    /// <summary>
    /// A zero or negative denominator yields 1 instead of dividing. The result is clamped to 0..1,
    /// so 15 of 30 days gives 0.5 and 40 of 30 gives 1.
    /// </summary>
    private static double Udzial(int licznik, int mianownik)
    {
        if (mianownik <= 0)
            return 1;
        var wynik = (double)licznik / mianownik;
        return wynik < 0 ? 0 : wynik > 1 ? 1 : wynik;
    }
}
