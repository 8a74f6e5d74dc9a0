namespace ZensaLor.SDK.Client.Core.Models;

/// <summary>
/// Stan wpisu dziennika zużycia po jednej próbie zgłoszenia na serwer licencji.
/// </summary>
public enum StanZuzycia
{
    /// <summary>
    /// Wpis potwierdzony przez serwer.
    /// </summary>
    Zgloszone,

    /// <summary>
    /// Wpis odrzucony przez serwer - ponawianie tego samego wpisu nic nie pomoże.
    /// </summary>
    Odmowa,

    /// <summary>
    /// Nie udało się wysłać - wpis czeka w buforze na rozliczenie.
    /// </summary>
    Zbuforowane,

    /// <summary>
    /// Nie udało się wysłać i nie ma gdzie buforować.
    /// </summary>
    Utracone,

    /// <summary>
    /// W ogóle nie było wysyłki. Wymaga powodu w <c>Opis</c>.
    /// </summary>
    Pominiete
}

/// <summary>
/// Dlaczego wpis zużycia został odrzucony.
/// </summary>
public enum PowodOdmowyZuzycia
{
    Brak,
    LimitWyczerpany,
    NiewłaściwyParametr,
    Inny
}

/// <summary>
/// Wynik próby rozliczenia jednego zużycia.
/// </summary>
public sealed class WynikZuzycia
{
    /// <summary>
    /// Every instance comes from one of the static factories, so each state's rules (a reason
    /// required for Pominiete, a generated description for Zbuforowane) can't be bypassed.
    /// </summary>
    private WynikZuzycia(
        StanZuzycia stan,
        string kodFunkcji,
        int ilosc,
        string? opis,
        int? pozostalo,
        PowodOdmowyZuzycia powod = PowodOdmowyZuzycia.Brak,
        string? kodOdmowy = null)
    {
        Stan = stan;
        // Null code and null description become empty strings, so ToString and the UI never see
        // null; KodOdmowy, however, stays nullable.
        KodFunkcji = kodFunkcji ?? string.Empty;
        Ilosc = ilosc;
        Opis = opis ?? string.Empty;
        Pozostalo = pozostalo;
        Powod = powod;
        KodOdmowy = kodOdmowy;
    }

    public StanZuzycia Stan { get; }
    public string KodFunkcji { get; }
    public int Ilosc { get; }

    /// <summary>
    /// Po ludzku: co to było i czym się skończyło.
    /// </summary>
    public string Opis { get; }

    /// <summary>
    /// Pozostała ilość funkcji we wskazanym pakiecie - informacja dla UI „zużyto N, pozostało P".
    /// </summary>
    public int? Pozostalo { get; }

    /// <summary>
    /// Dlaczego wpis został odrzucony - brak dla stanów nieodrzuconych.
    /// </summary>
    public PowodOdmowyZuzycia Powod { get; }

    /// <summary>
    /// Kod odmowy z serwera dokładnie taki, jaki tam stał.
    /// </summary>
    public string? KodOdmowy { get; }

    /// <summary>
    /// Zużycie ponad pakiet.
    /// </summary>
    public bool LimitWyczerpany => Powod == PowodOdmowyZuzycia.LimitWyczerpany;

    /// <summary>
    /// Zużycie potwierdzone przez serwer.
    /// </summary>
    public bool Rozliczone => Stan == StanZuzycia.Zgloszone;

    /// <summary>
    /// Tylko <c>Odmowa</c> zatrzymuje, przy pozostałych stanach program może dokończyć operację.
    /// </summary>
    public bool MoznaPracowacDalej => Stan != StanZuzycia.Odmowa;

    /// <summary>
    /// Zużycie nie dotarło do serwera - zbuforowane albo utracone.
    /// </summary>
    public bool WymagaUwagi => Stan == StanZuzycia.Utracone || Stan == StanZuzycia.Zbuforowane;

    /// <summary>
    /// Powod stays Brak here, so LimitWyczerpany is false for every confirmed entry.
    /// </summary>
    public static WynikZuzycia Zgloszone(string kodFunkcji, int ilosc, string opis,
        int? pozostalo = null) =>
        new WynikZuzycia(StanZuzycia.Zgloszone, kodFunkcji, ilosc, opis, pozostalo);

    /// <param name="opis">Ludzka wiadomość serwera, nie sam kod „limit_exceeded”.</param>
    public static WynikZuzycia Odmowa(string kodFunkcji, int ilosc, string opis,
        PowodOdmowyZuzycia powod = PowodOdmowyZuzycia.Inny,
        string? kodOdmowy = null, int? pozostalo = null) =>
        new WynikZuzycia(StanZuzycia.Odmowa, kodFunkcji, ilosc, opis, pozostalo, powod, kodOdmowy);

    /// <summary>
    /// The description is built here, e.g. przyczyna "timeout" with ilosc 3 gives "serwer licencji
    /// nieosiągalny (timeout), 3 oper. czeka na rozliczenie w buforze".
    /// </summary>
    public static WynikZuzycia Zbuforowane(string kodFunkcji, int ilosc, string przyczyna) =>
        new WynikZuzycia(StanZuzycia.Zbuforowane, kodFunkcji, ilosc,
            "serwer licencji nieosiągalny (" + przyczyna + "), " + ilosc
                + " oper. czeka na rozliczenie w buforze", null);

    /// <summary>
    /// The cause is stored as the description verbatim, with no added prefix, unlike Zbuforowane.
    /// </summary>
    public static WynikZuzycia Utracone(string kodFunkcji, int ilosc, string przyczyna) =>
        new WynikZuzycia(StanZuzycia.Utracone, kodFunkcji, ilosc, przyczyna, null);

    /// <summary>
    /// W ogóle nie było wysyłki.
    /// 
    /// <paramref name="kodFunkcji"/> i <paramref name="ilosc"/> mogą pozostać puste,
    /// <paramref name="przyczyna"/> nie.
    /// </summary>
    public static WynikZuzycia Pominiete(string przyczyna, string? kodFunkcji = null, int ilosc = 0)
    {
        // Whitespace-only counts as empty, so a reason of "  " is rejected as well.
        if (string.IsNullOrWhiteSpace(przyczyna))
        {
            throw new System.ArgumentException(
                "Pominięte zużycie wymaga powodu - bez niego jest tym samym milczeniem, "
                + "od którego ten typ ucieka.",
                nameof(przyczyna));
        }

        // Pozostalo is always null here because nothing was sent, so the server reported no
        // balance.
        return new WynikZuzycia(StanZuzycia.Pominiete, kodFunkcji ?? string.Empty, ilosc, przyczyna, null);
    }

    /// <summary>
    /// Stan prints as the enum name, e.g. "Zbuforowane (F1, 3): ...".
    /// </summary>
    public override string ToString() =>
        Stan + " (" + KodFunkcji + ", " + Ilosc + "): " + Opis;
}
