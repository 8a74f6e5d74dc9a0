/*
 * Reports token usage. Each PozycjaZuzyciaTokenow holds four counts, each from 0 to MaksSkladnika,
 * for one model, and ZuzycieTokenow groups them into one report. While reading its input, the
 * group's constructor merges entries for the same model when their sums stay within the cap. Only
 * after merging does it require between 1 and MaksPozycji entries. Totals are summed across
 * entries on every read. Dodaj joins two reports by passing the combined list through the same
 * constructor, so merging and limits apply again.
 */
namespace ZensaLor.SDK.Client.Core.Models;

/// <summary>
/// Zużycie tokenów jednego modelu - wejście, wyjście oraz odczyt i zapis obszaru podręcznego.
/// 
/// <para>
/// Zero to legalna wartość.
/// </para>
/// </summary>
public sealed class PozycjaZuzyciaTokenow
{
    public PozycjaZuzyciaTokenow(
        long wejscie,
        long wyjscie,
        long odczytCache = 0,
        long zapisCache = 0,
        string? model = null)
    {
        // Components are checked in parameter order, so the exception names the first one out of
        // range.
        Wejscie = Sprawdz(wejscie, nameof(wejscie));
        Wyjscie = Sprawdz(wyjscie, nameof(wyjscie));
        OdczytCache = Sprawdz(odczytCache, nameof(odczytCache));
        ZapisCache = Sprawdz(zapisCache, nameof(zapisCache));
        // Blank names become null and the rest are trimmed, so " m1 " and "m1" later merge as one
        // model, and all unnamed entries merge with each other.
        Model = string.IsNullOrWhiteSpace(model) ? null : model.Trim();
    }

    public string? Model { get; }
    public long Wejscie { get; }
    public long Wyjscie { get; }
    public long OdczytCache { get; }
    public long ZapisCache { get; }

    /// <summary>Wszystkie składowe zero.</summary>
    public bool JestPusta =>
        Wejscie == 0 && Wyjscie == 0 && OdczytCache == 0 && ZapisCache == 0;

    public override string ToString() =>
        (Model ?? "?") + ": we " + Wejscie + ", wy " + Wyjscie
        + ", cache odczyt " + OdczytCache + ", cache zapis " + ZapisCache;

    /// <summary>
    /// Sprawdza, czy składowa mieści się w przedziale 0..<see cref="ZuzycieTokenow.MaksSkladnika"/>.
    /// </summary>
    private static long Sprawdz(long wartosc, string nazwa)
    {
        // The range is 0 to 1,000,000,000 inclusive. Because the parameter is long, values beyond
        // int range are rejected too.
        if (wartosc < 0 || wartosc > ZuzycieTokenow.MaksSkladnika)
        {
            throw new System.ArgumentOutOfRangeException(nazwa, wartosc,
                "Liczba tokenów musi być z przedziału 0.." + ZuzycieTokenow.MaksSkladnika + ".");
        }

        return wartosc;
    }
}

/// <summary>
/// Zgłoszenie zużycia tokenów - grupa <see cref="PozycjaZuzyciaTokenow"/>, po jednej na model.
/// </summary>
public sealed class ZuzycieTokenow
{
    public const int MaksPozycji = 32;
    public const long MaksSkladnika = 1_000_000_000;

    private readonly System.Collections.Generic.List<PozycjaZuzyciaTokenow> _pozycje;

    /// <summary>
    /// Wraps a single entry, so both the entry checks and the group checks apply.
    /// </summary>
    public ZuzycieTokenow(
        long wejscie, long wyjscie, long odczytCache = 0, long zapisCache = 0, string? model = null)

        : this(new[]
        {
            new PozycjaZuzyciaTokenow(wejscie, wyjscie, odczytCache, zapisCache, model)
        })
    {
    }

    public ZuzycieTokenow(System.Collections.Generic.IEnumerable<PozycjaZuzyciaTokenow> pozycje)
    {
        if (pozycje == null)
        {
            throw new System.ArgumentNullException(nameof(pozycje));
        }

        _pozycje = new System.Collections.Generic.List<PozycjaZuzyciaTokenow>();
        // The sequence is enumerated once, and a null item aborts the whole construction with
        // nothing kept.
        foreach (PozycjaZuzyciaTokenow pozycja in pozycje)
        {
            if (pozycja == null)
            {
                throw new System.ArgumentException(
                    "Lista pozycji tokenów zawiera pustą pozycję.", nameof(pozycje));
            }

            Dolacz(_pozycje, pozycja);
        }

        // Counts are checked after merging. Forty small entries for one model collapse into one
        // and pass, while 33 distinct models throw.
        if (_pozycje.Count == 0)
        {
            throw new System.ArgumentException(
                "Zgłoszenie tokenów wymaga co najmniej jednej pozycji.", nameof(pozycje));
        }

        if (_pozycje.Count > MaksPozycji)
        {
            throw new System.ArgumentException(
                "Zgłoszenie tokenów ma " + _pozycje.Count + " pozycji, serwer przyjmuje najwyżej "
                + MaksPozycji + ". Zgłoś je w kilku częściach.",
                nameof(pozycje));
        }
    }

