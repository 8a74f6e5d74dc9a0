using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Exceptions;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>Potwierdzenie zakupu pakietu — zapłacony czy nie, odpytując serwer do wyczerpania czasu.</summary>
    /// <remarks>
    /// Chodzi o to, by klient po wpłacie widział swój pakiet, a nie «coś się stało». Płatność jest asynchroniczna,
    /// więc po powrocie z bramki stan sesji jest pytany ponownie, aż się rozstrzygnie albo minie czas.
    /// </remarks>
    public sealed class PotwierdzeniePakietu
    {
        /// <summary>
        /// A shared pl-PL culture for the thousands separator and month names, regardless of the
        /// thread's culture.
        /// </summary>
        private static readonly CultureInfo Polski = new CultureInfo("pl-PL");

        private readonly ITopupApi _api;
        private readonly TimeSpan _czasNaPotwierdzenie;
        private readonly TimeSpan _odstepPytan;
        private readonly Func<TimeSpan, CancellationToken, Task> _poczekaj;

        /// <param name="poczekaj">Sposób odczekania kolejnego pytania. Wstrzykiwalny po to, by test rozstrzygnął
        /// potwierdzenie w milisekundach zamiast czekać prawdziwych dwudziestu sekund.</param>
        public PotwierdzeniePakietu(ITopupApi api, TimeSpan? czasNaPotwierdzenie = null,
            TimeSpan? odstepPytan = null, Func<TimeSpan, CancellationToken, Task> poczekaj = null)
        {
            _api = api ?? throw new ArgumentNullException(nameof(api));
            // With the defaults of 20 s overall and a question every 2 s, there are about eleven
            // questions, plus request time.
            _czasNaPotwierdzenie = czasNaPotwierdzenie ?? TimeSpan.FromSeconds(20);
            _odstepPytan = odstepPytan ?? TimeSpan.FromSeconds(2);
            _poczekaj = poczekaj ?? ((czas, anulowanie) => Task.Delay(czas, anulowanie));
        }

        /// <summary>Czeka na potwierdzenie pakietu; po <see cref="_czasNaPotwierdzenie"/> uczciwie mówi, co dalej.</summary>
        public async Task<WynikPlatnosci> PotwierdzAsync(string token, string sessionId,
            string jednostka, CancellationToken anulowanie)
        {
            // The deadline is fixed once, before the first question, and request time counts
            // toward it.
            var probaDo = DateTime.UtcNow + _czasNaPotwierdzenie;
            TopupStatus ostatni = null;

            while (true)
            {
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
                    // Reset to null, so if the last question fails, PoCzasie judges that failure
                    // and not an earlier IsPaid snapshot.
                    ostatni = null;
                }

                var wynik = SprobujRozstrzygnac(ostatni, jednostka);
                if (wynik != null)
                {
                    return wynik;
                }

                // Checked after the resolution attempt, so the answer to the last question wins
                // even past the deadline.
                if (DateTime.UtcNow >= probaDo)
                {
                    return PoCzasie(ostatni);
                }

                await _poczekaj(_odstepPytan, anulowanie).ConfigureAwait(true);
            }
        }

        /// <summary>Zdanie wpisywane do nakładki, gdy tworzenie sesji odmówiło zakupu pakietu.</summary>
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
                    return "Ta licencja została u nas unieważniona, więc nie dokupisz do niej pakietu. Napisz na pomoc@pridefen.pl - sprawdzimy, co się stało.";
                case "LICENSE_NOT_ACTIVE":
                    return "Pakiet dokupisz tylko do czynnej licencji. Najpierw przedłuż licencję, potem wróć po pakiet.";
                case "DEMO_NOT_ELIGIBLE":
                    return "Do wersji testowej nie dokupisz pakietu. Kup licencję pełną, żeby korzystać z pakietów.";
                case "FEATURE_NOT_ON_LICENSE":
                    return "Ta funkcja nie należy do Twojej licencji, więc pakiet do niej nic nie da. Napisz na pomoc@pridefen.pl - dobierzemy poziom z tą funkcją.";
                case "FEATURE_NOT_TOPUPABLE":
                    return "Do tej funkcji nie sprzedajemy pakietów. Jeśli limit Ci nie wystarcza, napisz na pomoc@pridefen.pl.";
                case "PRICE_NOT_FOUND":
                    return "Ten pakiet nie jest już w sprzedaży. Kliknij „Dokup pakiet” jeszcze raz - pokażemy aktualną ofertę.";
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

            return "Nie udało się otworzyć zakupu pakietu. Spróbuj ponownie, a jeśli to się powtórzy - napisz do nas.";
        }

        /// <summary>
        /// <c>true</c> dla odmowy, po której kolejna próba niczego nie wskóra bez zmiany stanu konta — wtedy
        /// przycisk «otwórz ponownie» nie ma sensu.
        /// </summary>
        public static bool OdmowaWymagaKontaktu(ApiException blad)
        {
            if (blad == null)
            {
                throw new ArgumentNullException(nameof(blad));
            }

            // Unlisted codes return false, including LICENSE_NOT_ACTIVE and DEMO_NOT_ELIGIBLE, so
            // reopening stays offered.
            switch (blad.ErrorCode)
            {
                case "LICENSE_KEY_REVOKED":
                case "FEATURE_NOT_ON_LICENSE":
                case "FEATURE_NOT_TOPUPABLE":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gdy ta funkcja nie ma cennika pakietów: jedno zdanie zamiast propozycji zakupu.
        /// </summary>
        public static WynikPlatnosci BrakOfert()
        {
            // This is the only refusal in this class with wymagaKontaktu: true.
            return WynikPlatnosci.Odmowa("Pakiet do tej funkcji nie jest jeszcze w sprzedaży. Napisz na pomoc@pridefen.pl - przygotujemy go dla Ciebie.",
                wymagaKontaktu: true);
        }

        /// <summary>Rozstrzyga migawkę stanu pakietu: <c>null</c>, gdy to jeszcze nie koniec.</summary>
        public static WynikPlatnosci SprobujRozstrzygnac(TopupStatus stan, string jednostka = null)
        {
            // Brak migawki (odmowa sieci / chwilowy błąd) nie mówi nic — pytamy dalej do wyczerpania czasu.
            if (stan == null)
            {
                return null;
            }

            // Checked first, so a granted package wins over an expired session.
            if (stan.PackageGranted)
            {
                return WynikPlatnosci.Powodzenie(ZdanieSukcesu(stan, jednostka));
            }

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
                return WynikPlatnosci.Odmowa("Płatność nie została przyjęta. Sprawdź dane karty albo wybierz inną metodę i spróbuj ponownie."
                    , wymagaKontaktu: false);
            }

            return null;
        }

        /// <summary>Zdanie wyjściowe, gdy czas potwierdzenia się skończył bez rozstrzygnięcia.</summary>
        public static WynikPlatnosci PoCzasie(TopupStatus ostatni)
        {
            // Paid but not yet granted gets its own sentence. A null or unpaid last snapshot gets
            // the generic one. Both are non-retryable.
            if (ostatni?.IsPaid == true)
            {
                return WynikPlatnosci.Odmowa(
                    "Płatność została przyjęta, ale pakiet jeszcze się nie zapisał. Naciśnij Synchronizuj za chwilę - jeśli pakietu nie będzie, napisz do nas.",
                    wymagaKontaktu: false);
            }

            return WynikPlatnosci.Odmowa(
                "Nie udało się potwierdzić płatności. Naciśnij Synchronizuj za chwilę, a jeśli pakietu nie będzie - napisz do nas.",
                wymagaKontaktu: false);
        }

        /// <summary>Zdanie sukcesu dla dodanego pakietu — ile dostał i czy ma termin.</summary>
        public static string ZdanieSukcesu(TopupStatus stan, string jednostka = null)
        {
            if (stan == null)
            {
                throw new ArgumentNullException(nameof(stan));
            }

            var czesc = "Pakiet dodany";
            // Quantity is shown only when it is positive. Null or zero leaves just "Pakiet dodany"
            // before the date.
            if (stan.Quantity.HasValue && stan.Quantity.Value > 0)
            {
                czesc += $": {Ilosc(stan.Quantity.Value, jednostka)}";
            }

            if (stan.ValidTo.HasValue)
            {
                // Converted to local time before formatting, so the date follows this computer's
                // time zone.
                czesc += $", ważny do {stan.ValidTo.Value.ToLocalTime().ToString("d MMMM yyyy", Polski)}";
            }

            return czesc + ". Dziękujemy.";
        }

        /// <summary>
        /// Ilość z separatorem tysięcy i polską odmianą jednostki.
        /// </summary>
        public static string Ilosc(long ilosc, string jednostka)
        {
            // For example, 12500 becomes "12 500" with the pl-PL group separator.
            var liczba = ilosc.ToString("#,0", Polski);
            // Keeps the last three digits and adds 1000 from a thousand upward: 1 → 1, 22 → 22,
            // 1000 → 1000, 25022 → 1022. The result is always between -999 and 1999, so the cast
            // to int cannot overflow.
            var ostatnie = (int)(ilosc % 1000) + (ilosc >= 1000 ? 1000 : 0);
            // The unit is normalized only for matching. Null or blank gives "jedn.". The default
            // branch prints the original unit, trimmed and with its case kept; it is reached only
            // with a non-null jednostka, because null maps to the empty case.
            switch ((jednostka ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "tokens":
                case "token":
                case "tokeny":
                case "tokenów":
                    return liczba + " " + Mapowanie.OdmianaPolska.Forma(ostatnie, "token", "tokeny", "tokenów");
                case "":
                    return liczba + " jedn.";
                default:
                    return liczba + " " + jednostka.Trim();
            }
        }
    }
}
