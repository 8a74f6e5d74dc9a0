namespace ZensaLor.SDK.Client.Core.Models;

/// <summary>
/// Skąd pochodziło odniesienie dla zegara na komputerze.
/// </summary>
public enum ZrodloCzasuOdniesienia
{
    /// <summary>
    /// Serwer licencji.
    /// </summary>
    SerwerLicencji,
    /// <summary>
    /// Any source without a dedicated case, including this one, falls through to the NTP name in
    /// NazwaZrodla.
    /// </summary>
    SerwerNtp,

    /// <summary>
    /// Serwer SQL.
    /// </summary>
    SerwerSql
}

/// <summary>
/// Wynik porównania zegara stanowiska z zegarem odniesienia.
/// </summary>
public sealed class ZegarOdniesienia
{
    public ZegarOdniesienia(
        ZrodloCzasuOdniesienia zrodlo,
        System.DateTime czasOdniesienia,
        System.DateTime czasStanowiska,
        System.TimeSpan tolerancja)
    {
        Zrodlo = zrodlo;
        CzasOdniesienia = czasOdniesienia;
        CzasStanowiska = czasStanowiska;
        // A negative tolerance is flipped to positive, so -30 s behaves like 30 s and
        // Cofniety/DoPrzodu stay symmetric.
        Tolerancja = tolerancja < System.TimeSpan.Zero ? tolerancja.Negate() : tolerancja;
    }

    public ZrodloCzasuOdniesienia Zrodlo { get; }

    /// <summary>
    /// Czas (UTC) ze źródła odniesienia.
    /// </summary>
    public System.DateTime CzasOdniesienia { get; }

    /// <summary>
    /// Chwila odczytu zegara stanowiska (UTC).
    /// </summary>
    public System.DateTime CzasStanowiska { get; }

    /// <summary>
    /// Dodatni próg - powyżej niego rozbieżność jest za duża.
    /// </summary>
    public System.TimeSpan Tolerancja { get; }

    /// <summary>
    /// Rozbieżność stanowiska: dodatnie = przed źródłem, ujemne = za nim.
    /// </summary>
    public System.TimeSpan Roznica => CzasStanowiska - CzasOdniesienia;

    /// <summary>
    /// Zegar w tolerancji - ani w górę, ani w dół za dużo.
    /// </summary>
    public bool Poprawny => !Cofniety && !DoPrzodu;

    /// <summary>
    /// Stanowisko jest za źródłem bardziej, niż dopuszcza tolerancja.
    /// </summary>
    public bool Cofniety => Roznica < Tolerancja.Negate();

    /// <summary>
    /// Stanowisko jest przed źródłem bardziej, niż dopuszcza tolerancja.
    /// </summary>
    public bool DoPrzodu => Roznica > Tolerancja;

    /// <summary>
    /// Nazwa do komunikatu użytkownika.
    /// </summary>
    public string NazwaZrodla => Zrodlo switch
    {
        ZrodloCzasuOdniesienia.SerwerLicencji => "czasu serwera licencji",
        ZrodloCzasuOdniesienia.SerwerSql => "czasu serwera bazy danych",
        _ => "czasu z serwera czasu (NTP)"
    };

    /// <summary>
    /// Format "u" appends Z without converting, so both times are expected to already be UTC;
    /// seconds are truncated toward zero, e.g. -90.7 s prints as -90.
    /// </summary>
    public override string ToString() =>
        Zrodlo + ": stanowisko " + CzasStanowiska.ToString("u")
        + ", odniesienie " + CzasOdniesienia.ToString("u")
        + ", roznica " + (long)Roznica.TotalSeconds + " s";
}
