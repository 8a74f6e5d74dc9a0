using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Wpf;
using Priretia.MigrationAssistant.Core.Licencje;
using Microsoft.Data.SqlClient;

namespace Priretia.MigrationAssistant.Licensing;

/// <summary>
/// Licencjonowanie jednego uruchomienia programu. Jedna instancja na proces, przez DI.
/// </summary>
public sealed class LicencjaPridefen : ILicencjaPridefen, IDisposable
{
    private readonly UstawieniaLicencji _ustawienia;

    private ZensaLor.SDK.Client.Core.Core.LicencjonowaniePridefen _licencjonowanie;
    private ZensaLor.Ui.Wpf.Licencjonowanie _panel;
    private SqlConnection _polaczeniePanelu;
    /// <summary>
    /// Null means unknown: not read yet, or the read failed.
    /// </summary>
    private bool? _stanowiskoAktywowane;
    // Ostatnio ZGŁOSZONY stan stanowiska.
    // Powiadamiamy o ZMIANIE, nie o odczycie.
    private bool? _stanowiskoZgloszone;
    // Licznik, NIE bool. Dwie prace mogą nachodzić na siebie — jeden bool zmieniony
    // przez drugą pracę zdejmowałby blokadę przedwcześnie. Interlocked, a nie lock.
    private int _praceWToku;

    /// <summary>
    /// Szeregowanie dostępu do LicencjonowaniePridefen.
    /// </summary>
    private readonly SemaphoreSlim _brama = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Starts as NieSprawdzona, so Stan is never null before the first check.
    /// </summary>
    private StanLicencji _stan = StanLicencji.NieSprawdzona();

    public LicencjaPridefen(UstawieniaLicencji ustawienia)
    {
        _ustawienia = ustawienia ?? throw new ArgumentNullException(nameof(ustawienia));
    }

    public StanLicencji Stan => _stan;

    /// <summary>
    /// Czy TO stanowisko (ten komputer) jest aktywowane, a nie tylko cała licencja.
    /// Zmiana tej flagi podbija StanZmieniony.
    /// </summary>
    public bool? StanowiskoAktywowane => _stanowiskoAktywowane;

    public event EventHandler<StanLicencji> StanZmieniony;

    /// <summary>
    /// Początek i koniec pracy licencjonowania (sieć do serwera licencji).
    /// </summary>
    public event EventHandler<PracaLicencji> PracaZmieniona;

    /// <summary>
    /// Null until the panel has been created.
    /// </summary>
    public string AdresApi => _panel?.AdresApi;

    /// <summary>
    /// Klient serwera licencji; null, dopóki licencjonowanie nie wystartowało.
    /// </summary>
    public ILicenseClient Klient => _licencjonowanie?.Klient;

    /// <summary>
    /// NIP podmiotu z licencjonowania; null, gdy licencjonowanie nie wstało.
    /// </summary>
    public string NipPodmiotu
    {
        get
        {
            // Starting licensing may throw, e.g. from settings validation. The getter turns that
            // into null.
            try { ZapewnijLicencjonowanie(); }
            catch (Exception ex)
            {
            System.Diagnostics.Trace.WriteLine("[LICENCJA] NIP podmiotu nieznany - licencjonowanie nie wstalo: " + ex.Message);
                return null;
            }
            return _licencjonowanie?.NipPodmiotu;
        }
    }

