/*
 * Polls a top-up checkout session until its status shows the package granted, a definite failure,
 * or the time budget runs out, and turns each outcome into a WynikPlatnosci with a Polish message
 * for the user. PotwierdzAsync is the only instance method: it passes each fetched TopupStatus to
 * SprobujRozstrzygnac and, once the deadline passes, hands the last one to PoCzasie. The static
 * helpers are public, so callers can interpret an error from opening checkout
 * (ZdanieOdmowyOtwarcia, OdmowaWymagaKontaktu) or get the same wording without polling.
 * ZdanieSukcesu and Ilosc build the success sentence, formatting numbers and dates with the Polish
 * culture.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.Ui.Presentation.Mapowanie;
namespace ZensaLor.Ui.Presentation
{
	public sealed class PotwierdzeniePakietu
	{
		/// <summary>
		/// Fixed Polish culture, so thousands separators and month names don't follow the machine's
		/// regional settings.
		/// </summary>
		private static readonly CultureInfo Polski = new CultureInfo("pl-PL");

		private readonly ITopupApi _api;

		private readonly TimeSpan _czasNaPotwierdzenie;

		private readonly TimeSpan _odstepPytan;

		/// <summary>
		/// Delay between polls. It can be injected so tests skip real waiting; the default is
		/// Task.Delay with the cancellation token, so a cancel interrupts the wait.
		/// </summary>
		private readonly Func<TimeSpan, CancellationToken, Task> _poczekaj;

		public PotwierdzeniePakietu(ITopupApi api, TimeSpan? czasNaPotwierdzenie = null, TimeSpan? odstepPytan = null, Func<TimeSpan, CancellationToken, Task> poczekaj = null)
		{
			_api = api ?? throw new ArgumentNullException("api");
			_czasNaPotwierdzenie = czasNaPotwierdzenie ?? TimeSpan.FromSeconds(20.0);
			_odstepPytan = odstepPytan ?? TimeSpan.FromSeconds(2.0);
			_poczekaj = poczekaj ?? ((TimeSpan czas, CancellationToken anulowanie) => Task.Delay(czas, anulowanie));
		}

		public async Task<WynikPlatnosci> PotwierdzAsync(string token, string sessionId, string jednostka, CancellationToken anulowanie)
		{
			// The deadline is fixed once, so time spent inside slow status requests counts against
			// it. With the defaults of 20 s and 2 s the loop asks roughly ten times before giving
			// up. The timeout check comes after a resolution attempt, so even a zero budget gets
			// one poll.
			DateTime probaDo = DateTime.UtcNow + _czasNaPotwierdzenie;
			TopupStatus ostatni = null;
			while (true)
			{
				anulowanie.ThrowIfCancellationRequested();
				try
				{
					ostatni = await _api.GetStatusAsync(token, sessionId, anulowanie).ConfigureAwait(continueOnCapturedContext: true);
				}
				catch (TransportException)
				{
					// Only transport failures are swallowed, and the loop keeps going. The failure
					// also clears any earlier status, so if the last poll fails, PoCzasie sees
					// null and uses the unpaid wording even if an earlier reply was paid.
					ostatni = null;
				}
				// A null result means nothing is decided yet, so polling continues.
				WynikPlatnosci rozstrzygniecie = SprobujRozstrzygnac(ostatni, jednostka);
				if (rozstrzygniecie != null)
				{
					return rozstrzygniecie;
				}
				if (DateTime.UtcNow >= probaDo)
				{
					return PoCzasie(ostatni);
				}
				await _poczekaj(_odstepPytan, anulowanie).ConfigureAwait(continueOnCapturedContext: true);
			}
		}

		public static string ZdanieOdmowyOtwarcia(ApiException blad)
		{
			if (blad == null)
			{
				throw new ArgumentNullException("blad");
			}
			// Known error codes take precedence. Only an unlisted or missing code falls back to
			// the HTTP status: 403 and 401 get their own sentences, and anything else gets the
			// generic one.
			return blad.ErrorCode switch
			{
				"LICENSE_KEY_REVOKED" => "Ta licencja została u nas unieważniona, więc nie dokupisz do niej pakietu. Napisz na pomoc@serwis.example — sprawdzimy, co się stało.", 
				"LICENSE_NOT_ACTIVE" => "Pakiet dokupisz tylko do czynnej licencji. Najpierw przedłuż licencję, potem wróć po pakiet.", 
				"DEMO_NOT_ELIGIBLE" => "Do wersji testowej nie dokupisz pakietu. Kup licencję pełną, żeby korzystać z pakietów.", 
				"FEATURE_NOT_ON_LICENSE" => "Ta funkcja nie należy do Twojej licencji, więc pakiet do niej nic nie da. Napisz na pomoc@serwis.example — dobierzemy poziom z tą funkcją.", 
				"FEATURE_NOT_TOPUPABLE" => "Do tej funkcji nie sprzedajemy pakietów. Jeśli limit Ci nie wystarcza, napisz na pomoc@serwis.example.", 
				"PRICE_NOT_FOUND" => "Ten pakiet nie jest już w sprzedaży. Kliknij „Dokup pakiet” jeszcze raz — pokażemy aktualną ofertę.", 
				"LICENSE_NOT_FOUND" => "Nie znaleźliśmy tej licencji na Twoim koncie. Sprawdź, czy jesteś zalogowany na właściwe konto.", 
				"PAYMENT_PROVIDER_ERROR" => "Operator płatności chwilowo nie odpowiada. Spróbuj ponownie za kilka minut.", 
				_ => blad.StatusCode switch
				{
					403 => "Ta licencja jest przypisana do innego konta. Zaloguj się na konto, na którym ją kupiono.", 
					401 => "Sesja wygasła. Zaloguj się ponownie i spróbuj jeszcze raz.", 
					_ => "Nie udało się otworzyć zakupu pakietu. Spróbuj ponownie, a jeśli to się powtórzy — napisz do nas.", 
				}, 
			};
		}

		public static bool OdmowaWymagaKontaktu(ApiException blad)
		{
			if (blad == null)
			{
				throw new ArgumentNullException("blad");
			}
			string errorCode = blad.ErrorCode;
			// True for exactly three codes, the ones whose messages tell the user to write in. The
			// comparison is ordinal and case-sensitive, and a null code gives false.
			if (!(errorCode == "LICENSE_KEY_REVOKED") && !(errorCode == "FEATURE_NOT_ON_LICENSE"))
			{
				return errorCode == "FEATURE_NOT_TOPUPABLE";
			}
			return true;
		}

		public static WynikPlatnosci BrakOfert()
		{
			// The only refusal in this class that is built with ponowic set to true.
			return WynikPlatnosci.Odmowa("Pakiet do tej funkcji nie jest jeszcze w sprzedaży. Napisz na pomoc@serwis.example — przygotujemy go dla Ciebie.", ponowic: true);
		}

		public static WynikPlatnosci SprobujRozstrzygnac(TopupStatus stan, string jednostka = null)
		{
			if (stan == null)
			{
				return null;
			}
			// Granted is tested first, so a package that was added wins over expired or unpaid
			// flags in the same reply.
			if (stan.PackageGranted)
			{
				return WynikPlatnosci.Powodzenie(ZdanieSukcesu(stan, jednostka));
			}
			if (stan.IsExpired)
			{
				return WynikPlatnosci.Odmowa("Płatność nie została dokończona — sesja wygasła. Możesz spróbować ponownie.", ponowic: false);
			}
			// A session marked 'complete' but unpaid is a definite rejection; 'complete' is
			// compared case-sensitively. Every other combination returns null, so the caller keeps
			// waiting.
			if (stan.Status == "complete" && !stan.IsPaid)
			{
				return WynikPlatnosci.Odmowa("Płatność nie została przyjęta. Sprawdź dane karty albo wybierz inną metodę i spróbuj ponownie.", ponowic: false);
			}
			return null;
		}

		public static WynikPlatnosci PoCzasie(TopupStatus ostatni)
		{
			// A null status and an unpaid one both get the 'couldn't confirm' message. A paid
			// status means the money was taken but the grant hasn't appeared yet.
			if (!(ostatni?.IsPaid).GetValueOrDefault())
			{
				return WynikPlatnosci.Odmowa("Nie udało się potwierdzić płatności. Naciśnij Synchronizuj za chwilę, a jeśli pakietu nie będzie — napisz do nas.", ponowic: false);
			}
			return WynikPlatnosci.Odmowa("Płatność została przyjęta, ale pakiet jeszcze się nie zapisał. Naciśnij Synchronizuj za chwilę — jeśli pakietu nie będzie, napisz do nas.", ponowic: false);
		}

		public static string ZdanieSukcesu(TopupStatus stan, string jednostka = null)
		{
			if (stan == null)
			{
				throw new ArgumentNullException("stan");
			}
			string baza = "Pakiet dodany";
			// Quantity is shown only when positive, so zero or a missing value leaves just 'Pakiet
			// dodany'. The expiry date, when present, is converted to local time before
			// formatting.
			if (stan.Quantity.HasValue && stan.Quantity.GetValueOrDefault() > 0)
			{
				baza += $": {Ilosc(stan.Quantity.Value, jednostka)}";
			}
			if (stan.ValidTo.HasValue)
			{
				baza += $", ważny do {stan.ValidTo.Value.ToLocalTime().ToString("d MMMM yyyy", Polski)}";
			}
			return baza + ". Dziękujemy.";
		}

		public static string Ilosc(long ilosc, string jednostka)
		{
			string liczba = ilosc.ToString("#,0", Polski);
			// The value given to the plural helper keeps the last three digits and adds 1000 once
			// the amount reaches a thousand: 7 gives 7, 1500 gives 500 + 1000 = 1500, and 12345
			// gives 345 + 1000 = 1345.
			int odmiana = (int)(ilosc % 1000) + ((ilosc >= 1000) ? 1000 : 0);
			// The unit is matched trimmed and lower-cased, so ' Tokens ' hits the token case. A
			// null unit becomes empty and takes the 'jedn.' branch, so the default branch's Trim
			// is never called on null.
			string klucz = (jednostka ?? string.Empty).Trim().ToLowerInvariant();
			string result;
			switch (klucz)
			{
			default:
				// Units that aren't recognised are printed as given, only trimmed, with no plural
				// agreement.
				result = liczba + " " + jednostka.Trim();
				break;
			case "tokens":
			case "token":
			case "tokeny":
			case "tokenów":
				result = liczba + " " + OdmianaPolska.Forma(odmiana, "token", "tokeny", "tokenów");
				break;
			case "":
				result = liczba + " jedn.";
				break;
			}
			return result;
		}
	}
}
