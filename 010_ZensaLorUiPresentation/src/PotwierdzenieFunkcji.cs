using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Exceptions;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>Potwierdzenie zakupu modułu — nadany czy nie, odpytując serwer do wyczerpania czasu.</summary>
    /// <remarks>
    /// Chodzi o to, by klient po wpłacie widział «moduł nadany», a nie «coś się stało». Płatność jest asynchroniczna,
    /// więc po powrocie z bramki stan sesji jest pytany ponownie, aż się rozstrzygnie albo minie czas.
    /// </remarks>
    public sealed class PotwierdzenieFunkcji
    {
        private readonly IFeaturePurchaseApi _api;
        private readonly TimeSpan _czasNaPotwierdzenie;
        private readonly TimeSpan _odstepPytan;
        private readonly Func<TimeSpan, CancellationToken, Task> _poczekaj;

        /// <param name="poczekaj">Sposób odczekania kolejnego pytania. Wstrzykiwalny po to, by test rozstrzygnął
        /// potwierdzenie w milisekundach zamiast czekać prawdziwych dwudziestu sekund.</param>
        public PotwierdzenieFunkcji(IFeaturePurchaseApi api, TimeSpan? czasNaPotwierdzenie = null,
            TimeSpan? odstepPytan = null, Func<TimeSpan, CancellationToken, Task> poczekaj = null)
        {
            _api = api ?? throw new ArgumentNullException(nameof(api));
            // With the defaults of 20 s overall and a question every 2 s, there are about eleven
            // questions (at 0, 2, …, 20 s), plus request time.
            _czasNaPotwierdzenie = czasNaPotwierdzenie ?? TimeSpan.FromSeconds(20);
            _odstepPytan = odstepPytan ?? TimeSpan.FromSeconds(2);
            // The default wait honours the token, so cancelling during a pause ends the loop with
            // a cancellation exception.
            _poczekaj = poczekaj ?? ((czas, anulowanie) => Task.Delay(czas, anulowanie));
        }

        /// <summary>Czeka na potwierdzenie nadania modułu; po <see cref="_czasNaPotwierdzenie"/> uczciwie mówi, co dalej.</summary>
        public async Task<WynikPlatnosci> PotwierdzAsync(string token, string sessionId,
            string nazwaModulu, CancellationToken anulowanie)
        {
            // The deadline is fixed once, before the first question, and request time counts
            // toward it.
            var probaDo = DateTime.UtcNow + _czasNaPotwierdzenie;
            FeatureStatus ostatni = null;

            while (true)
            {
                // Checked on every pass so that a cancellation stops the loop before another
                // request is sent.
                anulowanie.ThrowIfCancellationRequested();

                // Błąd przejściowy łączności nie niszczy potwierdzenia ani nie straszy klienta — zapłata dalej może się
                // dziać i kolejne pytanie ją złapie.
                try
                {
                    // Only TransportException is absorbed. An ApiException or any other error
                    // propagates out of PotwierdzAsync.
                    ostatni = await _api.GetStatusAsync(token, sessionId, anulowanie).ConfigureAwait(true);
                }
                catch (TransportException)
                {
                    // Reset to null, so if the last question fails, PoCzasie does not see an
                    // earlier snapshot that showed IsPaid.
                    ostatni = null;
                }

                var wynik = SprobujRozstrzygnac(ostatni, nazwaModulu);
                if (wynik != null)
                {
                    return wynik;
                }

                // Checked after the resolution attempt, so the answer to the last question wins
                // even when it arrives past the deadline.
                if (DateTime.UtcNow >= probaDo)
                {
                    return PoCzasie(ostatni);
                }

                await _poczekaj(_odstepPytan, anulowanie).ConfigureAwait(true);
            }
        }

        /// <summary>Zdanie wpisywane do nakładki, gdy tworzenie sesji odmówiło zakupu modułu.</summary>
        public static string ZdanieOdmowyOtwarcia(ApiException blad)
        {
            if (blad == null)
            {
                throw new ArgumentNullException(nameof(blad));
            }

            // Known error codes take precedence. HTTP 403 and 401 are used only when the code is
            // not listed.
            switch (blad.ErrorCode)
            {
                case "LICENSE_KEY_REVOKED":
                    return "Ta licencja została unieważniona, więc nie dokupisz do niej modułu. Napisz na pomoc@pridefen.pl - sprawdzimy, co się stało.";
                case "LICENSE_NOT_ACTIVE":
                    return "Moduł dokupisz tylko do czynnej licencji. Najpierw przedłuż licencję, potem wróć po moduł.";
                case "DEMO_NOT_ELIGIBLE":
                    return "Do wersji testowej nie dokupisz modułu. Kup licencję pełną, żeby korzystać z modułów.";
                case "PRODUCT_NOT_MODULAR":
                case "FEATURE_NOT_FOUND":
                case "LICENSE_NO_TIER":
                case "FEATURE_NOT_PURCHASABLE":
                    return "Tego modułu nie da się kupić w panelu. Napisz na pomoc@pridefen.pl - przygotujemy ofertę.";
                case "LICENSE_PERPETUAL":
                    return "Do licencji bezterminowej nie dokupisz modułu na okres. Napisz na pomoc@pridefen.pl - przygotujemy ofertę.";
                case "FEATURE_IN_TIER":
                    return "Ten moduł jest w Twoim poziomie licencji. Przedłużysz go razem z licencją.";
                case "FEATURE_IN_LICENSE":
                    return "Ten moduł masz w licencji bez terminu, nie trzeba go dokupować.";
                case "PRICE_NOT_CONFIGURED":
                    return "Ten okres modułu nie jest już w sprzedaży. Otwórz szczegóły licencji ponownie, pokażemy aktualną ofertę.";
                case "PURCHASE_TOO_FAR_AHEAD":
                    return "Moduł jest już opłacony daleko naprzód. Kolejny okres dokupisz bliżej jego terminu.";
                case "LICENSE_NOT_FOUND":
                    return "Nie znaleźliśmy tej licencji na Twoim koncie. Sprawdź, czy jesteś zalogowany na właściwe konto.";
                case "PAYMENT_PROVIDER_ERROR":
                    return "Operator płatności chwilowo nie odpowiada. Spróbuj ponownie za kilka minut.";
            }

            if (blad.StatusCode == 403)
            {
                return "Ta licencja jest przypisana do innego konta. Zaloguj się na konto, na którym ją kupiono.";
            }
            if (blad.StatusCode == 401)
            {
                return "Sesja wygasła. Zaloguj się ponownie i spróbuj jeszcze raz.";
            }

            return "Nie udało się otworzyć zakupu modułu. Spróbuj ponownie, a jeśli to się powtórzy, napisz na pomoc@pridefen.pl.";
        }

        /// <summary>
        /// <c>true</c> dla odmowy, po której kolejna próba niczego nie wskóra bez zmiany stanu konta — wtedy
        /// przycisk «otwórz ponownie» nie ma sensu, zostaje droga przez pomoc.
        /// </summary>
        public static bool OdmowaWymagaKontaktu(ApiException blad)
        {
            if (blad == null)
            {
                throw new ArgumentNullException(nameof(blad));
            }

            // Unlisted codes return false, including LICENSE_NOT_ACTIVE, DEMO_NOT_ELIGIBLE and
            // bare 401/403, so reopening stays offered.
            switch (blad.ErrorCode)
            {
                case "LICENSE_KEY_REVOKED":
                case "PRODUCT_NOT_MODULAR":
                case "LICENSE_NO_TIER":
                case "LICENSE_PERPETUAL":
                case "FEATURE_NOT_FOUND":
                case "FEATURE_NOT_PURCHASABLE":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Rozstrzyga migawkę stanu modułu: <c>null</c>, gdy to jeszcze nie koniec.</summary>
        public static WynikPlatnosci SprobujRozstrzygnac(FeatureStatus stan, string nazwaModulu = null)
        {
            // Brak migawki (odmowa sieci / chwilowy błąd) nie mówi nic — pytamy dalej do wyczerpania czasu.
            if (stan == null)
            {
                return null;
            }

            // Checked first, so a module granted after the session expired still reports success.
            if (stan.FeatureGranted)
            {
                return WynikPlatnosci.Powodzenie(ZdanieSukcesu(stan, nazwaModulu));
            }

            // Sesja wygasła bez zapłaty: zapłata nie została dokończona. Nie ma już na co czekać.
            if (stan.IsExpired)
            {
                return WynikPlatnosci.Odmowa("Płatność nie została dokończona, sesja wygasła. Możesz spróbować ponownie.",
                    wymagaKontaktu: false);
            }

            // Sesja zakończona, ale płatność nieprzyjęta.
            if (stan.Status == "complete" && !stan.IsPaid)
            {
                // Status is compared ordinally and case-sensitively with "complete". Any other
                // status without a grant or expiry keeps polling.
                return WynikPlatnosci.Odmowa("Płatność nie została przyjęta. Sprawdź dane karty i spróbuj ponownie.",
                    wymagaKontaktu: false);
            }

            return null;
        }

        /// <summary>Zdanie wyjściowe, gdy czas potwierdzenia się skończył bez rozstrzygnięcia.</summary>
        public static WynikPlatnosci PoCzasie(FeatureStatus ostatni)
        {
            // Paid but not yet granted gets its own sentence. A null last snapshot or an unpaid
            // one gets the generic sentence. Both are non-retryable.
            if (ostatni?.IsPaid == true)
            {
                return WynikPlatnosci.Odmowa(
                    "Płatność przyjęliśmy, ale moduł jeszcze się nie zapisał. Naciśnij Synchronizuj za minutę, a jeśli modułu nie będzie, napisz na pomoc@pridefen.pl.",
                    wymagaKontaktu: false);
            }

            return WynikPlatnosci.Odmowa(
                "Nie udało się potwierdzić płatności. Naciśnij Synchronizuj za minutę, a jeśli modułu nie będzie, napisz na pomoc@pridefen.pl.",
                wymagaKontaktu: false);
        }

        /// <summary>Zdanie sukcesu dla nadanego modułu — z nazwą i terminem, gdy są znane.</summary>
        public static string ZdanieSukcesu(FeatureStatus stan, string nazwaModulu = null)
        {
            if (stan == null)
            {
                throw new ArgumentNullException(nameof(stan));
            }

            // For example, nazwaModulu " Raporty " with no ValidTo gives "Moduł Raporty nadany.
            // Dziękujemy."; a null or blank name gives "Moduł nadany. Dziękujemy."
            var czesc = string.IsNullOrWhiteSpace(nazwaModulu) ? "Moduł nadany" : $"Moduł {nazwaModulu.Trim()} nadany";
            if (stan.ValidTo.HasValue)
            {
                czesc += $" do {Mapowanie.ZdaniaModulow.Data(stan.ValidTo.Value)}";
            }
            return czesc + ". Dziękujemy.";
        }
    }
}
