using System;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Jedna licencja zalogowanego konta — w takiej postaci widzi ją zarówno mapowanie
/// odpowiedzi backendu, jak i ekran listy.
///
/// <para><b>Świadomie płaska.</b> Składanie odpowiedzi backendu w całość to zadanie
/// <c>LicencjeKontaZApi</c> — tu jest tylko to, co ekran ma narysować.</para>
/// </summary>
public sealed class LicencjaKonta
{
    public LicencjaKonta(
        string klucz,
        string nazwaProduktu,
        string symbolProduktu,
        string? poziom,
        string stan,
        DateTime? waznaDo,
        int stanowiskaZajete,
        int stanowiskaMax)
    {
        // The key is the only required value. Other text falls back to empty, so the properties
        // below can Trim and compare without null checks.
        Klucz = klucz ?? throw new ArgumentNullException(nameof(klucz));
        NazwaProduktu = nazwaProduktu ?? string.Empty;
        SymbolProduktu = symbolProduktu ?? string.Empty;
        Poziom = poziom;
        Stan = stan ?? string.Empty;
        WaznaDo = waznaDo;
        StanowiskaZajete = stanowiskaZajete;
        StanowiskaMax = stanowiskaMax;
    }

    /// <summary>Klucz z backendu. Bez niego nie ma wyboru licencji.</summary>
    public string Klucz { get; }

    public string NazwaProduktu { get; }

    public string SymbolProduktu { get; }

    /// <summary>Nazwa poziomu; <c>null</c> dla licencji bez poziomów.</summary>
    public string? Poziom { get; }

    public string Stan { get; }

    public DateTime? WaznaDo { get; }

    public int StanowiskaZajete { get; }

    /// <summary>
    /// A StanowiskaMax of zero or below means no limit. For example, 3 of 3 leaves no free seat,
    /// while 5 of 0 still does.
    /// </summary>
    public int StanowiskaMax { get; }

    /// <summary>Czy licencja daje dostęp teraz: aktywna i nie po terminie.</summary>
    public bool Czynna
        => string.Equals(Stan.Trim(), "active", StringComparison.OrdinalIgnoreCase) && !PoTerminie;

    /// <summary>
    /// The comparison is done in UTC. A license with no end date is never past due.
    /// </summary>
    public bool PoTerminie
        => WaznaDo is { } data && JakoUtc(data) < DateTime.UtcNow;

    /// <summary>Czy licencja jest definitywnie skończona: wygasła, odwołana, anulowana
    /// albo aktywna po terminie. Bezterminowa (<c>WaznaDo = null</c>) nie jest
    /// zakończona.</summary>
    public bool Zakonczona
    {
        get
        {
            // The state is matched after trimming and lower-casing, so " Active " and "ACTIVE"
            // behave the same. Unknown states are not finished.
            switch (Stan.Trim().ToLowerInvariant())
            {
                case "expired":
                case "revoked":
                case "cancelled":
                case "canceled":
                    return true;
                case "active":
                    // An active license ends only once its date has passed.
                    return PoTerminie;
                default:
                    return false;
            }
        }
    }

    /// <summary>Data z backendu jest zwykle UTC, ale nie zawsze oznaczona jako UTC
    /// (Kind = Unspecified dla zdeserializowanego DateTime).</summary>
    private static DateTime JakoUtc(DateTime data)
        => data.Kind == DateTimeKind.Local
            ? data.ToUniversalTime()
            : DateTime.SpecifyKind(data, DateTimeKind.Utc);

    /// <summary>Czy jest wolne stanowisko: <c>StanowiskaMax ≤ 0</c> oznacza brak limitu.</summary>
    public bool MaWolneStanowisko
        => StanowiskaMax <= 0 || StanowiskaZajete < StanowiskaMax;

    /// <summary>Czy wybór w ogóle ma sens — licencja czynna i stanowisko do dyspozycji.</summary>
    public bool MoznaWybrac
        => Czynna && MaWolneStanowisko;
}
