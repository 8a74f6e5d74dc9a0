using System;

namespace ZensaLor.SDK.Client.Core.Models;

/// <summary>
/// Werdykt serwera: czy dana funkcja może być użyta w tej chwili
/// </summary>
public sealed class DostepDoFunkcji
{
    public string KodFunkcji { get; set; } = string.Empty;

    public string NazwaFunkcji { get; set; } = string.Empty;

    public StanDostepuDoFunkcji Stan { get; set; } = StanDostepuDoFunkcji.NieUstalono;

    /// <summary>
    /// Czy wolno używać funkcji bez żadnych zastrzeżeń
    /// </summary>
    public bool Wolno => Stan == StanDostepuDoFunkcji.Dozwolony;

    /// <summary>
    /// True, gdy serwer odmówił dostępu
    /// </summary>
    public bool OdmowaZPowodu => Stan is not StanDostepuDoFunkcji.Dozwolony and not StanDostepuDoFunkcji.NieUstalono;

    /// <summary>
    /// Limit z licencji; null = bez limitu
    /// </summary>
    public int? Limit { get; set; }

    /// <summary>
    /// Zużyto funkcji w bieżącym okresie rozliczeniowym
    /// </summary>
    public int Zuzyto { get; set; }

    /// <summary>
    /// Ile zostało z <see cref="Limit"/> łącznie z pakietami; null gdy bez limitu
    /// </summary>
    public int? Pozostalo
    {
        get
        {
            if (Limit is null)
            {
                return null;
            }

            // Computed in long and capped at int.MaxValue, so a large limit plus packages never
            // overflows; for example limit 10, used 12 and 5 package units gives 0 + 5 = 5.
            long reg = Limit.Value - Zuzyto;
            var szkolnictwoBox = Math.Max(0, reg)
                                 + Math.Max(0, PakietyPozostalo ?? 0);
            return (int)Math.Min(int.MaxValue, szkolnictwoBox);
        }
    }

    /// <summary>
    /// Pozostało z samego <see cref="Limit"/>, bez pakietów; null gdy bez limitu
    /// </summary>
    public int? PozostaloZLimitu =>
        Limit is null ? null : Math.Max(0, Limit.Value - Zuzyto);

    /// <summary>
    /// True, gdy funkcja działa z pakietu
    /// </summary>
    public bool DzialaZPakietu { get; set; }

    /// <summary>
    /// A null Limit means unlimited, and then Pozostalo and PozostaloZLimitu are null as well.
    /// </summary>
    public bool MaLimit => Limit is not null;

    /// <summary>
    /// Czy limit jest rozliczany miesięcznie
    /// </summary>
    public bool RozliczanieMiesieczne { get; set; } = true;

    public string Jednostka { get; set; } = "operacji";

    /// <summary>
    /// Koniec rozliczanego okresu
    /// </summary>
    public DateTime? KoniecOkresu { get; set; }

    public int ZaleglosciBufora { get; set; }

    public bool ZaleglosciBuforaUwzglednione { get; set; }

    public DateTime? WaznaDo { get; set; }

    public DateTime? OstatniDzien { get; set; }

    public int? PozostaloDni { get; set; }

    public bool KonczySieWkrotce { get; set; }

    /// <summary>
    /// Kod jednostki pakietów, np. <c>"tokens"</c>/<c>"requests"</c>
    /// </summary>
    public string? RodzajZuzycia { get; set; }

    public DateTime? PoczatekOkresu { get; set; }

    public int? PakietyPozostalo { get; set; }

    public DateTime? PakietyNajblizszeWygasniecie { get; set; }

    public int? PakietyRazem { get; set; }

    public long? PakietyWartoscGrosze { get; set; }

    public long? PakietyPozostaloWartoscGrosze { get; set; }

    public string? PakietyWaluta { get; set; }

    public string Komunikat { get; set; } = string.Empty;

    public string Rada { get; set; } = string.Empty;

    /// <summary>
    /// Komunikat uzupełniony o radę, jeśli jest
    /// </summary>
    public string PelnyOpis =>
        string.IsNullOrEmpty(Rada) ? Komunikat : Komunikat + " " + Rada;

    public override string ToString() => PelnyOpis;
}
