using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Okno wyboru poziomu licencji programu. Poziomy przychodzą z <see cref="IKatalogOfert"/>.
    /// </summary>
    public sealed class StanPoziomow : ObiektObserwowalny, IDisposable
    {
        private readonly IKatalogOfert _katalog;
        private readonly PozycjaOferty _pozycja;
        private readonly IZakupLicencji _zakup;
        private string _komunikat;
        private string _dobraWiadomosc;
        private bool _pobrano;

        /// <summary>
        /// Only the catalogue and the catalogue entry are required. Without a purchase path the
        /// window offers only a contact message, and without a login check the customer counts as
        /// logged in.
        /// </summary>
        public StanPoziomow(
            IKatalogOfert katalog,
            PozycjaOferty pozycja,
            IZakupLicencji zakup = null,
            Func<bool> czyZalogowany = null,
            PozycjaLicencji posiadana = null)
        {
            _katalog = katalog ?? throw new ArgumentNullException(nameof(katalog));
            _pozycja = pozycja ?? throw new ArgumentNullException(nameof(pozycja));
            _zakup = zakup;
            _czyZalogowany = czyZalogowany;
            // Licencja demo nie jest "posiadanym poziomem".
            _posiadana = posiadana != null && posiadana.MaLicencje && !posiadana.JestDemo ? posiadana : null;

            // Both commands are disabled while either one runs, because Trwa joins the running
            // state of both. Loading and buying therefore never overlap.
            Wczytaj = new Polecenie(WczytajAsync, () => !Trwa);
            // Each command's running-state change raises Trwa and re-evaluates both commands,
            // since each command's availability depends on the other.
            Wczytaj.StanTrwaniaZmieniony += PoZmianieTrwania;

            Kup = new Polecenie(KupAsync, () => !Trwa);
            Kup.StanTrwaniaZmieniony += PoZmianieTrwania;
        }

        /// <summary>Zakup zakończył się płatnością.</summary>
        public event EventHandler Kupiono;

        /// <summary>Co widać w oknie wyboru poziomu.</summary>
        public ObservableCollection<PoziomOferty> Poziomy { get; } = new ObservableCollection<PoziomOferty>();

        /// <summary>Nazwa programu, tak jak ją widać.</summary>
        public string NazwaProgramu
        {
            get { return _pozycja.NazwaProgramu; }
        }

        /// <summary>Opis programu z katalogu.</summary>
        public string Opis
        {
            get { return _pozycja.Opis; }
        }

        /// <summary>Pobiera poziomy oferty programu.</summary>
        public Polecenie Wczytaj { get; }

        /// <summary>Otwiera zakup wybranego poziomu.</summary>
        public Polecenie Kup { get; }

        /// <summary>Prawda, gdy trwa wczytywanie albo zakup.</summary>
        public bool Trwa
        {
            get { return Wczytaj.Trwa || Kup.Trwa; }
        }

        /// <summary>
        /// Wiadomość zrozumiała po polsku, czy <c>null</c>.
        /// </summary>
        public string Komunikat
        {
            get { return _komunikat; }
            private set { Ustaw(ref _komunikat, value); }
        }

        /// <summary>Informacja dla klienta po płatności, która zamknęła zakup.</summary>
        public string DobraWiadomosc
        {
            get { return _dobraWiadomosc; }
            private set { Ustaw(ref _dobraWiadomosc, value); }
        }

        /// <summary>
        /// Prawda, gdy jest ścieżka zakupu. Bez niej klient dostaje tylko zachętę do kontaktu.
        /// </summary>
        public bool MoznaKupowac
        {
            get { return _zakup != null; }
        }

        // Jak sprawdzić, czy klient jest zalogowany, i jaką licencję już ma.
        private readonly Func<bool> _czyZalogowany;
        private readonly PozycjaLicencji _posiadana;
        private PoziomOferty _poziomPosiadany;

        /// <summary>Prawda, gdy klient jest zalogowany albo nie ma jak tego sprawdzić.</summary>
        public bool Zalogowany
        {
            get { return _czyZalogowany == null || _czyZalogowany(); }
        }

        /// <summary>Klient chce kupić, a nie jest zalogowany.</summary>
        public event EventHandler TrzebaSieZalogowac;

        /// <summary>
        /// Prawda, gdy poziomy wczytały się bez błędu i żaden nie przyszedł.
        /// </summary>
        public bool BrakPoziomow
        {
            get { return _pobrano && Poziomy.Count == 0 && Komunikat == null && !Trwa; }
        }

        /// <summary>Czy to poziom, który klient ma już teraz.</summary>
        public bool CzyPosiadany(PoziomOferty poziom)
        {
            if (poziom == null)
            {
                throw new ArgumentNullException(nameof(poziom));
            }

            // Comparison is by reference, so only an instance taken from the currently loaded
            // Poziomy can match. A tier object from an earlier load is never "owned".
            return _poziomPosiadany != null && ReferenceEquals(_poziomPosiadany, poziom);
        }

        /// <summary>
        /// Prawda, gdy poziom jest niższy od posiadanego. Zejście na niższy poziom
        /// załatwia się ręcznie.
        /// </summary>
        public bool CzyNizszy(PoziomOferty poziom)
        {
            if (poziom == null)
            {
                throw new ArgumentNullException(nameof(poziom));
            }

            // A tier is lower only when an owned tier was recognised. With no owned tier every
            // tier can be chosen. Kolejnosc sets the order, so owned 3 and candidate 1 gives
            // lower, and equal values do not.
            return _poziomPosiadany != null &&
                   !ReferenceEquals(_poziomPosiadany, poziom) &&
                   poziom.Kolejnosc < _poziomPosiadany.Kolejnosc;
        }

        /// <summary>Czy można wybrać ten poziom, a więc czy wolno go kupić.</summary>
        public bool MoznaWybrac(PoziomOferty poziom)
        {
            return !CzyNizszy(poziom);
        }

        /// <summary>
        /// Dlaczego poziomu nie da się wybrać albo co da jego zakup; <c>null</c>, gdy nie ma
        /// nic do dodania.
        /// </summary>
        public string PowodNiedostepnosci(PoziomOferty poziom)
        {
            if (poziom == null)
            {
                throw new ArgumentNullException(nameof(poziom));
            }

            if (CzyNizszy(poziom))
            {
                string posiadany = _posiadana?.Poziom;
                // The owned tier is named by the licence's own tier name if it has one, otherwise
                // by the catalogue name of the matched tier. That tier is non-null here because
                // CzyNizszy returned true.
                string nazwa = System.String.IsNullOrWhiteSpace(posiadany) ? _poziomPosiadany.Nazwa : posiadany;
                return "Masz wyższy poziom (" + nazwa + "), więc tego nie da się tu wybrać. " +
                       "Zejście na niższy poziom rozliczamy ręcznie - napisz na pomoc@licencje.example i podaj klucz licencji.";
            }

            if (CzyPosiadany(poziom))
            {
                return "To poziom, który masz teraz. Zapłata przedłuży licencję o kolejny okres - " +
                       "doliczymy go do obecnego terminu ważności, nic nie przepada.";
            }

            return null;
        }

        /// <summary>Na co wskazuje przycisk przy poziomie.</summary>
        public string NapisAkcji(PoziomOferty poziom)
        {
            if (poziom == null)
            {
                throw new ArgumentNullException(nameof(poziom));
            }

            if (CzyNizszy(poziom))
            {
                return "Niedostępny";
            }

            // Contact is offered when there is no purchase path at all, and also when this
            // particular tier cannot be bought. This check comes after the lower-tier check, so
            // lower tiers always read "Niedostępny".
            if (!MoznaKupowac || !poziom.MoznaKupic)
            {
                return "Zapytaj o ten poziom";
            }

            if (CzyPosiadany(poziom))
            {
                return "Przedłuż ten poziom";
            }

            // With no recognised owned tier the action is a purchase, otherwise a change of tier.
            return _poziomPosiadany == null ? "Kup ten poziom" : "Przejdź na ten poziom";
        }

        public void Dispose()
        {
            Wczytaj.Dispose();
            Kup.Dispose();
        }

        private void PoZmianieTrwania(object nadawca, EventArgs e)
        {
            Zglos(nameof(Trwa));
            Wczytaj.OdswiezDostepnosc();
            Kup.OdswiezDostepnosc();
        }

        /// <summary>
        /// Errors become Komunikat and are not thrown. Cancellation is the exception: it
        /// propagates, leaves the list and _pobrano untouched, and still raises notifications
        /// through finally.
        /// </summary>
        private async Task WczytajAsync(CancellationToken anulowanie)
        {
            Komunikat = null;

            try
            {
                SzczegolyOferty szczegoly = await _katalog.PobierzSzczegolyAsync(_pozycja.IdProduktu, anulowanie).ConfigureAwait(true);
                // If cancellation arrives after the await, the old list is not replaced with
                // results that are no longer wanted.
                anulowanie.ThrowIfCancellationRequested();

                Poziomy.Clear();
                // Null entries from the catalogue are skipped, so Poziomy never holds null and the
                // tier checks never throw on its items.
                foreach (PoziomOferty poziom in szczegoly.Poziomy)
                {
                    if (poziom != null)
                    {
                        Poziomy.Add(poziom);
                    }
                }

                // Recognition must run after Poziomy is filled, because it searches that
                // collection and returns one of its instances for the reference comparison.
                _poziomPosiadany = RozpoznajPosiadany();
                // This is set only after a successful load. BrakPoziomow stays false until then,
                // so an empty window before loading or after an error is not reported as "no
                // tiers".
                _pobrano = true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception blad)
            {
                Komunikat = ZdaniaAwarii.Zdanie("wczytywania poziomów", blad);
            }
            finally
            {
                Zglos(nameof(BrakPoziomow));
                Zglos(nameof(MaPoziomPosiadany));
            }
        }

        /// <summary>Prawda, gdy wśród poziomów rozpoznano ten, który klient już ma.</summary>
        public bool MaPoziomPosiadany
        {
            get { return _poziomPosiadany != null; }
        }

        /// <summary>
        /// Poziom posiadanej licencji, dopasowany po kodzie poziomu, a gdy to się nie uda,
        /// po nazwie. Bez dopasowania <c>null</c>.
        /// </summary>
        private PoziomOferty RozpoznajPosiadany()
        {
            if (_posiadana == null)
            {
                return null;
            }

            // The code is compared trimmed and case-insensitively, so " PRO " matches "pro". The
            // name is used only when the code is empty or no tier has that code, and the first
            // match in list order wins.
            string kod = _posiadana.KodPoziomu?.Trim();
            if (!String.IsNullOrEmpty(kod))
            {
                foreach (PoziomOferty kandydat in Poziomy)
                {
                    if (String.Equals(kandydat.KodPoziomu?.Trim(), kod, StringComparison.OrdinalIgnoreCase))
                    {
                        return kandydat;
                    }
                }
            }

            string nazwa = _posiadana.Poziom?.Trim();
            if (!String.IsNullOrEmpty(nazwa))
            {
                foreach (PoziomOferty kandydat in Poziomy)
                {
                    // Unlike the code, the catalogue tier name is trimmed without a null check, so
                    // this expects every loaded tier to have a name.
                    if (String.Equals(kandydat.Nazwa.Trim(), nazwa, StringComparison.OrdinalIgnoreCase))
                    {
                        return kandydat;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The parameter is the chosen tier. Anything that is not a PoziomOferty ends the call
        /// silently, without changing messages.
        /// </summary>
        private async Task KupAsync(object parametr, CancellationToken anulowanie)
        {
            var poziom = parametr as PoziomOferty;
            if (poziom == null)
            {
                return;
            }

            Komunikat = null;
            DobraWiadomosc = null;

            // The checks run in order: a lower tier, then no purchase path, then no login. Each
            // one sets its own message and ends before any payment starts.
            if (!MoznaWybrac(poziom))
            {
                Komunikat = PowodNiedostepnosci(poziom);
                return;
            }

            if (_zakup == null || !poziom.MoznaKupic)
            {
                Komunikat = ZdaniaZakupu.NapiszDoNas(_pozycja.NazwaProgramu, poziom.Nazwa);
                return;
            }

            // Bez logowania nie pokażemy strony płatności, więc powiemy co zrobić, zamiast ją udawać.
            if (!Zalogowany)
            {
                Komunikat = ZdaniaZakupu.WymagaKonta();
                // The message is set before the event, so a handler that opens the login window
                // already sees the explanation.
                TrzebaSieZalogowac?.Invoke(this, EventArgs.Empty);
                return;
            }

            try
            {
                var zamowienie = new ZamowienieZakupu(_pozycja.IdProduktu, _pozycja.NazwaProgramu, poziom);
                WynikPlatnosci wynik = await _zakup.KupAsync(zamowienie, anulowanie).ConfigureAwait(true);

                // A payment gives a success message and raises Kupiono. An abandoned payment shows
                // nothing, and any other unpaid result shows the message from the result.
                if (wynik.Zaplacono)
                {
                    DobraWiadomosc = wynik.Komunikat;
                    Kupiono?.Invoke(this, EventArgs.Empty);
                }
                else if (!wynik.Porzucono)
                {
                    Komunikat = wynik.Komunikat;
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception blad)
            {
                Komunikat = ZdaniaAwarii.Zdanie("zakupu licencji", blad);
            }
            finally
            {
                Zglos(nameof(BrakPoziomow));
            }
        }
    }
}
