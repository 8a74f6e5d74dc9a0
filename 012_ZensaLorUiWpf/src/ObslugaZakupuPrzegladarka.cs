using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Wpf.Motyw;

namespace ZensaLor.Ui.Wpf
{
    /// <summary>
    /// Obsługa zakupu przez konto klienta w przeglądarce: tworzy sesję płatności, otwiera okno
    /// płatności i rozstrzyga, czy nowa licencja została wydana, a potem wprowadza ją do aplikacji
    /// bez ponownego wpisywania klucza.
    /// </summary>
    public sealed class ObslugaZakupuPrzegladarka : IZakupLicencji
    {
        private readonly ICheckoutApi _kasa;
        private readonly CustomerApiService _konto;
        private readonly ILicenseSession _sesja;
        private readonly Func<Window>? _wlasciciel;
        private readonly WariantMotywu? _wariant;
        // Klient licencji i NIP - żeby kupiona licencja trafiła od razu do aplikacji.
        // Bez klienta licencji zostaje poprzednie zachowanie.
        private readonly ILicenseClient? _klient;
        private readonly string? _nip;

        public ObslugaZakupuPrzegladarka(
            ICheckoutApi kasa,
            CustomerApiService konto,
            ILicenseSession sesja,
            Func<Window>? wlasciciel = null,
            WariantMotywu? wariant = null,
            ILicenseClient? klient = null,
            string? nip = null)
        {
            _kasa = kasa ?? throw new ArgumentNullException(nameof(kasa));
            _konto = konto ?? throw new ArgumentNullException(nameof(konto));
            _sesja = sesja ?? throw new ArgumentNullException(nameof(sesja));
            _wlasciciel = wlasciciel;
            _wariant = wariant;
            _klient = klient;
            _nip = nip;
        }

        public async Task<WynikPlatnosci> KupAsync(ZamowienieZakupu zamowienie, CancellationToken anulowanie)
        {
            if (zamowienie == null) throw new ArgumentNullException(nameof(zamowienie));

            // ConfigureAwait(true) keeps the continuation on the calling thread. That must be the
            // WPF UI thread, because the payment window is created and shown below.
            var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
            var idKlienta = _sesja.CustomerId;
            if (string.IsNullOrEmpty(token) || idKlienta is null)
                return WynikPlatnosci.Odmowa(ZdaniaZakupu.WymagaKonta());

            // Co ma już klient PRZED płatnością - żeby po niej wiedzieć, czego przybyło.
            // Gdy nie poznamy stanu, nie tworzymy płatności: płatność bez punktu odniesienia
            // nie da się uczciwie rozstrzygnąć, więc lepiej nie wyglądać, jakbyśmy czekali.
            var kluczePrzed = await KluczeAsync(token, anulowanie).ConfigureAwait(true);
            // Null means the read failed, not that the customer has no licences. Without this
            // baseline a new key could not be told apart, so no payment session is created.
            if (kluczePrzed is null)
                return WynikPlatnosci.Odmowa("Nie udało się sprawdzić Twoich licencji przed płatnością. " +
                    "Sprawdź połączenie z internetem i spróbuj ponownie.");

            CheckoutSession sesja;
            try
            {
                sesja = await _kasa.CreateSessionAsync(
                    token, idKlienta.Value, zamowienie.IdProduktu, zamowienie.Poziom.IdPoziomu,
                    zamowienie.Poziom.RodzajCeny, anulowanie).ConfigureAwait(true);
            }
            catch (ApiException ex) when (ex.StatusCode is 401 or 403)
            {
                return WynikPlatnosci.Odmowa(ZdaniaZakupu.WymagaKonta());
            }
            catch (ApiException)
            {
                return WynikPlatnosci.Odmowa("Nie udało się otworzyć płatności za " + zamowienie.Opis +
                    ". Napisz na pomoc@licencje.example - założymy licencję po naszej stronie.");
            }
            catch (TransportException ex)
            {
                return WynikPlatnosci.Odmowa(ZdaniaAwarii.Lacznosc(ex));
            }

            var kupowanie = new OknoPlatnosciWPrzegladarce(
                SlowaPlatnosci.DlaZakupu(zamowienie.Opis),
                sesja.CheckoutUrl,
                $"{zamowienie.Opis} - {zamowienie.Poziom.CenaZOkresem}",
                async anulowanieSprawdzenia => await SprawdzAsync(kluczePrzed, zamowienie, anulowanieSprawdzenia).ConfigureAwait(true),
                _wlasciciel?.Invoke(),
                _wariant);
            // ShowDialog blocks until the window closes. The check callback runs while it is open,
            // and Wynik is read only after it closes.
            kupowanie.ShowDialog();
            return kupowanie.Wynik;
        }

