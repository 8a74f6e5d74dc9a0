using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Ekran wyboru licencji konta. Lista zawiera wszystkie licencje klienta. Nazwa własnego
    /// programu tylko wyróżnia wiersz, nie filtruje listy.
    /// </summary>
    public sealed class StanLicencjiKonta : ObiektObserwowalny, IDisposable
    {
        private readonly ILicencjeKonta _zrodlo;
        private readonly string _nazwaWlasnegoProgramu;
        private bool _trwa;
        private string _komunikat;
        private bool _komunikatJestDobry;
        private bool _pobrano;

        /// <summary>Licencje do wyboru. Zastępowane w miejscu przy każdym odświeżeniu.</summary>
        public ObservableCollection<LicencjaKonta> Licencje { get; } = new ObservableCollection<LicencjaKonta>();

        /// <summary>
        /// <paramref name="nazwaWlasnegoProgramu"/> wybiera wiersz do wciągnięcia samorzutnie.
        /// </summary>
        public StanLicencjiKonta(ILicencjeKonta zrodlo, string nazwaWlasnegoProgramu = null)
        {
            _zrodlo = zrodlo ?? throw new ArgumentNullException(nameof(zrodlo));
            _nazwaWlasnegoProgramu = nazwaWlasnegoProgramu;
            // The command is offered only while nothing runs, so a refresh cannot start on top of
            // another refresh or a selection. The Trwa setter re-evaluates this condition.
            Odswiez = new Polecenie(anulowanie => OdswiezAsync(anulowanie), () => !Trwa);
        }

        /// <summary>Ponowne pobranie listy.</summary>
        public Polecenie Odswiez { get; }

        /// <summary>Czy trwa operacja. Steruje paskiem i blokowaniem przycisków.</summary>
        public bool Trwa
        {
            get { return _trwa; }
            private set
            {
                // PokazPustaListe is derived from Trwa, so every real flip of Trwa re-announces
                // it.
                if (Ustaw(ref _trwa, value))
                {
                    Odswiez.OdswiezDostepnosc();
                    Zglos("PokazPustaListe");
                }
            }
        }

        /// <summary>Co panel ma powiedzieć, albo null gdy nie ma nic do powiedzenia.</summary>
        public string Komunikat
        {
            get { return _komunikat; }
            private set { Ustaw(ref _komunikat, value); }
        }

        /// <summary>Czy komunikat informuje o powodzeniu.</summary>
        public bool KomunikatJestDobry
        {
            get { return _komunikatJestDobry; }
            private set { Ustaw(ref _komunikatJestDobry, value); }
        }

        /// <summary>
        /// Czy panel ma powiedzieć, że na koncie nie ma licencji. False, zanim lista została
        /// pobrana, oraz w trakcie pobierania.
        /// </summary>
        public bool PokazPustaListe
        {
            // _pobrano is only ever set to true. After the first successful fetch, a later failed
            // fetch leaves the earlier rows, and this value reflects them.
            get { return _pobrano && !Trwa && Licencje.Count == 0; }
        }

        /// <summary>Zgłaszane po udanym wyborze licencji.</summary>
        public event EventHandler<LicencjaKonta> Wciagnieto;

        /// <summary>Pobiera listę licencji z serwera. Błąd ląduje w tekście, nie wyjątkiem.</summary>
        public async Task OdswiezAsync(CancellationToken anulowanie = default)
        {
            // The old message is cleared up front, so an earlier error does not stay next to a
            // fresh result.
            Trwa = true;
            Komunikat = null;

            try
            {
                // This resumes on the captured context, so the collection changes and
                // notifications below happen there.
                var licencje = await _zrodlo.PobierzAsync(anulowanie).ConfigureAwait(true);
                // Rows are replaced only after a successful fetch. A failed or cancelled refresh
                // keeps the previous list.
                Licencje.Clear();
                foreach (var licencja in Uporzadkuj(licencje))
                {
                    Licencje.Add(licencja);
                }
                _pobrano = true;
            }
            catch (OperationCanceledException)
            {
                // On cancellation Komunikat stays null, and finally still resets Trwa.
                throw;
            }
            catch (TransportException wyjatek)
            {
                KomunikatJestDobry = false;
                Komunikat = ZdaniaAwarii.Lacznosc(wyjatek, "Lista licencji konta wymaga połączenia.");
            }
            catch (Exception wyjatek)
            {
                KomunikatJestDobry = false;
                Komunikat = wyjatek.Message;
            }
            finally
            {
                Trwa = false;
                // This is raised here because _pobrano and the row count change without their own
                // notification. The Trwa setter raises it only when the value actually changes.
                Zglos("PokazPustaListe");
            }
        }

        /// <summary>
        /// Naciśnięcie wiersza. Serwer decyduje o uprawnieniu - odmowa trafia do komunikatu,
        /// a lista zostaje do następnego wyboru.
        /// </summary>
        public async Task WybierzAsync(LicencjaKonta licencja, CancellationToken anulowanie = default)
        {
            // A null selection changes no state and raises nothing.
            if (licencja == null)
            {
                return;
            }

            Trwa = true;
            Komunikat = null;

            try
            {
                var wynik = await _zrodlo.WybierzAsync(licencja, anulowanie).ConfigureAwait(true);
                // Colour and text both come from the server's answer, for a grant and for a
                // refusal alike.
                KomunikatJestDobry = wynik.Udalo;
                Komunikat = wynik.Zdanie;

                if (wynik.Udalo)
                {
                    Wciagnieto?.Invoke(this, licencja);
                }
            }
            catch (OperationCanceledException)
            {
                // Only cancellation is named here. Any other exception also leaves the method,
                // with Trwa reset in finally.
                throw;
            }
            finally
            {
                Trwa = false;
            }
        }

        /// <summary>
        /// Odświeżenie listy i wybranie licencji własnego programu, jeżeli jest dokładnie jedna
        /// i da się ją wybrać. Brak licencji albo więcej niż jedna niczego nie wybiera.
        /// </summary>
        public async Task<LicencjaKonta> WciagnijWlasnaAsync(CancellationToken anulowanie = default)
        {
            // OdswiezAsync does not throw on a server or transport error. In that case the query
            // below runs over whatever rows Licencje still holds.
            await OdswiezAsync(anulowanie).ConfigureAwait(true);

            // Take(2) is enough to tell "exactly one" from "more than one". For example, three
            // selectable own rows give a count of 2, so nothing is chosen.
            var wlasne = Licencje
                .Where(l => Wlasna(l) && l.MoznaWybrac)
                .Take(2)
                .ToList();

            if (wlasne.Count != 1)
            {
                return null;
            }

            await WybierzAsync(wlasne[0], anulowanie).ConfigureAwait(true);
            // Success is read from KomunikatJestDobry, which WybierzAsync copies from the server
            // result.
            return KomunikatJestDobry ? wlasne[0] : null;
        }

        private IEnumerable<LicencjaKonta> Uporzadkuj(IReadOnlyList<LicencjaKonta> licencje)
        {
            // Descending on a bool puts true first: own rows lead, then selectable ones, then rows
            // by name in current-culture order, ignoring case.
            return licencje
                .OrderByDescending(l => Wlasna(l))
                .ThenByDescending(l => l.MoznaWybrac)
                .ThenBy(l => l.NazwaProduktu, StringComparer.CurrentCultureIgnoreCase);
        }

        private bool Wlasna(LicencjaKonta licencja)
        {
            // With no own name given, no row counts as own. Otherwise either the symbol or the
            // display name may match, ignoring case.
            return !string.IsNullOrWhiteSpace(_nazwaWlasnegoProgramu)
                && (string.Equals(licencja.SymbolProduktu, _nazwaWlasnegoProgramu, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(licencja.NazwaProduktu, _nazwaWlasnegoProgramu, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Zwalnia polecenie odświeżenia.</summary>
        public void Dispose()
        {
            Odswiez.Dispose();
        }
    }
}
