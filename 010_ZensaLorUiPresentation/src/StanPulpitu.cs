using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Pulpit z listą licencji i ich stanami. Licencje pobiera z IZrodloLicencji,
    /// nie wiedząc, skąd je ono bierze.
    /// </summary>
    public sealed class StanPulpitu : ObiektObserwowalny, IDisposable
    {
        private const string KodBrakuLicencji = "NO_LICENSE";

        private const string BrakLicencjiDoSynchronizacji =
            "Nie ma jeszcze licencji, którą można zsynchronizować. Kup licencję albo uruchom wersję demo w tym oknie.";

        private readonly IZrodloLicencji _zrodlo;
        private readonly IKatalogOfert? _katalog;
        private string? _komunikat;
        private bool _moznaPonowic;
        private bool _pobranoChocRaz;
        private ZakladkaPulpitu _zakladka;

        public StanPulpitu(IZrodloLicencji zrodlo, IKatalogOfert? katalog = null)
        {
            _zrodlo = zrodlo ?? throw new ArgumentNullException(nameof(zrodlo));
            _katalog = katalog;
            // Each command is disabled while the other runs. Synchronizuj is also disabled once it
            // is known there is no license.
            Odswiez = new Polecenie(anulowanie => WczytajAsync(false, anulowanie), () => !Synchronizuj.Trwa);

            Synchronizuj = new Polecenie(
                anulowanie => WczytajAsync(true, anulowanie),
                () => !Odswiez.Trwa && !WiadomoZeNieMaLicencji);
            Odswiez.StanTrwaniaZmieniony += PoZmianieTrwania;
            Synchronizuj.StanTrwaniaZmieniony += PoZmianieTrwania;
        }

        /// <summary>Zakładka pokazywana na pulpicie.</summary>
        public ZakladkaPulpitu Zakladka
        {
            get => _zakladka;
            set
            {
                // PokazujeHistorie is re-announced only when Ustaw reports a change.
                if (Ustaw(ref _zakladka, value))
                {
                    Zglos(nameof(PokazujeHistorie));
                }
            }
        }

        /// <summary>Czy aktywna jest zakładka historii.</summary>
        public bool PokazujeHistorie => Zakladka == ZakladkaPulpitu.Historia;

        /// <summary>
        /// Czy należy pokazać wiadomość zamiast listy licencji.
        /// <para>
        /// Pusta lista jest prawidłowym stanem, choćby dla klienta, który nie kupił
        /// jeszcze ani jednej licencji, więc nie może być utożsamiana z awarią.
        /// </para>
        /// </summary>
        public bool PustaLista => _pobranoChocRaz && Licencje.Count == 0 && !Trwa;

        /// <summary>Licencje bieżące, pokazywane na głównej zakładce.</summary>
        public ObservableCollection<PozycjaLicencji> Licencje { get; } = new ObservableCollection<PozycjaLicencji>();

        /// <summary>Licencje zakończone, odseparowane od bieżących.</summary>
        public ObservableCollection<PozycjaLicencji> Historia { get; } = new ObservableCollection<PozycjaLicencji>();

        /// <summary>Czy historia jest pusta po wczytaniu.</summary>
        public bool PustaHistoria => _pobranoChocRaz && Historia.Count == 0 && !Trwa;

        /// <summary>Podsumowanie pod listą historii.</summary>
        public string PodsumowanieHistorii
        {
            get
            {
                if (Historia.Count == 0)
                {
                    return "Brak zakończonych licencji.";
                }

                var glowne = OdmianaPolska.ZakonczoneLicencje(Historia.Count) + ".";
                foreach (var licencja in Historia)
                {
                    if (licencja.MoznaPrzedluzyc)
                    {
                        return glowne + " Wygasłą licencję możesz przedłużyć przyciskiem na jej karcie.";
                    }
                }

                return glowne;
            }
        }

        /// <summary>Pobiera listę od nowa, bez wymuszania synchronizacji.</summary>
        public Polecenie Odswiez { get; }

        /// <summary>Pobiera listę z wymuszoną synchronizacją.</summary>
        public Polecenie Synchronizuj { get; }

        /// <summary>Czy jest skąd pobrać inne oferty, więc wypada pokazać kafel z zakupami.</summary>
        public bool MoznaDokupic => _katalog is not null;

        /// <summary>
        /// Nazwy programów, na które są bieżące, ważne licencje.
        /// </summary>
        public IReadOnlyList<string> PosiadaneProgramy
        {
            get
            {
                var programy = new List<string>(Licencje.Count);
                foreach (var licencja in Licencje)
                {
                    // Only current, valid, unfinished licenses count. Two entries for the same
                    // program add its name twice.
                    if (licencja.MaLicencje && !licencja.WymagaNowejLicencji && !licencja.Zakonczona)
                    {
                        programy.Add(licencja.NazwaProgramu);
                    }
                }

                return programy;
            }
        }

        /// <summary>Czy trwa odczyt bieżący lub wymuszona synchronizacja.</summary>
        public bool Trwa => Odswiez.Trwa || Synchronizuj.Trwa;

        /// <summary>Komunikat wyświetlany zamiast listy, gdy odczyt się nie powiódł; <see langword="null"/>, gdy wszystko poszło dobrze.</summary>
        public string? Komunikat
        {
            get => _komunikat;
            private set => Ustaw(ref _komunikat, value);
        }

        /// <summary>Czy pokazany komunikat daje sens ponowienia od razu, bez żadnej pracy po stronie klienta.</summary>
        public bool MoznaPonowic => _moznaPonowic && !string.IsNullOrWhiteSpace(Komunikat);

        /// <summary>Pobiera listę licencji.</summary>
        public Task WczytajPoczatkowoAsync()
        {
            // The first load uses Odswiez, so no synchronization is forced.
            return Odswiez.WykonajAsync();
        }

        /// <summary>
        /// Czy po wczytaniu wiadomo, że nie ma żadnej licencji - ani bieżącej, ani w historii.
        /// </summary>
        public bool WiadomoZeNieMaLicencji
        {
            get
            {
                // Before the first successful read nothing is known, so synchronization stays
                // available.
                if (!_pobranoChocRaz)
                {
                    return false;
                }

                foreach (var licencja in Licencje)
                {
                    if (licencja.MaLicencje)
                    {
                        return false;
                    }
                }

                // History entries count whatever their state. Current entries count only when
                // MaLicencje is true.
                return Historia.Count == 0;
            }
        }

        /// <summary>Zdarza się, gdy użytkownik wskazał jedną z licencji z listy.</summary>
        public event EventHandler<PozycjaLicencji>? WybranoLicencje;

        /// <summary>Zdarza się po każdym udanym odczycie, także gdy lista przyszła pusta.</summary>
        public event EventHandler? Wczytano;

        /// <summary>
        /// Ile licencji wymaga uwagi: warto je sprawdzić, wygasły albo są zablokowane po zmianie czasu.
        /// </summary>
        public int WymagajaceUwagi
        {
            get
            {
                var liczba = 0;
                foreach (var licencja in Licencje)
                {
                    var stan = licencja.Stan;
                    // A license blocked after a clock change counts even in a state that needs no
                    // action. Each license is counted at most once.
                    if (stan == StanPanelu.Ostrzezenie || stan == StanPanelu.Zablokowana || licencja.ZablokowanaZmianaCzasu)
                    {
                        liczba++;
                    }
                }

                return liczba;
            }
        }

        /// <summary>
        /// Podsumowanie pokazywane pod listą; puste, gdy licencji nie ma.
        /// </summary>
        public string Podsumowanie
        {
            get
            {
                if (Licencje.Count == 0)
                {
                    return string.Empty;
                }

                var uwaga = WymagajaceUwagi;
                // A single license gets its own wording instead of a count.
                if (Licencje.Count == 1)
                {
                    return uwaga > 0
                        ? "Ta licencja wymaga Twojej uwagi."
                        : "Licencja nie wymaga żadnego działania.";
                }

                return uwaga > 0
                    ? $"{OdmianaPolska.Licencje(Licencje.Count)}, z tego {uwaga} {OdmianaPolska.Wymaga(uwaga)} uwagi."
                    : $"{OdmianaPolska.Licencje(Licencje.Count)}, żadna nie wymaga działania.";
            }
        }

        /// <summary>
        /// Przekazuje wskazaną pozycję dalej, bez decydowania o reakcji.
        /// </summary>
        public void Wybierz(PozycjaLicencji pozycja)
        {
            if (pozycja is null)
            {
                throw new ArgumentNullException(nameof(pozycja));
            }

            WybranoLicencje?.Invoke(this, pozycja);
        }

        public void Dispose()
        {
            // Handlers are detached before the commands are disposed.
            Odswiez.StanTrwaniaZmieniony -= PoZmianieTrwania;
            Synchronizuj.StanTrwaniaZmieniony -= PoZmianieTrwania;
            Odswiez.Dispose();
            Synchronizuj.Dispose();
        }

        private async Task WczytajAsync(bool wymusSynchronizacje, CancellationToken anulowanie)
        {
            Komunikat = null;
            // Retry is offered by default, and only the server refusal and missing-license
            // branches withdraw it.
            _moznaPonowic = true;

            try
            {
                var pozycje = await _zrodlo.PobierzAsync(wymusSynchronizacje, anulowanie).ConfigureAwait(true);
                // A result arriving after cancellation is discarded instead of replacing the list.
                anulowanie.ThrowIfCancellationRequested();

                Podstaw(pozycje);
                // Set only after a successful read, so PustaLista and WiadomoZeNieMaLicencji stay
                // false until the first success.
                _pobranoChocRaz = true;

                Wczytano?.Invoke(this, EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (TransportException brak)
            {
                Komunikat = ZdaniaAwarii
                    .Lacznosc(brak, "Program może pracować bez połączenia przez ograniczoną liczbę dni.");
            }
            catch (ValidationException odmowa)
            {
                // Odmowa serwera bywa zwyczajna, na przykład konto nie istnieje. Wtedy
                // tekst zaczynający się od Nie udało się wyglądałby jak rzekoma awaria,
                // dlatego prosi się o poprawę danych, a nie czeka na drugie wczytanie.
                _moznaPonowic = false;
                // When the refusal has no message text, its error code is shown instead.
                Komunikat = ZdaniaOdmowy.Synchronizacja(string.IsNullOrWhiteSpace(odmowa.Message) ? odmowa.ErrorCode : odmowa.Message);
            }
            catch (LicenseException brak) when (brak.ErrorCode == KodBrakuLicencji)
            {
                // Połączenie jest w porządku, serwer tylko nie wie o żadnej licencji tej wersji.
                // Zwykły komunikat o błędzie kłamałby tu, bo nie zrobiono nic złego.
                _moznaPonowic = false;
                Komunikat = BrakLicencjiDoSynchronizacji;
            }
            catch (Exception nieUdalo)
            {
                Komunikat = ZdaniaAwarii.Zdanie("wczytywania licencji", nieUdalo);
            }
            finally
            {
                // Po nieudanym odczycie na ekranie zostają dane poprzednio pobrane.
                Zglos(nameof(PustaLista));
                Zglos(nameof(PustaHistoria));
                Zglos(nameof(PodsumowanieHistorii));
                Zglos(nameof(Podsumowanie));
                Zglos(nameof(WymagajaceUwagi));
                Zglos(nameof(MoznaPonowic));
                Zglos(nameof(WiadomoZeNieMaLicencji));
                // WiadomoZeNieMaLicencji may have changed, so Synchronizuj availability is
                // recomputed. The finally block also runs on cancellation.
                Synchronizuj.OdswiezDostepnosc();
            }
        }

        private void Podstaw(IReadOnlyList<PozycjaLicencji> pozycje)
        {
            // Both lists are rebuilt from scratch, and each item lands in exactly one of them
            // according to WHistorii.
            Licencje.Clear();
            Historia.Clear();

            foreach (var pozycja in pozycje)
            {
                if (pozycja.WHistorii)
                {
                    Historia.Add(pozycja);
                }
                else
                {
                    Licencje.Add(pozycja);
                }
            }
        }

        private void PoZmianieTrwania(object? nadawca, EventArgs e)
        {
            Zglos(nameof(Trwa));
            Zglos(nameof(PustaLista));
            Zglos(nameof(PustaHistoria));
            Zglos(nameof(Podsumowanie));

            // Oba przyciski pobierają listę, więc żaden nie działa, póki trwa drugi.
            Odswiez.OdswiezDostepnosc();
            Synchronizuj.OdswiezDostepnosc();
        }
    }
}
