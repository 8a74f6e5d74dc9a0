/*
 * Presents add-on modules as a collection of offer cards. Wczytaj fetches offers from
 * IKatalogOfert, skips null entries and modules the customer already owns, and refills Pozycje.
 * Owned program codes are given once to the constructor and matched against each offer's program
 * name or symbol, ignoring case. Otworz opens an offer page through IOtwieraczAdresu; when there
 * is no page or opening fails, it sets Komunikat instead. MaWszystko tells a deliberately empty
 * list apart from one that is not loaded yet, failed to load, or is still loading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Moduły do dokupienia - karta per moduł.
    ///
    /// Zakup nie jest w programie. Przyciski otwierają odpowiedni adres; gdy go
    /// nie ma, mówią, do kogo napisać, zamiast udawać kupowanie.
    /// </summary>
    public sealed class StanZakupu : ObiektObserwowalny, IDisposable
    {
        private readonly IKatalogOfert _katalog;
        private readonly IOtwieraczAdresu _otwieracz;
        /// <summary>
        /// Filled only in the constructor and never changed afterwards.
        /// </summary>
        private readonly HashSet<string> _posiadane;
        private string _komunikat;
        /// <summary>
        /// Becomes true only after the first successful load and is never reset, so MaWszystko
        /// stays false until then.
        /// </summary>
        private bool _pobranoChocRaz;

        public ObservableCollection<PozycjaOferty> Pozycje { get; } =
            new ObservableCollection<PozycjaOferty>();

        /// <summary>
        /// <paramref name="posiadaneProgramy"/> - kody programów już posiadanych
        /// (licencja i kupione moduły). Z oferty wypadają same.
        /// <paramref name="moznaKupowac"/> - czy host podał obsługę zakupu w panelu.
        /// </summary>
        public StanZakupu(
            IKatalogOfert katalog,
            IOtwieraczAdresu otwieracz,
            IEnumerable<string> posiadaneProgramy = null,
            bool moznaKupowac = false
        )
        {
            MoznaKupowac = moznaKupowac;
            _katalog = katalog ?? throw new ArgumentNullException(nameof(katalog));
            _otwieracz = otwieracz ?? throw new ArgumentNullException(nameof(otwieracz));
            // Codes are trimmed and compared case-insensitively, and blank ones are skipped: " ABC
            // " and "abc" give one entry.
            _posiadane = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (posiadaneProgramy != null)
            {
                foreach (string kod in posiadaneProgramy)
                {
                    if (!string.IsNullOrWhiteSpace(kod))
                    {
                        _posiadane.Add(kod.Trim());
                    }
                }
            }

            Wczytaj = new Polecenie((anulowanie) => WczytajAsync(anulowanie));
            // MaWszystko depends on Trwa, so both are re-announced whenever loading starts or
            // stops.
            Wczytaj.StanTrwaniaZmieniony += (_, _) =>
            {
                Zglos(nameof(Trwa));
                Zglos(nameof(MaWszystko));
            };
        }

        public Polecenie Wczytaj { get; }
        public bool Trwa => Wczytaj.Trwa;

        /// <summary>Czy poziomy z oferty da się kupić w panelu.</summary>
        public bool MoznaKupowac { get; }

        public string Komunikat
        {
            get { return _komunikat; }
            private set { Ustaw(ref _komunikat, value); }
        }

        /// <summary>
        /// Czy oferta świadomie pusta - klient ma już wszystko z katalogu.
        /// </summary>
        public bool MaWszystko
        {
            // Example: the catalog returns two offers, both already owned, and no error occurs, so
            // Pozycje is empty, Komunikat is null and nothing runs, giving true. If the first load
            // fails instead, the flag is still false and so is the result.
            get { return _pobranoChocRaz && Pozycje.Count == 0 && Komunikat == null && !Trwa; }
        }

        /// <summary>
        /// Otwiera stronę dodatku albo mówi, gdzie napisać, gdy strony nie ma.
        /// </summary>
        public void Otworz(PozycjaOferty pozycja)
        {
            if (pozycja == null)
            {
                throw new ArgumentNullException(nameof(pozycja));
            }
            // Clears any earlier message so a new click never shows an old explanation.
            Komunikat = null;

            if (!pozycja.MaStrone)
            {
                Komunikat = "Ten dodatek nie ma jeszcze strony z opisem. "
                    + "Napisz do nas na pomoc@sklep.example"
                    + " - opowiemy, co robi i ile kosztuje.";
                return;
            }
            // A false result means no browser could be opened; the address is then placed in the
            // message so the user can open it by hand.
            if (!_otwieracz.Otworz(pozycja.AdresStrony))
            {
                Komunikat = "Nie udało się otworzyć przeglądarki. Adres strony: " + pozycja.AdresStrony;
            }
        }

        public void Dispose()
        {
            Wczytaj.Dispose();
        }

        private bool Posiadany(PozycjaOferty pozycja)
        {
            // The program name is checked first; the symbol counts only when it is non-blank.
            if (_posiadane.Contains(pozycja.NazwaProgramu))
            {
                return true;
            }
            return !string.IsNullOrWhiteSpace(pozycja.Symbol) && _posiadane.Contains(pozycja.Symbol);
        }

        private async Task WczytajAsync(CancellationToken anulowanie)
        {
            Komunikat = null;
            try
            {
                IReadOnlyList<PozycjaOferty> pozycje = await _katalog
                    .PobierzAsync(anulowanie)
                    .ConfigureAwait(true);
                anulowanie.ThrowIfCancellationRequested();

                // Cleared only after the catalog has answered and no cancellation is pending, so a
                // failed or cancelled load keeps the previous list.
                Pozycje.Clear();
                foreach (PozycjaOferty pozycja in pozycje)
                {
                    if (pozycja != null && !Posiadany(pozycja))
                    {
                        Pozycje.Add(pozycja);
                    }
                }
                _pobranoChocRaz = true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception blad)
            {
                Komunikat = ZdaniaAwarii.Zdanie("wczytywania oferty", blad);
            }
            finally
            {
                // Runs after success, failure and cancellation alike, so the view re-reads
                // MaWszystko whatever the outcome.
                Zglos(nameof(MaWszystko));
            }
        }
    }
}
