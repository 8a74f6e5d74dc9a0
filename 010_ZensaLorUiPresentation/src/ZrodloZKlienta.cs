using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Źródło licencji oparte na kliencie SDK: werdykt serwera przełożony na pozycję panelu.
/// </summary>
public sealed class ZrodloZKlienta : IZrodloLicencji
{
    private readonly ILicenseClient _klient;
    private readonly string _nazwaProgramu;
    private readonly string? _nip;
    private readonly Func<int?>? _kontoWSesji;

    /// <param name="nip">NIP bieżącej firmy — licencja bywa per NIP</param>
    /// <param name="nazwaProgramu">nazwa programu bieżącego okna; bez niej — nazwa z klienta</param>
    public ZrodloZKlienta(ILicenseClient klient, string? nip = null, string? nazwaProgramu = null,
                          Func<int?>? kontoWSesji = null)
    {
        _klient = klient ?? throw new ArgumentNullException(nameof(klient));
        // bez nazwy — bierzemy tę z klienta
        _nazwaProgramu = string.IsNullOrWhiteSpace(nazwaProgramu) ? klient.ProgramName : nazwaProgramu;
        _nip = nip;
        _kontoWSesji = kontoWSesji;
    }

    public async Task<IReadOnlyList<PozycjaLicencji>> PobierzAsync(
        bool wymusSynchronizacje, CancellationToken anulowanie)
    {
        // odmowę synchronizacji zapamiętujemy i i tak pytamy o werdykt
        ValidationException? odmowaSynchronizacji = null;
        // A sync refusal about the licence is kept instead of thrown, so the verdict is still
        // fetched and decides what the user sees.
        if (wymusSynchronizacje)
        {
            try
            {
                await _klient.SyncOfflineDataAsync(anulowanie).ConfigureAwait(false);
            }
            catch (ValidationException ex) when (LicenseStatusMapper.DotyczyLicencji(ex.ErrorCode))
            {
                odmowaSynchronizacji = ex;
            }
        }

        var werdykt = await _klient.ValidateLicenseAsync(_nip, anulowanie).ConfigureAwait(false);

        // licencja ważna, więc o problemie mówi odmowa synchronizacji
        if (odmowaSynchronizacji != null && werdykt.IsValid)
        {
            // With an invalid licence the refusal is dropped, because the verdict below already
            // explains the problem.
            throw odmowaSynchronizacji;
        }

        // This source always returns exactly one entry.
        return new[] { await ZbudujAsync(werdykt, anulowanie).ConfigureAwait(false) };
    }

    private async Task<PozycjaLicencji> ZbudujAsync(ValidationResult werdykt, CancellationToken anulowanie)
    {
        var licencja = werdykt.License;

        // licencja innego konta — pokazujemy neutralną pozycję bez jej szczegółów
        if (CzyCudzaLicencja(licencja)) return PozycjaCudzejLicencji();

        var funkcje = await ZnajdzMiesieczneLimityAsync(werdykt, anulowanie).ConfigureAwait(false);

        var koniec = licencja?.ExpirationDate;
        var dlugosc = DlugoscOkresu(licencja, werdykt.DaysUntilExpiration);

        return new PozycjaLicencji(
            _nazwaProgramu,
            MapowanieStanu.NazwaPoziomu(licencja) ?? string.Empty,
            MapowanieStanu.NazwaTypu(licencja),
            MapowanieStanu.StanZWerdyktu(werdykt),
            MapowanieStanu.EtykietaStanu(werdykt),
            MapowanieStanu.ZdanieStanu(werdykt),
            licencja?.LicenseKey ?? string.Empty,
            koniec,
            Math.Max(0, werdykt.DaysUntilExpiration),
            dlugosc,
            Math.Max(0, werdykt.DaysSinceLastSync),
            // 7 dni, gdy serwer nie podał limitu pracy offline
            werdykt.OfflineMaxDays > 0 ? werdykt.OfflineMaxDays : 7,
            licencja?.LastSyncAt ?? DateTime.MinValue,
            licencja?.CurrentActivations ?? 0,
            licencja?.MaxActivations ?? 0,
            MapowanieStanu.CzyDemo(licencja),
            werdykt.IsOffline,
            MapowanieStanu.CzyPrzedluzenieMaSens(werdykt),
            funkcje,
            MapowanieStanu.CzyDoplataMaSens(werdykt),
            MapowanieStanu.CzyAbonament(licencja),
            maLicencje: licencja != null,
            // NIP nieprzypisany — licencja nie jest aktywowana na tej maszynie
            aktywowanaTutaj: MapowanieStanu.CzyNipNieprzypisany(werdykt) ? false : licencja?.IsActivatedHere,
            licencja?.Tier,
            MapowanieStanu.CzyWymagaNowejLicencji(werdykt),
            MapowanieStanu.CzyBlokadaZegara(werdykt),
            false,
            MapowanieStanu.CzyZakonczona(werdykt));
    }

    /// <summary>
    /// true, gdy <paramref name="licencja"/> ma własne konto i nie jest to konto zalogowane — wtedy
    /// jej pozycję trzeba zastąpić neutralną (<see cref="PozycjaCudzejLicencji"/>). false, gdy nie
    /// wiadomo, na którym koncie jest okno.
    /// </summary>
    private bool CzyCudzaLicencja(LicenseInfo? licencja)
    {
        // bez wskazania konta w sesji nie ma cudzej licencji
        if (licencja == null || _kontoWSesji == null) return false;

        var konto = _kontoWSesji();
        // Null, zero or negative account ids mean the session account is unknown, so nothing is
        // hidden.
        if (konto is not > 0) return false;

        // 0 = licencja bez przypisania do konta — nigdy nie jest cudza
        return licencja.CustomerId > 0 && licencja.CustomerId != konto.Value;
    }