        /// <summary>
        /// Sprawdza, czy nowa licencja została wydana. Gdy nie - mówi to uczciwie
        /// i pozwala czekać dalej.
        /// </summary>
        /// <remarks>
        /// Bez tokenu nie da się zapytać o licencje konta, więc mówimy prosto, że stan zobaczymy
        /// po ponownym zalogowaniu, a licencja i tak powstaje po stronie sprzedawcy.
        /// </remarks>
        private async Task<PostepPlatnosci> SprawdzAsync(
            IReadOnlyCollection<string> kluczePrzed, ZamowienieZakupu zamowienie, CancellationToken anulowanie)
        {
            var token = await _sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(true);
            if (string.IsNullOrEmpty(token))
                return PostepPlatnosci.Czekamy(
                    "Sesja konta wygasła, więc nie możemy teraz sprawdzić zakupu. " +
                    "Zaloguj się ponownie w panelu - licencja i tak powstaje po naszej stronie.");

            var kluczeTeraz = await KluczeAsync(token, anulowanie).ConfigureAwait(true);

            var wynik = PotwierdzenieZakupu.SprobujRozstrzygnac(
                kluczePrzed, kluczeTeraz, zamowienie.NazwaProgramu, zamowienie.Poziom.Nazwa);

            // Null means the purchase cannot be decided yet. A message is shown only when the key
            // list could not be read; a successful read with nothing new keeps waiting without
            // one.
            if (wynik is null)
                return PostepPlatnosci.Czekamy(
                    kluczeTeraz is null
                        ? "Nie udało się teraz odczytać licencji z Twojego konta. Sprawdzamy dalej - jeśli zapłaciłeś, licencja nie przepada."
                        : null);

            // Installation failures other than cancellation are swallowed inside, so a confirmed
            // payment is still reported as resolved.
            if (wynik.Zaplacono)
                await WprowadzKupionyKluczAsync(kluczePrzed, kluczeTeraz, anulowanie).ConfigureAwait(true);

            return PostepPlatnosci.Rozstrzygniety(wynik);
        }

        /// <summary>
        /// Bierze licencję, którą klient właśnie kupił, i zapisuje ją w aplikacji - bez
        /// wprowadzania klucza drugi raz. Nowość oznacza klucz obecny teraz, a wcześniej
        /// go nie było - porównanie dwóch spisów licencji konta.
        /// </summary>
        private async Task WprowadzKupionyKluczAsync(
            IReadOnlyCollection<string> kluczePrzed, IReadOnlyCollection<string>? kluczeTeraz,
            CancellationToken anulowanie)
        {
            // Without a licence client the purchase is still reported as paid; only the key is not
            // installed in the app.
            if (_klient is null) return;
            var nowy = PotwierdzenieZakupu.ZnajdzNowyKlucz(kluczePrzed, kluczeTeraz);
            if (string.IsNullOrWhiteSpace(nowy)) return;
            try
            {
                await _klient.FetchAndCacheLicenseAsync(nowy!, _nip, anulowanie).ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
                // Przerwano z zewnątrz - przekazujemy anulowanie dalej.
                throw;
            }
            catch
            {
                // Zakup jest potwierdzony, tylko licencji nie udało się teraz pobrać. Nie mylimy
                // "zapłacone" z "odmowa" - klient przecież zapłacił.
            }
        }

        /// <summary>
        /// Klucze licencji zalogowanego klienta albo <c>null</c>, gdy nie da się ich odczytać
        /// (brak sieci, błąd serwera). Nieudany odczyt nie mówi nic o zakupie,
        /// więc musi się dać odróżnić od odczytu udanego - stąd <c>null</c>, nie pusta lista.
        /// </summary>
        private async Task<IReadOnlyCollection<string>?> KluczeAsync(string token, CancellationToken anulowanie)
        {
            try
            {
                // GetMyLicensesAsync takes no cancellation token, so cancellation is honoured only
                // before the request starts; a request already in flight runs to the end.
                anulowanie.ThrowIfCancellationRequested();
                var licencje = await _konto.GetMyLicensesAsync(token).ConfigureAwait(true);
                // Null licences and blank keys are skipped so they can never count as a newly
                // issued key.
                var klucze = new List<string>(licencje.Count);
                foreach (var licencja in licencje)
                    if (licencja is not null && !string.IsNullOrWhiteSpace(licencja.LicenseKey))
                        klucze.Add(licencja.LicenseKey);
                return klucze;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown instead of becoming null, so stopping the wait is never
                // reported as an unreadable licence list.
                throw;
            }
            catch
            {
                return null;
            }
        }
    }
}
