/*
 * Keeps the list of licences on the signed-in account and lets the user pick one. OdswiezAsync
 * fetches from the source, orders the own program's licences first, then selectable ones, then by
 * product name, and replaces Licencje. WybierzAsync passes a chosen entry to the source and raises
 * Wciagnieto on success. WciagnijWlasnaAsync chains both to pick the own program's licence
 * automatically when exactly one selectable match exists. Trwa gates the refresh command, and both
 * operations report through Komunikat and KomunikatJestDobry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Stan ekranu licencji dostępnych na zalogowanym koncie. Nie dotyka sieci
    /// bezpośrednio — pobranie i wciągnięcie wykonuje <see cref="ILicencjeKonta"/>.
    /// </summary>
    public sealed class StanLicencjiKonta : ObiektObserwowalny, IDisposable
    {
        private readonly ILicencjeKonta _zrodlo;
        private readonly string? _nazwaWlasnegoProgramu;

        private bool _trwa;
        private string? _komunikat;
        private bool _komunikatJestDobry;
        /// <summary>
        /// Becomes true after the first successful fetch and is never reset, so the empty-list hint
        /// stays hidden until something has been loaded.
        /// </summary>
        private bool _pobrano;

        public ObservableCollection<LicencjaKonta> Licencje { get; } = [];

        public StanLicencjiKonta(ILicencjeKonta zrodlo, string? nazwaWlasnegoProgramu = null)
        {
            _zrodlo = zrodlo ?? throw new ArgumentNullException(nameof(zrodlo));
            _nazwaWlasnegoProgramu = nazwaWlasnegoProgramu;
            // Refresh cannot start while Trwa is true, and that also covers a running
            // WybierzAsync.
            Odswiez = new Polecenie(anulowanie => OdswiezAsync(anulowanie), () => !Trwa);
        }

        public Polecenie Odswiez { get; }

        public event EventHandler<LicencjaKonta>? Wciagnieto;

        public bool Trwa
        {
            get => _trwa;
            private set
            {
                if (Ustaw(ref _trwa, value))
                {
                    // Trwa feeds both the refresh command and the empty-list hint, so both are
                    // refreshed whenever it changes.
                    Odswiez.OdswiezDostepnosc();
                    Zglos(nameof(PokazPustaListe));
                }
            }
        }

        public string? Komunikat { get => _komunikat; private set => Ustaw(ref _komunikat, value); }

        public bool KomunikatJestDobry { get => _komunikatJestDobry; private set => Ustaw(ref _komunikatJestDobry, value); }

        /// <summary>
        /// Pusty widok daje komunikat, nie pustą kartę — inaczej „pobrano zero" i „coś
        /// się właśnie nie zaczęło" wyglądają tak samo i użytkownik nie wie, na co czeka.
        /// </summary>
        public bool PokazPustaListe => _pobrano && !Trwa && Licencje.Count == 0;

        public async Task OdswiezAsync(CancellationToken anulowanie = default)
        {
            Trwa = true;
            Komunikat = null;
            try
            {
                var lista = await _zrodlo.PobierzAsync(anulowanie).ConfigureAwait(true);
                // The list is cleared only after the fetch has returned, so a failed refresh keeps
                // the previous entries on screen.
                Licencje.Clear();
                foreach (var licencja in Uporzadkuj(lista)) Licencje.Add(licencja);
                _pobrano = true;
            }
            catch (OperationCanceledException) { throw; }
            catch (TransportException ex)
            {
                KomunikatJestDobry = false;
                Komunikat = Mapowanie.ZdaniaAwarii.Lacznosc(ex, "Lista licencji konta wymaga połączenia.");
            }
            catch (Exception ex) { KomunikatJestDobry = false; Komunikat = ex.Message; }
            finally
            {
                Trwa = false;
                Zglos(nameof(PokazPustaListe));
            }
        }

        public async Task WybierzAsync(LicencjaKonta licencja, CancellationToken anulowanie = default)
        {
            // A null choice is ignored without touching Trwa or Komunikat.
            if (licencja is null) return;
            Trwa = true;
            Komunikat = null;
            try
            {
                // Only cancellation is handled here; any other exception reaches the caller, while
                // finally still resets Trwa.
                var wynik = await _zrodlo.WybierzAsync(licencja, anulowanie).ConfigureAwait(true);
                KomunikatJestDobry = wynik.Udalo;
                Komunikat = wynik.Zdanie;
                if (wynik.Udalo) Wciagnieto?.Invoke(this, licencja);
            }
            catch (OperationCanceledException) { throw; }
            finally { Trwa = false; }
        }

        /// <summary>
        /// Skrót dla programu, który połączony z kontem ma użyć od razu licencji tego produktu.
        /// Zwraca <c>null</c>, gdy takiej pozycji nie ma albo jest ich więcej niż jedna — wtedy trzeba pokazać listę.
        /// </summary>
        public async Task<LicencjaKonta?> WciagnijWlasnaAsync(CancellationToken anulowanie = default)
        {
            await OdswiezAsync(anulowanie).ConfigureAwait(true);
            // Take(2) is enough to tell exactly one match from several.
            var wlasne = Licencje.Where(l => Wlasna(l) && l.MoznaWybrac).Take(2).ToList();
            if (wlasne.Count != 1) return null;
            await WybierzAsync(wlasne[0], anulowanie).ConfigureAwait(true);
            // KomunikatJestDobry mirrors the result's Udalo, so null here also means the source
            // refused the selection.
            return KomunikatJestDobry ? wlasne[0] : null;
        }

        /// <summary>
        /// Najpierw licencje własnego programu, potem te, które można wybrać, dalej alfabetycznie po nazwie produktu.
        /// </summary>
        private IEnumerable<LicencjaKonta> Uporzadkuj(IReadOnlyList<LicencjaKonta> licencje) =>
            licencje.OrderByDescending(Wlasna).ThenByDescending(l => l.MoznaWybrac)
                .ThenBy(l => l.NazwaProduktu, StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// This is false for every licence when no own program name was given. Otherwise the
        /// product symbol or name must equal it, ignoring case, so "abc" matches symbol "ABC".
        /// </summary>
        private bool Wlasna(LicencjaKonta licencja) =>
            !string.IsNullOrWhiteSpace(_nazwaWlasnegoProgramu) &&
            (string.Equals(licencja.SymbolProduktu, _nazwaWlasnegoProgramu, StringComparison.OrdinalIgnoreCase) ||
             string.Equals(licencja.NazwaProduktu, _nazwaWlasnegoProgramu, StringComparison.OrdinalIgnoreCase));

        public void Dispose() => Odswiez.Dispose();
    }
}
