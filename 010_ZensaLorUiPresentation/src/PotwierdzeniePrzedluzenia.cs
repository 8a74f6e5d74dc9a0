using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Exceptions;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>Potwierdzenie zapłaconego przedłużenia — zapłacone czy nie, odpytując serwer do wyczerpania czasu.</summary>
    /// <remarks>
    /// Chodzi o to, by klient po wpłacie widział przedłużoną licencję, a nie «coś się stało». Płatność jest
    /// asynchroniczna, więc po powrocie z bramki stan sesji jest pytany ponownie, aż się rozstrzygnie albo minie czas.
    /// </remarks>
    public sealed class PotwierdzeniePrzedluzenia
    {
        private readonly IRenewalApi _api;
        private readonly TimeSpan _czasNaPotwierdzenie;
        private readonly TimeSpan _odstepPytan;
        private readonly Func<TimeSpan, CancellationToken, Task> _poczekaj;

        /// <param name="poczekaj">Sposób odczekania kolejnego pytania. Wstrzykiwalny po to, by test rozstrzygnął
        /// potwierdzenie w milisekundach zamiast czekać prawdziwych dwudziestu sekund.</param>
        public PotwierdzeniePrzedluzenia(IRenewalApi api, TimeSpan? czasNaPotwierdzenie = null,
            TimeSpan? odstepPytan = null, Func<TimeSpan, CancellationToken, Task> poczekaj = null)
        {
            _api = api ?? throw new ArgumentNullException(nameof(api));
            // With the defaults of 20 s overall and a question every 2 s, there are about eleven
            // questions, plus request time.
            _czasNaPotwierdzenie = czasNaPotwierdzenie ?? TimeSpan.FromSeconds(20);
            _odstepPytan = odstepPytan ?? TimeSpan.FromSeconds(2);
            _poczekaj = poczekaj ?? ((czas, anulowanie) => Task.Delay(czas, anulowanie));
        }

        /// <summary>Czeka na potwierdzenie przedłużenia; po <see cref="_czasNaPotwierdzenie"/> uczciwie mówi, co dalej.</summary>
        public async Task<WynikPlatnosci> PotwierdzAsync(string token, string sessionId, CancellationToken anulowanie)
        {
            // The deadline is fixed once, before the first question, and request time counts
            // toward it.
            var probaDo = DateTime.UtcNow + _czasNaPotwierdzenie;
            RenewalStatus ostatni = null;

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
                    // Reset to null, so if the last question fails, the timeout sentence does not
                    // rely on an earlier IsPaid snapshot.
                    ostatni = null;
                }

                // The loop calls the private helpers directly. The public SprobujRozstrzygnac and
                // PoCzasie wrap the same helpers, so both paths judge alike.
                var wynik = Rozstrzygnij(ostatni);
                if (wynik != null)
                {
                    return wynik;
                }

                // Checked after the resolution attempt, so the answer to the last question wins
                // even past the deadline.
                if (DateTime.UtcNow >= probaDo)
                {
                    return PoWyczerpaniuCzasu(ostatni);
                }

                await _poczekaj(_odstepPytan, anulowanie).ConfigureAwait(true);
            }
        }

        /// <summary>Zdanie wpisywane do nakładki, gdy tworzenie sesji odmówiło przedłużenia.</summary>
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
                case "TIER_MISSING":
                    return "Tej licencji nie da się przedłużyć w oknie programu - cenę musi wyliczyć serwisant. Napisz do nas, przygotujemy wycenę.";
                case "TIER_WITHDRAWN":
                    return "Poziom tej licencji nie jest już w sprzedaży, więc nie da się jej przedłużyć. Kup licencję w obecnej ofercie albo napisz do nas - dobierzemy odpowiednik.";
                case "LICENSE_NOT_RENEWABLE":
                    return "Ta licencja jest wstrzymana i nie da się jej przedłużyć. Żeby pracować dalej, potrzebna jest nowa licencja - napisz do nas, wyjaśnimy sprawę i podpowiemy, co wybrać.";
                case "DEMO_NOT_RENEWABLE":
                    return "Wersji testowej nie przedłużamy. Kup licencję pełną, żeby pracować dalej.";
                case "LICENSE_PERPETUAL":
                    return "Licencja jest bezterminowa - nie wymaga przedłużenia.";
                case "PRICE_NOT_CONFIGURED":
                    return "Nie mamy ustawionej ceny przedłużenia dla tego poziomu, więc płatność nie otworzy się w oknie programu. Napisz do nas - załatwimy to po naszej stronie.";
                case "LICENSE_KEY_REVOKED":
                    return "Ta licencja została u nas unieważniona, więc nie da się jej przedłużyć. Napisz do nas - sprawdzimy, co się stało, i powiemy, co dalej.";
                case "LICENSE_NOT_FOUND":
                    return "Nie znaleźliśmy tej licencji na Twoim koncie. Sprawdź, czy jesteś zalogowany na właściwe konto.";
                case "SUBSCRIPTION_ACTIVE":
                    return "Ta licencja jest objęta abonamentem, który odnawia się sam - nie musisz nic płacić. Jeśli termin się nie zgadza, napisz do nas.";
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

            return "Nie udało się otworzyć płatności. Spróbuj ponownie, a jeśli to się powtórzy - napisz do nas.";
        }

        /// <summary>Gdy serwer wie, że ponowienie niczego nie da - bez fałszywej nadziei.</summary>
        public static bool OdmowaWymagaKontaktu(ApiException blad)
        {
            if (blad == null)
            {
                throw new ArgumentNullException(nameof(blad));
            }

            // Unlisted codes return false, including SUBSCRIPTION_ACTIVE, LICENSE_PERPETUAL and
            // DEMO_NOT_RENEWABLE, so reopening stays offered.
            switch (blad.ErrorCode)
            {
                case "TIER_MISSING":
                case "TIER_WITHDRAWN":
                case "PRICE_NOT_CONFIGURED":
                case "LICENSE_NOT_RENEWABLE":
                case "LICENSE_KEY_REVOKED":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Wynik bez czekania — rozstrzyga podaną migawkę przedłużenia: <c>null</c>, gdy to jeszcze nie koniec.
        /// </summary>
        public static WynikPlatnosci SprobujRozstrzygnac(RenewalStatus stan)
        {
            return Rozstrzygnij(stan);
        }

        /// <summary>Zdanie wyjściowe, gdy czas potwierdzenia się skończył bez rozstrzygnięcia.</summary>
        public static WynikPlatnosci PoCzasie(RenewalStatus ostatni)
        {
            return PoWyczerpaniuCzasu(ostatni);
        }

        /// <summary>Rozstrzyga migawkę: <c>null</c>, gdy to jeszcze nie koniec i warto zapytać ponownie.</summary>
        private static WynikPlatnosci Rozstrzygnij(RenewalStatus stan)
        {
            // Brak migawki (odmowa sieci) nie mówi nic — pytamy dalej do wyczerpania czasu.
            if (stan == null)
            {
                return null;
            }

            // Checked first, so an updated licence reports success even if the session has already
            // expired.
            if (stan.LicenseUpdated)
            {
                return WynikPlatnosci.Powodzenie(ZdanieSukcesu(stan));
            }

            // Sesja wygasła bez zapłaty: zapłata nie została dokończona. Nie ma już na co czekać.
            if (stan.IsExpired)
            {
                return WynikPlatnosci.Odmowa("Płatność nie została dokończona - sesja wygasła. Możesz spróbować ponownie.",
                    wymagaKontaktu: false);
            }

            // Sesja zakończona, ale płatność nieprzyjęta.
            if (stan.Status == "complete" && !stan.IsPaid)
            {
                // Status is compared ordinally and case-sensitively with "complete". Any other
                // status keeps polling.
                return WynikPlatnosci.Odmowa("Płatność nie została przyjęta. Sprawdź dane karty albo wybierz inną metodę i spróbuj ponownie.", wymagaKontaktu: false);
            }

            return null;
        }

        private static WynikPlatnosci PoWyczerpaniuCzasu(RenewalStatus ostatni)
        {
            // Paid but not yet updated gets its own sentence. A null or unpaid last snapshot gets
            // the generic one. Both are non-retryable.
            if (ostatni?.IsPaid == true)
            {
                return WynikPlatnosci.Odmowa(
                    "Płatność została przyjęta, ale przedłużenie jeszcze się nie zapisało. Naciśnij Synchronizuj za chwilę - jeśli termin się nie zmieni, napisz do nas.",
                    wymagaKontaktu: false);
            }

            return WynikPlatnosci.Odmowa(
                "Nie udało się potwierdzić płatności. Naciśnij Synchronizuj za chwilę, a jeśli termin się nie zmieni - napisz do nas.",
                wymagaKontaktu: false);
        }

        /// <summary>
        /// Zdanie sukcesu przedłużenia — z nowym terminem, gdy jest znany.
        /// </summary>
        private static string ZdanieSukcesu(RenewalStatus stan)
        {
            // No culture is passed here, so the month name follows the thread's current culture.
            // The time is converted to local time first.
            return stan.ValidTo.HasValue
                ? $"Licencja przedłużona do {stan.ValidTo.Value.ToLocalTime():d MMMM yyyy}. Dziękujemy."
                : "Licencja przedłużona. Dziękujemy.";
        }
    }
}
