using System;

namespace ZensaLor.SDK.Client.Core.Models;

/// <summary>
/// Migawka budżetu jednej funkcji z perspektywy licencji.
/// </summary>
public sealed class BudzetFunkcji
{
    /// <summary>
    /// This form derives Zuzyto as pula minus remaining, each clamped at zero; for example pula 100
    /// with 30 left gives 70 used, and pula 10 with -5 left gives 10.
    /// </summary>
    public BudzetFunkcji(
        string kodFunkcji,
        int pozostalo,
        int pula,
        int wBuforze = 0,
        string? odmowa = null,
        bool rozliczanieMiesieczne = true,
        DateTime? koniecOkresu = null)
        : this(kodFunkcji, pozostalo, pula, Math.Max(0, pula - Math.Max(0, pozostalo)), wBuforze, odmowa, rozliczanieMiesieczne, koniecOkresu,
               null, null, null, null, null)
    {
    }

    /// <summary>
    /// Migawka budżetu funkcji z jednostką, rodzajem zużycia i stanem pakietów.
    /// </summary>
    public BudzetFunkcji(
        string kodFunkcji,
        int pozostalo,
        int pula,
        int zuzyto,
        int wBuforze,
        string? odmowa,
        bool rozliczanieMiesieczne,
        DateTime? koniecOkresu,
        string? jednostka,
        string? rodzajZuzycia,
        DateTime? poczatekOkresu,
        int? pakietyPozostalo,
        DateTime? pakietyNajblizszeWygasniecie)
        : this(kodFunkcji, pozostalo, pula, zuzyto, wBuforze, odmowa, rozliczanieMiesieczne, koniecOkresu,
               jednostka, rodzajZuzycia, poczatekOkresu, pakietyPozostalo, pakietyNajblizszeWygasniecie,
               null, null, null, null, false)
    {
    }

    /// <summary>
    /// Migawka budżetu uzupełniona o liczbę, wartość i walutę pakietów
    /// oraz o informację, czy funkcja działa z pakietu.
    /// </summary>
    public BudzetFunkcji(
        string kodFunkcji,
        int pozostalo,
        int pula,
        int zuzyto,
        int wBuforze,
        string? odmowa,
        bool rozliczanieMiesieczne,
        DateTime? koniecOkresu,
        string? jednostka,
        string? rodzajZuzycia,
        DateTime? poczatekOkresu,
        int? pakietyPozostalo,
        DateTime? pakietyNajblizszeWygasniecie,
        int? pakietyRazem,
        long? pakietyWartoscGrosze,
        long? pakietyPozostaloWartoscGrosze,
        string? pakietyWaluta,
        bool dzialaZPakietu)
    {
        // Counters are clamped at zero, so negative server values never reach the properties; a
        // null code becomes empty text.
        KodFunkcji = kodFunkcji ?? string.Empty;
        Pozostalo = Math.Max(0, pozostalo);
        Pula = Math.Max(0, pula);
        Zuzyto = Math.Max(0, zuzyto);
        WBuforze = Math.Max(0, wBuforze);
        Odmowa = odmowa;
        RozliczanieMiesieczne = rozliczanieMiesieczne;
        KoniecOkresu = koniecOkresu;
        // Blank unit, kind and currency become null, so callers only need to test for null.
        Jednostka = string.IsNullOrWhiteSpace(jednostka) ? null : jednostka;
        RodzajZuzycia = string.IsNullOrWhiteSpace(rodzajZuzycia) ? null : rodzajZuzycia;
        PoczatekOkresu = poczatekOkresu;
        PakietyPozostalo = pakietyPozostalo;
        PakietyNajblizszeWygasniecie = pakietyNajblizszeWygasniecie;
        PakietyRazem = pakietyRazem;
        PakietyWartoscGrosze = pakietyWartoscGrosze;
        PakietyPozostaloWartoscGrosze = pakietyPozostaloWartoscGrosze;
        PakietyWaluta = string.IsNullOrWhiteSpace(pakietyWaluta) ? null : pakietyWaluta;
        DzialaZPakietu = dzialaZPakietu;
    }

    /// <summary>Kod funkcji z planu komercyjnego</summary>
    public string KodFunkcji { get; }

    /// <summary>Ile pozostało z aktualnej puli</summary>
    public int Pozostalo { get; }

    /// <summary>Rozmiar aktualnej puli</summary>
    public int Pula { get; }

    /// <summary>Liczba operacji w buforze</summary>
    public int WBuforze { get; }

    /// <summary>Powód odmowy; null gdy brak odmowy</summary>
    public string? Odmowa { get; }

    public bool RozliczanieMiesieczne { get; }

    /// <summary>Koniec okresu rozliczeniowego</summary>
    public DateTime? KoniecOkresu { get; }

    /// <summary>Zużyto w bieżącym okresie</summary>
    public int Zuzyto { get; }

