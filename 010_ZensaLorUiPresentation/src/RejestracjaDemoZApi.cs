/*
 * Checks with the license server whether a program has a demo plan, and starts that demo on the
 * signed-in user's account. Both operations first resolve the program symbol to a catalog product
 * id through IdProduktuAsync, which stores a found id in _idProduktu for later calls.
 * CzyDostepneAsync reports Jest, Brak or Nieznana, and keeps the last error text in
 * OstatniBladDostepnosci. UruchomNaKoncieAsync needs the account service, the session and a
 * non-blank access token. It sends the product id and the workstation fingerprint, then copies the
 * server's answer into a WynikDemo.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Rejestracja demo po serwerze licencji: sprawdza, czy program ma plan demo,
    /// i uruchamia demo na koncie uzytkownika.
    /// </summary>
    public sealed class RejestracjaDemoZApi : IRejestracjaDemo
    {
        private readonly IProductCatalogApi _katalog;
        private readonly CustomerApiService _konto;
        private readonly ILicenseSession _sesja;
        private readonly string _symbolProgramu;
        private readonly Func<string> _odciskStanowiska;
        /// <summary>
        /// Caches the product id once a catalog entry is found. A null value means "not looked up
        /// yet or not found", so an unknown program triggers a new catalog fetch on every call.
        /// </summary>
        private int? _idProduktu;

        /// <exception cref="ArgumentNullException">Brak katalogu albo odcisku stanowiska.</exception>
        /// <exception cref="ArgumentException">Pusty symbol programu.</exception>
        public RejestracjaDemoZApi(IProductCatalogApi katalog, string symbolProgramu,
            Func<string> odciskStanowiska, CustomerApiService konto = null,
            ILicenseSession sesja = null)
        {
            // The account service and the session are optional. Without them only CzyDostepneAsync
            // works, and UruchomNaKoncieAsync throws.
            _katalog = katalog ?? throw new ArgumentNullException(nameof(katalog));
            _konto = konto;
            _sesja = sesja;
            _odciskStanowiska = odciskStanowiska ?? throw new ArgumentNullException(nameof(odciskStanowiska));
            if (string.IsNullOrWhiteSpace(symbolProgramu))
            {
                throw new ArgumentException("Symbol programu jest wymagany.", nameof(symbolProgramu));
            }
            _symbolProgramu = symbolProgramu.Trim();
        }

        public string OstatniBladDostepnosci { get; private set; }

        public async Task<DostepnoscDemo> CzyDostepneAsync(CancellationToken anulowanie)
        {
            try
            {
                var idProduktu = await IdProduktuAsync(anulowanie).ConfigureAwait(false);
                // A program missing from the catalog is a definite "no demo", not an error, so the
                // previous error text is cleared.
                if (idProduktu == null)
                {
                    OstatniBladDostepnosci = null;
                    return DostepnoscDemo.Brak;
                }
                var plany = await _katalog.GetProductTiersAsync(idProduktu.Value, true, anulowanie)
                    .ConfigureAwait(false);
                OstatniBladDostepnosci = null;
                return plany.Any(p => p.IsDemoTier) ? DostepnoscDemo.Jest : DostepnoscDemo.Brak;
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates to the caller instead of being reported as an unknown
                // availability.
                throw;
            }
            catch (Exception exc)
            {
                // Any other failure, such as a network error or a catalog error, becomes Nieznana,
                // with the message kept for display.
                OstatniBladDostepnosci = exc.Message;
                return DostepnoscDemo.Nieznana;
            }
        }

        public async Task<WynikDemo> UruchomNaKoncieAsync(CancellationToken anulowanie)
        {
            if (_konto == null || _sesja == null)
            {
                throw new InvalidOperationException(
                    "Ten panel nie ma obsługi konta, więc nie ma jak wydać demo na konto. " +
                    "Host musi podać obsługę konta przy składaniu panelu.");
            }
            // The checks run in this order: services, then token, then product. A missing login is
            // reported before the catalog is ever contacted.
            var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(token))
            {
                throw new InvalidOperationException("Zaloguj się na konto Pridefen, żeby uruchomić wersję demo.");
            }
            // Unlike in CzyDostepneAsync, catalog failures here are not caught and reach the
            // caller as they are.
            var idProduktu = await IdProduktuAsync(anulowanie).ConfigureAwait(false);
            if (idProduktu == null)
            {
                throw new InvalidOperationException(
                    "Serwer licencji nie zna programu " + _symbolProgramu +
                    " - nie ma dla czego założyć demo.");
            }
            // UruchomDemoNaKoncieAsync takes no cancellation token, so this is the last point
            // where cancellation can stop the request.
            anulowanie.ThrowIfCancellationRequested();
            var wynik = await _konto.UruchomDemoNaKoncieAsync(
                token, idProduktu.Value, _odciskStanowiska()).ConfigureAwait(false);
            return new WynikDemo(
                wynik.LicenseKey, wynik.ExpirationDate, wynik.Days, wynik.TierCode, wynik.Email, wynik.Features);
        }

        private async Task<int?> IdProduktuAsync(CancellationToken anulowanie)
        {
            if (_idProduktu != null)
            {
                return _idProduktu;
            }
            var katalog = await _katalog.GetCatalogAsync(anulowanie).ConfigureAwait(false);
            // Matching ignores case against the trimmed symbol from the constructor. If several
            // entries match, the first one is used.
            var pozycja = katalog.FirstOrDefault(
                p => string.Equals(p.Symbol, _symbolProgramu, StringComparison.OrdinalIgnoreCase));
            _idProduktu = pozycja?.ProductId;
            return _idProduktu;
        }
    }
}