    public System.Collections.Generic.IReadOnlyList<PozycjaZuzyciaTokenow> Pozycje
    {
        get { return _pozycje; }
    }

    /// <summary>Suma we wszystkich modelach.</summary>
    public long Wejscie => Suma(p => p.Wejscie);
    /// <summary>
    /// With at most 32 entries of at most 1e9 each, a total stays under 3.3e10 and cannot overflow
    /// long.
    /// </summary>
    public long Wyjscie => Suma(p => p.Wyjscie);
    public long OdczytCache => Suma(p => p.OdczytCache);
    public long ZapisCache => Suma(p => p.ZapisCache);

    /// <summary>Wszystkie pozycje zero.</summary>
    public bool JestPuste
    {
        get
        {
            // Returns true only if every entry is empty. The constructor guarantees at least one
            // entry exists.
            foreach (PozycjaZuzyciaTokenow pozycja in _pozycje)
            {
                if (!pozycja.JestPusta)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Łączy dwa zgłoszenia; wynik podlega tej samej walidacji, w tym limitowi <see cref="MaksPozycji"/> pozycji.
    /// </summary>
    public ZuzycieTokenow Dodaj(ZuzycieTokenow inne)
    {
        if (inne == null)
        {
            throw new System.ArgumentNullException(nameof(inne));
        }

        // Copying into a new list leaves both operands unchanged. Same-model entries from the two
        // reports merge in the constructor, and more than 32 resulting entries throw.
        var polaczona = new System.Collections.Generic.List<PozycjaZuzyciaTokenow>(_pozycje);
        polaczona.AddRange(inne._pozycje);
        return new ZuzycieTokenow(polaczona);
    }

    public override string ToString() => string.Join("; ", _pozycje);

    private static void Dolacz(
        System.Collections.Generic.List<PozycjaZuzyciaTokenow> lista,
        PozycjaZuzyciaTokenow pozycja)
    {
        for (var i = 0; i < lista.Count; i++)
        {
            PozycjaZuzyciaTokenow obecna = lista[i];
            // Comparison is ordinal and case-sensitive, so "M" and "m" stay separate entries.
            if (!string.Equals(obecna.Model, pozycja.Model, System.StringComparison.Ordinal))
            {
                continue;
            }

            // Suma przekroczyłaby granicę składowej - pozycja nie jest scalana z tą.
            if (obecna.Wejscie + pozycja.Wejscie > MaksSkladnika
                || obecna.Wyjscie + pozycja.Wyjscie > MaksSkladnika
                || obecna.OdczytCache + pozycja.OdczytCache > MaksSkladnika
                || obecna.ZapisCache + pozycja.ZapisCache > MaksSkladnika)
            {
                // The search goes on to later entries for the same model. For example, 900,000,000
                // plus 200,000,000 input would exceed the cap, so the new entry is not folded into
                // that one.
                continue;
            }

            // The merged entry keeps the existing model string. Re-validation in the constructor
            // cannot fail, because the sums were checked above.
            lista[i] = new PozycjaZuzyciaTokenow(
                obecna.Wejscie + pozycja.Wejscie,
                obecna.Wyjscie + pozycja.Wyjscie,
                obecna.OdczytCache + pozycja.OdczytCache,
                obecna.ZapisCache + pozycja.ZapisCache,
                obecna.Model);
            return;
        }

        // Reached when no entry has the same model or none has room, so one model can end up in
        // several entries.
        lista.Add(pozycja);
    }

    /// <summary>
    /// Recomputed on every call rather than cached, since the entries are fixed after construction.
    /// </summary>
    private long Suma(System.Func<PozycjaZuzyciaTokenow, long> skladnik)
    {
        long suma = 0;
        foreach (PozycjaZuzyciaTokenow pozycja in _pozycje)
        {
            suma += skladnik(pozycja);
        }

        return suma;
    }
}
