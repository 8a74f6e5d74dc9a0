using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Models;
using Priretia.MigrationAssistant.Core.Licencje;

namespace Priretia.MigrationAssistant.Licensing;

/// <summary>
/// Licencja produktu obsługiwana przez SDK Pridefenu.
/// </summary>
public interface ILicencjaPridefen : IDisposable
{
    /// <summary>Stan licencji.</summary>
    StanLicencji Stan { get; }

    /// <summary>Zmiana stanu licencji.</summary>
    event EventHandler<StanLicencji> StanZmieniony;

    /// <summary>
    /// Zmiana pracy licencji.
    /// </summary>
    event EventHandler<PracaLicencji> PracaZmieniona;

    /// <summary>
    /// Czy stanowisko udało się aktywować.
    /// </summary>
    bool? StanowiskoAktywowane { get; }

    /// <summary>
    /// Przygotuj licencję.
    /// </summary>
    Task<StanLicencji> PrzygotujAsync(CancellationToken ct);

    /// <summary>
    /// Załatwienie tego, co w tym stanie wymaga akcji operatora.
    /// </summary>
    Task<StanLicencji> ZalatwZOperatoremAsync(CancellationToken ct);

    /// <summary>
    /// Włącza powiadomienia.
    /// </summary>
    void WlaczPowiadomienia();

    /// <summary>
    /// Pokazuje panel licencji.
    /// </summary>
    void PokazPanel();

    /// <summary>Ręczny odczyt stanu.</summary>
    Task<StanLicencji> OdswiezAsync(CancellationToken ct);

    /// <summary>
    /// Budżet zadania.
    /// </summary>
    Task<BudzetZadania> BudzetAsync(string idZadania, CancellationToken ct);

    /// <summary>
    /// Zużycie wykonanych jednostek pracy.
    /// </summary>
    Task<Priretia.MigrationAssistant.Core.Licencje.WynikZuzycia> ZuzyjAsync(string idZadania, int ilosc, CancellationToken ct);

    /// <summary>
    /// Rozliczenie zaległych jednostek.
    /// </summary>
    Task<int> RozliczZaleglosciAsync(CancellationToken ct);

    /// <summary>Ile jednostek zadania czeka na rozliczenie.</summary>
    Task<int> ZaleglosciZadaniaAsync(string idZadania, CancellationToken ct);
}
