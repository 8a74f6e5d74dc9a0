using System;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Licencje;
using ZensaLor.SDK.Client.Core.Models;

namespace Priretia.MigrationAssistant.Licensing;

/// <summary>
/// Limit zadań wynikający z licencji: licencja pełna — bez limitu, demo — budżet na zadanie,
/// brak ważnej licencji — zapis zablokowany. Analiza działa zawsze.
/// </summary>
public sealed class LimitZadanZLicencji : ILimitZadan
{
    private readonly ILicencjaPridefen _licencja;

    public LimitZadanZLicencji(ILicencjaPridefen licencja)
    {
        _licencja = licencja ?? throw new ArgumentNullException(nameof(licencja));
    }

    public async Task<LimitZadania> SprawdzAsync(string idZadania, CancellationToken ct)
    {
        // Read once, so every check below sees the same state.
        StanLicencji stan = _licencja.Stan;

        // Order: not enforced, not available, not valid, full licence. Only a valid demo reaches
        // the budget.
        if (!stan.Egzekwowana)
            return LimitZadania.BezLimitu();

        if (!stan.Dostepne)
            return LimitZadania.Zablokowane(
                "Zapis wymaga ważnej licencji, a licencjonowanie nie wystartowało: " +
                (stan.Powod ?? "przyczyna nieznana") + " Analiza działa dalej.");

        if (!stan.Wazna)
            return LimitZadania.Zablokowane(
                "Brak ważnej licencji — zapis jest zablokowany. " +
                (stan.Powod ?? string.Empty) + " " +
                "Otwórz okno „Licencja”, żeby zarejestrować wersję demonstracyjną albo wpisać klucz. " +
                "Analiza działa bez licencji i jest pełna.");

        if (!stan.Demo)
            return LimitZadania.BezLimitu();

        // Null when licensing has not started or the SDK gives no budget. Handled as no limit
        // below.
        BudzetZadania budzet = await _licencja.BudzetAsync(idZadania, ct).ConfigureAwait(false);

        if (budzet is null)
            // Budżetu nie udało się ustalić — zapis nie jest blokowany.
            return LimitZadania.BezLimitu();

        if (budzet.Odmowa is not null)
            return LimitZadania.Zablokowane(budzet.Odmowa + " " + KodyFunkcji.BrakFunkcji(idZadania));

        // A pool of zero or less means the task is not covered by this licence.
        if (budzet.Pula <= 0)
            return LimitZadania.Zablokowane(KodyFunkcji.BrakFunkcji(idZadania));

        // Operacje wykonane bez połączenia czekają w buforze; gdy to one wyczerpały budżet,
        // zapis czeka na ich rozliczenie z serwerem licencji.
        if (budzet.WyczerpanyBuforem)
            return LimitZadania.Zablokowane(
                "Budżet zadania jest wyczerpany operacjami wykonanymi bez połączenia z serwerem licencji (" +
                budzet.WBuforze + " oper. czeka na rozliczenie). " +
                "Połącz się z internetem — program rozliczy je sam i limit wróci.");

        // A negative remainder is clamped, e.g. -3 of 10 becomes Demo(0, 10). Zero remaining with
        // nothing buffered also ends here.
        return LimitZadania.Demo(Math.Max(0, budzet.Pozostalo), budzet.Pula);
    }

    public Task<Priretia.MigrationAssistant.Core.Licencje.WynikZuzycia> ZuzyjAsync(string idZadania, int ilosc, CancellationToken ct)
    {
        return _licencja.ZuzyjAsync(idZadania, ilosc, ct);
    }

    /// <summary>
    /// Rozlicza z serwerem licencji operacje wykonane bez połączenia.
    /// </summary>
    public Task<int> RozliczZaleglosciAsync(CancellationToken ct)
    {
        return _licencja.RozliczZaleglosciAsync(ct);
    }
}
