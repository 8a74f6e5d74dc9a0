/*
 * Parameters for deactivating or flagging goods that have had no document movement for a number of
 * months. Services, goods with reservations or open orders, and recently added or changed records
 * can be excluded.
 */
using System.Collections.Generic;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Towary;

public sealed class DezaktywujBezObrotuParams : ITaskParameters
{
    [Param("Brak obrotu od (miesięcy)", Podpowiedz = "ile miesięcy wstecz szukamy pozycji dokumentów", Min = 1, Max = 240, Kolejnosc = 10)]
    public int MiesiecyBezObrotu { get; set; } = 24;

    [Param("Pomiń usługi", Kolejnosc = 20)]
    public bool PomijajUslugi { get; set; } = true;

    [Param("Pomiń towary z rezerwacją lub otwartym zamówieniem", Podpowiedz = "bez tej opcji takie towary dostają ostrzeżenie", Kolejnosc = 30)]
    public bool PomijajZRezerwacjami { get; set; } = true;

    [Param("Pomiń nowe towary", Podpowiedz = "kartoteka dodana lub zmieniona niedawno", Kolejnosc = 40)]
    public bool PomijajNowe { get; set; } = true;

    /// <summary>
    /// Shown and validated only when PomijajNowe is on, so an out-of-range value is ignored while
    /// new records are not skipped.
    /// </summary>
    [Param("Nowy, czyli dodany lub zmieniony w ostatnich (miesięcy)", Min = 1, Max = 120, WidocznyGdy = nameof(PomijajNowe), Kolejnosc = 45)]
    public int MiesiecyNowy { get; set; } = 3;

    [Param("Tryb dezaktywacji", Kolejnosc = 50, WymagaSfery = true)]
    public TrybDezaktywacji Tryb { get; set; } = TrybDezaktywacji.Dezaktywuj;

    /// <summary>
    /// Visible only in the two modes that set a flag. Waliduj requires a non-blank name in both of
    /// those modes.
    /// </summary>
    [Param("Flaga do nadania", Podpowiedz = "słownik flag towarów z GT", Slownik = Core.Parameters.Slowniki.FlagiTowarow, WidocznyGdy = nameof(Tryb),
        WidocznyGdyWartosc = nameof(TrybDezaktywacji.DezaktywujINadajFlage) + "|" + nameof(TrybDezaktywacji.TylkoNadajFlage),
        WymagaSfery = true, Kolejnosc = 60)]
    public string NazwaFlagi { get; set; }

    /// <summary>
    /// Collects every failed rule instead of stopping at the first, so the user sees all problems
    /// at once; any error yields ValidationResult.Wiele.
    /// </summary>
    public ValidationResult Waliduj()
    {
        var bledy = new List<string>();
        if (MiesiecyBezObrotu < 1 || MiesiecyBezObrotu > 240)
            bledy.Add("Okres bez obrotu musi mieścić się w zakresie 1–240 miesięcy.");
        if (PomijajNowe && (MiesiecyNowy < 1 || MiesiecyNowy > 120))
            bledy.Add("Okres, w którym kartoteka jest nowa, musi mieścić się w zakresie 1-120 miesięcy.");
        if (Tryb != TrybDezaktywacji.Dezaktywuj && string.IsNullOrWhiteSpace(NazwaFlagi))
            bledy.Add("Wskaż flagę do nadania albo wybierz tryb „Dezaktywuj”.");
        return bledy.Count == 0 ? ValidationResult.Ok : ValidationResult.Wiele(bledy.ToArray());
    }
}
