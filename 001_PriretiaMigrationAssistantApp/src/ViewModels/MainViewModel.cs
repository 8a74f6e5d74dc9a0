/*
 * Runs the main window of a migration assistant: a filtered catalog of tasks, the parameter rows
 * of the selected task, an analysis whose findings the operator ticks, and an execution that sends
 * only the ticked findings to the runner. Selecting a task loads its cached or new parameters into
 * rows. AnalizujAsync calls the runner and PokazWynik fills the results table, while tick
 * callbacks keep the approved count. WykonajAsync first asks about the database backup and any
 * irreversible change, then executes and updates the matching plan item. The run context, the
 * per-task parameter cache, the licence state and the plan are shared by all of these steps.
 * Changing a parameter through its row clears the analysis, so execution works only on an analysis
 * made with the current parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Priretia.MigrationAssistant.App.Bootstrap;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Licencje;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;
using Priretia.MigrationAssistant.Data;
using Priretia.MigrationAssistant.Licensing;
using Priretia.MigrationAssistant.Reporting;
using Priretia.MigrationAssistant.Sfera;
using ZensaLor.SDK.Client.Core.Models;
using ValidationResult = Priretia.MigrationAssistant.Core.Parameters.ValidationResult;

namespace Priretia.MigrationAssistant.App.ViewModels;

/// <summary>
/// The catalog, runner and settings are required. The other services may be null; most features
/// that depend on a missing service return early, while a missing backup guard falls back to an
/// empty backup description and missing licensing turns off every licence gate.
/// </summary>
public sealed class MainViewModel : ObservableObject
{
    /// <summary>
    /// Widths in WPF device-independent units that SzerokoscPanelPlanu returns for the collapsed
    /// and expanded plan panel; the panel width is 0 when the current mode hides the plan.
    /// </summary>
    private const double PanelPlanuSzerokoscZwinieta = 32;
    private const double PanelPlanuSzerokoscRozwinieta = 300;

    private readonly ITaskCatalog _katalog;
    private readonly ITaskRunner _runner;
    private readonly ISlownikSource? _slowniki;
    private readonly IKopiaBazyGuard? _kopie;
    private readonly IXlsxExporter? _xlsx;
    private readonly IRunJournal? _dziennik;
    private readonly IProfileStore? _profile;
    private readonly ISferaSessionProvider? _sfera;
    private readonly ILicencjaPridefen? _licencja;
    private readonly AppSettings _ustawienia;
    private readonly GtConnectionSettings? _polaczenia;
    private readonly PostepZPauza _postep;

    private ZadanieViewModel? _wybraneZadanie;
    private ITaskParameters? _biezaceParametry;
    /// <summary>
    /// Parameter objects keyed by task id with ordinal comparison, so returning to a task restores
    /// what the operator typed. PrzepiszParametryZPlanu replaces an entry with a copy taken from
    /// the plan.
    /// </summary>
    private readonly Dictionary<string, ITaskParameters> _parametryZadan = new(StringComparer.Ordinal);
    private AnalysisResult? _analiza;
    private ExecutionResult? _wykonanie;
    /// <summary>
    /// Null until the first analysis, execution or NowyPrzebieg. ZapewnijPrzebieg creates it on
    /// demand, and the backup confirmation lives on this object, so a new run asks for the backup
    /// again.
    /// </summary>
    private RunContext? _run;
    /// <summary>
    /// These two sources exist only while an analysis or an execution is in flight. PrzerwijCommand
    /// becomes enabled when either one is non-null, so the command is refreshed each time a source
    /// is created or cleared.
    /// </summary>
    private CancellationTokenSource? _anulowanieAnalizy;
    private CancellationTokenSource? _anulowanieWykonania;
    private Ekran _aktywnyEkran;

    private string? _filtr;
    private bool _tylkoBlokery;
    /// <summary>
    /// Approved count: PoZmianieZaznaczenia adjusts it by one per tick change, and
    /// PrzeliczZatwierdzone recounts it from the results table.
    /// </summary>
    private int _zatwierdzonych;
    /// <summary>
    /// Set while a bulk tick change runs, so the per-row callbacks do not adjust the counter; the
    /// bulk method recounts once when it finishes.
    /// </summary>
    private bool _wstrzymajPrzeliczanie;
    private string? _bladParametrow;
    private double _postepProcent;
    /// <summary>
    /// Together with _przetworzono this gives WKolejce = max(0, _doWykonania - _przetworzono); with
    /// 120 ticked records and progress reporting 45 done, the tile shows 75.
    /// </summary>
    private int _doWykonania;
    private int _przetworzono;
    private string _postepTekst = string.Empty;
    /// <summary>
    /// Id of the journal entry returned for the last analysis. An execution is journaled only when
    /// this is above 0, and NowyPrzebieg resets it to 0.
    /// </summary>
    private long _idWpisuDziennika;
    private bool _symulacja;
    private TrybUi _ui = TrybUi.Dla(TrybPracy.Klient);
    private bool _panelPlanuRozwiniety;
    /// <summary>
    /// Passed with today's date to RunContext.NowyId. It only ever increments, so the second
    /// NowyPrzebieg in the view model's lifetime gets number 2 even when the date has changed in
    /// between.
    /// </summary>
    private int _numerPrzebieguWDniu;
    private StanLicencji _stanLicencji = StanLicencji.NieSprawdzona();
    /// <summary>
    /// Stays false until ZglosStanLicencji is first called, which keeps InterfejsZablokowany false,
    /// so the window is not covered while the licence has not yet been reported.
    /// </summary>
    private bool _licencjaSprawdzona;
    private bool _trwaPracaLicencji;
    private string? _opisPracyLicencji;
    /// <summary>
    /// Null means the activation state is unknown. Only an explicit false locks the window when the
    /// licence is valid.
    /// </summary>
    private bool? _stanowiskoAktywowane;
    /// <summary>
    /// Number of usage operations of the last executed task still waiting to be settled.
    /// OdswiezZaleglosciAsync refreshes it after each execution.
    /// </summary>
    private int _zaleglosciZuzycia;

    public MainViewModel(
        ITaskCatalog katalog,
        ITaskRunner runner,
        ISlownikSource? slowniki,
        IKopiaBazyGuard? kopie,
        IXlsxExporter? xlsx,
        IRunJournal? dziennik,
        IProfileStore? profile,
        ISferaSessionProvider? sfera,
        AppSettings ustawienia,
        GtConnectionSettings? polaczenia = null,
        ILicencjaPridefen? licencja = null)
    {
        // Missing catalog, runner or settings fail construction immediately instead of failing at
        // the first command.
        _katalog = katalog ?? throw new ArgumentNullException(nameof(katalog));
        _runner = runner ?? throw new ArgumentNullException(nameof(runner));
        _slowniki = slowniki;
        _kopie = kopie;
        _xlsx = xlsx;
        _dziennik = dziennik;
        _profile = profile;
        _sfera = sfera;
        _licencja = licencja;
        _ustawienia = ustawienia ?? throw new ArgumentNullException(nameof(ustawienia));
        _polaczenia = polaczenia;
        // Takes the licensing service's current state when one is supplied; otherwise the state
        // stays NieSprawdzona until ZglosStanLicencji is called.
        _stanLicencji = licencja?.Stan ?? StanLicencji.NieSprawdzona();
        // The logger is bound to the dispatcher of the constructing thread, so the view model has
        // to be created on the UI thread.
        Log = new UiLogger(Dispatcher.CurrentDispatcher);
        if (_sfera != null)
        {
            // The dispatcher is captured here because the handler may be called from a background
            // thread, where Dispatcher.CurrentDispatcher would give a different dispatcher.
            var dyspozytor = Dispatcher.CurrentDispatcher;
            // Powiadomienie może przyjść z wątku tła — obsługa idzie przez dyspozytor interfejsu.
            _sfera.ZmianaLicencjiSfery += (_, _) => dyspozytor.BeginInvoke(new Action(PoZmianieLicencjiSfery));
        }
        // One progress object is passed to both analysis and execution, so pause, resume and
        // progress reporting apply to whichever of them is running.
        _postep = new PostepZPauza(RaportujPostep);

        // A new plan takes its name from the default profile name for the configured database.
        Plan = new RunPlan(JsonProfileStore.NazwaDomyslna(_ustawienia.Baza));
        Kategorie = [];
        Parametry = [];
        Wyniki = [];
        PlanWidok = [];
        KolumnyWyniku = [];

        // This runs before the commands exist. It is harmless because PrzypnijZaznaczenieDoWidoku
        // returns early while no task is selected; a selection at this point would call Odswiez on
        // commands that are still null.
        ZbudujDrzewo(null);

        // PokazBlad is given to both asynchronous commands as the error callback, so an exception
        // that escapes analysis or execution ends up in the log and in a message to the operator.
        AnalizujCommand = new AsyncRelayCommand(AnalizujAsync, MoznaAnalizowac, PokazBlad);
        WykonajCommand = new AsyncRelayCommand(WykonajAsync, MoznaWykonac, PokazBlad);
        DodajDoPlanuCommand = new RelayCommand(DodajDoPlanu, () => WybraneZadanie is not null);
        UsunZPlanuCommand = new RelayCommand(UsunZPlanu, () => WybranaPozycjaPlanu is not null);
        // Both move commands share PrzesunWPlanie: -1 moves the selected item up and +1 moves it
        // down.
        PrzesunWPlanieCommand = new RelayCommand(() => PrzesunWPlanie(-1), () => WybranaPozycjaPlanu is not null);
        PrzesunWPlanieWDolCommand = new RelayCommand(() => PrzesunWPlanie(+1), () => WybranaPozycjaPlanu is not null);
        KopiujDiagnostykeCommand = new RelayCommand(KopiujDiagnostyke);
        NowyPrzebiegCommand = new RelayCommand(NowyPrzebieg);
        ZaznaczWszystkieCommand = new RelayCommand(ZaznaczWszystkie);
        OdznaczWszystkieCommand = new RelayCommand(OdznaczWszystkie);
        OdznaczOstrzezeniaCommand = new RelayCommand(OdznaczOstrzezenia);
        EksportXlsxCommand = new RelayCommand(EksportujXlsx, () => Analiza is not null);
        EksportRaportuCommand = new RelayCommand(EksportujRaportWykonania, () => Wykonanie is not null);
        ZapiszProfilCommand = new RelayCommand(ZapiszProfil, () => Plan.Liczba > 0);
        OtworzProfilCommand = new RelayCommand(OtworzProfil);
        WstrzymajCommand = new RelayCommand(PrzelaczPauze);
        PrzerwijCommand = new RelayCommand(Przerwij, () => _anulowanieAnalizy is not null || _anulowanieWykonania is not null);
        ZapiszUndoCommand = new RelayCommand(PokazUndo, () => Wykonanie?.SciezkaUndo is not null);
        NastepneZadanieCommand = new RelayCommand(NastepneZadanieWPlanie, () => Plan.Liczba > 0);
        // KolejneWKatalogu flattens the visible catalog on every evaluation of this command.
        KolejneZadanieCommand = new RelayCommand(KolejneZadanieWKatalogu, () => KolejneWKatalogu() is not null);
        PokazParametryCommand = new RelayCommand(() => AktywnyEkran = Ekran.Parametry);
        PokazDziennikCommand = new RelayCommand(() => AktywnyEkran = Ekran.Wykonanie);
        ZmienTrybCommand = new RelayCommand(ZmienTryb, () => MoznaZmienicTryb);
        LicencjaCommand = new RelayCommand(PokazLicencje, () => _licencja is not null);
        PrzelaczPanelPlanuCommand = new RelayCommand(() => PanelPlanuRozwiniety = !PanelPlanuRozwiniety);

        Log.Inf($"Katalog zadań: {_katalog.Wszystkie.Count} zadań w {_katalog.Drzewo.Count} kategoriach.");

        // Selecting the first visible task goes through the setter, which prepares its parameters
        // and refreshes the commands created above. With an empty catalog the value stays null and
        // nothing happens.
        var pierwsze = Kategorie.FirstOrDefault()?.Zadania.FirstOrDefault();
        WybraneZadanie = pierwsze;
    }

    public TrybUi Ui => _ui;
    /// <summary>
    /// Changing the mode rebuilds _ui and notifies each property whose text, width or visibility is
    /// read from it. Setting the current mode again does nothing.
    /// </summary>
    public TrybPracy Tryb
    {
        get => _ui.Tryb;
        set
        {
            if (_ui.Tryb == value)
                return;

            _ui = TrybUi.Dla(value);
            Log.Inf($"Tryb pracy: {_ui.NazwaPelna}.");
            Powiadom(nameof(Ui));
            Powiadom(nameof(Tryb));
            Powiadom(nameof(EtykietaTrybu));
            Powiadom(nameof(EtykietaWykonaj));
            Powiadom(nameof(PowodBlokadyWykonania));
            Powiadom(nameof(WykonanieZablokowane));
            Powiadom(nameof(NaglowekAnalizy));
            Powiadom(nameof(OstrzezenieZapisu));
            Powiadom(nameof(OpisKopii));
            Powiadom(nameof(EtykietaKaflaZmienionych));
            Powiadom(nameof(PokazStatusSfery));
            Powiadom(nameof(PokazNastepneZadanie));
            Powiadom(nameof(SzerokoscPanelPlanu));
            Powiadom(nameof(PanelPlanuRozwiniety));
            Odswiez();
        }
    }

    public string EtykietaTrybu => $"Tryb: {_ui.Nazwa}";

    /// <summary>
    /// Pytanie operatora o nowy tryb pracy; brak podłączenia — tryb się nie zmienia.
    /// </summary>
    public Func<TrybPracy, TrybPracy>? PytanieOTryb { get; set; }

    /// <summary>
    /// The width is derived from this flag, so SzerokoscPanelPlanu is notified only when the flag
    /// actually changes.
    /// </summary>
    public bool PanelPlanuRozwiniety
    {
        get => _panelPlanuRozwiniety;
        set
        {
            if (!Ustaw(ref _panelPlanuRozwiniety, value))
                return;
            Powiadom(nameof(SzerokoscPanelPlanu));
        }
    }

    /// <summary>Czy podpowiadać następne zadanie z planu uruchomienia.</summary>
    public bool PokazNastepneZadanie => _ui.PokazPlan && Plan.Liczba > 0;

    /// <summary>Liczba pozycji w planie uruchomienia — odbicie <see cref="RunPlan.Liczba"/>.</summary>
    public int ZadanWPlanie => Plan.Liczba;

    public bool PlanPusty => Plan.Liczba == 0;

    public bool KatalogPusty => Kategorie.Count == 0;

    /// <summary>
    /// With blockers-only on and no phrase, the message says there are no blockers. Otherwise it
    /// quotes the phrase; for example, the phrase abc with blockers-only off gives the filter
    /// message ending in a full stop, and with blockers-only on it also tells the operator to
    /// untick the blockers box.
    /// </summary>
    public string KomunikatPustegoKatalogu
    {
        get
        {
            if (_tylkoBlokery && string.IsNullOrWhiteSpace(_filtr))
                return "Żadne zadanie nie jest blokerem migracji.";

            var opis = $"Filtr „{_filtr ?? string.Empty}” nie pasuje do żadnego zadania";
            return _tylkoBlokery
                ? $"{opis} wśród blokerów. Odznacz „Tylko blokery nexo”, żeby zobaczyć resztę."
                : $"{opis}.";
        }
    }

    /// <summary>
    /// Szerokość panelu planu: ukryty, zwinięty albo rozwinięty.
    /// </summary>
    public System.Windows.GridLength SzerokoscPanelPlanu
    {
        // The width is 0 when the mode hides the plan; otherwise it is 300 or 32 depending on
        // PanelPlanuRozwiniety.
        get
        {
            if (!_ui.PokazPlan)
                return new System.Windows.GridLength(0);

            return _panelPlanuRozwiniety
                ? new System.Windows.GridLength(PanelPlanuSzerokoscRozwinieta)
                : new System.Windows.GridLength(PanelPlanuSzerokoscZwinieta);
        }
    }

    // --- Katalog ---------------------------------------------------------

    public ObservableCollection<KategoriaViewModel> Kategorie { get; }

    /// <summary>Liczba wszystkich zadań w odkrytym katalogu.</summary>
    public int LiczbaZadan => _katalog.Wszystkie.Count;

    /// <summary>
    /// Liczba zadań widocznych po filtrze.
    /// </summary>
    public int WidocznychZadan => Kategorie.Sum(k => k.Zadania.Count);

    /// <summary>
    /// Liczba zadań oznaczonych jako blokery migracji.
    /// </summary>
    public int LiczbaBlokerow => _katalog.Wszystkie.Count(d => d.JestBlokerem);

    /// <summary>
    /// LiczbaBlokerow counts over the whole catalog, not over the filtered tree, so the label keeps
    /// the same number while the operator types a phrase.
    /// </summary>
    public string EtykietaFiltraBlokerow => $"Tylko blokery nexo ({LiczbaBlokerow})";

    /// <summary>
    /// Pokazuje w katalogu wyłącznie zadania <see cref="TaskDescriptor.JestBlokerem"/>,
    /// także bez wpisanej frazy.
    /// </summary>
    public bool TylkoBlokery
    {
        get => _tylkoBlokery;
        // Rebuilds the tree with the current phrase. The rebuild may move the selection, or clear
        // it, when the selected task is no longer visible.
        set
        {
            if (!Ustaw(ref _tylkoBlokery, value))
                return;

            ZbudujDrzewo(_filtr);
            Powiadom(nameof(KatalogPusty));
            Powiadom(nameof(KomunikatPustegoKatalogu));
        }
    }

    public string? Filtr
    {
        get => _filtr;
        // Each change of the phrase rebuilds the tree at once; no delay or debounce is applied.
        set
        {
            if (!Ustaw(ref _filtr, value))
                return;
            ZbudujDrzewo(value);
            Powiadom(nameof(KatalogPusty));
            Powiadom(nameof(KomunikatPustegoKatalogu));
        }
    }

    public ZadanieViewModel? WybraneZadanie
    {
        get => _wybraneZadanie;
        // Order matters here: parameters are prepared first, then the previous analysis and its
        // rows are cleared and the approved count drops to 0, and the screen returns to
        // parameters. The last execution result is kept.
        set
        {
            if (!Ustaw(ref _wybraneZadanie, value))
                return;

            PrzygotujParametry();
            Analiza = null;
            Wyniki.WyczyscSzybko();
            PrzeliczZatwierdzone();
            AktywnyEkran = Ekran.Parametry;
            Powiadom(nameof(MaZadanie));
            Powiadom(nameof(OstrzezenieZapisu));
            Powiadom(nameof(PokazStatusSfery));
            Powiadom(nameof(PokazKolejneZadanie));
            Powiadom(nameof(OpisKolejnegoZadania));
            Odswiez();
        }
    }

    public bool MaZadanie => _wybraneZadanie is not null;

    /// <summary>Czy w widocznym katalogu jest zadanie po wybranym.</summary>
    public bool PokazKolejneZadanie => KolejneWKatalogu() is not null;

    /// <summary>
    /// The description names the task that KolejneZadanieCommand would select next, crossing into
    /// the next category when needed.
    /// </summary>
    public string OpisKolejnegoZadania => KolejneWKatalogu() is { } kolejne
        ? $"Przejdź do: {kolejne.Sciezka}"
        : "To ostatnie zadanie w katalogu.";

    /// <summary>
    /// True only when connection settings exist and report no write right. Without connection
    /// settings this returns false and does not block writing.
    /// </summary>
    public bool TrybAnalityczny => _polaczenia is { MaZapis: false };

    // --- Parametry -------------------------------------------------------

    public ObservableCollection<ParametrViewModel> Parametry { get; }

    public string? BladParametrow
    {
        get => _bladParametrow;
        private set => Ustaw(ref _bladParametrow, value);
    }

    public string? OstrzezenieZapisu
    {
        // Returns null for tasks that do not write. Otherwise the analysis-only message comes
        // first, then the client-mode text, and in service mode a text naming the write channel
        // chosen by UzywaSfery.
        get
        {
            if (_wybraneZadanie is null || !_wybraneZadanie.Deskryptor.Zapisuje)
                return null;

            var baza = _ustawienia.Baza ?? "podmiotu";
            if (TrybAnalityczny)
                return "Aplikacja pracuje w trybie wyłącznie analitycznym — to zadanie policzy zmiany, ale ich nie zapisze. " +
                       "Żeby zapisywać, zaloguj się ponownie z odznaczonym polem „Tylko analiza”, kontem mającym prawo zapisu " +
                       "do bazy podmiotu.";

            if (!_ui.Serwis)
                return $"To zadanie zmienia dane w bazie {baza}. Najpierw zobaczysz listę rekordów do poprawy i " +
                       "sam zdecydujesz, które poprawić. Zanim cokolwiek zostanie zapisane, asystent zapyta, czy " +
                       "istnieje kopia bezpieczeństwa bazy.";

            var kanal = _wybraneZadanie.Deskryptor.UzywaSfery ? "przez Sferę" : "zapisem SQL";
            return $"Zadanie modyfikuje dane {kanal}. Przed pierwszym zapisem w uruchomieniu asystent poprosi o " +
                   $"potwierdzenie kopii bazy {baza}.";
        }
    }

    public Ekran AktywnyEkran
    {
        get => _aktywnyEkran;
        // The three Ekran properties below are boolean projections of this value for binding, so
        // all three are notified on every change.
        set
        {
            if (!Ustaw(ref _aktywnyEkran, value))
                return;
            Powiadom(nameof(EkranParametrow));
            Powiadom(nameof(EkranAnalizy));
            Powiadom(nameof(EkranWykonania));
        }
    }

    public bool EkranParametrow => _aktywnyEkran == Ekran.Parametry;
    public bool EkranAnalizy => _aktywnyEkran == Ekran.Analiza;
    public bool EkranWykonania => _aktywnyEkran == Ekran.Wykonanie;

    // --- Analiza ---------------------------------------------------------

    public AnalysisResult? Analiza
    {
        get => _analiza;
        // There is no early return after Ustaw, so assigning null to an already empty result still
        // notifies the dependent counters and refreshes the commands.
        private set
        {
            Ustaw(ref _analiza, value);
            Powiadom(nameof(Kandydatow));
            Powiadom(nameof(Zatwierdzonych));
            Powiadom(nameof(ZOstrzezeniem));
            Powiadom(nameof(PokazKafelOstrzezen));
            Powiadom(nameof(Wykluczonych));
            Powiadom(nameof(KomunikatAnalizy));
            Powiadom(nameof(Miary));
            Powiadom(nameof(MaMiary));
            Powiadom(nameof(NaglowekAnalizy));
            Powiadom(nameof(EtykietaWykonaj));
            Powiadom(nameof(PowodBlokadyWykonania));
            Powiadom(nameof(WykonanieZablokowane));
            Odswiez();
        }
    }

    public KolekcjaWynikow<FindingViewModel> Wyniki { get; }

    /// <summary>Kolumny tabeli wyników — zmieniają się wraz z wynikiem analizy.</summary>
    public IReadOnlyList<string> KolumnyWyniku { get; private set; }

    /// <summary>Nazwa kolumny grupującej wynik lub null.</summary>
    public string? KolumnaGrupujaca { get; private set; }

    /// <summary>Czy ta analiza rozstrzyga się grupami — i przyciskom zaznaczania wolno wtedy tylko wycofywać.</summary>
    public bool WyborJednegoWGrupie { get; private set; }

    /// <summary>Czy tabela wyników pokazuje kolumnę oceny.</summary>
    public bool PokazOcene { get; private set; } = true;

    /// <summary>Tytuł pierwszej kolumny tabeli wyników.</summary>
    public string? NaglowekRekordu => _wybraneZadanie is null ? "Rekord" : _wybraneZadanie.Deskryptor.Obiekt;

    public event EventHandler? KolumnyZmienione;

    /// <summary>
    /// Counts rows of the results table, not the analysis findings. For a writing task, excluded
    /// findings are left out of the table, so 10 findings with 2 excluded give 8 here.
    /// </summary>
    public int Kandydatow => _analiza is null ? 0 : Wyniki.Count;
    public int Zatwierdzonych => _zatwierdzonych;
    public int ZOstrzezeniem => _analiza?.ZOstrzezeniem ?? 0;
    /// <summary>
    /// With no analysis the warnings tile is shown by default.
    /// </summary>
    public bool PokazKafelOstrzezen => _analiza?.PokazKafelOstrzezen ?? true;
    public int Wykluczonych => _analiza?.Wykluczonych ?? 0;
    public string? KomunikatAnalizy => _analiza?.Komunikat;

    /// <summary>
    /// Miary podsumowujące wynik analizy.
    /// </summary>
    public IReadOnlyList<MiaraAnalizy> Miary => _analiza?.Miary ?? Array.Empty<MiaraAnalizy>();
    public bool MaMiary => Miary.Count > 0;

    /// <summary>
    /// Before any analysis the header comes from the mode; afterwards it is built from the duration
    /// and the number of scanned records.
    /// </summary>
    public string NaglowekAnalizy => _analiza is null
        ? _ui.NaglowekAnalizyPrzedStartem
        : _ui.NaglowekAnalizy(_analiza.CzasTrwania, _analiza.PrzeskanowanoRekordow);

    public string EtykietaWykonaj => _ui.EtykietaWykonaj(Zatwierdzonych, _symulacja);

    // --- Licencjonowanie --------------------------------------------------

    public string OpisLicencji => _stanLicencji.Opis;

    public bool PokazPlakietkeDemo => _stanLicencji.Wazna && _stanLicencji.Demo;

    public string PlakietkaDemo => "WERSJA DEMONSTRACYJNA · BUDŻET POZYCJI NA KAŻDE ZADANIE";

    /// <summary>
    /// Empty text when nothing is waiting, including when the count is 0 or negative.
    /// </summary>
    public string OpisZuzycia => _zaleglosciZuzycia <= 0
        ? string.Empty
        : $"{_zaleglosciZuzycia} oper. czeka na rozliczenie (praca bez połączenia)";

    public bool PokazZaleglosciZuzycia => _zaleglosciZuzycia > 0;

    /// <summary>Czy licencjonowanie właśnie pracuje w tle.</summary>
    public bool TrwaPracaLicencji => _trwaPracaLicencji;
    /// <summary>Opis bieżącej pracy licencjonowania.</summary>
    public string? OpisPracyLicencji => _opisPracyLicencji;
    /// <summary>
    /// Returns without notifying when neither value changes. While work is running a null
    /// description is replaced with a default text; once it stops the description is cleared, so
    /// (false, "x") still leaves it null.
    /// </summary>
    public void ZglosPraceLicencji(bool trwa, string? opis)
    {
        if (_trwaPracaLicencji == trwa && _opisPracyLicencji == opis)
            return;

        _trwaPracaLicencji = trwa;
        _opisPracyLicencji = trwa ? opis ?? "Licencjonowanie pracuje…" : null;
        Powiadom(nameof(TrwaPracaLicencji));
        Powiadom(nameof(OpisPracyLicencji));
    }

    /// <summary>
    /// Shown only when the licence is enforced and the release environment is not production.
    /// </summary>
    public bool PokazPlakietkeStaging =>
        _stanLicencji.Egzekwowana &&
        Priretia.MigrationAssistant.Licensing.SrodowiskoWydania.Tryb != Priretia.MigrationAssistant.Licensing.TrybLicencjonowania.Produkcja;

    public bool PokazPlakietkeBezLicencji =>
        !_stanLicencji.Egzekwowana;

    public bool LicencjaDostepna => _stanLicencji.Dostepne;

    /// <summary>
    /// Czy okno jest zasłonięte: sprawdzona, egzekwowana licencja jest nieważna albo ważna,
    /// lecz to stanowisko nie zostało na niej aktywowane.
    /// </summary>
    public bool InterfejsZablokowany
    {
        // Checks run in this order: no licensing service, licence not enforced, or no report
        // received yet, each leave the window open. A valid licence with the workstation
        // explicitly not activated locks it, and so does an invalid licence; activation still
        // unknown (null) on a valid licence does not lock.
        get
        {
            if (_licencja is null)
                return false;
            if (!_stanLicencji.Egzekwowana)
                return false;
            if (!_licencjaSprawdzona)
                return false;
            if (_stanLicencji.Wazna && _stanowiskoAktywowane == false)
                return true;
            return !_stanLicencji.Wazna;
        }
    }

    public string NaglowekBlokady
    {
        // Headers are checked in the same order as PowodBlokadyInterfejsu: unavailable licensing
        // first, then a valid licence on a workstation that is not activated, then a missing
        // licence.
        get
        {
            if (!_stanLicencji.Dostepne)
                return "Licencjonowanie nie wystartowało";
            return _stanLicencji.Wazna
                ? "To stanowisko nie jest aktywowane"
                : "Brak ważnej licencji";
        }
    }

    public string PowodBlokadyInterfejsu
    {
        get
        {
            if (!_stanLicencji.Dostepne)
                return "Nie udało się sprawdzić licencji na tym stanowisku: " +
                       (_stanLicencji.Powod ?? "przyczyna nieznana") +
                       $"{Environment.NewLine}{Environment.NewLine}" +
                       "Program nie odblokuje się sam — licencjonowanie musi wystartować. " +
                       "Sprawdź łączność z serwerem licencji oraz prawo zapisu do bazy podmiotu: pamięć podręczna licencji " +
                       "mieszka w bazie GT.";

            if (!_stanLicencji.Wazna)
                return $"{_stanLicencji.Powod ?? _stanLicencji.Opis}{Environment.NewLine}{Environment.NewLine}" +
                       "Otwórz okno „Licencja”, żeby uruchomić wersję demonstracyjną albo wpisać klucz licencji. " +
                       "Program odsłoni się sam, gdy licencja będzie ważna — bez restartu.";

            return "Licencja jest ważna, ale to stanowisko nie zajmuje na niej gniazda." +
                   $"{Environment.NewLine}{Environment.NewLine}" +
                   "Otwórz okno „Licencja” i użyj przycisku „Aktywuj ten komputer”. Aktywacja jest jednorazowa; " +
                   "program odsłoni się sam, bez restartu.";
        }
    }

    /// <summary>
    /// Przyjmuje nowy stan licencjonowania. Wywoływane na wątku interfejsu, bo z niej powstają
    /// notyfikacje bindingu.
    /// </summary>
    public void ZglosStanLicencji(StanLicencji stan)
    {
        // A null state is treated as not checked. Marking the licence as checked here is what can
        // first lock the window. The activation flag is read from the service at the moment of
        // this call.
        _stanLicencji = stan ?? StanLicencji.NieSprawdzona();
        _stanowiskoAktywowane = _licencja?.StanowiskoAktywowane;
        _licencjaSprawdzona = true;

        // Exactly one of three log lines is written: licence not enforced, licence valid (with the
        // demo or unlimited note), or licence invalid.
        if (!_stanLicencji.Egzekwowana)
            Log.Wrn($"{_stanLicencji.Opis} — program pracuje bez limitów. Tej wersji nie wolno wydać klientowi.");
        else if (_stanLicencji.Wazna)
            Log.Ok($"{_stanLicencji.Opis}" +
                   (_stanLicencji.Demo ? " — każde zadanie ma własny budżet pozycji, analiza jest pełna." : " — bez limitów."));
        else
            Log.Wrn($"{_stanLicencji.Opis}. {_stanLicencji.Powod} Program jest zasłonięty do czasu uzyskania licencji.");

        if (_stanLicencji is { Egzekwowana: true, Wazna: true } && _stanowiskoAktywowane == false)
            Log.Wrn("Licencja jest ważna, ale to stanowisko nie zostało na niej aktywowane. " +
                    "Okno „Licencja” → „Aktywuj ten komputer”.");

        Powiadom(nameof(OpisLicencji));
        Powiadom(nameof(PokazPlakietkeDemo));
        Powiadom(nameof(PlakietkaDemo));
        Powiadom(nameof(OpisZuzycia));
        Powiadom(nameof(PokazZaleglosciZuzycia));
        Powiadom(nameof(LicencjaDostepna));
        Powiadom(nameof(PokazPlakietkeStaging));
        Powiadom(nameof(PokazPlakietkeBezLicencji));
        Powiadom(nameof(PowodBlokadyWykonania));
        Powiadom(nameof(WykonanieZablokowane));
        Powiadom(nameof(InterfejsZablokowany));
        Powiadom(nameof(NaglowekBlokady));
        Powiadom(nameof(PowodBlokadyInterfejsu));
        // LicencjaCommand is refreshed separately because Odswiez does not include it.
        LicencjaCommand.Odswiez();
        Odswiez();
    }

    /// <summary>
    /// Odczytuje, ile operacji tego zadania czeka w <see cref="ILicencjaPridefen"/> na rozliczenie.
    /// </summary>
    private async Task OdswiezZaleglosciAsync(string idZadania)
    {
        // Does nothing without a licensing service or a task id.
        if (_licencja is null || string.IsNullOrWhiteSpace(idZadania))
            return;

        try
        {
            // ConfigureAwait(true) keeps the continuation on the captured context, so the
            // notifications below are raised on the UI thread when this was started there.
            var zaleglosci = await _licencja.ZaleglosciZadaniaAsync(idZadania, CancellationToken.None).ConfigureAwait(true);
            // The count for this task replaces the previous value; when it is equal, nothing is
            // logged or notified.
            if (zaleglosci == _zaleglosciZuzycia)
                return;

            _zaleglosciZuzycia = zaleglosci;
            if (zaleglosci > 0)
                Log.Wrn($"Zużycie licencji: {zaleglosci} oper. czeka na rozliczenie - wykonano je bez połączenia " +
                        "z serwerem licencji. Program wyśle je sam, gdy łączność wróci; do tego czasu budżet zadania " +
                        "jest o nie mniejszy.");

            Powiadom(nameof(OpisZuzycia));
            Powiadom(nameof(PokazZaleglosciZuzycia));
        }
        catch (Exception)
        {
            // Odczyt zaległości nie może przerwać pracy.
        }
    }

    /// <summary>
    /// Otwiera okno licencji.
    /// </summary>
    private void PokazLicencje()
    {
        // When licensing could not start and gave a reason, that reason is shown in place of the
        // licence panel.
        if (!_stanLicencji.Dostepne && _stanLicencji.Powod is not null)
        {
            PokazKomunikat?.Invoke($"{_stanLicencji.Opis}{Environment.NewLine}{Environment.NewLine}{_stanLicencji.Powod}");
            return;
        }

        try
        {
            // The null-forgiving operator relies on LicencjaCommand being enabled only when a
            // licensing service exists. The state is read again after PokazPanel returns, so
            // changes made in the panel reach the window.
            _licencja!.PokazPanel();
            ZglosStanLicencji(_licencja.Stan);
        }
        catch (Exception ex)
        {
            Log.Err($"Nie udało się otworzyć okna licencji: {ex.Message}");
            PokazKomunikat?.Invoke(ex.Message);
        }
    }

    // --- Wykonanie -------------------------------------------------------

    public string? PowodBlokadyWykonania
    {
        // The first failing check decides the text, and MoznaWykonac repeats these checks, so both
        // have to change together. Example: a writing task analysed with 3 ticked rows and a
        // licence that blocks writes shows the licence text while Symulacja is off and null once
        // Symulacja is on, unless analysis-only mode still applies.
        get
        {
            if (_wybraneZadanie is null)
                return "Nie wybrano zadania.";

            if (!_wybraneZadanie.Deskryptor.Zapisuje)
                return "To zadanie jest raportem — nie ma fazy wykonania (nie deklaruje zasobu zapisu, reguła R3).";

            if (_analiza is null)
                return "Najpierw uruchom zadanie — wykonanie działa tylko na wyniku analizy.";

            if (Zatwierdzonych == 0)
                return "Nie zatwierdzono ani jednego rekordu. Zaznacz w tabeli to, co ma zostać zmienione.";

            // Licencja blokuje wyłącznie realny zapis — symulacja zostaje dostępna.
            if (_licencja is not null && !Symulacja && _stanLicencji.BlokujeZapis)
            {
                if (!_stanLicencji.Dostepne)
                    return $"Licencjonowanie nie wystartowało: {_stanLicencji.Powod ?? "przyczyna nieznana"} " +
                           "Do czasu naprawy zostaje analiza i symulacja.";

                return $"Brak ważnej licencji — zapis jest wyłączony. {_stanLicencji.Powod} " +
                       "Otwórz okno „Licencja”, żeby zarejestrować wersję demonstracyjną albo wpisać klucz. " +
                       "Analiza działa bez licencji i jest pełna.";
            }

            if (TrybAnalityczny && !Symulacja)
                return "Aplikacja pracuje w trybie wyłącznie analitycznym, więc realny zapis nie ma czym pójść. " +
                       "Włącz przełącznik „Symulacja (bez zapisu)”, żeby przejść ścieżkę na próbę, albo zaloguj się " +
                       "ponownie z odznaczonym polem „Tylko analiza”. Zapis wymaga potwierdzonej kopii bazy.";

            return null;
        }
    }

    public bool WykonanieZablokowane => PowodBlokadyWykonania is not null;

    public ExecutionResult? Wykonanie
    {
        get => _wykonanie;
        // A finished result sets the processed count to its Licznik, so WKolejce drops to what was
        // not processed; for example 120 planned and a Licznik of 120 shows 0.
        private set
        {
            Ustaw(ref _wykonanie, value);
            if (value is not null)
                _przetworzono = value.Licznik;
            Powiadom(nameof(Zmienionych));
            Powiadom(nameof(Pominietych));
            Powiadom(nameof(Blednych));
            Powiadom(nameof(WKolejce));
            Powiadom(nameof(WykonanieBezZapisu));
            Powiadom(nameof(PokazPlakietkeSymulacji));
            Powiadom(nameof(EtykietaKaflaZmienionych));
            Powiadom(nameof(OpisKopii));
            Odswiez();
        }
    }

    public int Zmienionych => _wykonanie?.DoZmiany ?? 0;
    public int Pominietych => _wykonanie?.Pominietych ?? 0;
    public int Blednych => _wykonanie?.Blednych ?? 0;
    public int WKolejce => Math.Max(0, _doWykonania - _przetworzono);

    public bool Symulacja
    {
        get => _symulacja;
        // Symulacja changes which gates apply, so the execute label, the blocking reason and the
        // simulation badge are refreshed together.
        set
        {
            if (!Ustaw(ref _symulacja, value))
                return;
            Powiadom(nameof(EtykietaWykonaj));
            Powiadom(nameof(PowodBlokadyWykonania));
            Powiadom(nameof(WykonanieZablokowane));
            Powiadom(nameof(PokazPlakietkeSymulacji));
            Powiadom(nameof(EtykietaKaflaZmienionych));
            Odswiez();
        }
    }

    /// <summary>
    /// The badge shows while the switch is on, or while the last result was produced without
    /// writing.
    /// </summary>
    public bool PokazPlakietkeSymulacji => _symulacja || WykonanieBezZapisu;

    public bool WykonanieBezZapisu => _wykonanie is { Symulacja: true };

    public string EtykietaKaflaZmienionych => _ui.EtykietaZmienionych(WykonanieBezZapisu);

    public double PostepProcent
    {
        get => _postepProcent;
        private set => Ustaw(ref _postepProcent, value);
    }

    public string PostepTekst
    {
        get => _postepTekst;
        private set => Ustaw(ref _postepTekst, value);
    }

    /// <summary>
    /// This value is read through from the progress object, so PrzelaczPauze and WykonajAsync raise
    /// its notification themselves.
    /// </summary>
    public bool Wstrzymane => _postep.Wstrzymane;

    /// <summary>
    /// Replaced entirely when a profile is opened; the setter is private and OtworzProfil notifies
    /// Plan itself.
    /// </summary>
    public RunPlan Plan { get; private set; }

    public ObservableCollection<PlanPozycjaViewModel> PlanWidok { get; }

    public PlanPozycjaViewModel? WybranaPozycjaPlanu
    {
        get => _wybranaPozycjaPlanu;
        // Only the remove and move commands depend on this value. The move commands are not part
        // of Odswiez, so they are refreshed here.
        set
        {
            if (!Ustaw(ref _wybranaPozycjaPlanu, value))
                return;

            UsunZPlanuCommand.Odswiez();
            PrzesunWPlanieCommand.Odswiez();
            PrzesunWPlanieWDolCommand.Odswiez();
        }
    }

    private PlanPozycjaViewModel? _wybranaPozycjaPlanu;

    // --- Dziennik --------------------------------------------------------

    public UiLogger Log { get; }

    /// <summary>
    /// Na stanowisku klienta dziennik w oknie pomija wpisy poziomu operacji; stanowisko serwisanta
    /// (<see cref="TrybUi.Serwis"/>) widzi wszystkie wpisy.
    /// </summary>
    public bool WpisWidocznyWDzienniku(LogWpis? wpis) => _ui.Serwis || wpis is null || wpis.Poziom != LogPoziom.Operacja;

    public string NazwaBazy => _ustawienia.Baza ?? "(nie wskazano bazy)";

    public string OpisPolaczenia =>
        $"{_ustawienia.Serwer ?? "?"} · {_ustawienia.Baza ?? "brak bazy"} · operator: {Environment.UserName}";

    public string OpisPrzebiegu => _run?.IdPrzebiegu ?? "uruchomienie nierozpoczęte";

    public string OpisSfery =>
        _sfera is null || !_sfera.Otwarta ? "Sfera: nie zalogowana" : "Sfera: zalogowana";

    /// <summary>
    /// Status Sfery widać przy zadaniu, które jej używa, albo gdy sesja Sfery
    /// (<see cref="ISferaSessionProvider"/>) jest otwarta.
    /// </summary>
    public bool PokazStatusSfery => _ui.PokazStatusSfery && ((_wybraneZadanie?.Sfera ?? false) || (_sfera is not null && _sfera.Otwarta));

    /// <summary>
    /// Opis stanu potwierdzenia kopii bazy.
    /// </summary>
    public string OpisKopii
    {
        // A simulated result takes priority over the backup state. Otherwise the text depends on
        // whether the current run has a confirmed backup and on the client or service wording.
        get
        {
            if (WykonanieBezZapisu)
                return _ui.OpisSymulacji;

            var potwierdzona = _run is { KopiaPotwierdzona: true };
            if (!_ui.Serwis)
            {
                return potwierdzona
                    ? "Kopia bezpieczeństwa bazy potwierdzona przez Ciebie przed zapisem."
                    : "Kopia bezpieczeństwa nie została potwierdzona — poprawki są zablokowane.";
            }

            return potwierdzona
                ? $"Potwierdzona kopia bazy: {_run!.PotwierdzonaKopiaOpis}"
                : "Kopia bazy nie została potwierdzona — zadania zapisujące są zablokowane.";
        }
    }

    public string NazwaProfilu => Plan.Nazwa;

    public string PostepPrzebiegu => $"{Plan.Wykonanych} / {Plan.Liczba}";

    public double ProcentPrzebiegu => Plan.Procent;

    /// <summary>
    /// Pytanie o potwierdzenie kopii bazy przed zapisem. Bez podłączenia kopia uchodzi za potwierdzoną.
    /// </summary>
    public Func<KopiaBazyInfo, bool>? PytanieOKopie { get; set; }

    public Action<string>? PokazKomunikat { get; set; }

    /// <summary>
    /// Potwierdzenie zmiany nieodwracalnej (<see cref="TaskDescriptor.Odwracalne"/> = false).
    /// Bez podłączenia wykonanie idzie dalej bez pytania.
    /// </summary>
    public Func<TaskDescriptor, int, bool>? PytanieONieodwracalnym { get; set; }

    /// <summary>
    /// A null or blank path returned by this callback cancels opening a profile.
    /// </summary>
    public Func<string>? WybierzPlikProfilu { get; set; }

    public Action<string>? SkopiujDoSchowka { get; set; }

    // --- Komendy ---------------------------------------------------------

    public AsyncRelayCommand AnalizujCommand { get; }
    public AsyncRelayCommand WykonajCommand { get; }
    public RelayCommand DodajDoPlanuCommand { get; }
    public RelayCommand UsunZPlanuCommand { get; }
    public RelayCommand PrzesunWPlanieCommand { get; }
    public RelayCommand PrzesunWPlanieWDolCommand { get; }
    public RelayCommand KopiujDiagnostykeCommand { get; }
    public RelayCommand NowyPrzebiegCommand { get; }
    public RelayCommand ZaznaczWszystkieCommand { get; }
    public RelayCommand OdznaczWszystkieCommand { get; }
    public RelayCommand OdznaczOstrzezeniaCommand { get; }
    public RelayCommand EksportXlsxCommand { get; }
    public RelayCommand EksportRaportuCommand { get; }
    public RelayCommand ZapiszProfilCommand { get; }
    public RelayCommand OtworzProfilCommand { get; }
    public RelayCommand WstrzymajCommand { get; }
    public RelayCommand PrzerwijCommand { get; }
    public RelayCommand ZapiszUndoCommand { get; }
    public RelayCommand NastepneZadanieCommand { get; }
    public RelayCommand KolejneZadanieCommand { get; }
    public RelayCommand PokazParametryCommand { get; }
    public RelayCommand PokazDziennikCommand { get; }
    public RelayCommand ZmienTrybCommand { get; }

    public bool MoznaZmienicTryb => false;

    public string PodpowiedzTrybu => !MoznaZmienicTryb
        ? "Pełny widok serwisanta jest jeszcze w przygotowaniu — program pracuje w widoku prostym."
        : "Przełącz między widokiem serwisanta i widokiem klienta";

    public RelayCommand LicencjaCommand { get; }
    public RelayCommand PrzelaczPanelPlanuCommand { get; }

    // --- Eksport XLSX ----------------------------------------------------

    /// <summary>Raport XLSX z wynikiem analizy.</summary>
    private void EksportujXlsx()
    {
        if (_analiza is null || _xlsx is null)
            return;

        // The current parameters and run go into the report together with the analysis; the run
        // may be null only if no run exists, which the analysis path prevents.
        var plik = _xlsx.EksportujAnalize(_wybraneZadanie!.Deskryptor, _biezaceParametry, _analiza, _run);
        Log.Ok($"Wynik analizy zapisany: {plik}");
        PokazKomunikat?.Invoke($"Raport zapisany:{Environment.NewLine}{plik}");
    }

    /// <summary>
    /// Raport XLSX z wykonania.
    /// </summary>
    private void EksportujRaportWykonania()
    {
        if (_wykonanie is null || _xlsx is null || _wybraneZadanie is null)
            return;

        var plik = _xlsx.EksportujWykonanie(_wybraneZadanie.Deskryptor, _biezaceParametry, _wykonanie, _run);
        Log.Ok($"Raport z wykonania zapisany: {plik}");
        PokazKomunikat?.Invoke(_ui.KomunikatPoRaporcie(plik));
    }

    // --- Plan ------------------------------------------------------------

    private bool MoznaAnalizowac() => _wybraneZadanie is not null && !InterfejsZablokowany;

    private async Task AnalizujAsync()
    {
        // The run is ensured before validation, so a run and its folder are created even when the
        // parameters then fail to validate.
        var deskryptor = _wybraneZadanie!.Deskryptor;
        var run = ZapewnijPrzebieg();

        BladParametrow = null;
        // A task without parameters counts as valid.
        var poprawnosc = _biezaceParametry?.Waliduj() ?? ValidationResult.Ok;
        if (!poprawnosc.Poprawne)
        {
            BladParametrow = poprawnosc.Komunikat;
            Log.Wrn($"Parametry niepoprawne: {poprawnosc.Komunikat}");
            return;
        }

        // Log entries written from here on are tagged with this task's id.
        Log.IdZadania = deskryptor.Id;
        // The source is created only after validation passes, so PrzerwijCommand stays disabled
        // for invalid parameters. Exceptions from the runner, cancellation included, leave this
        // method after the finally block and reach PokazBlad.
        _anulowanieAnalizy = new CancellationTokenSource();
        PrzerwijCommand.Odswiez();

        try
        {
            var wynik = await _runner.AnalizujAsync(deskryptor, run, _biezaceParametry, Log, _postep, _anulowanieAnalizy.Token);
            PokazWynik(wynik);

            if (_dziennik is not null)
                _idWpisuDziennika = _dziennik.ZapiszAnalize(run, deskryptor, ParametersFingerprint.Opis(_biezaceParametry), wynik);

            AktywnyEkran = Ekran.Analiza;
            // After a writing task is analysed, the reason execution is blocked (for example no
            // ticked rows) is written to the log.
            var blokada = PowodBlokadyWykonania;
            if (blokada is not null && deskryptor.Zapisuje)
                Log.Wrn($"Wykonanie niedostępne: {blokada}");
        }
        finally
        {
            _anulowanieAnalizy.Dispose();
            _anulowanieAnalizy = null;
            PrzerwijCommand.Odswiez();
        }
    }

    private void PokazWynik(AnalysisResult wynik)
    {
        // Excluded findings are hidden only for tasks that write; report tasks show all findings.
        var ukryjWykluczone = _wybraneZadanie?.Deskryptor.Zapisuje == true;
        WyborJednegoWGrupie = wynik.WyborJednegoWGrupie;
        KolumnaGrupujaca = wynik.KolumnaGrupujaca;
        PokazOcene = wynik.PokazOcene;
        // The group callback is attached only when the result is decided per group, so ordinary
        // rows change their tick independently.
        Action<FindingViewModel, bool>? wyborWGrupie = WyborJednegoWGrupie ? WybierzWGrupie : null;
        Wyniki.ZastapWszystkie(wynik.Findings
            .Where(f => !ukryjWykluczone || !f.Wykluczony)
            .Select(f => new FindingViewModel(f, PoZmianieZaznaczenia, wyborWGrupie)));
        // Recounting after the rows are replaced picks up ticks the rows start with. The columns
        // and Analiza are set next, and the event is raised last, so the view rebuilds its columns
        // once everything else is already in place.
        PrzeliczZatwierdzone();
        KolumnyWyniku = wynik.Kolumny;
        Analiza = wynik;
        if (wynik.Miary.Count > 0)
            Log.Inf("Podsumowanie: " + string.Join(" · ", wynik.Miary.Select(m => $"{m.Etykieta} {m.Wartosc}")));
        KolumnyZmienione?.Invoke(this, EventArgs.Empty);
    }

    private void PoZmianieZaznaczenia(bool zatwierdzone)
    {
        // Bulk changes recount at their end, so individual callbacks are ignored while they run.
        if (_wstrzymajPrzeliczanie)
            return;

        var przedLiczba = _zatwierdzonych;
        _zatwierdzonych += zatwierdzone ? 1 : -1;
        Powiadom(nameof(Zatwierdzonych));
        Powiadom(nameof(EtykietaWykonaj));
        Powiadom(nameof(PowodBlokadyWykonania));
        Powiadom(nameof(WykonanieZablokowane));
        // Commands are refreshed only when the count crosses zero: 0 to 1 and 1 to 0 refresh, 1 to
        // 2 does not.
        if (przedLiczba == 0 != (_zatwierdzonych == 0))
            Odswiez();   // komenda wykonania zmienia stan dopiero przy progu „pierwsze/ostatnie".
    }

    private void PrzeliczZatwierdzone()
    {
        // Full recount from the rows; used after any change that may touch many rows at once.
        _zatwierdzonych = Wyniki.Count(w => w.Zatwierdzone);
        Powiadom(nameof(Zatwierdzonych));
        Powiadom(nameof(EtykietaWykonaj));
        Powiadom(nameof(PowodBlokadyWykonania));
        Powiadom(nameof(WykonanieZablokowane));
        Odswiez();
    }

    /// <summary>
    /// Zmienia zaznaczenie wskazanych rekordów przy wstrzymanym przeliczaniu; przelicza raz na końcu.
    /// </summary>
    private int ZmienZaznaczenie(Func<FindingViewModel, bool> ktore, bool wartosc)
    {
        // Returns how many rows actually changed; rows already at the target value are skipped.
        // Ticking 5 matching rows where 2 were already ticked returns 3.
        var zmienione = 0;
        _wstrzymajPrzeliczanie = true;
        try
        {
            foreach (var w in Wyniki.Where(ktore))
            {
                if (w.Zatwierdzone == wartosc)
                    continue;

                w.Zatwierdzone = wartosc;
                zmienione++;
            }
        }
        finally
        {
            // The flag is reset in finally so a failing setter cannot leave per-row counting
            // switched off.
            _wstrzymajPrzeliczanie = false;
        }

        PrzeliczZatwierdzone();
        return zmienione;
    }

    /// <summary>
    /// Wybór jednego w grupie: wskazana pozycja zostaje, pozostałe z grupy idą do zmiany.
    /// Odznaczenie czyści wybór całej grupy. Przeliczenie raz na końcu.
    /// </summary>
    private void WybierzWGrupie(FindingViewModel wskazany, bool zaznaczony)
    {
        // Rows belong to the same group when their Grupa strings are equal by ordinal comparison.
        // The label of the chosen row becomes the last-column text of the other rows.
        var grupa = wskazany.Grupa;
        var nazwaKolumny = wskazany.Etykieta;
        _wstrzymajPrzeliczanie = true;
        try
        {
            foreach (var w in Wyniki.Where(w => string.Equals(w.Grupa, grupa, StringComparison.Ordinal)))
            {
                // Example: a group of A, B and C where B is ticked. B keeps its place, is not
                // approved and reads that it stays; A and C are approved with B's label in the
                // column. Unticking B clears the keep flag, the approvals and the column text for
                // all three.
                var zostaje = zaznaczony && ReferenceEquals(w, wskazany);
                w.UstawZostaje(zostaje);
                w.Zatwierdzone = zaznaczony && !zostaje;
                w.UstawZostajeWKolumnie(!zaznaczony ? string.Empty : zostaje ? "ta karta zostaje" : nazwaKolumny);
            }
        }
        finally
        {
            _wstrzymajPrzeliczanie = false;
        }

        PrzeliczZatwierdzone();
    }

    private void ZaznaczWszystkie()
    {
        // In group mode selecting everything is refused with a warning, because a group needs one
        // chosen row.
        if (WyborJednegoWGrupie)
        {
            Log.Wrn("To zadanie rozstrzyga się grupami: w każdej grupie zaznacz jedną pozycję — tę, która zostaje. " +
                    "Zaznaczenie wszystkich nic tu nie znaczy.");
            return;
        }

        // Only rows that allow ticking are ticked.
        var zmienione = ZmienZaznaczenie(w => w.MoznaZaznaczyc, true);
        Log.Inf(zmienione > 0
            ? $"Zaznaczono {zmienione} rekordów. Zatwierdzonych: {_zatwierdzonych}."
            : $"Wszystkie {_zatwierdzonych} rekordów w tabeli było już zaznaczonych.");
    }

    private void OdznaczWszystkie()
    {
        // In group mode the untick buttons withdraw every group choice instead.
        if (WyborJednegoWGrupie)
        {
            WycofajWyboryWGrupach();
            return;
        }

        var zmienione = ZmienZaznaczenie(w => w.Zatwierdzone, false);
        Log.Inf(zmienione > 0
            ? $"Odznaczono {zmienione} rekordów — nic nie pójdzie do wykonania."
            : "W tabeli nie było zaznaczonego rekordu.");
    }

    private void OdznaczOstrzezenia()
    {
        if (WyborJednegoWGrupie)
        {
            WycofajWyboryWGrupach();
            return;
        }

        // Unticks only rows whose weight is a warning; error-level rows keep their tick.
        ZmienZaznaczenie(w => w.Waga == Severity.Ostrzezenie, false);
    }

    /// <summary>
    /// Przycisk zaznaczania w trybie grup to «wycofaj»: odznacza i zdejmuje zostawanie ze wszystkich
    /// pozycji oraz czyści opis w ostatniej kolumnie.
    /// </summary>
    private void WycofajWyboryWGrupach()
    {
        _wstrzymajPrzeliczanie = true;
        try
        {
            // Goes over every row, not only ticked ones, so the keep flags and column texts of
            // rows that stay are cleared as well.
            foreach (var w in Wyniki)
            {
                w.UstawZostaje(false);
                w.Zatwierdzone = false;
                w.UstawZostajeWKolumnie(string.Empty);
            }
        }
        finally
        {
            _wstrzymajPrzeliczanie = false;
        }

        PrzeliczZatwierdzone();
        Log.Inf("Wycofano wybory we wszystkich grupach — nic nie pójdzie do wykonania.");
    }

    private bool MoznaWykonac()
    {
        // Repeats the checks of PowodBlokadyWykonania and adds the window lock; the two must stay
        // in step or the button and its reason disagree.
        if (InterfejsZablokowany)
            return false;

        if (_wybraneZadanie is null || _analiza is null || Zatwierdzonych == 0)
            return false;

        if (!_wybraneZadanie.Deskryptor.Zapisuje)
            return false;

        // Licencja blokuje wyłącznie realny zapis — symulacja zostaje.
        if (_licencja is not null && !Symulacja && _stanLicencji.BlokujeZapis)
            return false;

        // W trybie analitycznym zostaje tylko symulacja.
        return !TrybAnalityczny || Symulacja;
    }

    private async Task WykonajAsync()
    {
        // The command is enabled only when a task is selected, which the null-forgiving operator
        // relies on.
        var deskryptor = _wybraneZadanie!.Deskryptor;
        var run = ZapewnijPrzebieg();

        // The backup question comes only for a real write and only once per run, because the
        // confirmation is stored on the run context.
        if (deskryptor.Zapisuje && !Symulacja && !run.KopiaPotwierdzona)
        {
            if (!await PotwierdzKopieAsync().ConfigureAwait(true))
            {
                Log.Wrn("Wykonanie przerwane: kopia bazy nie została potwierdzona (R5).");
                return;
            }
        }

        // The ticked models are copied into an array before anything runs, so ticks changed during
        // execution do not change what is sent.
        var zatwierdzeni = Wyniki.Where(w => w.Zatwierdzone).Select(w => w.Model).ToArray();
        // The irreversible-change question comes after the backup question and is skipped in
        // simulation or when no callback is attached. Declining either question returns before any
        // progress or plan state is touched.
        if (!deskryptor.Odwracalne && !Symulacja && PytanieONieodwracalnym is not null
            && !PytanieONieodwracalnym(deskryptor, zatwierdzeni.Length))
        {
            Log.Wrn($"Wykonanie {deskryptor.Id} przerwane: operator nie potwierdził zmiany nieodwracalnej.");
            return;
        }

        // The progress counters are reset before the cancellation source exists, so the queue tile
        // starts from the full ticked count.
        AktywnyEkran = Ekran.Wykonanie;
        PostepProcent = 0;
        PostepTekst = $"0 / {zatwierdzeni.Length}";
        _doWykonania = zatwierdzeni.Length;
        _przetworzono = 0;
        Powiadom(nameof(WKolejce));

        _anulowanieWykonania = new CancellationTokenSource();
        PrzerwijCommand.Odswiez();

        // The first plan item for this task that is not yet Gotowe is picked, so a task added to
        // the plan twice is marked one item per execution.
        var pozycjaPlanu = PozycjaPlanu(deskryptor);
        if (pozycjaPlanu is not null)
        {
            // The plan item is marked current before the runner starts, so the plan panel shows
            // which item is running.
            pozycjaPlanu.Model.Stan = PlanItemState.Biezace;
            pozycjaPlanu.Odswiez();
            OdswiezPlan();
        }

        try
        {
            // The analysis is passed along with the ticked findings, so the runner receives the
            // same result the operator reviewed.
            var wynik = await _runner.WykonajAsync(
                deskryptor, run, _biezaceParametry, _analiza, zatwierdzeni, Symulacja, Log, _postep, _anulowanieWykonania.Token);
            Wykonanie = wynik;

            // The execution is journaled only against the entry written for the analysis; without
            // that entry it is not journaled.
            if (_dziennik is not null && _idWpisuDziennika > 0)
                _dziennik.ZapiszWykonanie(_idWpisuDziennika, wynik, Symulacja);

            if (pozycjaPlanu is not null)
            {
                // Any failed record marks the whole plan item Blad, even when other
                // records were changed.
                pozycjaPlanu.Model.Stan = wynik.Blednych > 0 ? PlanItemState.Blad : PlanItemState.Gotowe;
                pozycjaPlanu.Model.Podsumowanie = wynik.Podsumowanie;
                pozycjaPlanu.Odswiez();
                OdswiezPlan();
            }

            // Po wykonaniu wynik analizy jest nieaktualny — tabela się czyści.
            Analiza = null;
            Wyniki.WyczyscSzybko();
            PrzeliczZatwierdzone();
            // The column layout and group settings go back to their defaults and the event tells
            // the view to drop the old columns.
            KolumnyWyniku = [];
            KolumnaGrupujaca = null;
            WyborJednegoWGrupie = false;
            PokazOcene = true;
            KolumnyZmienione?.Invoke(this, EventArgs.Empty);
        }
        catch (BrakPotwierdzeniaKopiiException ex)
        {
            Log.Err(ex.Message);
            PokazKomunikat?.Invoke(ex.Message);
        }
        catch (LimitLicencjiException ex)
        {
            Log.Wrn(ex.Message);
            PokazKomunikat?.Invoke(ex.Message);
            // The licence state is reported again after a limit is hit, so badges, gates and the
            // window lock reflect the new state.
            ZglosStanLicencji(_licencja?.Stan ?? _stanLicencji);
        }
        finally
        {
            // Execution is resumed in finally so the next run does not start paused. The pending
            // usage count is then read for the task that just ran.
            _anulowanieWykonania?.Dispose();
            _anulowanieWykonania = null;
            PrzerwijCommand.Odswiez();
            _postep.Wznow();
            Powiadom(nameof(Wstrzymane));
            await OdswiezZaleglosciAsync(deskryptor.Id).ConfigureAwait(true);
        }
    }

    private async Task<bool> PotwierdzKopieAsync()
    {
        KopiaBazyInfo info;
        // Without a backup guard the question is asked with an empty backup description for the
        // configured server.
        if (_kopie is null)
            info = KopiaBazyInfo.Brak(_ustawienia.Serwer);
        else
            info = await _kopie.OstatniaKopiaAsync(_ustawienia.Baza).ConfigureAwait(true);

        Log.Inf($"Ostatnia kopia bazy z msdb: {info.Opis}");

        // No callback attached counts as confirmation.
        var potwierdzono = PytanieOKopie?.Invoke(info) ?? true;
        if (!potwierdzono)
            return false;

        // Called only from WykonajAsync after ZapewnijPrzebieg, so the run exists. A found backup
        // stores its own description; otherwise the record says the confirmation came from the
        // operator alone.
        _run!.PotwierdzKopie(info.Znaleziona ? info.Opis : "potwierdzenie operatora — brak kopii w historii serwera SQL");
        Log.Ok($"Kopia bazy potwierdzona: {_run.PotwierdzonaKopiaOpis}");
        Powiadom(nameof(OpisKopii));
        return true;
    }

    /// <summary>
    /// Wstrzymuje albo wznawia wykonanie.
    /// </summary>
    private void PrzelaczPauze()
    {
        // The same command toggles between pausing and resuming; Wstrzymane is notified after
        // either branch.
        if (_postep.Wstrzymane)
        {
            _postep.Wznow();
            Log.Inf("Wykonanie wznowione.");
        }
        else
        {
            _postep.Wstrzymaj();
            Log.Wrn("Wykonanie wstrzymane — zadanie zatrzyma się po bieżącym rekordzie.");
        }

        Powiadom(nameof(Wstrzymane));
    }

    private void Przerwij()
    {
        // Wstrzymane wykonanie musi ruszyć, żeby zauważyć przerwanie.
        _postep.Wznow();

        // Both sources are cancelled because only the one that is in flight is non-null.
        Anuluj(_anulowanieAnalizy);
        Anuluj(_anulowanieWykonania);
        Log.Wrn("Przerwanie zgłoszone przez operatora.");
    }

    private static void Anuluj(CancellationTokenSource? zrodlo)
    {
        // A null source is skipped; cancelling one that its finally block has already disposed is
        // ignored.
        if (zrodlo is null)
            return;
        try
        {
            zrodlo.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private void PokazUndo()
    {
        // Enabled only when the last result has an undo script path; the path is shown, not
        // opened.
        var sciezka = Wykonanie?.SciezkaUndo;
        if (sciezka is null)
            return;

        PokazKomunikat?.Invoke($"Skrypt cofający:{Environment.NewLine}{sciezka}");
    }

    private void RaportujPostep(TaskProgress? postep)
    {
        // A null report changes nothing.
        if (postep is null)
            return;

        PostepProcent = postep.Procent;
        _przetworzono = postep.Wykonano;
        Powiadom(nameof(WKolejce));
        // With a known total the text shows formatted counts in the current culture, for example
        // 1,234 / 5,000 in an English culture; without a total it shows the stage name.
        PostepTekst = postep.Razem > 0
            ? $"{postep.Wykonano.ToString("N0", CultureInfo.CurrentCulture)} / {postep.Razem.ToString("N0", CultureInfo.CurrentCulture)}"
            : postep.Etap;
    }

    // --- Plan uruchomienia -----------------------------------------------

    private void DodajDoPlanu()
    {
        if (_wybraneZadanie is null)
            return;

        // The parameters are copied, so later edits to the task do not change the plan item. The
        // same task can be added more than once.
        Plan.Dodaj(_wybraneZadanie.Deskryptor, ParameterInspector.Kopiuj(_biezaceParametry));
        OdswiezPlan();
        Log.Inf($"Dodano do planu: {_wybraneZadanie.Nazwa}");
    }

    private void PrzesunWPlanie(int oIle)
    {
        var pozycja = WybranaPozycjaPlanu;
        if (pozycja is null)
            return;

        // OdswiezPlan creates new row objects, so the selection is found again by matching the
        // underlying plan item by reference.
        Plan.Przesun(pozycja.Model, oIle);
        OdswiezPlan();

        WybranaPozycjaPlanu = PlanWidok.FirstOrDefault(p => ReferenceEquals(p.Model, pozycja.Model));
    }

    private void KopiujDiagnostyke()
    {
        if (SkopiujDoSchowka is null)
            return;

        // The block holds the mode, run, connection and, when present, the task, parameter
        // fingerprint, result and undo script path, one per line.
        var bufor = new List<string>
        {
            $"Asystent Migracji GT→nexo — {_ui.NazwaPelna}",
            $"Uruchomienie: {OpisPrzebiegu}",
            $"Połączenie: {OpisPolaczenia}"
        };

        if (_wybraneZadanie is not null)
        {
            bufor.Add($"Zadanie: {_wybraneZadanie.Id} ({_wybraneZadanie.Nazwa})");
            bufor.Add($"Parametry: {ParametersFingerprint.Opis(_biezaceParametry)}");
        }

        if (_wykonanie is not null)
        {
            bufor.Add($"Wynik: {_wykonanie.Podsumowanie}{(_wykonanie.Symulacja ? " (symulacja)" : string.Empty)}");
            if (_wykonanie.SciezkaUndo is not null)
                bufor.Add($"Skrypt cofający: {_wykonanie.SciezkaUndo}");
        }

        SkopiujDoSchowka(string.Join(Environment.NewLine, bufor));
        Log.Inf("Blok diagnostyczny skopiowany do schowka.");
    }

    private void UsunZPlanu()
    {
        if (WybranaPozycjaPlanu is null)
            return;

        // The rows are rebuilt afterwards, so the removed row disappears and the selection no
        // longer refers to a listed row.
        Plan.Usun(WybranaPozycjaPlanu.Model);
        OdswiezPlan();
    }

    /// <summary>
    /// Przechodzi do pierwszego niewykonanego zadania planu uruchomienia i przepisuje jego parametry.
    /// Kolejność wyznacza plan, nie katalog.
    /// </summary>
    private void NastepneZadanieWPlanie()
    {
        // The order comes from the plan; when nothing is left, the operator is told and the
        // selection stays.
        var nastepne = Plan.NastepneDoWykonania();
        if (nastepne is null)
        {
            PokazKomunikat?.Invoke("Plan uruchomienia jest wykonany w całości.");
            return;
        }

        // The task is searched only in the visible catalog, so a task hidden by the filter leaves
        // the selection unchanged.
        var zadanie = Kategorie.SelectMany(k => k.Zadania).FirstOrDefault(z => z.Id == nastepne.Deskryptor.Id);
        if (zadanie is null)
            return;

        // Selecting first loads the cached parameters; copying the plan's parameters afterwards
        // overwrites them. This also happens when the task was already selected and the setter did
        // nothing.
        WybraneZadanie = zadanie;
        PrzepiszParametryZPlanu(nastepne);
        AktywnyEkran = Ekran.Parametry;
    }

    /// <summary>
    /// Zadanie następne po wybranym w widocznym katalogu albo null.
    /// </summary>
    private ZadanieViewModel? KolejneWKatalogu()
    {
        if (_wybraneZadanie is null)
            return null;

        // The visible tasks are flattened in tree order, so the last task of one category is
        // followed by the first of the next; the last visible task, or a selection not in the
        // tree, gives null.
        var wszystkie = Kategorie.SelectMany(k => k.Zadania).ToList();
        var index = wszystkie.FindIndex(z => string.Equals(z.Id, _wybraneZadanie.Id, StringComparison.Ordinal));
        return index < 0 || index + 1 >= wszystkie.Count ? null : wszystkie[index + 1];
    }

    private void KolejneZadanieWKatalogu()
    {
        var kolejne = KolejneWKatalogu();
        if (kolejne is null)
        {
            Log.Inf("To ostatnie zadanie w katalogu — nie ma na co przejść.");
            return;
        }

        var kategoria = Kategorie.FirstOrDefault(k => k.Zadania.Contains(kolejne));
        // The category holding the target is expanded so the selected task is visible.
        if (kategoria is not null)
            kategoria.Rozwinieta = true;   // rozwiń folder z celem, żeby wybrane zadanie było widać

        WybraneZadanie = kolejne;
        Log.Inf($"Kolejne zadanie: {kolejne.Sciezka}.");
    }

    /// <summary>
    /// Zapisuje plan uruchomienia jako profil przez <see cref="IProfileStore"/> w katalogu przebiegów.
    /// </summary>
    private void ZapiszProfil()
    {
        if (_profile is null)
            return;

        // The file goes to the run folder under the database's default profile name. The store
        // returns the path it actually wrote, and the plan takes its file name.
        var sciezka = Path.Combine(_ustawienia.KatalogPrzebiegowLubDomyslny, JsonProfileStore.NazwaDomyslna(_ustawienia.Baza));
        var zapisany = _profile.Zapisz(RunProfileMapper.DoProfilu(Plan, _run), sciezka);
        Plan.Nazwa = Path.GetFileName(zapisany);
        Powiadom(nameof(NazwaProfilu));
        Log.Ok($"Profil uruchomienia zapisany: {zapisany}");
        PokazKomunikat?.Invoke($"Profil zapisany:{Environment.NewLine}{zapisany}");
    }

    private void OtworzProfil()
    {
        if (_profile is null || WybierzPlikProfilu is null)
            return;

        // A blank path means the operator cancelled the dialog.
        var sciezka = WybierzPlikProfilu();
        if (string.IsNullOrWhiteSpace(sciezka))
            return;

        RunProfile profil;
        try
        {
            profil = _profile.Wczytaj(sciezka);
        }
        catch (Exception ex)
        {
            var komunikat = $"Nie udało się wczytać profilu:{Environment.NewLine}{sciezka}{Environment.NewLine}{Environment.NewLine}" +
                            $"{ex.Message}{Environment.NewLine}{Environment.NewLine}" +
                            "Plik musi być profilem zapisanym przyciskiem „Zapisz profil”.";
            Log.Err($"Profil {sciezka} nie został wczytany: {ex.Message}");
            PokazKomunikat?.Invoke(komunikat);
            return;
        }

        // Entries the mapper could not match are reported as messages and logged as warnings; the
        // plan still opens with the remaining entries.
        Plan = RunProfileMapper.DoPlanu(profil, _katalog, out var komunikaty);
        foreach (var komunikat in komunikaty)
            Log.Wrn(komunikat);
        OdswiezPlan();
        Powiadom(nameof(NazwaProfilu));
        Powiadom(nameof(Plan));
        Log.Ok($"Profil wczytany: {sciezka} · {Plan.Liczba} zadań.");
    }

    private void OdswiezPlan()
    {
        // Every row is rebuilt from a snapshot and numbered from 1, so row objects held elsewhere,
        // such as the selection, no longer belong to the list.
        PlanWidok.Clear();
        var nr = 1;
        foreach (var pozycja in Plan.Snapshot())
            PlanWidok.Add(new PlanPozycjaViewModel(nr++, pozycja));

        Powiadom(nameof(PostepPrzebiegu));
        Powiadom(nameof(ProcentPrzebiegu));
        Powiadom(nameof(PokazNastepneZadanie));
        Powiadom(nameof(PlanPusty));
        Powiadom(nameof(ZadanWPlanie));
        Odswiez();
    }

    /// <summary>
    /// Matches the first item for this task that is not finished, so an item left current or failed
    /// is picked again. For a plan holding this task as a finished item followed by a queued one,
    /// the queued one is returned.
    /// </summary>
    private PlanPozycjaViewModel? PozycjaPlanu(TaskDescriptor deskryptor) =>
        PlanWidok.FirstOrDefault(p =>
            string.Equals(p.Model.Deskryptor.Id, deskryptor.Id, StringComparison.Ordinal)
            && p.Model.Stan != PlanItemState.Gotowe);

    private void PrzepiszParametryZPlanu(PlanItem pozycja)
    {
        // A copy is taken so edits on the form do not flow back into the plan. The cache entry is
        // replaced and the rebuilt rows invalidate any existing analysis.
        _biezaceParametry = ParameterInspector.Kopiuj(pozycja.Parametry);
        _parametryZadan[pozycja.Deskryptor.Id] = _biezaceParametry;
        ZbudujWiersze();
        PoZmianieParametru();
    }

    // --- Uruchomienie ----------------------------------------------------

    private RunContext ZapewnijPrzebieg()
    {
        // Reuses the current run; a new one is started only when none exists.
        if (_run is not null)
            return _run;

        NowyPrzebieg();
        return _run!;
    }

    private void ZmienTryb()
    {
        // Without the callback the mode stays as it is.
        if (PytanieOTryb is null)
            return;

        Tryb = PytanieOTryb(_ui.Tryb);
    }

    private void NowyPrzebieg()
    {
        // The session is closed before the new run begins, so a run does not reuse a session
        // opened in the previous one.
        _sfera?.Zamknij();
        _numerPrzebieguWDniu++;

        // The id comes from today's date and the per-lifetime counter; the run folder is created
        // under the runs directory before anything writes into it.
        var id = RunContext.NowyId(DateTime.Today, _numerPrzebieguWDniu);
        var katalog = Path.Combine(_ustawienia.KatalogPrzebiegowLubDomyslny, id);
        _run = new RunContext(id, _ustawienia.Serwer, _ustawienia.Baza, Environment.UserName, DateTime.Today, katalog)
        {
            NazwaProfilu = Plan.Nazwa
        };
        Directory.CreateDirectory(katalog);

        // Plan items go back to WKolejce, so a new run can execute the whole plan again.
        foreach (var pozycja in PlanWidok)
        {
            pozycja.Model.Stan = PlanItemState.WKolejce;
            pozycja.Model.Podsumowanie = null;
            pozycja.Odswiez();
        }

        // Analysis, result, ticks and the journal link are reset, and the log is cleared before
        // the header line so that line is the first entry of the run.
        Analiza = null;
        Wykonanie = null;
        Wyniki.WyczyscSzybko();
        PrzeliczZatwierdzone();
        _idWpisuDziennika = 0;
        Log.Wyczysc();
        Log.Inf($"Uruchomienie {id} · baza {_ustawienia.Baza ?? "?"} · operator {Environment.UserName}");
        Powiadom(nameof(OpisPrzebiegu));
        Powiadom(nameof(OpisKopii));
        Powiadom(nameof(OpisSfery));
        OdswiezPlan();
    }

    // --- Drzewo i parametry ----------------------------------------------

    private void PrzygotujParametry()
    {
        // Without a selected task the rows stay empty. Otherwise the cached parameters are used,
        // or new ones are created from the task's parameter type and cached.
        _biezaceParametry = null;

        if (_wybraneZadanie is not null)
        {
            var deskryptor = _wybraneZadanie.Deskryptor;
            if (!_parametryZadan.TryGetValue(deskryptor.Id, out _biezaceParametry))
            {
                _biezaceParametry = ParameterInspector.Utworz(deskryptor.TypParametrow);
                _parametryZadan[deskryptor.Id] = _biezaceParametry;
            }
        }

        ZbudujWiersze();
    }

    private void ZbudujWiersze()
    {
        // The rows and the parameter error are cleared on each rebuild, including when there are
        // no parameters.
        Parametry.Clear();
        BladParametrow = null;

        if (_biezaceParametry is null)
            return;

        var brakLicencjiSfery = BrakLicencjiSfery;
        // When the session reports a missing licence, options that need it are reverted before the
        // rows are described, and each row receives the flag so those options stay disabled.
        if (brakLicencjiSfery)
            ParameterInspector.CofnijBezSfery(_biezaceParametry);

        foreach (var opis in ParameterInspector.Opisz(_biezaceParametry))
            Parametry.Add(new ParametrViewModel(opis, _biezaceParametry, PoZmianieParametru, brakLicencjiSfery));

        WczytajSlowniki();
    }

    /// <summary>
    /// False when no session provider is present.
    /// </summary>
    private bool BrakLicencjiSfery => _sfera is { BrakLicencjiSfery: true };

    /// <summary>
    /// Reakcja na zmianę licencji Sfery: przy jej braku cofa opcje wymagające Sfery w parametrach
    /// bieżących, zapamiętanych i w planie, po czym przebudowuje wiersze parametrów.
    /// </summary>
    private void PoZmianieLicencjiSfery()
    {
        var odswiezyc = false;
        if (BrakLicencjiSfery)
        {
            // Only a change to the current parameters triggers PoZmianieParametru and so
            // invalidates the analysis; the cached and planned parameters are reverted without
            // touching it, and plan rows are refreshed only when they changed.
            odswiezyc = ParameterInspector.CofnijBezSfery(_biezaceParametry);
            foreach (var biezace in _parametryZadan.Values)
                ParameterInspector.CofnijBezSfery(biezace);
            foreach (var pozycja in PlanWidok)
                if (ParameterInspector.CofnijBezSfery(pozycja.Model.Parametry))
                    pozycja.Odswiez();
            Log.Wrn("Brak licencji Sfery w podmiocie - opcje nadawania flag są niedostępne, zadania dezaktywują kartoteki bez flagi.");
        }
        else
            Log.Inf("Sfera wpuściła sesję - opcje nadawania flag znów są dostępne.");

        ZbudujWiersze();
        if (odswiezyc)
            PoZmianieParametru();
    }

    private void PoZmianieParametru()
    {
        // Zmiana parametrów unieważnia wynik — wymagamy ponownej analizy (zasada zgodności).
        if (_analiza is not null)
        {
            Log.Inf("Parametr zmieniony — wynik analizy unieważniony, uruchom analizę ponownie.");
            Analiza = null;
            Wyniki.WyczyscSzybko();
            PrzeliczZatwierdzone();
        }

        // Each row re-evaluates its visibility after a change.
        foreach (var opis in Parametry)
            opis.OdswiezWidocznosc();

        BladParametrow = null;
        Odswiez();
    }

    private void WczytajSlowniki()
    {
        // Without a dictionary source the rows keep no dictionary items.
        if (_slowniki is null)
            return;

        foreach (var opis in Parametry.Where(p => !string.IsNullOrEmpty(p.NazwaSlownika)))
        {
            // Each fetch runs on the thread pool. A failure is logged and replaced by an empty
            // list, so the continuation still runs and the row gets an empty dictionary.
            var docelowy = opis;
            // Słownik pobierany w tle; wynik trafia do wiersza w kontekście wywołującego.
            _ = Task
                .Run(async Task<IReadOnlyList<SlownikPozycja>> () =>
                {
                    try
                    {
                        return await _slowniki.PobierzAsync(docelowy.NazwaSlownika!).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Log.Wrn($"Nie udało się wczytać słownika {docelowy.NazwaSlownika}: {ex.Message}");
                        return new List<SlownikPozycja>();
                    }
                })
                .ContinueWith(poprzednie => docelowy.UstawSlownik(poprzednie.Result),
                              CancellationToken.None,
                              TaskContinuationOptions.OnlyOnRanToCompletion,
                              Scheduler());
        }
    }

    /// <summary>
    /// Evaluated on the calling thread when the continuation is scheduled; without a
    /// synchronization context, as outside a dispatcher, the default scheduler runs the
    /// continuation on the thread pool.
    /// </summary>
    private static TaskScheduler Scheduler() =>
        SynchronizationContext.Current is not null
            ? TaskScheduler.FromCurrentSynchronizationContext()
            : TaskScheduler.Default;

    private void ZbudujDrzewo(string? fraza)
    {
        // The catalog filter is applied first and the blockers filter second; the resulting ids
        // are then matched case-insensitively.
        var widoczne = _katalog.Filtruj(fraza);
        if (_tylkoBlokery)
            widoczne = widoczne.Where(d => d.JestBlokerem).ToArray();
        var dozwolone = new HashSet<string>(widoczne.Select(d => d.Id), StringComparer.OrdinalIgnoreCase);

        Kategorie.Clear();
        // Categories keep catalog order and empty ones are dropped. With a phrase every shown
        // category is expanded; without one only the first visible category is, so three matching
        // categories with no phrase leave only the first open.
        foreach (var kategoria in _katalog.Drzewo)
        {
            var pasujace = kategoria.Zadania
                .Where(d => dozwolone.Contains(d.Id))
                .Select(d => new ZadanieViewModel(d))
                .ToArray();

            if (pasujace.Length == 0)
                continue;

            var folder = new KategoriaViewModel(kategoria, pasujace)
            {
                Rozwinieta = !string.IsNullOrWhiteSpace(fraza) || Kategorie.Count == 0
            };
            Kategorie.Add(folder);
        }

        Powiadom(nameof(LiczbaZadan));
        Powiadom(nameof(WidocznychZadan));
        Powiadom(nameof(PokazKolejneZadanie));
        Powiadom(nameof(OpisKolejnegoZadania));
        // The tree now holds new task objects, so the selection is checked by id rather than by
        // reference.
        PrzypnijZaznaczenieDoWidoku();
    }

    /// <summary>
    /// Gdy filtr ukrył wybrane zadanie, wybiera pierwsze widoczne (albo żadne).
    /// </summary>
    private void PrzypnijZaznaczenieDoWidoku()
    {
        if (_wybraneZadanie is null)
            return;

        var widoczne = Kategorie.SelectMany(k => k.Zadania).ToArray();
        // A selection that is still visible is kept; otherwise the first visible task is selected,
        // or none, which also clears the parameter rows.
        if (widoczne.Any(z => string.Equals(z.Id, _wybraneZadanie.Id, StringComparison.OrdinalIgnoreCase)))
            return;

        WybraneZadanie = widoczne.FirstOrDefault();
    }

    private void Odswiez()
    {
        // Re-evaluates the commands whose enabled state depends on the selection, analysis, ticks,
        // result or plan. The licence, move and interrupt commands are refreshed where their own
        // state changes.
        AnalizujCommand.Odswiez();
        WykonajCommand.Odswiez();
        DodajDoPlanuCommand.Odswiez();
        EksportXlsxCommand.Odswiez();
        EksportRaportuCommand.Odswiez();
        UsunZPlanuCommand.Odswiez();
        ZapiszProfilCommand.Odswiez();
        ZapiszUndoCommand.Odswiez();
        NastepneZadanieCommand.Odswiez();
        KolejneZadanieCommand.Odswiez();
    }

    private void PokazBlad(Exception ex)
    {
        // The exception message goes to both the log and the message callback; the callback may be
        // null, in which case only the log receives it.
        Log.Err(ex.Message);
        PokazKomunikat?.Invoke(ex.Message);
    }
}