    private PozycjaLicencji PozycjaCudzejLicencji() => new(
        nazwaProgramu: _nazwaProgramu,
        poziom: string.Empty,
        typ: string.Empty,
        stan: StanPanelu.Spokoj,
        etykietaStanu: "Inne konto",
        zdanie: "Licencja zapisana na tym komputerze nalezy do innego konta Pridefen, wiec nie pokazujemy tu jej " +
                     "szczegolow. Program dziala dalej. Zeby zarzadzac ta licencja, zaloguj sie na " +
                     "konto, na ktore zostala kupiona.",
        klucz: string.Empty,
        waznaDo: null,
        dniDoKonca: 0,
        dniOkresu: 1,
        dniOffline: 0,
        limitOffline: 0,
        ostatniaSync: DateTime.MinValue,
        urzadzeniaUzyte: 0,
        urzadzeniaMax: 0,
        jestDemo: false,
        pracujeBezPolaczenia: false,
        moznaPrzedluzyc: false,
        funkcje: Array.Empty<PozycjaFunkcji>(),
        moznaDoplacic: false,
        odnawiaSieSama: false,
        maLicencje: false,
        aktywowanaTutaj: null);

    /// <summary>
    /// Funkcje licencji: z serwera, gdy jest połączenie i klucz, inaczej z zapisanej licencji.
    /// </summary>
    private async Task<IReadOnlyList<PozycjaFunkcji>> ZnajdzMiesieczneLimityAsync(ValidationResult werdykt, CancellationToken anulowanie)
    {
        var klucz = werdykt.License?.LicenseKey;
        var progOstrzezenia = werdykt.License?.ExpirationWarningDays ?? 0;

        // Offline or keyless, the saved licence's features are used without asking the server.
        if (werdykt.IsOffline || string.IsNullOrWhiteSpace(klucz))
            return MapowanieStanu.Funkcje(werdykt.License?.Features, true, progOstrzezenia);

        try
        {
            var zSerwera = await _klient.GetLicenseFeaturesAsync(klucz, _nip, anulowanie).ConfigureAwait(false);
            // An empty server answer is treated like a failure and falls back to the saved
            // features.
            if (zSerwera != null && zSerwera.Count > 0)
                return MapowanieStanu.Funkcje(Przetlumacz(zSerwera), false, progOstrzezenia);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            // nie udało się — zostają funkcje z zapisanej licencji
        }

        return MapowanieStanu.Funkcje(werdykt.License?.Features, true, progOstrzezenia);
    }

    /// <summary>
    /// Przekłada funkcje z odpowiedzi serwera na funkcje licencji.
    /// </summary>
    private static IReadOnlyList<FeatureInfo> Przetlumacz(IReadOnlyList<FeatureUsageInfo> zSerwera)
    {
        var wynik = new List<FeatureInfo>(zSerwera.Count);
        foreach (var cecha in zSerwera)
        {
            var funkcja = new FeatureInfo
            {
                FeatureCode = cecha.FeatureCode,
                FeatureName = cecha.FeatureName,
                MonthlyLimit = cecha.HasUsageLimit ? cecha.MonthlyLimit : null,
                CurrentUsage = cecha.UsageCount,
                NextResetDate = cecha.PeriodEnd,
                IsAvailable = cecha.IsEnabled,
                ResetsMonthly = cecha.ResetsMonthly,
                ValidTo = cecha.ValidTo,
                UsageKind = cecha.UsageKind,
                IncludedLimit = cecha.IncludedLimit,
                PackagesRemaining = cecha.PackagesRemaining,
                PackagesNearestExpiry = cecha.PackagesNearestExpiry,
                PackagesTotal = cecha.PackagesTotal,
                PackagesValueGrosze = cecha.PackagesValueGrosze,
                PackagesRemainingValueGrosze = cecha.PackagesRemainingValueGrosze,
                PackagesCurrency = cecha.PackagesCurrency,
            };
            // The unit is set only when non-blank, so a blank server value leaves FeatureInfo's
            // own default.
            if (!string.IsNullOrWhiteSpace(cecha.UsageUnit)) funkcja.UsageUnit = cecha.UsageUnit;
            wynik.Add(funkcja);
        }
        return wynik;
    }

    /// <summary>
    /// Długość okresu licencji w dniach: z dat aktywacji i końca, a bez nich 30 dni dla demo
    /// i 365 dla reszty, nie mniej niż dni do końca.
    /// </summary>
    private static int DlugoscOkresu(LicenseInfo? licencja, int dniDoKonca)
    {
        if (licencja?.ActivationDate is { } start &&
            licencja.ExpirationDate is { } koniec)
        {
            // Rounding absorbs time-of-day differences: start at 09:00 and end 364.6 days later
            // gives 365.
            var dni = (int)Math.Round((koniec - start).TotalDays);
            // A zero or negative span, such as an end on or before the start, falls through to the
            // defaults.
            if (dni > 0) return dni;
        }
        // Example: demo with 45 days left gives max(30, 45) = 45; other licence with -3 days gives
        // max(365, 1) = 365.
        return Math.Max(
            MapowanieStanu.CzyDemo(licencja) ? 30 : 365,
            Math.Max(1, dniDoKonca));
    }
}
