/*
 * Drives a login window for a SQL Server database: it fills server suggestions from saved data or
 * application settings, discovers servers on the network, lists candidate databases on a chosen
 * server, then loads that database's operators and checks write rights. Changing the server,
 * authentication, login or password drops the database list and the connection, while changing the
 * database drops only the connection. Each step must therefore be redone in order: server,
 * database list, database, operator. Two flags drive the computed properties the view binds to:
 * one says the list was read from the server, the other that a database is open. The final choice
 * is copied into AppSettings and can be persisted through two stores, one for login data and one
 * for the password.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.App.Bootstrap;
using Priretia.MigrationAssistant.Data;

namespace Priretia.MigrationAssistant.App.ViewModels
{
    public sealed class LogowanieViewModel : ObservableObject
    {
        /// <summary>
        /// Holds the remembered login choice; it is read once during construction and written or
        /// cleared by ZapamietajWybor.
        /// </summary>
        private readonly LogowanieStore _sklep;
        /// <summary>
        /// Keeps the SQL password apart from the other login data; it is used only with SQL
        /// authentication.
        /// </summary>
        private readonly HasloSqlStore _sklepHasla;

        /// <summary>
        /// Builds the password store from the same settings that are passed on to the main
        /// constructor.
        /// </summary>
        public LogowanieViewModel(LogowanieStore sklep, AppSettings ustawienia)
            : this(sklep, new HasloSqlStore(ustawienia), ustawienia)
        {
        }

        private string _serwer = string.Empty;
        private string _baza = string.Empty;
        private bool _autentykacjaWindows = true;
        private string _login = string.Empty;
        private string _haslo = string.Empty;
        private string? _operator;
        private string _operatorHaslo = string.Empty;
        private bool _tylkoAnaliza;
        private bool _zapamietaj = true;
        private bool _zapamietajHaslo;
        private bool _zajety;
        private string _status = string.Empty;
        private StanLogowania _stan;
        private bool _polaczenieRozwiniete = true;
        /// <summary>
        /// Set once the chosen database's operators are loaded; cleared by Rozlacz.
        /// </summary>
        private bool _polaczonoZBaza;
        /// <summary>
        /// True while Podmioty holds a list actually read from the server, rather than just the
        /// remembered database name.
        /// </summary>
        private bool _podmiotyZSerwera;
        /// <summary>
        /// Operator name from saved data or settings, used as the fallback when Operator is still
        /// empty at the moment operators are loaded.
        /// </summary>
        private string? _proponowanyOperator;
        /// <summary>
        /// Set while OdswiezPodmiotyAsync rewrites Podmioty and picks Baza, so the Baza setter does
        /// not raise PodmiotWskazany for a programmatic choice.
        /// </summary>
        private bool _przepisywanieListyPodmiotow;
        /// <summary>
        /// True when the store had nothing saved; StartAsync then only scans quietly and prompts
        /// instead of connecting.
        /// </summary>
        private bool _pierwszeUruchomienie;

        public LogowanieViewModel(LogowanieStore sklep, HasloSqlStore sklepHasla, AppSettings ustawienia)
        {
            _sklep = sklep ?? throw new ArgumentNullException(nameof(sklep));
            _sklepHasla = sklepHasla ?? throw new ArgumentNullException(nameof(sklepHasla));
            if (ustawienia == null) throw new ArgumentNullException(nameof(ustawienia));

            Serwery = new ObservableCollection<string>();
            Podmioty = new ObservableCollection<string>();
            Operatorzy = new ObservableCollection<OperatorPodmiotu>();

            // Must run after the collections exist because it fills Serwery and Podmioty; it
            // writes backing fields directly, so no setter side effects or notifications fire
            // during construction.
            WczytajPoczatkowe(ustawienia);
        }

        public ObservableCollection<string> Serwery { get; }
        public ObservableCollection<string> Podmioty { get; }
        public ObservableCollection<OperatorPodmiotu> Operatorzy { get; }

        public string Serwer
        {
            get => _serwer;
            set
            {
                // Any real change of server makes the database list and the connection stale.
                if (!Ustaw(ref _serwer, value)) return;
                UniewaznijListePodmiotow();
            }
        }

        /// <summary>
        /// Zgłaszane, gdy użytkownik wskaże podmiot z listy odczytanej z serwera.
        /// </summary>
        public event EventHandler? PodmiotWskazany;

        public string Baza
        {
            get => _baza;
            set
            {
                if (!Ustaw(ref _baza, value)) return;
                // Picking a different database always closes the current connection, even when the
                // name comes from the list.
                Rozlacz();
                // The event fires only for a non-programmatic choice of a name present in a
                // server-read list; names typed outside the list raise nothing.
                if (_przepisywanieListyPodmiotow) return;
                if (!_podmiotyZSerwera || string.IsNullOrWhiteSpace(_baza)) return;
                if (!Podmioty.Contains(_baza)) return;
                PodmiotWskazany?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool AutentykacjaWindows
        {
            get => _autentykacjaWindows;
            set
            {
                if (!Ustaw(ref _autentykacjaWindows, value)) return;
                // AutentykacjaSql is the negation of this field, so it is notified alongside it.
                Powiadom(nameof(AutentykacjaSql));
                Powiadom(nameof(EtykietaPolaczenia));
                UniewaznijListePodmiotow();
            }
        }

        public bool AutentykacjaSql => !_autentykacjaWindows;

        public string Login
        {
            get => _login;
            set
            {
                if (!Ustaw(ref _login, value)) return;
                UniewaznijListePodmiotow();
            }
        }

        public string Haslo
        {
            get => _haslo;
            set
            {
                if (!Ustaw(ref _haslo, value)) return;
                UniewaznijListePodmiotow();
            }
        }

        public string? Operator
        {
            get => _operator;
            set
            {
                if (!Ustaw(ref _operator, value)) return;
                Powiadom(nameof(MoznaZalogowac));
                PowiadomOKrokach();
            }
        }

        public string OperatorHaslo
        {
            get => _operatorHaslo;
            set => Ustaw(ref _operatorHaslo, value);
        }

        public bool TylkoAnaliza
        {
            get => _tylkoAnaliza;
            set => Ustaw(ref _tylkoAnaliza, value);
        }

        public bool Zapamietaj
        {
            get => _zapamietaj;
            set
            {
                if (!Ustaw(ref _zapamietaj, value)) return;
                // Turning remembering off also turns off remembering the password, so a password
                // is never kept without the rest.
                if (!_zapamietaj) ZapamietajHaslo = false;
            }
        }

        public bool ZapamietajHaslo
        {
            get => _zapamietajHaslo;
            set => Ustaw(ref _zapamietajHaslo, value);
        }

        public bool Zajety
        {
            get => _zajety;
            private set
            {
                // Both availability flags depend on Zajety, so they are re-evaluated each time it
                // flips.
                if (!Ustaw(ref _zajety, value)) return;
                Powiadom(nameof(MoznaZalogowac));
                Powiadom(nameof(MoznaCzytacOperatorow));
            }
        }

        public string Status
        {
            get => _status;
            private set => Ustaw(ref _status, value);
        }

        public StanLogowania Stan
        {
            get => _stan;
            private set => Ustaw(ref _stan, value);
        }

        /// <summary>
        /// Rozwinięty blok połączenia albo tylko jednowierszowe podsumowanie.
        /// </summary>
        public bool PolaczenieRozwiniete
        {
            get => _polaczenieRozwiniete;
            set
            {
                if (!Ustaw(ref _polaczenieRozwiniete, value)) return;
                Powiadom(nameof(EtykietaPolaczenia));
            }
        }

        /// <summary>
        /// Expanded shows a header; collapsed shows the database name only when connected and a
        /// database is set, otherwise a prompt to set up the connection.
        /// </summary>
        public string EtykietaPolaczenia =>
            PolaczenieRozwiniete
                ? "▾   Połączenie z bazą danych"
                : _polaczonoZBaza && !string.IsNullOrWhiteSpace(Baza)
                    ? "▸   Połączenie: " + Baza + "   (kliknij, aby zmienić)"
                    : "▸   Ustaw połączenie z bazą danych";

        /// <summary>
        /// PolaczonoZPodmiotem and PodmiotOtwarty both mirror the same open-database flag.
        /// </summary>
        public bool PolaczonoZPodmiotem => _polaczonoZBaza;
        public bool SerwerPotwierdzony => _podmiotyZSerwera;
        public bool PodmiotOtwarty => _polaczonoZBaza;

        private void PowiadomOKrokach()
        {
            Powiadom(nameof(SerwerPotwierdzony));
            Powiadom(nameof(PodmiotOtwarty));
            Powiadom(nameof(EtykietaPolaczenia));
        }

        public string PodpowiedzOperatora =>
            !_polaczonoZBaza ? "najpierw połącz się z podmiotem"
            : "wskaż operatora podmiotu";

        /// <summary>
        /// True when a server list was read, a database is set and no operators are loaded yet.
        /// </summary>
        public bool MoznaPominacEnumeracje =>
            _podmiotyZSerwera && !string.IsNullOrWhiteSpace(Baza) && Operatorzy.Count == 0;

        public bool MoznaCzytacOperatorow =>
            !Zajety && !string.IsNullOrWhiteSpace(Serwer) && !string.IsNullOrWhiteSpace(Baza);

        /// <summary>
        /// Login needs an idle view plus server, database and operator; the operator is only kept
        /// after operators load successfully.
        /// </summary>
        public bool MoznaZalogowac =>
            !Zajety
            && !string.IsNullOrWhiteSpace(Serwer)
            && !string.IsNullOrWhiteSpace(Baza)
            && !string.IsNullOrWhiteSpace(Operator);

        private void WczytajPoczatkowe(AppSettings ustawienia)
        {
            var zapamietane = _sklep.Wczytaj();
            _pierwszeUruchomienie = zapamietane.Pusty;

            if (!zapamietane.Pusty)
            {
                _serwer = zapamietane.Serwer;
                _baza = zapamietane.Baza;
                _autentykacjaWindows = zapamietane.AutentykacjaWindows;
                _login = zapamietane.Login;
                _proponowanyOperator = PustyNaNull(zapamietane.Operator);
                _tylkoAnaliza = zapamietane.TylkoAnaliza;
                _zapamietajHaslo = zapamietane.ZapamietajHaslo;
            }
            else
            {
                // Pierwsze uruchomienie: wartości z ustawień aplikacji.
                _serwer = ustawienia.Serwer ?? string.Empty;
                _baza = ustawienia.Baza ?? string.Empty;
                // On first run, Windows authentication is chosen exactly when no analysis login is
                // configured.
                _autentykacjaWindows = string.IsNullOrWhiteSpace(ustawienia.LoginAnalizy);
                _login = ustawienia.LoginAnalizy ?? string.Empty;
                _proponowanyOperator = PustyNaNull(ustawienia.OperatorGt);
                _tylkoAnaliza = ustawienia.TylkoAnaliza;
            }

            // The candidates always include the fallback instance, so Serwery is never empty here
            // and a blank server gets the first candidate.
            foreach (var kandydat in Podpowiedzi(_serwer))
                Serwery.Add(kandydat);

            if (string.IsNullOrWhiteSpace(_serwer) && Serwery.Count > 0)
                _serwer = Serwery[0];

            if (!string.IsNullOrWhiteSpace(_baza))
                Podmioty.Add(_baza);

            // The password is read only for SQL authentication with remembering on; a missing
            // entry becomes an empty string.
            if (_zapamietajHaslo && !_autentykacjaWindows)
                _haslo = _sklepHasla.Wczytaj(_serwer, _login) ?? string.Empty;
        }

        private static string? PustyNaNull(string? wartosc) =>
            string.IsNullOrWhiteSpace(wartosc) ? null : wartosc;

        /// <summary>
        /// Podpowiedzi: zapamiętany serwer, instancje lokalne i klasyczna instancja InsERT-a.
        /// </summary>
        private static IEnumerable<string> Podpowiedzi(string zapamietany)
        {
            // Order is remembered server, then local instances, then the fallback; duplicates are
            // skipped with the list's default string equality, which is case-sensitive.
            var zbior = new List<string>();
            if (!string.IsNullOrWhiteSpace(zapamietany))
                zbior.Add(zapamietany);

            foreach (var instancja in OdkrywanieGt.InstancjeLokalne())
            {
                if (!zbior.Contains(instancja))
                    zbior.Add(instancja);
            }

            // Zapasowa: klasyczna instancja nazwana InsERT-a.
            if (!zbior.Contains(".\\INSERTGT"))
                zbior.Add(".\\INSERTGT");

            return zbior;
        }

        public async Task StartAsync(CancellationToken ct)
        {
            // First run: scan quietly to fill suggestions, then prompt the user instead of
            // attempting a connection.
            if (_pierwszeUruchomienie)
            {
                await SkanujSiecAsync(ct, cicho: true);
                UstawStatus("Podaj serwer SQL i sposób logowania, potem kliknij „Połącz”.", StanLogowania.Neutralny);
                return;
            }

            if (!string.IsNullOrWhiteSpace(Serwer))
            {
                // With a known server, a quiet refresh may open the database straight away; if it
                // does, no network scan is needed.
                await OdswiezPodmiotyAsync(cicho: true, ct);
                if (_polaczonoZBaza)
                    return;
            }

            // Otherwise scan the network, then retry the server once more quietly.
            await SkanujSiecAsync(ct);

            if (!_polaczonoZBaza && !string.IsNullOrWhiteSpace(Serwer))
                await OdswiezPodmiotyAsync(cicho: true, ct);
        }

        public async Task SkanujSiecAsync(CancellationToken ct, bool cicho = false)
        {
            if (!cicho)
                UstawStatus("Szukam serwerów SQL w sieci…", StanLogowania.Neutralny);

            IReadOnlyList<string> znalezione;
            try
            {
                // Discovery runs on the thread pool and races a six-second delay; unless the
                // discovery task finishes first and completes successfully, the result is taken as
                // empty. Example: a scan needing ten seconds yields no servers after six.
                var zadanie = Task.Run(OdkrywanieGt.InstancjeWSieci, ct);
                var gotowe = await Task.WhenAny(zadanie, Task.Delay(TimeSpan.FromSeconds(6), ct));
                znalezione = gotowe != zadanie || zadanie.Status != TaskStatus.RanToCompletion
                    ? Array.Empty<string>()
                    : zadanie.Result;
            }
            catch (OperationCanceledException)
            {
                // Cancellation reaches the caller; any other failure just means no servers were
                // found.
                throw;
            }
            catch (Exception)
            {
                znalezione = Array.Empty<string>();
            }

            // New names are appended; earlier suggestions are kept.
            foreach (var s in znalezione)
            {
                if (!Serwery.Contains(s))
                    Serwery.Add(s);
            }

            // No status is set once a database is open or in quiet mode, so a scan does not
            // overwrite the connection message.
            if (_polaczonoZBaza || cicho)
                return;

            if (znalezione.Count > 0)
                UstawStatus("Znaleziono " + znalezione.Count + " serwer(ów). Wskaż serwer i podmiot.", StanLogowania.Neutralny);
            else
                UstawStatus("Nie znaleziono serwerów w sieci — wpisz serwer ręcznie.", StanLogowania.Neutralny);
        }

        public async Task OdswiezPodmiotyAsync(bool cicho, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(Serwer))
            {
                UstawStatus("Podaj serwer SQL.", StanLogowania.Neutralny);
                return;
            }

            // Remembers the current choice so it can be restored if the refreshed list still
            // contains it.
            var zachowajBaze = Baza;

            IReadOnlyList<string> bazy;
            // Zajety is reset in finally, so the buttons re-enable after success, failure and
            // cancellation alike.
            Zajety = true;
            try
            {
                UstawStatus("Szukam podmiotów na serwerze…", StanLogowania.Neutralny);
                bazy = await OdkrywanieGt.BazyPodmiotowAsync(Serwer, AutentykacjaWindows, Login, Haslo, ct);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // A failed read drops any previous list and connection; quiet mode shows a neutral
                // hint instead of the error.
                UniewaznijListePodmiotow();
                UstawStatus(
                    cicho ? "Wskaż serwer i kliknij „Połącz”." : "Nie udało się połączyć: " + Opis(ex),
                    cicho ? StanLogowania.Neutralny : StanLogowania.Blad);
                return;
            }
            finally
            {
                Zajety = false;
            }

            // Suppresses PodmiotWskazany while Baza is set below; finally clears the flag even if
            // a handler throws.
            _przepisywanieListyPodmiotow = true;
            try
            {
                Podmioty.Clear();
                foreach (var b in bazy)
                    Podmioty.Add(b);

                // Keeps the previous database if the server still lists it, else auto-picks when
                // there is exactly one, else leaves it blank. Example: list A, B with previous C
                // gives an empty Baza and the prompt about 2 databases.
                if (!string.IsNullOrWhiteSpace(zachowajBaze) && bazy.Contains(zachowajBaze))
                    Baza = zachowajBaze;
                else if (bazy.Count == 1)
                    Baza = bazy[0];
                else
                    Baza = string.Empty;
            }
            finally
            {
                _przepisywanieListyPodmiotow = false;
            }

            _podmiotyZSerwera = true;
            PowiadomOKrokach();

            if (bazy.Count == 0)
            {
                // An empty result clears the server-read flag again, so SerwerPotwierdzony and
                // MoznaPominacEnumeracje stay false.
                UniewaznijListePodmiotow();
                UstawStatus(
                    cicho ? "Wskaż serwer i kliknij „Połącz”." : "Na tym serwerze nie ma baz InsERT-a (albo login ich nie widzi).",
                    cicho ? StanLogowania.Neutralny : StanLogowania.Blad);
                return;
            }

            if (!string.IsNullOrWhiteSpace(Baza))
            {
                // A chosen database goes straight on to loading its operators, which sets the
                // final status.
                await OdswiezOperatorowAsync(cicho, ct);
                return;
            }

            UstawStatus("Znaleziono " + bazy.Count + " podmiotów — wskaż, na którym pracujesz.", StanLogowania.Neutralny);
        }

        public async Task OdswiezOperatorowAsync(bool cicho, CancellationToken ct)
        {
            // Without both server and database there is nothing to open, so it returns without a
            // status.
            if (string.IsNullOrWhiteSpace(Serwer) || string.IsNullOrWhiteSpace(Baza))
                return;

            // Prefers the operator chosen now, falling back to the saved proposal.
            var zachowajOperatora = Operator ?? _proponowanyOperator;

            IReadOnlyList<OperatorPodmiotu> operatorzy;
            bool prawoZapisu;
            Zajety = true;
            try
            {
                UstawStatus("Wczytuję operatorów podmiotu…", StanLogowania.Neutralny);
                // Both queries share one busy period; a failure in either invalidates the list and
                // the connection.
                operatorzy = await OdkrywanieGt.OperatorzyAsync(Serwer, Baza, AutentykacjaWindows, Login, Haslo, ct);
                prawoZapisu = await OdkrywanieGt.MaPrawoZapisuAsync(Serwer, Baza, AutentykacjaWindows, Login, Haslo, ct);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                UniewaznijListePodmiotow();
                UstawStatus(
                    cicho ? "Wskaż podmiot i kliknij „Połącz”." : "Nie udało się otworzyć podmiotu: " + Opis(ex),
                    cicho ? StanLogowania.Neutralny : StanLogowania.Blad);
                return;
            }
            finally
            {
                Zajety = false;
            }

            Operatorzy.Clear();
            foreach (var o in operatorzy)
                Operatorzy.Add(o);

            // Names match case-insensitively, but the kept value is the remembered spelling; no
            // match leaves Operator empty so the user must pick.
            Operator = operatorzy.Any(o => string.Equals(o.Nazwa, zachowajOperatora, StringComparison.OrdinalIgnoreCase))
                ? zachowajOperatora
                : null;

            // Marked open only after operators are in place; collapsing the block then switches
            // the label to the one-line summary.
            _polaczonoZBaza = true;
            PowiadomOKrokach();
            Powiadom(nameof(MoznaZalogowac));
            Powiadom(nameof(MoznaCzytacOperatorow));
            Powiadom(nameof(PolaczonoZPodmiotem));
            Powiadom(nameof(PodpowiedzOperatora));

            PolaczenieRozwiniete = false;
            Powiadom(nameof(EtykietaPolaczenia));

            // A login without write rights forces analysis-only mode and ends with a warning; if
            // analysis mode was already on, the normal status below is shown.
            if (!prawoZapisu && !TylkoAnaliza)
            {
                // Login bez prawa zapisu — przełączamy na tryb analizy.
                TylkoAnaliza = true;
                UstawStatus("Podmiot " + Baza + " — ten login ma wyłącznie odczyt, więc włączyłem tryb analizy.", StanLogowania.Ostrzezenie);
                return;
            }

            // Zero operators still counts as connected but is reported as a warning.
            UstawStatus(
                "Podmiot " + Baza + " — połączono."
                    + (operatorzy.Count == 0 ? " Uwaga: brak aktywnych operatorów w bazie." : string.Empty),
                operatorzy.Count == 0 ? StanLogowania.Ostrzezenie : StanLogowania.Dobry);
        }

        /// <summary>Przenosi wybór z okna do ustawień.</summary>
        public void PrzeniesDo(AppSettings ustawienia)
        {
            if (ustawienia == null) throw new ArgumentNullException(nameof(ustawienia));

            // Server and database are trimmed; passwords are copied exactly as entered.
            ustawienia.Serwer = Serwer?.Trim();
            ustawienia.Baza = Baza?.Trim();
            ustawienia.TylkoAnaliza = TylkoAnaliza;

            // Windows authentication clears every SQL credential, so none carry over from earlier
            // settings.
            if (AutentykacjaWindows)
            {
                ustawienia.LoginAnalizy = null;
                ustawienia.HasloAnalizy = null;
                ustawienia.LoginZapisu = null;
                ustawienia.HasloZapisu = null;
            }
            else
            {
                ustawienia.LoginAnalizy = Login?.Trim();
                ustawienia.HasloAnalizy = Haslo;
                // Write credentials are filled only when writing is allowed; the analysis ones
                // always get the SQL login.
                ustawienia.LoginZapisu = TylkoAnaliza ? null : Login?.Trim();
                ustawienia.HasloZapisu = TylkoAnaliza ? null : Haslo;
            }

            ustawienia.OperatorGt = Operator?.Trim();
            ustawienia.OperatorGtHaslo = OperatorHaslo ?? string.Empty;
        }

        public void ZapamietajWybor()
        {
            // Switching remembering off erases both the saved choice and the saved password.
            if (!Zapamietaj)
            {
                _sklep.Wyczysc();
                _sklepHasla.Wyczysc();
                return;
            }

            // The password is stored only for SQL authentication with its option on; otherwise any
            // earlier stored password is erased.
            if (ZapamietajHaslo && !AutentykacjaWindows)
                _sklepHasla.Zapisz(Serwer?.Trim(), Login?.Trim(), Haslo);
            else
                _sklepHasla.Wyczysc();

            // The record holds no passwords at all; under Windows authentication the login is
            // saved blank.
            _sklep.Zapisz(new DaneLogowania
            {
                Serwer = Serwer?.Trim() ?? string.Empty,
                Baza = Baza?.Trim() ?? string.Empty,
                AutentykacjaWindows = AutentykacjaWindows,
                Login = AutentykacjaWindows ? string.Empty : Login?.Trim() ?? string.Empty,
                Operator = Operator?.Trim() ?? string.Empty,
                TylkoAnaliza = TylkoAnaliza,
                ZapamietajHaslo = ZapamietajHaslo && !AutentykacjaWindows
            });
        }

        /// <summary>
        /// Closing the connection clears loaded operators and re-expands the block so the user can
        /// choose again; the server-read list is kept.
        /// </summary>
        private void Rozlacz()
        {
            _polaczonoZBaza = false;
            PowiadomOKrokach();
            Operatorzy.Clear();

            PolaczenieRozwiniete = true;

            Powiadom(nameof(MoznaZalogowac));
            Powiadom(nameof(MoznaCzytacOperatorow));
            Powiadom(nameof(EtykietaPolaczenia));
            Powiadom(nameof(PolaczonoZPodmiotem));
            Powiadom(nameof(PodpowiedzOperatora));
        }

        /// <summary>
        /// Drops the server-read flag as well as the connection; used when the server or
        /// credentials change or a read fails.
        /// </summary>
        private void UniewaznijListePodmiotow()
        {
            _podmiotyZSerwera = false;
            Rozlacz();
            PowiadomOKrokach();
        }

        private void UstawStatus(string tekst, StanLogowania stan)
        {
            Status = tekst;
            Stan = stan;
        }

        /// <summary>
        /// SQL errors with the listed numbers get a short user hint; other SQL errors and non-SQL
        /// exceptions show their own message.
        /// </summary>
        private static string Opis(Exception ex)
        {
            if (ex is not SqlException sql)
                return ex.Message;

            return sql.Number switch
            {
                -1 or 53 => "nie ma kontaktu z serwerem — sprawdź nazwę instancji i czy SQL działa.",
                18456 => "serwer odrzucił login lub hasło.",
                4060 => "ten login nie ma dostępu do wskazanej bazy.",
                _ => sql.Message
            };
        }
    }
}
