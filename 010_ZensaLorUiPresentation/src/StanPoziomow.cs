using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Presentation.Podstawy;
using ZensaLor.Ui.Presentation.Mapowanie;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Stan strony z poziomami licencji jednego programu: co wczytało z serwera, co zginęło po drodze
    /// i co ostatnio zaczęło kupujące.
    /// </summary>
    public sealed class StanPoziomow : ObiektObserwowalny, System.IDisposable
    {
        private readonly IKatalogOfert _katalog;
        private readonly PozycjaOferty _pozycja;
        /// <summary>Płatności, null gdy nie skonfigurowane.</summary>
        private readonly IZakupLicencji _zakup;
        private string _komunikat;
        private string _dobraWiadomosc;
        private bool _pobrano;

        /// <summary>Poziomy wczytane z serwera.</summary>
        public ObservableCollection<PoziomOferty> Poziomy { get; } = new ObservableCollection<PoziomOferty>();

        /// <summary>Przygotowuje stan strony poziomów jednego programu.</summary>
        /// <param name="katalog">Skąd wzięto <paramref name="pozycja"/> - po to do niego poszło po szczegóły.</param>
        /// <param name="pozycja">Program, którego poziomy pokazujemy.</param>
        /// <param name="zakup">Zakup licencji, null gdy nie skonfigurowany (wtedy "Kup" prosi o kontakt).</param>
        /// <param name="czyZalogowany">Sprawdza, czy jest zalogowanie, null gdy nie jest wymagane.</param>
        /// <param name="posiadana">Licencja MM, null gdy jej nie ma.</param>
        public StanPoziomow(IKatalogOfert katalog, PozycjaOferty pozycja, IZakupLicencji zakup = null,
            System.Func<bool> czyZalogowany = null, PozycjaLicencji posiadana = null)
        {
            _katalog = katalog ?? throw new System.ArgumentNullException(nameof(katalog));
            _pozycja = pozycja ?? throw new System.ArgumentNullException(nameof(pozycja));
            _zakup = zakup;
            _czyZalogowany = czyZalogowany;
            // Only an active, non-demo license counts as owned. Otherwise _posiadana stays null,
            // no tier is owned or lower, and every tier offers "Kup ten poziom".
            _posiadana = posiadana != null && posiadana.MaLicencje && !posiadana.JestDemo ? posiadana : null;

            // Both commands are disabled while either one runs, so a purchase cannot start during
            // a reload and a reload cannot start during a purchase.
            Wczytaj = new Polecenie(WczytajAsync, () => !Trwa);
            // Either command changing its running state refreshes both, because each one's
            // availability reads the other's Trwa.
            Wczytaj.StanTrwaniaZmieniony += PoZmianieTrwania;

            Kup = new Polecenie(KupAsync, () => !Trwa);
            Kup.StanTrwaniaZmieniony += PoZmianieTrwania;
        }

        /// <summary>Podniesione po opłaconym zakupie.</summary>
        public event System.EventHandler Kupiono;

        /// <summary>Nazwa programu nagłówkiem podsumowania.</summary>
        public string NazwaProgramu => _pozycja.NazwaProgramu;

        /// <summary>Opis programu z katalogu.</summary>
        public string Opis => _pozycja.Opis;

        /// <summary>Czy którykolwiek z poziomów ma wybór między opłatą miesięczną a roczną.</summary>
        /// <remarks>
        /// Gdy tak, widok przełącza je wszystkie razem - przełącznik stoi więc przed
        /// listą, a nie na każdej karcie z osobna.
        /// </remarks>
        public bool MaWyborOkresu
        {
            get
            {
                foreach (var poziom in Poziomy)
                {
                    if (poziom.MaMiesiacIRok) return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Yearly by default. ZastosujOkres applies it after every load, not only when the value is
        /// switched.
        /// </summary>
        private bool _rozliczenieRoczne = true;

        /// <summary>
        /// Czy ceny poziomów są z roczną opłatą - z miesięczną, gdy MM woli przedłużać co miesiąc.
        /// </summary>
        /// <remarks>Zmiana przelicza wszystkie poziomy naraz.</remarks>
        public bool RozliczenieRoczne
        {
            get => _rozliczenieRoczne;
            set
            {
                // The period is re-applied only when Ustaw returns true, so setting the same value
                // does not re-select periods.
                if (Ustaw(ref _rozliczenieRoczne, value, nameof(RozliczenieRoczne))) ZastosujOkres();
            }
        }

        private void ZastosujOkres()
        {
            // Tiers without both options keep their own period and are left untouched.
            var okres = _rozliczenieRoczne ? "yearly" : "monthly";

            foreach (var poziom in Poziomy)
            {
                if (poziom.MaMiesiacIRok) poziom.WybierzOkres(okres);
            }
        }

        /// <summary>Wczytuje poziomy.</summary>
        public Polecenie Wczytaj { get; }

        /// <summary>Zaczyna zakup wybranego poziomu.</summary>
        /// <remarks>Parametrem jest <see cref="PoziomOferty"/> z wiersza listy.</remarks>
        public Polecenie Kup { get; }

        /// <summary>Czy cokolwiek z tego trwa.</summary>
        public bool Trwa => Wczytaj.Trwa || Kup.Trwa;

        /// <summary>Zdanie dla właściciela, albo null.</summary>
        public string Komunikat
        {
            get => _komunikat;
            private set => Ustaw(ref _komunikat, value, nameof(Komunikat));
        }

        /// <summary>Wiadomość o udanym zakupie, albo null.</summary>
        public string DobraWiadomosc
        {
            get => _dobraWiadomosc;
            private set => Ustaw(ref _dobraWiadomosc, value, nameof(DobraWiadomosc));
        }

        /// <summary>Czy da się kupować - bez komponentu płatności zostaje prośba o kontakt.</summary>
        public bool MoznaKupowac => _zakup != null;

        private readonly System.Func<bool> _czyZalogowany;

        /// <summary>Czy jest zalogowanie potrzebne do zakupu.</summary>
        public bool Zalogowany => _czyZalogowany == null || _czyZalogowany();

        /// <summary>Podniesione gdy MM chce kupić poziom, a nie jest zalogowany.</summary>
        public event System.EventHandler TrzebaSieZalogowac;

        /// <summary>Czy wczytanie wróciło bez poziomów i bez błędu - inny komunikat niż "nie da się wczytać".</summary>
        public bool BrakPoziomow => _pobrano && Poziomy.Count == 0 && Komunikat == null && !Trwa;

        /// <summary>Czynna, niedemonstracyjna licencja MM, albo null.</summary>
        private readonly PozycjaLicencji _posiadana;

        /// <summary>Poziom z listy pasujący do licencji MM - null, gdy go tu nie ma.</summary>
        private PoziomOferty _poziomPosiadany;

        /// <summary>Czy MM ma teraz ten poziom.</summary>
        public bool CzyPosiadany(PoziomOferty poziom)
        {
            if (poziom == null) throw new System.ArgumentNullException(nameof(poziom));

            // Compared by reference: only the exact object matched in the current list counts.
            // Objects from an earlier load never match after a reload.
            return _poziomPosiadany != null && (object)_poziomPosiadany == poziom;
        }

        /// <summary>Czy poziom jest niższy od tego, który MM ma teraz, więc niedostępny.</summary>
        /// <remarks>
        /// Rozstrzyga po kolejności poziomów zwróconej przez serwer - wyższy poziom ma większą
        /// kolejność. Gdy nie znamy licencji MM, niższości nie da się ustalić.
        /// </remarks>
        public bool CzyNizszy(PoziomOferty poziom)
        {
            if (poziom == null) throw new System.ArgumentNullException(nameof(poziom));

            // A tier with the same Kolejnosc as the owned one is not lower. Example: if the owned
            // tier is 2, tier 1 is lower, while tiers 2 and 3 stay selectable.
            return _poziomPosiadany != null
                && (object)_poziomPosiadany != poziom
                && poziom.Kolejnosc < _poziomPosiadany.Kolejnosc;
        }

        /// <summary>Czy poziom da się wybrać - nie da się niższego niż ten, który MM ma teraz.</summary>
        public bool MoznaWybrac(PoziomOferty poziom) => !CzyNizszy(poziom);

        /// <summary>Co powiedzieć MM przy poziomie niedostępnym albo posiadanym, w innym razie null.</summary>
        public string PowodNiedostepnosci(PoziomOferty poziom)
        {
            if (poziom == null) throw new System.ArgumentNullException(nameof(poziom));

            if (CzyNizszy(poziom))
            {
                var nazwa = _posiadana?.Poziom;
                // CzyNizszy returned true, so _poziomPosiadany is non-null here and this fallback
                // can read its name.
                var posiadany = string.IsNullOrWhiteSpace(nazwa) ? _poziomPosiadany.Nazwa : nazwa;
                return "Masz wyższy poziom (" + posiadany
                    + "), więc tego nie da się tu wybrać. Zejście na niższy poziom rozliczamy ręcznie - "
                    + "napisz na pomoc@wsparcie.example i podaj klucz licencji.";
            }

            if (CzyPosiadany(poziom))
            {
                return "To poziom, który masz teraz. Zapłata przedłuży licencję o kolejny okres - "
                    + "doliczymy go do obecnego terminu ważności, nic nie przepada.";
            }

            return null;
        }

        /// <summary>Co pokazać na przycisku przy poziomie, zależnie od tego, co da się z nim zrobić.</summary>
        public string NapisAkcji(PoziomOferty poziom)
        {
            if (poziom == null) throw new System.ArgumentNullException(nameof(poziom));

            // Order sets precedence. A lower tier shows "Niedostępny" even when purchasing is off.
            // The contact label comes before the renewal label.
            if (CzyNizszy(poziom)) return "Niedostępny";

            if (!MoznaKupowac || !poziom.MoznaKupic) return "Zapytaj o ten poziom";

            // Licencja MM na tym poziomie - to przedłużenie, a nie kupno na nowo.
            if (CzyPosiadany(poziom)) return "Przedłuż ten poziom";

            // If no listed tier matched the license, this is a first purchase; otherwise it is a
            // switch from the owned tier.
            return _poziomPosiadany == null ? "Kup ten poziom" : "Przejdź na ten poziom";
        }

        /// <summary>Zwalnia nasłuch zmian trwania poleceń.</summary>
        public void Dispose()
        {
            Wczytaj.Dispose();
            Kup.Dispose();
        }

        private void PoZmianieTrwania(object nadawca, System.EventArgs e)
        {
            // Trwa depends on both commands, so it is raised whichever one changed.
            Zglos(nameof(Trwa));
            Zglos(nameof(BrakPoziomow));
            Wczytaj.OdswiezDostepnosc();
            Kup.OdswiezDostepnosc();
        }

        private async Task WczytajAsync(CancellationToken anulowanie)
        {
            Komunikat = null;

            try
            {
                var szczegoly = await _katalog
                    .PobierzSzczegolyAsync(_pozycja.IdProduktu, anulowanie)
                    .ConfigureAwait(true);

                // Cancellation that arrives with the response still stops before the list is
                // replaced.
                anulowanie.ThrowIfCancellationRequested();

                // Clearing and refilling keeps the same collection instance bound to the view.
                // Null entries from the server are skipped.
                Poziomy.Clear();
                foreach (var poziom in szczegoly.Poziomy)
                {
                    if (poziom != null) Poziomy.Add(poziom);
                }

                // Zapisany wybór okresu ma obowiązywać od chwili wczytania,
                // a nie dopiero od jego zmiany.
                ZastosujOkres();

                // Must also follow the refill, because CzyPosiadany compares against objects from
                // this list by reference.
                _poziomPosiadany = RozpoznajPosiadany();

                // Set only on success, so BrakPoziomow stays false after a failed load and the
                // error message shows instead.
                _pobrano = true;
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates to the command rather than becoming a failure message.
                throw;
            }
            catch (System.Exception wyjatek)
            {
                Komunikat = ZdaniaAwarii.Zdanie("wczytywania poziomów", wyjatek);
            }
            finally
            {
                // Raised in finally so the view re-reads these properties after both success and
                // failure.
                Zglos(nameof(BrakPoziomow));
                Zglos(nameof(MaPoziomPosiadany));
                Zglos(nameof(MaWyborOkresu));
            }
        }

        /// <summary>Czy wśród poziomów jest ten, który MM ma teraz.</summary>
        public bool MaPoziomPosiadany => _poziomPosiadany != null;

        /// <summary>
        /// Znajduje na liście poziom pasujący do licencji MM.
        /// </summary>
        /// <remarks>
        /// Najpierw po kluczu poziomu: to stałe wskazanie poziomu, więc gdy go mamy, nic mu nie
        /// dorówna. Po nazwie zostaje zapas na przypadek, gdy licencja przyjdzie bez klucza.
        /// Porównanie bez względu na wielkość liter i bez spacji na brzegach.
        /// </remarks>
        private PoziomOferty RozpoznajPosiadany()
        {
            if (_posiadana == null) return null;

            var klucz = _posiadana.KodPoziomu?.Trim();
            if (!string.IsNullOrEmpty(klucz))
            {
                foreach (var poziom in Poziomy)
                {
                    if (string.Equals(poziom.KodPoziomu?.Trim(), klucz, System.StringComparison.OrdinalIgnoreCase))
                        return poziom;
                }
            }

            var nazwa = _posiadana.Poziom?.Trim();
            if (!string.IsNullOrEmpty(nazwa))
            {
                foreach (var poziom in Poziomy)
                {
                    if (string.Equals(poziom.Nazwa.Trim(), nazwa, System.StringComparison.OrdinalIgnoreCase))
                        return poziom;
                }
            }

            return null;
        }

        private async Task KupAsync(object parametr, CancellationToken anulowanie)
        {
            var poziom = parametr as PoziomOferty;
            // Null, or anything that is not a PoziomOferty, is ignored without a message.
            if (poziom == null) return;

            // Clears both messages first so an earlier outcome does not stay visible next to a new
            // one.
            Komunikat = null;
            DobraWiadomosc = null;

            // Niższego poziomu nie da się wybrać, nawet gdy parametr przyszedł spoza listy.
            if (!MoznaWybrac(poziom))
            {
                Komunikat = PowodNiedostepnosci(poziom);
                return;
            }

            // Bez komponentu płatności albo gdy poziomu nie da się kupić - prośba o kontakt.
            if (_zakup == null || !poziom.MoznaKupic)
            {
                Komunikat = ZdaniaZakupu.NapiszDoNas(_pozycja.NazwaProgramu, poziom.Nazwa);
                return;
            }

            // Login is checked only after the tier and payment checks, so an unavailable tier or a
            // contact request is reported without asking the user to log in.
            if (!Zalogowany)
            {
                Komunikat = ZdaniaZakupu.WymagaKonta();
                // The message is set before the event fires, so it is already in place when the
                // view reacts.
                TrzebaSieZalogowac?.Invoke(this, System.EventArgs.Empty);
                return;
            }

            try
            {
                var wynik = await _zakup.KupAsync(
                    new ZamowienieZakupu(_pozycja.IdProduktu, _pozycja.NazwaProgramu, poziom),
                    anulowanie).ConfigureAwait(true);

                // There are three outcomes. Paid sets the success message and raises Kupiono.
                // Abandoned shows nothing. Anything else shows the returned message as the
                // problem.
                if (wynik.Zaplacono)
                {
                    DobraWiadomosc = wynik.Komunikat;
                    Kupiono?.Invoke(this, System.EventArgs.Empty);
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
            catch (System.Exception wyjatek)
            {
                Komunikat = ZdaniaAwarii.Zdanie("zakupu licencji", wyjatek);
            }
            finally
            {
                // Komunikat feeds into BrakPoziomow, so it is re-raised after every attempt.
                Zglos(nameof(BrakPoziomow));
            }
        }
    }
}
