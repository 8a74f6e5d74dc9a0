/*
 * Opens and owns one logged-in COM session on a dedicated STA thread wrapped by StaDispatcher.
 * Otworz validates the settings, logs workstation diagnostics and detects the company's product
 * line from its database. It then runs Polacz on the STA thread, which branches to PolaczNavireo
 * or PolaczGt and fills the name, operator and version properties. Callers later run work through
 * NaWatkuStaAsync. Dispose runs Zakoncz on the same thread and then stops it. On a failed login,
 * the partly built COM objects are released on the STA thread before that thread is disposed and
 * the exception is rethrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using InsERT;

namespace Priretia.MigrationAssistant.Sfera
{
    /// <summary>
    /// Jedna zalogowana sesja Sfery; pracuje wyłącznie na wątku STA.
    /// Połączenie nie jest bezstanowe - COM wymaga tego samego wątku przez cały czas
    /// życia sesji, stąd własny STA dedykowany tej sesji.
    /// </summary>
    public sealed class SferaSession : ISferaSession
    {
        /// <summary>
        /// Created per session in Otworz and disposed by this class, both after a failed open and
        /// in Dispose.
        /// </summary>
        private readonly StaDispatcher _sta;
        private readonly ITaskLogger _log;

        // operacje na obiektach COM zawsze na wątku STA
        private GT _gt;
        /// <summary>
        /// Only ever nulled here, never released directly. Release goes through the Subiekt wrapper
        /// in _handlowa, which wraps the object obtained from it.
        /// </summary>
        private InsERT.Aplikacja _aplikacja;
        private IAplikacjaHandlowa _handlowa;
        /// <summary>
        /// Set at the start of Dispose. A second Dispose therefore returns at once, and Zalogowana
        /// and SprawdzStan report the session as closed even if shutdown failed.
        /// </summary>
        private bool _zwolniona;

        private SferaSession(StaDispatcher sta, ITaskLogger log)
        {
            _sta = sta;
            _log = log;
        }

        // Licencja Sfery siedzi w podmiocie, nie w programie.
        private const uint BrakLicencjiWPodmiocie = 0x800411F2u;
        /// <summary>
        /// ToBrakLicencji matches both licence codes. Only BrakLicencjiWPodmiocie gets the extended
        /// explanation in OpiszBladLogowania; LicencjaSferyWygasla falls through to its default
        /// message.
        /// </summary>
        private const uint LicencjaSferyWygasla = 0x80041262u;
        private const uint KlasaNiezarejestrowana = 0x80040154u;   // REGDB_E_CLASSNOTREG - ProgID bez CLSID

        /// <summary>
        /// True only between a completed Polacz and Dispose. ZwolnijPoBledzie and Zakoncz both
        /// clear _handlowa.
        /// </summary>
        public bool Zalogowana => !_zwolniona && _handlowa != null;

        /// <summary>Nazwa zalogowanego podmiotu.</summary>
        public string PodmiotNazwa { get; private set; }

        /// <summary>Nazwa operatora, na którym zalogowała się Sfera.</summary>
        public string OperatorNazwa { get; private set; }

        /// <summary>Wersja produktu.</summary>
        public string Wersja { get; private set; }

        /// <summary>Identyfikator wątku STA, na którym są wykonywane wszystkie prace.</summary>
        public int WatekStaId => _sta.WatekId;

        /// <summary>Linia produktu uruchomionego silnika — pierwszeństwo przed nazwą w konfiguracji.</summary>
        public LiniaErp Linia { get; private set; }

        /// <summary>
        /// Czy ta instancja silnika pracuje bez okna programu (sesja w tle).
        /// </summary>
        public bool PracujeWTle { get; private set; }

        /// <summary>Silnik zalogowany w programie na tym operatorze (<c>Subiekt</c> albo <c>Navireo</c>).</summary>
        internal IAplikacjaHandlowa Aplikacja
        {
            get
            {
                // Throws instead of returning null when no login has completed or when Zakoncz or
                // ZwolnijPoBledzie has cleared the wrapper.
                if (_handlowa == null) throw new InvalidOperationException("Sesja Sfery nie jest zalogowana.");
                return _handlowa;
            }
        }

        public static SferaSession Otworz(SferaSettings ustawienia, ITaskLogger log)
        {
            if (ustawienia == null) throw new ArgumentNullException(nameof(ustawienia));
            // Sprawdz throws before any thread is created, so missing server, database or operator
            // values cost no STA thread.
            ustawienia.Sprawdz();

            var sta = new StaDispatcher("Sfera-STA");
            var sesja = new SferaSession(sta, log);
            // Diagnostics and line detection run on the calling thread; only the COM login itself
            // is marshalled to the STA thread.
            if (log != null) log.Inf("Sfera: " + DiagnostykaStanowiska.Opis());

            // Line detection opens its own SQL connection. A Nieznana result is not fatal: Polacz
            // treats it like SubiektGt.
            var linia = RozpoznanieLinii.Linia(ustawienia, out var powodRozpoznania);
            if (linia == LiniaErp.Nieznana && log != null)
                log.Wrn($"Sfera: nie ustaliłem linii podmiotu {ustawienia.Baza} ({powodRozpoznania ?? "brak powodu"}). Idę wejściem linii GT.");
            if (log != null) log.Inf($"Sfera: podmiot {ustawienia.Baza} to linia {Nazwa(linia)}.");

            try
            {
                // sesja na wątku, który ją zamyka - inaczej wielowątkowy apartament ją rozwali
                sta.WykonajTeraz(() => sesja.Polacz(ustawienia, linia), TimeSpan.FromSeconds(300));
            }
            catch
            {
                // Sprzątamy na wątku STA; wątek STA nie może zostać osierocony.
                try { sta.WykonajTeraz(sesja.ZwolnijPoBledzie, TimeSpan.FromSeconds(30)); }
                catch { /* wątek nie ruszył */ }
                // Disposing the dispatcher after cleanup ends the dedicated thread. What
                // WykonajTeraz threw is rethrown as is, so the provider's ToBrakLicencji can still
                // walk its InnerException chain.
                sta.Dispose();
                throw;
            }

            if (log != null)
                log.Inf($"Sfera: {sesja.Wersja}; podmiot {sesja.PodmiotNazwa}; operator {sesja.OperatorNazwa}"
                        + (sesja.PracujeWTle ? "; sesja w tle" : "; sesja z oknem programu")
                        + $" → wątek STA #{sta.WatekId}");
            return sesja;
        }

        /// <summary>
        /// Wykonuje <paramref name="praca"/> na wątku STA i zwraca wynik.
        /// </summary>
        public Task<T> NaWatkuStaAsync<T>(Func<T> praca, CancellationToken ct)
        {
            // SprawdzStan runs on the caller's thread before anything is queued. A closed or
            // unlogged session therefore throws synchronously instead of returning a faulted task.
            SprawdzStan();
            return _sta.WykonajAsync(praca, ct);
        }

        /// <summary>Wykonuje pracę na wątku STA.</summary>
        public Task NaWatkuStaAsync(Action praca, CancellationToken ct)
        {
            SprawdzStan();
            return _sta.WykonajAsync(praca, ct);
        }

        public void Dispose()
        {
            // The flag is set before shutdown, so repeated calls do nothing. Errors from Zakoncz
            // are logged, not thrown, and the STA dispatcher is disposed in every case.
            if (_zwolniona) return;
            _zwolniona = true;
            try
            {
                _sta.WykonajTeraz(Zakoncz, TimeSpan.FromSeconds(30));
            }
            catch (Exception ex)
            {
                _log?.Wrn($"Sfera: zamknięcie sesji zgłosiło błąd: {ex.Message}");
            }
            finally
            {
                _sta.Dispose();
            }
        }

        // ---- połączenie (wątek STA) -----------------------------------------

        private void Polacz(SferaSettings ustawienia, LiniaErp linia)
        {
            Linia = linia;

            // Only Navireo goes to PolaczNavireo; SubiektGt and Nieznana both take PolaczGt.
            if (linia == LiniaErp.Navireo)
            {
                // Navireo nie ma okna w ogóle — nie ma czego pokazywać ani chować.
                PracujeWTle = true;
                PolaczNavireo(ustawienia);
            }
            else
            {
                PolaczGt(ustawienia);
            }

            // _handlowa is non-null here, because both connect methods either set it or throw.
            PodmiotNazwa = _handlowa.PodmiotNazwa;
            OperatorNazwa = _handlowa.OperatorNazwa;
            Wersja = _handlowa.Wersja;
        }

        private void PolaczNavireo(SferaSettings ustawienia)
        {
            var navireo = new Navireo();
            try
            {
                // Arguments are passed by position. The two empty strings and the second
                // mixed-authentication value fill the slots between the database name and the
                // operator.
                navireo.Zaloguj(
                    ustawienia.Serwer,
                    ustawienia.AutentykacjaWindows ? AutentykacjaEnum.gtaAutentykacjaWindows : AutentykacjaEnum.gtaAutentykacjaMieszana,
                    ustawienia.Uzytkownik ?? string.Empty,
                    ustawienia.UzytkownikHaslo ?? string.Empty,
                    ustawienia.Baza,
                    string.Empty,
                    string.Empty,
                    AutentykacjaEnum.gtaAutentykacjaMieszana,
                    ustawienia.Operator,
                    ustawienia.OperatorHaslo ?? string.Empty
                );
            }
            catch (Exception)
            {
                // The new COM object is released here because no wrapper owns it yet. Once it is
                // wrapped, NavireoAplikacja.Dispose releases it.
                Marshal.ReleaseComObject(navireo);
                throw;
            }

            _handlowa = new NavireoAplikacja(navireo);
        }

        private void PolaczGt(SferaSettings ustawienia)
        {
            // Hasło idzie w GT jako hasło zaszyfrowane przez Dodatki.Szyfruj
            var dodatki = new Dodatki();
            try
            {
                // Passwords are encrypted with Szyfruj before assignment. A null or empty password
                // is sent as an empty string without encryption.
                _gt = new GT
                {
                    Produkt = ProduktEnum.gtaProduktSubiekt,
                    Serwer = ustawienia.Serwer,
                    Baza = ustawienia.Baza,
                    Operator = ustawienia.Operator,
                    OperatorHaslo = Zaszyfruj(dodatki, ustawienia.OperatorHaslo)
                };

                if (ustawienia.AutentykacjaWindows)
                {
                    _gt.Autentykacja = AutentykacjaEnum.gtaAutentykacjaWindows;
                }
                else
                {
                    _gt.Autentykacja = AutentykacjaEnum.gtaAutentykacjaMieszana;
                    _gt.Uzytkownik = ustawienia.Uzytkownik;
                    _gt.UzytkownikHaslo = Zaszyfruj(dodatki, ustawienia.UzytkownikHaslo);
                }
            }
            finally
            {
                // The helper object is released whether or not setup succeeded. If setup throws
                // after _gt is assigned, ZwolnijPoBledzie releases _gt.
                Marshal.ReleaseComObject(dodatki);
            }

            // With WTle set, background mode 5 is tried first, and any failure there falls back to
            // window mode 1. Without WTle, only window mode is tried.
            if (ustawienia.WTle)
            {
                var z_tlaem = SprobujUruchomicGt(tryb: 5); // tlo
                if (z_tlaem == null)
                {
                    PracujeWTle = true;
                    return;
                }
                _log?.Inf($"Sfera nie wpuściła sesji w tle ({z_tlaem.Message}) — loguję się z oknem programu.");
            }

            var zOknem = SprobujUruchomicGt(tryb: 1); // z oknem
            // On success in window mode the program window is hidden at once, so neither mode
            // leaves a visible window. PracujeWTle still records which mode succeeded.
            if (zOknem == null)
            {
                PracujeWTle = false;
                _handlowa.UkryjOkno();
                return;
            }

            // Only COM errors get a translated message. Others, such as the
            // InvalidOperationException built by SprobujUruchomicGt, are thrown as they are.
            // ponowionoZOknem equals WTle, because with WTle both modes have been tried by this
            // point.
            if (zOknem is COMException com)
                throw OpiszBladLogowania(com, ustawienia, ponowionoZOknem: ustawienia.WTle);
            throw zOknem;
        }

        /// <summary>
        /// Jedna próba uruchomienia Subiekta przez GT w podanym trybie;
        /// zwraca błąd albo <c>null</c>, gdy sesja jest gotowa.
        /// </summary>
        private Exception SprobujUruchomicGt(int tryb)
        {
            try
            {
                // Each attempt overwrites _aplikacja and _handlowa. A result that is not a
                // Subiekt, or that has no company name, is reported as an error in the same way as
                // a thrown exception.
                _aplikacja = _gt.Uruchom(0, tryb);
                if (_aplikacja == null) return new InvalidOperationException("Sfera nie zwróciła obiektu aplikacji.");

                var subiekt = _aplikacja as Subiekt;
                if (subiekt == null) return new InvalidOperationException("Zalogowana aplikacja nie jest Subiektem — Sfera uruchomiła inny produkt.");

                _handlowa = new SubiektAplikacja(subiekt);
                if (string.IsNullOrEmpty(_handlowa.PodmiotNazwa))
                    return new InvalidOperationException("Sfera nie podała nazwy podmiotu.");

                return null;
            }
            catch (Exception ex)
            {
                // Only a thrown exception disposes the wrapper here; the wrapper's Dispose
                // releases the Subiekt COM object.
                if (_handlowa != null) { _handlowa.Dispose(); _handlowa = null; }
                _aplikacja = null;
                return ex;
            }
        }

        // ---- licencja Sfery -------------------------------------------------

        /// <summary>
        /// Czy rzut <see cref="COMException"/> to odmowa licencji Sfery
        /// (brak w podmiocie lub wygasła licencja).
        /// </summary>
        internal static bool ToBrakLicencji(Exception ex)
        {
            // The whole InnerException chain is walked, so a licence COMException still counts
            // when it is wrapped, for example inside the InvalidOperationException that
            // OpiszBladLogowania builds around it.
            for (var e = ex; e != null; e = e.InnerException)
            {
                // HResult is cast to uint so it can be compared with the unsigned constants, since
                // as an int these codes are negative.
                if (e is COMException com && ((uint)com.HResult == BrakLicencjiWPodmiocie
                                              || (uint)com.HResult == LicencjaSferyWygasla))
                    return true;
            }
            return false;
        }

        private static Exception OpiszBladLogowania(COMException ex, SferaSettings ustawienia, bool ponowionoZOknem)
        {
            // Label of server, database and operator reused in every message; no password goes
            // into it.
            var podmiot = $"{ustawienia.Serwer} / {ustawienia.Baza}, operator {ustawienia.Operator}";

            switch ((uint)ex.HResult)
            {
                case KlasaNiezarejestrowana:
                    return new InvalidOperationException(
                        "Sfera nie jest zarejestrowana na tym stanowisku albo proces nie jest x86 " +
                        $"({podmiot}). Program musi być zbudowany dla x86 i mieć zainstalowanego Subiekta GT z aktywną Sferą." +
                        Environment.NewLine + Environment.NewLine +
                        DiagnostykaStanowiska.Opis(), ex);
                case BrakLicencjiWPodmiocie:
                    var opis = DiagnostykaStanowiska.Opis() + Environment.NewLine + Environment.NewLine +
                        $"Sfera odpowiedziała: brak ważnej licencji Sfery i/lub Subiekta GT w podmiocie ({podmiot}).";
                    // The activation hint is added only when the ProgID is registered at all. This
                    // reads the registry again, separately from the Opis call just above.
                    if (DiagnostykaStanowiska.StanowiskoObsluguje())
                    {
                        opis += Environment.NewLine + Environment.NewLine +
                            "Licencja jest zapisana w PODMIOCIE, nie w programie — aktywacja w innym podmiocie niczego tu nie zmienia. " +
                            "Sfera wymaga dwóch rzeczy naraz: licencji Sfery oraz ważnej licencji produktu handlowego tej samej linii (Subiekt GT). " +
                            "Podmiot w wersji demonstracyjnej lub testowej zwykle ma Sferę nieaktywowaną albo z wygasłym okresem testowym. " +
                            "Zaloguj się do tego podmiotu w Subiekcie GT i aktywuj w nim Sferę (oraz Subiekta GT), potem uruchom zadanie ponownie.";
                    }
                    if (ponowionoZOknem)
                        opis += Environment.NewLine + Environment.NewLine + "Program próbował już obu trybów: w tle i z oknem programu — odmowa dotyczy więc licencji, a nie sposobu uruchomienia.";
                    return new InvalidOperationException(opis, ex);
                default:
                    return new InvalidOperationException(
                        $"Sfera: logowanie nie powiodło się ({podmiot}). {ex.Message} [HRESULT 0x{(uint)ex.HResult:X8}]" +
                        Environment.NewLine + Environment.NewLine +
                        DiagnostykaStanowiska.Opis(), ex);
            }
        }

        private static string Nazwa(LiniaErp linia)
        {
            switch (linia)
            {
                case LiniaErp.SubiektGt: return "Subiekt GT";
                case LiniaErp.Navireo:   return "Navireo";
                // Nieznana and any other value share the default text, matching Polacz, which
                // takes the GT path for them.
                default:                 return "nierozpoznana (idę ścieżką GT)";
            }
        }

        private static string Zaszyfruj(Dodatki dodatki, string haslo)
        {
            // Null and empty both give an empty string without calling Szyfruj.
            if (!string.IsNullOrEmpty(haslo)) return dodatki.Szyfruj(haslo);
            return string.Empty;
        }

        /// <summary>
        /// Sprzątanie po błędzie logowania — wyłącznie na wątku STA.
        /// </summary>
        private void ZwolnijPoBledzie()
        {
            // Unlike Zakoncz, this does not call the program's Zakoncz. It only disposes the
            // wrapper and releases _gt.
            if (_handlowa != null) { _handlowa.Dispose(); _handlowa = null; }
            _aplikacja = null;
            if (_gt != null) { Marshal.ReleaseComObject(_gt); _gt = null; }
        }

        /// <summary>
        /// Kończy pracę programu i zwalnia obiekty COM — wyłącznie na wątku STA.
        /// </summary>
        private void Zakoncz()
        {
            if (_handlowa != null)
            {
                // The wrapper is disposed and cleared even when the program's Zakoncz throws. That
                // exception then leaves this method before _gt is released and reaches Dispose,
                // which logs it.
                try { _handlowa.Zakoncz(); }
                finally { _handlowa.Dispose(); _handlowa = null; }
            }

            _aplikacja = null;

            if (_gt != null) { Marshal.ReleaseComObject(_gt); _gt = null; }

            _log?.Inf("Sfera: sesja zamknięta.");
        }

        private void SprawdzStan()
        {
            // Closed is checked before logged-in, so a disposed session reports
            // ObjectDisposedException rather than InvalidOperationException.
            if (_zwolniona) throw new ObjectDisposedException(nameof(SferaSession), "Sesja Sfery została zamknięta.");
            if (_handlowa == null) throw new InvalidOperationException("Sesja Sfery nie jest zalogowana.");
        }
    }
}
