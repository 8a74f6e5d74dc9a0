/*
 * Holds an immutable snapshot of one task's budget and derives exhaustion flags and an
 * operator-facing text from it. Brak builds the refused variant with nothing remaining and an
 * empty pool.
 */
using System;

namespace Priretia.MigrationAssistant.Licensing;

/// <summary>
/// Budżet zadania przy licencji demo — ile pozycji zostało, z jakiej puli
/// i ile operacji czeka w buforze na rozliczenie.
/// </summary>
public sealed class BudzetZadania
{
    public BudzetZadania(string kodFunkcji, int pozostalo, int pula, int wBuforze = 0,
        string odmowa = null, bool rozliczanieMiesieczne = false, DateTime? koniecOkresu = null)
    {
        KodFunkcji = kodFunkcji;
        Pozostalo = pozostalo;
        Pula = pula;
        WBuforze = wBuforze;
        Odmowa = odmowa;
        RozliczanieMiesieczne = rozliczanieMiesieczne;
        KoniecOkresu = koniecOkresu;
    }

    public string KodFunkcji { get; }

    public int Pozostalo { get; }

    public int Pula { get; }

    public int WBuforze { get; }

    public string Odmowa { get; }

    public bool RozliczanieMiesieczne { get; }

    public DateTime? KoniecOkresu { get; }

    /// <summary>
    /// A refusal or a non-positive Pozostalo makes the budget exhausted, so both 0 and -1 count.
    /// </summary>
    public bool Wyczerpany => Odmowa is not null || !(Pozostalo > 0);

    /// <summary>Budżet zajęty wyłącznie przez operacje wykonane bez połączenia.</summary>
    public bool WyczerpanyBuforem => Odmowa is null && Pozostalo <= 0 && WBuforze > 0;

    public string Opisowo
    {
        get
        {
            if (Odmowa is not null)
                return Odmowa;

            // This is checked before the generic text, so with Pozostalo 0 and WBuforze 3 the
            // operator learns why the limit is gone instead of seeing "0 z 10 pozycji".
            if (WyczerpanyBuforem)
                return "budżet zajęty przez " + WBuforze +
                    " oper. wykonanych bez połączenia - połącz się z internetem, program rozliczy je sam i limit wróci";

            string bufor = WBuforze > 0
                ? " (w tym " + WBuforze + " oper. czeka na rozliczenie)"
                : string.Empty;

            // For example, Pozostalo 7, Pula 10 and WBuforze 2 give "7 z 10 pozycji (w tym 2 oper.
            // czeka na rozliczenie)".
            return Pozostalo + " z " + Pula + " pozycji" + bufor;
        }
    }

    /// <summary>
    /// Because Pozostalo is 0, Wyczerpany holds even if odmowa is null. Opisowo returns the refusal
    /// text whenever one is given.
    /// </summary>
    public static BudzetZadania Brak(string kodFunkcji, string odmowa) =>
        new BudzetZadania(kodFunkcji, 0, 0, 0, odmowa, false, null);
}
