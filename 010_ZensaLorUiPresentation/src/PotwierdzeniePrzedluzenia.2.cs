/*
 * Polls a renewal checkout session until the license shows as extended, the payment definitely
 * fails, or the time budget runs out, and maps each outcome to a WynikPlatnosci with a Polish
 * message. PotwierdzAsync fetches RenewalStatus in a loop, passes each to the private Rozstrzygnij
 * and, after the deadline, passes the last one to PoWyczerpaniuCzasu. The public
 * SprobujRozstrzygnac and PoCzasie only forward to those two, so callers outside the loop get
 * identical results. ZdanieOdmowyOtwarcia and OdmowaWymagaKontaktu interpret an ApiException
 * raised when opening the renewal checkout. The loop, its defaults and its transport-failure
 * handling match the top-up confirmation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Exceptions;
namespace ZensaLor.Ui.Presentation
{
	public sealed class PotwierdzeniePrzedluzenia
	{
		private readonly IRenewalApi _api;

		private readonly TimeSpan _czasNaPotwierdzenie;

		private readonly TimeSpan _odstepPytan;

		private readonly Func<TimeSpan, CancellationToken, Task> _poczekaj;

		public PotwierdzeniePrzedluzenia(IRenewalApi api, TimeSpan? czasNaPotwierdzenie = null, TimeSpan? odstepPytan = null, Func<TimeSpan, CancellationToken, Task> poczekaj = null)
		{
			_api = api ?? throw new ArgumentNullException("api");
			_czasNaPotwierdzenie = czasNaPotwierdzenie ?? TimeSpan.FromSeconds(20.0);
			_odstepPytan = odstepPytan ?? TimeSpan.FromSeconds(2.0);
			// Injectable delay between polls. The default is Task.Delay with the cancellation
			// token, so a cancel interrupts the wait.
			_poczekaj = poczekaj ?? ((TimeSpan czas, CancellationToken anulowanie) => Task.Delay(czas, anulowanie));
		}

		public async Task<WynikPlatnosci> PotwierdzAsync(string token, string sessionId, CancellationToken anulowanie)
		{
			// The deadline is computed once, so request time counts against it. The timeout check
			// runs after each resolution attempt, so at least one poll always happens.
			DateTime probaDo = DateTime.UtcNow + _czasNaPotwierdzenie;
			RenewalStatus ostatni = null;
			while (true)
			{
				anulowanie.ThrowIfCancellationRequested();
				try
				{
					ostatni = await _api.GetStatusAsync(token, sessionId, anulowanie).ConfigureAwait(continueOnCapturedContext: true);
				}
				catch (TransportException)
				{
					// A transport failure counts as no answer and resets the last status, so a
					// failed final poll makes the timeout message use the unpaid wording. Other
					// exceptions are not caught here.
					ostatni = null;
				}
				WynikPlatnosci rozstrzygniecie = Rozstrzygnij(ostatni);
				if (rozstrzygniecie != null)
				{
					return rozstrzygniecie;
				}
				if (DateTime.UtcNow >= probaDo)
				{
					return PoWyczerpaniuCzasu(ostatni);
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
			// The error code is checked first. Codes not listed fall back to the HTTP status: 403,
			// 401, or else a generic sentence. SUBSCRIPTION_ACTIVE is worded as nothing to pay
			// rather than as a failure.
			return blad.ErrorCode switch
			{
				"TIER_MISSING" => "Tej licencji nie da się przedłużyć w oknie programu — cenę musi wyliczyć serwisant. Napisz do nas, przygotujemy wycenę.", 
				"TIER_WITHDRAWN" => "Poziom tej licencji nie jest już w sprzedaży, więc nie da się jej przedłużyć. Kup licencję w obecnej ofercie albo napisz do nas — dobierzemy odpowiednik.", 
				"LICENSE_NOT_RENEWABLE" => "Ta licencja jest wstrzymana i nie da się jej przedłużyć. Żeby pracować dalej, potrzebna jest nowa licencja — napisz do nas, wyjaśnimy sprawę i podpowiemy, co wybrać.", 
				"DEMO_NOT_RENEWABLE" => "Wersji testowej nie przedłużamy. Kup licencję pełną, żeby pracować dalej.", 
				"PRICE_NOT_CONFIGURED" => "Nie mamy ustawionej ceny przedłużenia dla tego poziomu, więc płatność nie otworzy się w oknie programu. Napisz do nas — załatwimy to po naszej stronie.", 
				"LICENSE_KEY_REVOKED" => "Ta licencja została u nas unieważniona, więc nie da się jej przedłużyć. Napisz do nas — sprawdzimy, co się stało, i powiemy, co dalej.", 
				"LICENSE_NOT_FOUND" => "Nie znaleźliśmy tej licencji na Twoim koncie. Sprawdź, czy jesteś zalogowany na właściwe konto.", 
				"SUBSCRIPTION_ACTIVE" => "Ta licencja jest objęta abonamentem, który odnawia się sam — nie musisz nic płacić. Jeśli termin się nie zgadza, napisz do nas.", 
				"PAYMENT_PROVIDER_ERROR" => "Operator płatności chwilowo nie odpowiada. Spróbuj ponownie za kilka minut.", 
				_ => blad.StatusCode switch
				{
					403 => "Ta licencja jest przypisana do innego konta. Zaloguj się na konto, na którym ją kupiono.", 
					401 => "Sesja wygasła. Zaloguj się ponownie i spróbuj jeszcze raz.", 
					_ => "Nie udało się otworzyć płatności. Spróbuj ponownie, a jeśli to się powtórzy — napisz do nas.", 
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
			// True for five codes whose messages send the user to support: TIER_MISSING,
			// TIER_WITHDRAWN, PRICE_NOT_CONFIGURED, LICENSE_NOT_RENEWABLE and LICENSE_KEY_REVOKED.
			// Every other code, including null, gives false.
			if (!(errorCode == "TIER_MISSING") && !(errorCode == "TIER_WITHDRAWN") && !(errorCode == "PRICE_NOT_CONFIGURED") && !(errorCode == "LICENSE_NOT_RENEWABLE"))
			{
				return errorCode == "LICENSE_KEY_REVOKED";
			}
			return true;
		}

		public static WynikPlatnosci SprobujRozstrzygnac(RenewalStatus stan)
		{
			return Rozstrzygnij(stan);
		}

		public static WynikPlatnosci PoCzasie(RenewalStatus ostatni)
		{
			return PoWyczerpaniuCzasu(ostatni);
		}

		private static WynikPlatnosci Rozstrzygnij(RenewalStatus stan)
		{
			if (stan == null)
			{
				return null;
			}
			// LicenseUpdated is checked before the expiry and payment flags, so a renewal that was
			// applied reports success even if those flags say otherwise.
			if (stan.LicenseUpdated)
			{
				return WynikPlatnosci.Powodzenie(ZdanieSukcesu(stan));
			}
			if (stan.IsExpired)
			{
				return WynikPlatnosci.Odmowa("Płatność nie została dokończona — sesja wygasła. Możesz spróbować ponownie.", ponowic: false);
			}
			// 'complete' without payment is a definite rejection. Any other undecided state
			// returns null, and polling continues.
			if (stan.Status == "complete" && !stan.IsPaid)
			{
				return WynikPlatnosci.Odmowa("Płatność nie została przyjęta. Sprawdź dane karty albo wybierz inną metodę i spróbuj ponownie.", ponowic: false);
			}
			return null;
		}

		private static WynikPlatnosci PoWyczerpaniuCzasu(RenewalStatus ostatni)
		{
			// A null or unpaid last status gives the 'couldn't confirm' message. A paid status
			// means the money was taken but the new term hasn't been recorded yet.
			if (!(ostatni?.IsPaid).GetValueOrDefault())
			{
				return WynikPlatnosci.Odmowa("Nie udało się potwierdzić płatności. Naciśnij Synchronizuj za chwilę, a jeśli termin się nie zmieni — napisz do nas.", ponowic: false);
			}
			return WynikPlatnosci.Odmowa("Płatność została przyjęta, ale przedłużenie jeszcze się nie zapisało. Naciśnij Synchronizuj za chwilę — jeśli termin się nie zmieni, napisz do nas.", ponowic: false);
		}

		private static string ZdanieSukcesu(RenewalStatus stan)
		{
			// Reached only from Rozstrzygnij after its null check. Without ValidTo the sentence
			// has no date; with it, the date is converted to local time and formatted with the
			// current culture, since no culture is passed here.
			if (!stan.ValidTo.HasValue)
			{
				return "Licencja przedłużona. Dziękujemy.";
			}
			return $"Licencja przedłużona do {stan.ValidTo.Value.ToLocalTime().ToString("d MMMM yyyy")}. Dziękujemy.";
		}
	}
}