    /// <summary>
    /// Uruchamia licencjonowanie (przy pierwszym wywołaniu) i ustala stan licencji.
    /// Błąd nie wychodzi na zewnątrz — staje się stanem <c>Niedostepne</c>.
    /// </summary>
    public async Task<StanLicencji> PrzygotujAsync(CancellationToken ct)
    {
        // Reported before waiting on the gate, so the busy signal shows even while another check
        // holds it. The outer finally always pairs it with ZglosKoniecPracy.
        ZglosPrace("Łączę się z serwerem licencji…");
        try
        {
        // A cancellation while waiting leaves the method as an exception. The gate is not
        // released, because it was never taken.
        await _brama.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Runs under the gate, so concurrent PrzygotujAsync calls never start licensing twice.
            ZapewnijLicencjonowanie();

                WymogStartu ocena = await _licencjonowanie.WymagajZalogowaniaAsync(ct)
                    .ConfigureAwait(false);

                // Falls back to the SDK's current state when the check returns no verdict.
                StanLicencji info = ocena?.Stan ?? _licencjonowanie.Stan;
                // Read before Zapamietaj so that its comparison sees a changed activation.
                await OdczytajStanowiskoAsync(ct).ConfigureAwait(false);
            return Zapamietaj(info);
        }
        catch (Exception ex)
        {
            // Any failure after the gate was taken, cancellation included, becomes a Niedostepne
            // state instead of an exception.
            return Zapamietaj(StanLicencji.Niedostepne(OpisBledu(ex)));
        }
        finally
        {
            _brama.Release();
        }
        }
        finally
        {
            ZglosKoniecPracy();
        }
    }

    /// <summary>
    /// Przygotowuje licencję, pokazuje operatorowi panel i przelicza stan po jego zamknięciu.
    /// </summary>
    public async Task<StanLicencji> ZalatwZOperatoremAsync(CancellationToken ct)
    {
        StanLicencji stan = await PrzygotujAsync(ct).ConfigureAwait(false);

        // Without a panel there is nothing to show, and the first result is returned as is.
        if (!ZapewnijPanel())
            return stan;

        // Okno modalne musi wstać na wątku interfejsu, z oknem głównym jako właścicielem.
        await NaWatkuInterfejsuAsync(
            () => _panel.Pokaz(WlascicielOkna())).ConfigureAwait(false);

        // Przeliczenie jest OBOWIĄZKOWE — operator mógł w panelu coś załatwić.
        return await PrzygotujAsync(ct).ConfigureAwait(false);
    }

    /// <summary>Panel bez oczekiwania — otwieramy z przycisku, nie z bramy uruchomienia.</summary>
    public void PokazPanel()
    {
        // Disabled builds are refused before anything is started.
        if (_ustawienia.Wylaczone)
            throw new InvalidOperationException(
                "Licencjonowanie jest wyłączone w tym buildzie (SrodowiskoWydania.Tryb = Wylaczone), " +
                "więc nie ma czego pokazać. Ustaw Staging albo Produkcja w kodzie, żeby wrócić do licencji.");

        if (!ZapewnijPanel())
            throw new InvalidOperationException(
                "Licencjonowanie nie wystartowało: " + (_stan.Powod ?? "przyczyna nieznana") + ".");

        // Non-modal, unlike the modal Pokaz used in ZalatwZOperatoremAsync.
        _panel.PokazObok(WlascicielOkna());
    }

    public Task<StanLicencji> OdswiezAsync(CancellationToken ct) => PrzygotujAsync(ct);

    public async Task<BudzetZadania> BudzetAsync(string idZadania, CancellationToken ct)
    {
        // Null means the budget is unknown. LimitZadanZLicencji then does not block writes.
        if (_licencjonowanie is null)
            return null;

        BudzetFunkcji budzet = await _licencjonowanie
            .BudzetAsync(KodFunkcji(idZadania), ct).ConfigureAwait(false);

        return budzet is null ? null : ZeSdk(budzet, idZadania);
    }

    public async System.Threading.Tasks.Task<Priretia.MigrationAssistant.Core.Licencje.WynikZuzycia> ZuzyjAsync(
        string idZadania, int ilosc, System.Threading.CancellationToken ct)
    {
        // Computed before the null check, so a blank id throws even when licensing has not
        // started.
        string kod = KodFunkcji(idZadania);
        
        if (_licencjonowanie == null)
        {
            // Without licensing, usage is reported as skipped, not refused, with the reason text.
            return Priretia.MigrationAssistant.Core.Licencje.WynikZuzycia.Pominiete(
                "licencjonowanie nie wystartowało (" + (_stan.Powod ?? "przyczyna nieznana") + ")");
        }

        var wyn = await _licencjonowanie.ZuzyjAsync(kod, ilosc, ct).ConfigureAwait(false);
        return ZeSdk(wyn, kod, ilosc);
    }

    public System.Threading.Tasks.Task<int> RozliczZaleglosciAsync(System.Threading.CancellationToken ct)
    {
        // A local copy, so the field read for the check is the same one that is called.
        var lic = _licencjonowanie;
        if (lic == null) return System.Threading.Tasks.Task.FromResult(0);
        return lic.RozliczZaleglosciAsync(ct);
    }

    public System.Threading.Tasks.Task<int> ZaleglosciZadaniaAsync(string idZadania,
        System.Threading.CancellationToken ct)
    {
        var lic = _licencjonowanie;
        if (lic == null) return System.Threading.Tasks.Task.FromResult(0);
        return lic.Funkcje.ZaleglosciFunkcjiAsync(KodFunkcji(idZadania), ct);
    }

    /// <summary>
    /// Kod funkcji dla zadania: _PELNA dla ważnej licencji pełnej, bez sufiksu w pozostałych
    /// przypadkach. Puste id zadania kończy się ArgumentException.
    /// </summary>
    private string KodFunkcji(string idZadania) => KodyFunkcji.Dla(idZadania, _stan.Wazna && !_stan.Demo);

    private static BudzetZadania ZeSdk(BudzetFunkcji budzet, string idZadania)
    {
        // A refusal discards the numbers and reports zero remaining and zero pool.
        if (budzet.Odmowa is not null)
            return BudzetZadania.Brak(budzet.KodFunkcji, budzet.Odmowa);

        return new BudzetZadania(
            budzet.KodFunkcji,
            budzet.Pozostalo,
            budzet.Pula,
            budzet.WBuforze,
            odmowa: null,
            budzet.RozliczanieMiesieczne,
            budzet.KoniecOkresu);
    }

    private static Priretia.MigrationAssistant.Core.Licencje.WynikZuzycia ZeSdk(
        ZensaLor.SDK.Client.Core.Models.WynikZuzycia wynik, string kod, int ilosc)
    {
        // A missing result counts as skipped, not as a refusal.
        if (wynik == null)
            return Priretia.MigrationAssistant.Core.Licencje.WynikZuzycia.Pominiete("licencjonowanie nie powiedziało, co zrobiło ze zużyciem");

        switch (wynik.Stan)
        {
            case ZensaLor.SDK.Client.Core.Models.StanZuzycia.Zgloszone:
                return Priretia.MigrationAssistant.Core.Licencje.WynikZuzycia.Zgloszone(kod, ilosc, wynik.Opis);
            case ZensaLor.SDK.Client.Core.Models.StanZuzycia.Zbuforowane:
                return Priretia.MigrationAssistant.Core.Licencje.WynikZuzycia.Zbuforowane(kod, ilosc, wynik.Opis);
            case ZensaLor.SDK.Client.Core.Models.StanZuzycia.Utracone:
                return Priretia.MigrationAssistant.Core.Licencje.WynikZuzycia.Utracone(kod, ilosc, wynik.Opis);
            case ZensaLor.SDK.Client.Core.Models.StanZuzycia.Odmowa:
                // Powód odmowy mówimy wprost, bo utrata licencji i wyczerpanie budżetu
                // wymagają różnych decyzji od operatora.
                return Priretia.MigrationAssistant.Core.Licencje.WynikZuzycia.Odmowa(
                    kod, ilosc, ZdanieOdmowy(wynik));
            // States not listed here fall back to skipped, with the SDK description.
            default:
                return Priretia.MigrationAssistant.Core.Licencje.WynikZuzycia.Pominiete(wynik.Opis);
        }
    }

    private static string ZdanieOdmowy(ZensaLor.SDK.Client.Core.Models.WynikZuzycia wynik)
    {
        switch (wynik.Powod)
        {
            case ZensaLor.SDK.Client.Core.Models.PowodOdmowyZuzycia.LimitWyczerpany:
                // For example, Pozostalo 2 gives "budżet zadania jest wyczerpany (zostało 2). "
                // followed by the SDK description.
                return "budżet zadania jest wyczerpany" +
                    (wynik.Pozostalo.HasValue ? " (zostało " + wynik.Pozostalo.Value + ")" : string.Empty) +
                    ". " + wynik.Opis;
            case ZensaLor.SDK.Client.Core.Models.PowodOdmowyZuzycia.LicencjaNiewazna:
                return "licencja jest poza okresem ważności - limit może być nietknięty, ale zapis wymaga ważnej licencji. " + wynik.Opis;
            case ZensaLor.SDK.Client.Core.Models.PowodOdmowyZuzycia.NipNieprzypisany:
                return "NIP tej bazy nie jest przypisany do licencji - zrobi to pierwsza aktywacja stanowiska albo serwisant. " + wynik.Opis;
            default:
                return wynik.Opis;
        }
    }

    /// <summary>
    /// Uruchamia licencjonowanie i panel, żeby powiadomienia o licencji działały w tle.
    /// Błąd trafia wyłącznie do dziennika.
    /// </summary>
    public void WlaczPowiadomienia()
    {
        try
        {
            // Licensing comes first, because ZapewnijPanel returns false while it is null.
            ZapewnijLicencjonowanie();
            ZapewnijPanel();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(
                "[LICENCJA] Powiadomienia nie wstaly: " + OpisBledu(ex));
        }
    }

    private void ZapewnijLicencjonowanie()
    {
        if (_licencjonowanie is not null)
            return;

        // Validated before anything starts. A throw here or in Uruchom leaves the field null, so
        // the next call tries again.
        _ustawienia.Sprawdz();

        // Every mode other than Produkcja, Wylaczone included, maps to the Staging environment.
        // Wylaczone is passed on separately.
        _licencjonowanie = ZensaLor.SDK.Client.Core.Core.LicencjonowaniePridefen.Uruchom(new KonfiguracjaLicencjonowania
        {
            NazwaProgramu = KodyFunkcji.NazwaProgramu,
            SekretProgramu = SekretyProgramu.Dla(_ustawienia.Tryb),
            PolaczenieBazy = _ustawienia.PolaczenieCache,
            Srodowisko = _ustawienia.Tryb == TrybLicencjonowania.Produkcja
                ? ZensaLor.SDK.Client.Core.Core.SrodowiskoLicencji.Produkcja
                : ZensaLor.SDK.Client.Core.Core.SrodowiskoLicencji.Staging,
            AdresApi = _ustawienia.AdresApi,
            WymagajHttps = _ustawienia.WymagajHttps,
            NazwaBazy = _ustawienia.NazwaBazy,
            ProgramInsert = _ustawienia.ProgramInsert,
            WersjaProgramu = WersjaProgramu(),
            Wylaczone = _ustawienia.Wylaczone,
            Dziennik = DziennikLicencji.Instancja,
        });

        // Stan może się zmienić poza PrzygotujAsync (np. w panelu) — wtedy też odświeżamy
        // stanowisko i zapamiętujemy stan.
        _licencjonowanie.StanZmieniony += (_, stanZSdk) => OdswiezStanowiskoIZapamietaj(stanZSdk);

        SekretyProgramu.Probny(_ustawienia.Tryb);
    }

    /// <returns>false, gdy panel nie wystartował.</returns>
    private bool ZapewnijPanel()
    {
        // Created once. A failed attempt leaves _panel null, so the next call tries again.
        if (_panel is not null)
            return true;

        if (_licencjonowanie is null)
            return false;

        // Panel otwiera połączenie do bazy podmiotu.
        ZglosPrace("Otwieram panel licencji…");
        try
        {
            // This connection stays open for the panel's lifetime and is closed in Dispose.
            _polaczeniePanelu = new SqlConnection(PolaczenieDlaPanelu(_ustawienia.PolaczenieCache));
            _polaczeniePanelu.Open();

            _panel = ZensaLor.Ui.Wpf.Licencjonowanie.Utworz(new KonfiguracjaPanelu
            {
                Srodowisko = _ustawienia.Tryb == TrybLicencjonowania.Produkcja
                    ? ZensaLor.SDK.Client.Core.Core.SrodowiskoLicencji.Produkcja
                    : ZensaLor.SDK.Client.Core.Core.SrodowiskoLicencji.Staging,
                NazwaProgramu = KodyFunkcji.NazwaProgramu,
                SekretProgramu = SekretyProgramu.Dla(_ustawienia.Tryb),
                AdresApi = _ustawienia.AdresApi,
                WymagajHttps = _ustawienia.WymagajHttps,
                Baza = _polaczeniePanelu,
                NazwaBazy = _ustawienia.NazwaBazy,
                ProgramInsert = _ustawienia.ProgramInsert,
                WersjaProgramu = WersjaProgramu(),
                PlatnosciWlaczone = _ustawienia.PlatnosciWlaczone,
                Klient = _licencjonowanie?.Klient,
                Sesja = _licencjonowanie?.Sesja,
                Funkcje = _licencjonowanie?.Funkcje,
                // Panel korzysta z naszego, już uruchomionego licencjonowania.
                Fasada = _licencjonowanie, 
            });

            return true;
        }
        catch (Exception)
        {
            // On failure the opened connection is released, so a retry opens a fresh one.
            _polaczeniePanelu?.Dispose();
            _polaczeniePanelu = null;
            _panel = null;
            return false;
        }
        finally
        {
            // Para do ZglosPrace.
            ZglosKoniecPracy();
        }
    }

    private void ZglosZmiane(StanLicencji stan)
    {
        // A local copy, so a handler removed meanwhile cannot turn the call into a null invoke.
        EventHandler<StanLicencji> odbiorca = StanZmieniony;
        if (odbiorca is null)
            return;

        try
        {
            odbiorca(this, stan);
        }
        catch (Exception)
        {
            /* błąd odbiorcy nie może przerwać licencjonowania */
        }
    }

    /// <summary>
    /// Zgłasza początek pracy — tylko pierwszej z nachodzących na siebie.
    /// </summary>
    private void ZglosPrace(string opis)
    {
        // For example, two overlapping jobs count 1 then 2 and only the first raises Start. Ends
        // count 1 then 0 and only the last raises Koniec.
        if (Interlocked.Increment(ref _praceWToku) != 1)
            return;
        try { PracaZmieniona?.Invoke(this, PracaLicencji.Start(opis)); }
        catch (Exception)
        {
            /* błąd odbiorcy nie może przerwać licencjonowania */
        }
    }

    /// <summary>
    /// Zgłasza koniec pracy — dopiero po zakończeniu ostatniej.
    /// </summary>
    private void ZglosKoniecPracy()
    {
        if (Interlocked.Decrement(ref _praceWToku) != 0)
            return;
        try { PracaZmieniona?.Invoke(this, PracaLicencji.Koniec); }
        catch (Exception)
        {
            /* błąd odbiorcy nie może przerwać licencjonowania */
        }
    }

    /// <summary>
    /// Certyfikat serwera SQL bywa samopodpisany: bez TrustServerCertificate połączenie
    /// panelu pada w handshake TLS.
    ///
    /// ApplicationName — żeby po stronie serwera połączenie licencji dało się odróżnić
    /// od właściwego przetwarzania.
    /// </summary>
    private static string PolaczenieDlaPanelu(string connectionString) =>
        new SqlConnectionStringBuilder(connectionString)
        {
            TrustServerCertificate = true,
            MultipleActiveResultSets = true,
            ApplicationName = "Asystent Migracji GT (licencja)",
        }.ConnectionString;

    private static string WersjaProgramu()
    {
        Version wersja = (System.Reflection.Assembly.GetEntryAssembly()
            ?? System.Reflection.Assembly.GetExecutingAssembly()).GetName().Version;

        // An assembly without a version gives the fallback "1.0.0".
        return wersja is null ? "1.0.0" : wersja.ToString();
    }

    private static Window WlascicielOkna()
    {
        // Null when there is no application or no main window yet.
        Window glowne = System.Windows.Application.Current?.MainWindow;
        return glowne;
    }

    private static Task NaWatkuInterfejsuAsync(Action akcja)
    {
        System.Windows.Threading.Dispatcher dyspozytor = System.Windows.Application.Current?.Dispatcher;
        // With no dispatcher, or when already on its thread, the action runs inline and the task
        // is already complete.
        if (dyspozytor is null || dyspozytor.CheckAccess())
        {
            akcja();
            return Task.CompletedTask;
        }

        return dyspozytor.InvokeAsync(akcja).Task;
    }

    /// <summary>
    /// Czy TO stanowisko jest aktywowane. Odczyt przez <see cref="ILicenseClient.GetCachedLicenseAsync"/>
    /// do zmiennej u nas; błąd odczytu daje stan nieznany (null).
    /// </summary>
    private async Task OdczytajStanowiskoAsync(CancellationToken ct)
    {
        var klient = _licencjonowanie?.Klient;
        if (klient is null)
        {
            _stanowiskoAktywowane = null;
            return;
        }

        try
        {
            // Null info counts as not activated (false), while a failed read gives unknown (null).
            ZensaLor.SDK.Client.Core.Models.LicenseInfo info =
                await klient.GetCachedLicenseAsync(ct).ConfigureAwait(false);

            // IsActivatedHere ma pierwszeństwo; gdy go brak, wystarczy dowolna aktywacja.
            _stanowiskoAktywowane = info is null ? false : info.IsActivatedHere ?? info.CurrentActivations > 0;
        }
        catch (OperationCanceledException)
        {
            // Cancellation propagates instead of being recorded as an unknown activation.
            throw;
        }
        catch (Exception)
        {
            _stanowiskoAktywowane = null;
        }
    }

    /// <summary>
    /// async void to fit the event. OdczytajStanowiskoAsync swallows all but cancellation, which
    /// CancellationToken.None cannot raise.
    /// </summary>
    private async void OdswiezStanowiskoIZapamietaj(StanLicencji stan)
    {
        await OdczytajStanowiskoAsync(CancellationToken.None).ConfigureAwait(false);
        Zapamietaj(stan);
    }

    /// <summary>
    /// Zapamiętuje stan PRZED powiadomieniem.
    ///
    /// Zmiana wpada tu też gdy zmieniła się tylko aktywacja stanowiska przy niezmiennym
    /// komunikacie.
    /// </summary>
    private StanLicencji Zapamietaj(StanLicencji stan)
    {
        StanLicencji poprzedni = _stan;
        // A null state is replaced with NieSprawdzona, so _stan is never null.
        _stan = stan ?? StanLicencji.NieSprawdzona();

        // Compared with what was last reported, not last read, so one change is announced once.
        bool zmienioneStanowisko = _stanowiskoZgloszone != _stanowiskoAktywowane;

        // Only these fields count: a new instance with the same text, validity and write block
        // raises nothing.
        if (ReferenceEquals(poprzedni, null)
            || zmienioneStanowisko
            || poprzedni.Opis != _stan.Opis
            || poprzedni.Wazna != _stan.Wazna
            || poprzedni.BlokujeZapis != _stan.BlokujeZapis)
        {
            // Updated before raising, so a handler that calls back sees the change as already
            // reported.
            _stanowiskoZgloszone = _stanowiskoAktywowane;
            ZglosZmiane(_stan);
        }

        return _stan;
    }

    /// <summary>
    /// Wyciąga wyjątek SQL z drzewa wyjątków, także z wnętrza AggregateException.
    /// </summary>
    private static SqlException ZnajdzSqlException(Exception ex)
    {
        // Walks the InnerException chain and descends into every AggregateException child, depth
        // first. The first SqlException found wins.
        for (Exception iter = ex; iter is not null; iter = iter.InnerException)
        {
            if (iter is SqlException sql)
                return sql;

            if (iter is AggregateException agregat)
                foreach (Exception wewn in agregat.InnerExceptions)
                {
                    SqlException z = ZnajdzSqlException(wewn);
                    if (z is not null) return z;
                }
        }

        return null;
    }

    // Numery błędów SQL oznaczające brak uprawnień.
    private static readonly int[] BledyUprawnien = { 229, 230, 262, 297, 300, 2760 };

    /// <returns>Komunikat dla operatora.</returns>
    private static string OpisBledu(Exception ex)
    {
        SqlException sql = ZnajdzSqlException(ex);
        if (sql is not null)
        {
            // Permission numbers get the write-rights explanation. Any other SQL error shows its
            // number and message.
            if (Array.IndexOf(BledyUprawnien, sql.Number) >= 0)
                return "Konto SQL, którym zalogowano program, ma w bazie podmiotu tylko odczyt. " +
                    "Licencja przechowuje swoje dane w tej bazie (tabele pridefen_*) i potrzebuje prawa " +
                    "zapisu - zaloguj się kontem z prawem zapisu (np. z rolą db_owner). Tryb " +
                    "„tylko analiza” może zostać włączony. (błąd SQL " + sql.Number + ")";

            return "Baza odmówiła obsługi licencji (błąd " + sql.Number + "): " + sql.Message;
        }

        // For example, "InvalidOperationException: " followed by the message.
        return ex.GetType().Name + ": " + ex.Message;
    }

    public void Dispose()
    {
        // Panel first, then its connection, then licensing, which the panel was given as its
        // facade.
        try { _panel?.Dispose(); _polaczeniePanelu?.Dispose(); _licencjonowanie?.Dispose(); }
        catch (Exception) { /* zamknięcie nie może zepsuć wyjścia z procesu */ }

        _panel = null;
        _polaczeniePanelu = null;
        _licencjonowanie = null;
        // The gate is disposed last, after the fields are cleared.
        _brama.Dispose();
    }
}
