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
    /// Stan strony z licencjami programów klienta: bieżące licencje i historia.
    /// </summary>
    public sealed class StanPulpitu : ObiektObserwowalny, IDisposable
    {
        // Kod błędu, gdy system nie ma licencji do synchronizacji.
        private const string KodBrakuLicencji = "NO_LICENSE";

        // Sama informacja, zamiast komunikatu o odmowie dostępu: klient nic nie zrobił źle.
        private const string BrakLicencjiDoSynchronizacji =
            "Nie ma jeszcze licencji, którą można zsynchronizować. " +
            "Kup licencję albo uruchom wersję demo w tym oknie.";

        private readonly IZrodloLicencji _zrodlo;
        private readonly IKatalogOfert _katalog;
        private string _komunikat;
        private bool _moznaPonowic;
        private bool _pobranoChocRaz;
        private ZakladkaPulpitu _zakladka;

        public StanPulpitu(IZrodloLicencji zrodlo, IKatalogOfert katalog = null)
        {
            // Only the licence source is required. Without a catalogue MoznaDokupic is false.
            _zrodlo = zrodlo ?? throw new ArgumentNullException(nameof(zrodlo));
            _katalog = katalog;

            // The commands refer to each other in their availability conditions. Those lambdas run
            // only after both properties are assigned, so the order of construction here is fine.
            Odswiez = new Polecenie(anulowanie => WczytajAsync(false, anulowanie), () => !Synchronizuj.Trwa);

            // Gdy wiadomo, że licencji nie ma, nie ma czego synchronizować, więc i przycisk jest
            // niedostępny.
            Synchronizuj = new Polecenie(anulowanie => WczytajAsync(true, anulowanie),
                () => !Odswiez.Trwa && !WiadomoZeNieMaLicencji);

            Odswiez.StanTrwaniaZmieniony += PoZmianieTrwania;
            Synchronizuj.StanTrwaniaZmieniony += PoZmianieTrwania;
        }

        /// <summary>Bieżące licencje i wersje demo.</summary>
        public ObservableCollection<PozycjaLicencji> Licencje { get; } = new ObservableCollection<PozycjaLicencji>();

        /// <summary>Licencje zakończone, oddzielone od bieżących.</summary>
        public ObservableCollection<PozycjaLicencji> Historia { get; } = new ObservableCollection<PozycjaLicencji>();

        /// <summary>Na której zakładce okna jesteśmy.</summary>
        public ZakladkaPulpitu Zakladka
        {
            get { return _zakladka; }
            set
            {
                if (Ustaw(ref _zakladka, value))
                {
                    Zglos(nameof(PokazujeHistorie));
                }
            }
        }

        /// <summary>Prawda, gdy widać zakładkę historii.</summary>
        public bool PokazujeHistorie
        {
            get { return Zakladka == ZakladkaPulpitu.Historia; }
        }

        /// <summary>
        /// Prawda, gdy historia wczytała się i jest pusta.
        /// </summary>
        public bool PustaHistoria
        {
            get { return _pobranoChocRaz && Historia.Count == 0 && !Trwa; }
        }

        /// <summary>
        /// Jedno zdanie o historii, z odmianą zależną od liczby zakończonych licencji.
        /// </summary>
        public string PodsumowanieHistorii
        {
            get
            {
                if (Historia.Count == 0)
                {
                    return "Brak zakończonych licencji.";
                }

                string rdzen = OdmianaPolska.ZakonczoneLicencje(Historia.Count) + ".";

                // Gdy którąś zakończoną licencję można przedłużyć, mówimy o tym.
                foreach (PozycjaLicencji pozycja in Historia)
                {
                    if (pozycja.MoznaPrzedluzyc)
                    {
                        return rdzen + " Wygasłą licencję możesz przedłużyć przyciskiem na jej karcie.";
                    }
                }

                return rdzen;
            }
        }

        /// <summary>Wczytuje licencje bez wymuszania synchronizacji.</summary>
        public Polecenie Odswiez { get; }

        /// <summary>Wczytuje licencje z wymuszoną synchronizacją.</summary>
        public Polecenie Synchronizuj { get; }

        /// <summary>
        /// Prawda, gdy jest katalog ofert, w którym klient może dokupić licencję.
        /// </summary>
        public bool MoznaDokupic
        {
            get { return _katalog != null; }
        }

        /// <summary>
        /// Nazwy wszystkich programów, do których klient ma licencję. Służy do odróżnienia
        /// "nie ma licencji na ten program" od "jest, ale to demo".
        /// </summary>
        public IReadOnlyList<string> PosiadaneProgramy
        {
            get
            {
                var wynik = new List<string>(Licencje.Count);
                foreach (PozycjaLicencji pozycja in Licencje)
                {
                    // Pomijamy licencje wymagające nowej i zakończone.
                    if (pozycja.MaLicencje && !pozycja.WymagaNowejLicencji && !pozycja.Zakonczona)
                    {
                        wynik.Add(pozycja.NazwaProgramu);
                    }
                }

                return wynik;
            }
        }

        /// <summary>Prawda, gdy trwa odświeżanie albo synchronizacja.</summary>
        public bool Trwa
        {
            get { return Odswiez.Trwa || Synchronizuj.Trwa; }
        }

        /// <summary>
        /// Zdanie zrozumiałe po polsku, o co chodzi, czy <c>null</c>.
        /// </summary>
        public string Komunikat
        {
            get { return _komunikat; }
            private set { Ustaw(ref _komunikat, value); }
        }

        /// <summary>Prawda, gdy jest błąd, po którym warto spróbować ponownie.</summary>
        public bool MoznaPonowic
        {
            // Retrying is offered only while a message is shown. After a success Komunikat is
            // null, so this is false even though _moznaPonowic is true.
            get { return _moznaPonowic && !String.IsNullOrWhiteSpace(Komunikat); }
        }

        /// <summary>
        /// Prawda, gdy lista wczytała się i jest pusta.
        /// </summary>
        public bool PustaLista
        {
            get { return _pobranoChocRaz && Licencje.Count == 0 && !Trwa; }
        }

        /// <summary>
        /// Prawda, gdy lista wczytała się i nie zawiera żadnej prawdziwej licencji, także
        /// w historii. Demo nie jest licencją.
        /// </summary>
        public bool WiadomoZeNieMaLicencji
        {
            get
            {
                if (!_pobranoChocRaz)
                {
                    return false;
                }

                foreach (PozycjaLicencji pozycja in Licencje)
                {
                    if (pozycja.MaLicencje)
                    {
                        return false;
                    }
                }

                // Licencje w historii nadal są licencjami klienta, choćby i wygasłe.
                return Historia.Count == 0;
            }
        }

        /// <summary>
        /// Ile bieżących licencji wymaga uwagi klienta: kończące się demo, zbliżające się
        /// wygaśnięcie albo blokada po zmianie czasu.
        /// </summary>
        public int WymagajaceUwagi
        {
            get
            {
                int liczba = 0;
                foreach (PozycjaLicencji pozycja in Licencje)
                {
                    if (pozycja.Stan == StanPanelu.DemoKonczaSie || pozycja.Stan == StanPanelu.GrozWygasniecie ||
                        pozycja.ZablokowanaZmianaCzasu)
                    {
                        liczba++;
                    }
                }

                return liczba;
            }
        }

        /// <summary>
        /// Jedno zdanie o liczbie licencji i o tym, ile z nich wymaga uwagi.
        /// </summary>
        public string Podsumowanie
        {
            get
            {
                if (Licencje.Count == 0)
                {
                    // An empty list gives an empty string, not null, so a binding shows nothing.
                    return string.Empty;
                }

                int niezdarzona = WymagajaceUwagi;
                if (Licencje.Count == 1)
                {
                    return niezdarzona > 0
                        ? "Ta licencja wymaga Twojej uwagi."
                        : "Licencja nie wymaga żadnego działania.";
                }

                // For example, 5 licences with 2 needing attention gives the plural form for 5,
                // then "z tego 2", then the verb form for 2.
                return niezdarzona == 0
                    ? OdmianaPolska.Licencje(Licencje.Count) + ", żadna nie wymaga działania."
                    : OdmianaPolska.Licencje(Licencje.Count) + ", z tego " + niezdarzona +
                      " " + OdmianaPolska.Wymaga(niezdarzona) + " uwagi.";
            }
        }

        /// <summary>Klient wybrał licencję.</summary>
        public event EventHandler<PozycjaLicencji> WybranoLicencje;

        /// <summary>Licencje wczytały się i są już w <see cref="Licencje"/>.</summary>
        public event EventHandler Wczytano;

        /// <summary>Zgłasza wybraną licencję.</summary>
        public void Wybierz(PozycjaLicencji pozycja)
        {
            if (pozycja == null)
            {
                throw new ArgumentNullException(nameof(pozycja));
            }

            WybranoLicencje?.Invoke(this, pozycja);
        }

        /// <summary>
        /// Pierwsze wczytanie licencji, zaraz po otwarciu okna.
        /// </summary>
        public Task WczytajPoczatkowoAsync()
        {
            // The first load goes through Odswiez, so it does not force a sync and it disables
            // Synchronizuj while it runs.
            return Odswiez.WykonajAsync(null);
        }

        public void Dispose()
        {
            Odswiez.StanTrwaniaZmieniony -= PoZmianieTrwania;
            Synchronizuj.StanTrwaniaZmieniony -= PoZmianieTrwania;
            Odswiez.Dispose();
            Synchronizuj.Dispose();
        }

        private async Task WczytajAsync(bool wymusSynchronizacje, CancellationToken anulowanie)
        {
            Komunikat = null;
            // Retrying is allowed by default. Only a validation refusal and the no-licence code
            // turn it off.
            _moznaPonowic = true;

            try
            {
                IReadOnlyList<PozycjaLicencji> pozycje =
                    await _zrodlo.PobierzAsync(wymusSynchronizacje, anulowanie).ConfigureAwait(true);
                anulowanie.ThrowIfCancellationRequested();

                // The old lists are replaced only on success. After an error or cancellation the
                // previous licences stay visible.
                Podstaw(pozycje);
                _pobranoChocRaz = true;
                // Wczytano fires after the lists are filled, but before the notifications in
                // finally.
                Wczytano?.Invoke(this, EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (TransportException przeplyw)
            {
                // Błąd łączności: mówimy też, że program może chwilę pracować bez połączenia.
                Komunikat = ZdaniaAwarii.Lacznosc(przeplyw,
                    "Program może pracować bez połączenia przez ograniczoną liczbę dni.");
            }
            catch (ValidationException odmowa)
            {
                _moznaPonowic = false;
                // An empty exception message falls back to the error code, so the refusal message
                // always carries some text.
                Komunikat = ZdaniaOdmowy.Synchronizacja(String.IsNullOrWhiteSpace(odmowa.Message)
                    ? odmowa.ErrorCode
                    : odmowa.Message);
            }
            // Gdy nie ma czego synchronizować, nie pokazujemy zdania o odmowie dostępu,
            // skoro klient nic złego nie zrobił.
            catch (LicenseException pustka) when (pustka.ErrorCode == KodBrakuLicencji)
            {
                _moznaPonowic = false;
                Komunikat = BrakLicencjiDoSynchronizacji;
            }
            catch (Exception blad)
            {
                Komunikat = ZdaniaAwarii.Zdanie("wczytywania licencji", blad);
            }
            finally
            {
                Zglos(nameof(PustaLista));
                Zglos(nameof(PustaHistoria));
                Zglos(nameof(PodsumowanieHistorii));
                Zglos(nameof(Podsumowanie));
                Zglos(nameof(WymagajaceUwagi));
                Zglos(nameof(MoznaPonowic));
                Zglos(nameof(WiadomoZeNieMaLicencji));

                // Sync availability depends on WiadomoZeNieMaLicencji, which may have changed
                // after the load.
                Synchronizuj.OdswiezDostepnosc();
            }
        }

        /// <summary>
        /// Rozdziela pozycje na bieżące licencje i historię.
        /// </summary>
        private void Podstaw(IReadOnlyList<PozycjaLicencji> pozycje)
        {
            Licencje.Clear();
            Historia.Clear();

            foreach (PozycjaLicencji pozycja in pozycje)
            {
                // Each entry goes to exactly one list. The order from the source is kept within
                // each list.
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

        private void PoZmianieTrwania(object nadawca, EventArgs e)
        {
            Zglos(nameof(Trwa));
            Zglos(nameof(PustaLista));
            Zglos(nameof(PustaHistoria));
            Zglos(nameof(Podsumowanie));

            // Dostępność każdego polecenia zależy od drugiego.
            Odswiez.OdswiezDostepnosc();
            Synchronizuj.OdswiezDostepnosc();
        }
    }
}
