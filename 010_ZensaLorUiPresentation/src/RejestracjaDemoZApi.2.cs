/*
 * Checks whether the configured program offers a public demo tier and, for a signed-in user,
 * requests a demo license on their account. Both paths first resolve the program symbol to a
 * catalog product id through IdProduktuAsync, which caches an id once it is found.
 * CzyDostepneAsync gives a three-state answer and keeps the last error text in
 * OstatniBladDostepnosci. UruchomNaKoncieAsync needs the optional account service and session
 * passed to the constructor, and it lets its failures propagate as exceptions.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
namespace ZensaLor.Ui.Presentation
{
	public sealed class RejestracjaDemoZApi : IRejestracjaDemo
	{
		private readonly IProductCatalogApi _katalog;

		private readonly CustomerApiService _konto;

		private readonly ILicenseSession _sesja;

		private readonly string _symbolProgramu;

		private readonly Func<string> _odciskStanowiska;

		/// <summary>
		/// Cached product id. It stays null while the symbol isn't found, so every call repeats the
		/// catalog lookup until one succeeds.
		/// </summary>
		private int? _idProduktu;

		/// <summary>
		/// Message of the last failure in CzyDostepneAsync; reset to null whenever that method gets
		/// an answer.
		/// </summary>
		public string OstatniBladDostepnosci { get; private set; }

		public RejestracjaDemoZApi(IProductCatalogApi katalog, string symbolProgramu, Func<string> odciskStanowiska, CustomerApiService konto = null, ILicenseSession sesja = null)
		{
			_katalog = katalog ?? throw new ArgumentNullException("katalog");
			_konto = konto;
			_sesja = sesja;
			_odciskStanowiska = odciskStanowiska ?? throw new ArgumentNullException("odciskStanowiska");
			if (string.IsNullOrWhiteSpace(symbolProgramu))
			{
				throw new ArgumentException("Symbol programu jest wymagany.", "symbolProgramu");
			}
			// Stored trimmed; catalog symbols are compared with it ignoring case.
			_symbolProgramu = symbolProgramu.Trim();
		}

		public async Task<DostepnoscDemo> CzyDostepneAsync(CancellationToken anulowanie)
		{
			try
			{
				int? od = await IdProduktuAsync(anulowanie).ConfigureAwait(continueOnCapturedContext: false);
				if (!od.HasValue)
				{
					OstatniBladDostepnosci = null;
					return DostepnoscDemo.Brak;
				}
				System.Collections.Generic.List<ZensaLor.SDK.Client.Core.Models.TierInfo> poziomy = await _katalog.GetProductTiersAsync(od.Value, onlyPublic: true, anulowanie).ConfigureAwait(continueOnCapturedContext: false);
				OstatniBladDostepnosci = null;
				// Jest only when at least one public tier is a demo tier. An unknown product and a
				// product with no demo tier both give Brak.
				return (!poziomy.Any((ZensaLor.SDK.Client.Core.Models.TierInfo p) => p.IsDemoTier)) ? DostepnoscDemo.Brak : DostepnoscDemo.Jest;
			}
			catch (OperationCanceledException)
			{
				// Cancellation is rethrown rather than reported as Nieznana, so the caller can
				// tell a cancel from a failed check.
				throw;
			}
			catch (Exception blad)
			{
				// Any other failure means availability couldn't be determined, so the message is
				// kept and Nieznana is returned.
				OstatniBladDostepnosci = blad.Message;
				return DostepnoscDemo.Nieznana;
			}
		}

		public async Task<WynikDemo> UruchomNaKoncieAsync(CancellationToken anulowanie)
		{
			// The account service and the session are optional in the constructor, but issuing a
			// demo needs both, so this error points at how the host built the panel rather than at
			// the user.
			if (_konto == null || _sesja == null)
			{
				throw new InvalidOperationException("Ten panel nie ma obsługi konta, więc nie ma jak wydać demo na konto. Host musi podać obsługę konta przy składaniu panelu.");
			}
			string token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(continueOnCapturedContext: false);
			if (string.IsNullOrWhiteSpace(token))
			{
				throw new InvalidOperationException("Zaloguj się na konto Pridefen, żeby uruchomić wersję demo.");
			}
			int? idProduktu = await IdProduktuAsync(anulowanie).ConfigureAwait(continueOnCapturedContext: false);
			if (!idProduktu.HasValue)
			{
				throw new InvalidOperationException("Serwer licencji nie zna programu " + _symbolProgramu + " - nie ma dla czego założyć demo.");
			}
			int produkt = idProduktu.GetValueOrDefault();
			// The account call takes no cancellation token, so this is the last point where a
			// cancel stops the request.
			anulowanie.ThrowIfCancellationRequested();
			// The workstation fingerprint is read at this moment, when the demo is issued.
			DemoNaKoncieResult wydane = await _konto.UruchomDemoNaKoncieAsync(token, produkt, _odciskStanowiska()).ConfigureAwait(continueOnCapturedContext: false);
			return new WynikDemo(wydane.LicenseKey, wydane.ExpirationDate, wydane.Days, wydane.TierCode, wydane.Email, wydane.Features);
		}

		private async Task<int?> IdProduktuAsync(CancellationToken anulowanie)
		{
			if (_idProduktu.HasValue)
			{
				return _idProduktu;
			}
			// The first catalog item whose symbol matches is used.
			ProductCatalogItem wybrany = (await _katalog.GetCatalogAsync(anulowanie).ConfigureAwait(continueOnCapturedContext: false)).FirstOrDefault((ProductCatalogItem p) => string.Equals(p.Symbol, _symbolProgramu, StringComparison.OrdinalIgnoreCase));
			_idProduktu = wybrany?.ProductId;
			return _idProduktu;
		}
	}
}