    public string? Jednostka { get; }

    /// <summary>Kod jednostki pakietów, np. <c>"tokens"</c>/<c>"requests"</c></summary>
    public string? RodzajZuzycia { get; }

    /// <summary>True, gdy <see cref="RodzajZuzycia"/> to <c>"tokens"</c> (bez rozróżnienia wielkości liter)</summary>
    public bool RozliczanaWTokenach =>
        string.Equals(RodzajZuzycia, "tokens", StringComparison.OrdinalIgnoreCase);

    /// <summary>Początek okresu rozliczeniowego</summary>
    public DateTime? PoczatekOkresu { get; }

    /// <summary>Pozostałe jednostki pakietów; null gdy brak danych o pakietach</summary>
    public int? PakietyPozostalo { get; }

    /// <summary>Najbliższy termin wygaśnięcia pakietów</summary>
    public DateTime? PakietyNajblizszeWygasniecie { get; }

    /// <summary>Łączna liczba jednostek w pakietach</summary>
    public int? PakietyRazem { get; }

    /// <summary>% wykorzystania pakietów (<c>(Razem − Pozostalo) / Razem</c>) w granicy 0..100;
    /// null gdy brak sumy pakietów lub stanu pozostałego</summary>
    public double? PakietyProcentZuzycia
    {
        get
        {
            // Null when the total is null or zero, which keeps the division below away from zero.
            if (!(PakietyRazem > 0) || !PakietyPozostalo.HasValue)
            {
                return null;
            }

            var razem = PakietyRazem.Value;
            // Remaining above the total is clamped, so usage never drops below zero.
            var wykorzystano = Math.Max(0, razem - PakietyPozostalo.Value);
            // Rounded down to one decimal place; for example 1 of 3 used gives floor(333.33)/10 =
            // 33.3.
            var procent = Math.Floor(1000.0 * wykorzystano / razem) / 10.0;
            return Math.Min(100, Math.Max(0, procent));
        }
    }

    /// <summary>Wartość pakietów w groszach</summary>
    public long? PakietyWartoscGrosze { get; }

    /// <summary>Pozostała wartość pakietów w groszach</summary>
    public long? PakietyPozostaloWartoscGrosze { get; }

    /// <summary>Pozostała wartość pakietów: <c>PakietyPozostaloWartoscGrosze / 100</c></summary>
    public decimal? PakietyPozostaloWartoscZl =>
        PakietyPozostaloWartoscGrosze is long g ? g / 100m : null;

    /// <summary>Wartość pakietów: <c>PakietyWartoscGrosze / 100</c></summary>
    public decimal? PakietyWartoscZl =>
        PakietyWartoscGrosze is long g ? g / 100m : null;

    /// <summary>Waluta pakietów</summary>
    public string? PakietyWaluta { get; }

    /// <summary>True, gdy funkcja działa z pakietu</summary>
    public bool DzialaZPakietu { get; }

    /// <summary>% wykorzystania bieżącej puli (<see cref="Zuzyto"/> ÷ <see cref="Pula"/>) w granicy 0..100;
    /// 100 gdy pula jest pusta</summary>
    public double ProcentZuzycia
    {
        get
        {
            // An empty or zero pool reports full usage, so the division below never divides by
            // zero.
            if (Pula <= 0)
            {
                return 100;
            }

            // Zuzyto above Pula would exceed 100, so the result is capped at 100 on the next line;
            // Przekroczono is what marks the overrun.
            var procent = Math.Floor(1000.0 * Zuzyto / Pula) / 10.0;
            return Math.Min(100, Math.Max(0, procent));
        }
    }

    /// <summary>True, gdy zużycie przekroczyło pulę</summary>
    public bool Przekroczono => Pula > 0 && Zuzyto > Pula;

    /// <summary>True gdy jest odmowa lub nic nie pozostało</summary>
    public bool Wyczerpany => Odmowa != null || Pozostalo <= 0;

    /// <summary>True gdy nic nie pozostało, ale są operacje w buforze</summary>
    public bool WyczerpanyBuforem => Odmowa == null && Pozostalo <= 0 && WBuforze > 0;

    /// <summary>Migawka „funkcja nie występuje”</summary>
    public static BudzetFunkcji Brak(string kodFunkcji, string? odmowa) =>
        new BudzetFunkcji(kodFunkcji, pozostalo: 0, pula: 0, wBuforze: 0, odmowa);

    /// <summary>
    /// Shows the refusal reason when there is one, otherwise "remaining z pool", plus the buffer
    /// only when it holds operations.
    /// </summary>
    public override string ToString() =>
        Odmowa != null
            ? $"{KodFunkcji}: {Odmowa}"
            : $"{KodFunkcji}: {Pozostalo} z {Pula}" + (WBuforze > 0 ? $" (w buforze {WBuforze})" : string.Empty);
}
