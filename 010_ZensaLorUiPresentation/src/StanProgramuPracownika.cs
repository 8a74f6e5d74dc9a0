using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Stan programu pracownika: licencje konta firmy, dane konta i to, czy ten komputer
    /// zajmuje stanowisko na jednej z licencji. NIP, nazwa bazy i program są przekazywane
    /// przy aktywacji z konta.
    /// </summary>
    public sealed class StanProgramuPracownika : ObiektObserwowalny, IDisposable
    {
        private readonly UslugiKontaFirmy _uslugi;
        private readonly ZensaLor.SDK.Client.Core.Core.ILicenseClient _klient;
        private readonly string? _nip;
        private readonly string? _nazwaBazy;
        private readonly string? _programInsert;
        private WidokProgramuPracownika _widok;
        private WstazkaKontaPracownika? _wstazka;
        private string? _nazwaFirmy;
        private string? _email;
        private string? _nazwaOsoby;
        private DateTime? _aktywowanoKiedy;
        private string? _bladWczytania;
        private bool _wczytano;
        private IReadOnlyList<KartaLicencjiPracownika> _karty = Array.Empty<KartaLicencjiPracownika>();

        public StanProgramuPracownika(UslugiKontaFirmy uslugi, ZensaLor.SDK.Client.Core.Core.ILicenseClient klient, string? nip = null,
            string? nazwaBazy = null, string? programInsert = null)
        {
            _uslugi = uslugi ?? throw new ArgumentNullException(nameof(uslugi));
            _klient = klient ?? throw new ArgumentNullException(nameof(klient));
            _nip = nip;
            _nazwaBazy = nazwaBazy;
            _programInsert = programInsert;
            Wczytaj = new Polecenie(WczytajAsync);
            // A parameter that isn't a card completes at once without doing anything.
            Aktywuj = new Polecenie((parametr, anulowanie) => parametr is KartaLicencjiPracownika karta ? AktywujAsync(karta, anulowanie) : Task.CompletedTask);

            foreach (var polecenie in new[] { Wczytaj, Aktywuj })
            {
                // Trwa depends on both commands, so either one changing state re-announces it.
                polecenie.StanTrwaniaZmieniony += (_, _) => Zglos(nameof(Trwa));
            }
        }

        /// <summary>Pobiera dane konta i jego licencje i sprawdza, czy na stanowisku jest licencja.</summary>
        public Polecenie Wczytaj { get; }

        /// <summary>Aktywuje wskazaną licencję konta na tym stanowisku.</summary>
        public Polecenie Aktywuj { get; }

        /// <summary>Zdarza się po każdym udanym wczytaniu danych, z licencją lub bez.</summary>
        public event EventHandler? Wczytano;

        /// <summary>Zdarza się, gdy licencja została aktywowana na tym stanowisku.</summary>
        /// <remarks>Argumentem jest nazwa licencji.</remarks>
        public event EventHandler<string>? Aktywowano;

        /// <summary>Czy trwa wczytywanie albo aktywacja.</summary>
        public bool Trwa => Wczytaj.Trwa || Aktywuj.Trwa;

        /// <summary>Czy dane zostały choć raz pobrane.</summary>
        public bool CzyWczytano
        {
            get => _wczytano;
            private set => Ustaw(ref _wczytano, value);
        }

        /// <summary>Informacja o nieudanym wczytaniu albo <see langword="null"/>, gdy nie było błędu.</summary>
        public string? BladWczytania
        {
            get => _bladWczytania;
            private set => Ustaw(ref _bladWczytania, value);
        }

        /// <summary>Co pokazać: aktywację stanowiska, aktywną licencję albo instrukcję.</summary>
        public WidokProgramuPracownika Widok
        {
            get => _widok;
            private set => Ustaw(ref _widok, value);
        }

        /// <summary>Informacja o kłopocie z licencją tego stanowiska albo <see langword="null"/>, gdy go nie ma.</summary>
        public WstazkaKontaPracownika? Wstazka
        {
            get => _wstazka;
            private set => Ustaw(ref _wstazka, value);
        }

        /// <summary>Licencje konta, z oznaczonym zajęciem tego stanowiska.</summary>
        public IReadOnlyList<KartaLicencjiPracownika> Karty => _karty;

        /// <summary>
        /// Pierwsza licencja, która zajmuje miejsce na tym stanowisku.
        /// </summary>
        public KartaLicencjiPracownika? Aktywna
        {
            get
            {
                foreach (var karta in _karty)
                {
                    if (karta.AktywowanaTutaj)
                    {
                        return karta;
                    }
                }

                return null;
            }
        }

        /// <summary>Nazwa firmy właściciela, z danych konta.</summary>
        public string? NazwaFirmy => _nazwaFirmy;

        /// <summary>Adres konta, z danych konta albo z sesji.</summary>
        public string? Email => _email ?? _uslugi.Sesja.Email;

        /// <summary>Imię i nazwisko, a gdy ich brak - adres konta.</summary>
        public string NazwaOsoby
        {
            get
            {
                var nazwa = _nazwaOsoby;
                return string.IsNullOrWhiteSpace(nazwa) ? Email ?? "Pracownik" : nazwa;
            }
        }

        /// <summary>Zdanie wstępu z nazwą firmy.</summary>
        public string Wstep => ZdaniaKontPracowniczych.WstepProgramuPracownika(_nazwaFirmy);

        /// <summary>Informacja o aktywnym stanowisku, na którym teraz program działa.</summary>
        public string TrescAktywnego => ZdaniaKontPracowniczych.TrescAktywnegoStanowiska(Email, _aktywowanoKiedy);

        /// <summary>Opisuje komputer, na którym program działa, do nagłówka.</summary>
        public string OpisKomputera
            => _uslugi.NazwaKomputera + (_uslugi.SerwerTerminali ? ", serwer terminali" : string.Empty);

        /// <summary>Krótki opis stanowiska do nagłówka.</summary>
        public string OpisStanowiska => ZdaniaKontPracowniczych.OpisTegoKomputeraPracownika(_uslugi.SerwerTerminali);

        public void Dispose()
        {
            Wczytaj.Dispose();
            Aktywuj.Dispose();
        }

        private async Task WczytajAsync(CancellationToken anulowanie)
        {
            // Dane konta są tylko do pokazania: ich brak nie przerywa wczytywania.
            try
            {
                var token = await _uslugi.TokenAsync(anulowanie).ConfigureAwait(true);
                // A missing token is sent as an empty string.
                var dane = await _uslugi.MojeKonto.PobierzDaneAsync(token ?? string.Empty, anulowanie).ConfigureAwait(true);
                if (dane.Udalo && dane.Dane is not null)
                {
                    _nazwaFirmy = string.IsNullOrWhiteSpace(dane.Dane.NazwaFirmy) ? null : dane.Dane.NazwaFirmy.Trim();
                    _email = dane.Dane.Email;
                    // With both parts missing this gives an empty string, and NazwaOsoby then
                    // falls back to Email and finally "Pracownik".
                    _nazwaOsoby = ((dane.Dane.Imie ?? string.Empty) + " " + (dane.Dane.Nazwisko ?? string.Empty)).Trim();
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so the catch-all below does not swallow it.
                throw;
            }
            catch (Exception)
            {
                // dane konta nie są potrzebne do działania
            }

            IReadOnlyList<LicencjaKonta> wszystkie;
            try
            {
                wszystkie = await _uslugi.Licencje.PobierzAsync(anulowanie).ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception nieUdalo)
            {
                BladWczytania = nieUdalo is TransportException
                    ? "Nie udało się połączyć z serwerem licencji. Sprawdź połączenie z internetem i spróbuj ponownie."
                    : "Nie udało się pobrać licencji z Twojego konta. Spróbuj ponownie za chwilę.";
                // When the list fails, the previous cards, view and banner stay as they were.
                // CzyWczytano is not set and Wczytano is not raised.
                return;
            }

            // Licencja zapamiętana na tym komputerze, o ile zajmuje stanowisko, i wynik jej sprawdzenia.
            int? idTutaj = null;
            string? kodWalidacji = null;
            try
            {
                var licencja = await _klient.GetCachedLicenseAsync(anulowanie).ConfigureAwait(true);
                // Only a cached license holding a seat key counts. Otherwise idTutaj stays null
                // and no validation call is made.
                if (licencja is not null && licencja.KluczStanowiska)
                {
                    idTutaj = licencja.LicenseId;
                    _aktywowanoKiedy = licencja.ActivationDate;

                    var wynik = await _klient.ValidateLicenseAsync(_nip, anulowanie).ConfigureAwait(true);
                    kodWalidacji = wynik.IsValid ? null : wynik.ErrorCode;
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                // nie komplikuje wczytania: spis licencji na tym się nie opiera
            }

            var karty = new List<KartaLicencjiPracownika>();
            string? nazwaUWlasciciela = null;
            foreach (var licencja in wszystkie)
            {
                var wyswietlana = LicencjaFirmy.Z(licencja);
                // Licenses that LicencjaFirmy.Z cannot map are skipped. A skipped id never sets
                // nazwaUWlasciciela, so it is treated as deleted.
                if (wyswietlana is null)
                {
                    continue;
                }

                // A card counts as active here only when its id matches the cached seat license
                // and validation returned no error code. A failed validation leaves the card
                // unmarked, but the owner's name is still recorded below.
                var aktywowana = idTutaj == wyswietlana.Id && kodWalidacji is null;
                if (idTutaj == wyswietlana.Id)
                {
                    nazwaUWlasciciela = wyswietlana.Nazwa;
                }

                karty.Add(new KartaLicencjiPracownika(wyswietlana, TegoProgramu(wyswietlana), aktywowana));
            }

            _karty = karty;
            BladWczytania = null;

            // Właściciel skasował licencję, a klient wciąż o niej pamięta - jej zniknięcie jest
            // powodem tego stanu.
            var licencjaSkasowana = kodWalidacji == "LICENSE_NOT_FOUND"
                || (idTutaj is not null && nazwaUWlasciciela is null);

            // The missing-license case is checked first. A seat license absent from the account
            // list shows the LICENSE_NOT_FOUND banner even when validation reported another code
            // or none.
            if (licencjaSkasowana)
            {
                Wstazka = WstazkaKontaPracownika.ProgramuPracownika("LICENSE_NOT_FOUND", null, nazwaUWlasciciela, null, null, _nazwaFirmy);
            }
            else if (kodWalidacji is not null)
            {
                Wstazka = WstazkaKontaPracownika.ProgramuPracownika(kodWalidacji, null, nazwaUWlasciciela, null, null, _nazwaFirmy);
            }
            else
            {
                Wstazka = null;
            }

            // This reads Aktywna, which scans _karty, so _karty must be assigned first. Instrukcja
            // is shown with no cards, or when the license was deleted and no card belongs to this
            // program. Otherwise Wlasciwia is shown if a card is active here, else
            // AktywacjaStanowiska.
            Widok = karty.Count == 0 || (licencjaSkasowana && !MaCoAktywowac(karty))
                ? WidokProgramuPracownika.Instrukcja
                : Aktywna is not null ? WidokProgramuPracownika.Wlasciwia : WidokProgramuPracownika.AktywacjaStanowiska;
            CzyWczytano = true;

            // Notifications come after every field is set, and Wczytano is raised last so handlers
            // see the final state.
            Zglos(nameof(Karty));
            Zglos(nameof(Aktywna));
            Zglos(nameof(NazwaFirmy));
            Zglos(nameof(Email));
            Zglos(nameof(NazwaOsoby));
            Zglos(nameof(Wstep));
            Zglos(nameof(TrescAktywnego));
            Wczytano?.Invoke(this, EventArgs.Empty);
        }

        private async Task AktywujAsync(KartaLicencjiPracownika karta, CancellationToken anulowanie)
        {
            // A card that cannot be activated is ignored, and the current banner stays.
            if (!karta.MoznaAktywowac)
            {
                return;
            }

            // The old banner is cleared so a previous failure isn't shown during the new attempt.
            Wstazka = null;
            var wynik = await AktywujZKontaAsync(karta.Licencja.Id, anulowanie).ConfigureAwait(true);
            if (!wynik.Udalo)
            {
                Wstazka = WstazkaKontaPracownika.ProgramuPracownika(
                    wynik.Kod, wynik.Zdanie, karta.Licencja.Nazwa,
                    karta.Licencja.Stanowiska > 0 ? karta.Licencja.Stanowiska : null,
                    wynik.Limit, _nazwaFirmy);
                return;
            }

            // Reloading after success makes Aktywna and Widok reflect the new seat. Aktywowano is
            // raised even if the reload ends with BladWczytania.
            await WczytajAsync(anulowanie).ConfigureAwait(true);
            Aktywowano?.Invoke(this, karta.Licencja.Nazwa);
        }

        /// <summary>
        /// A supplied AktywacjaZKonta delegate replaces the direct client call, and then no token
        /// check is made here.
        /// </summary>
        private async Task<WynikOperacjiPanelu> AktywujZKontaAsync(int idLicencji, CancellationToken anulowanie)
        {
            var dzialanie = _uslugi.AktywacjaZKonta;
            if (dzialanie is not null)
            {
                var wynik = await dzialanie(idLicencji, anulowanie).ConfigureAwait(true);
                return wynik.Udalo ? WynikOperacjiPanelu.Powodzenie() : WynikOperacjiPanelu.Z(wynik);
            }

            var token = await _uslugi.TokenAsync(anulowanie).ConfigureAwait(true);
            // A blank token is refused with LOGIN_REQUIRED before any call to the server.
            if (string.IsNullOrWhiteSpace(token))
            {
                return WynikOperacjiPanelu.Odmowa(ZdaniaKontaPracownika.Opis("LOGIN_REQUIRED"), "LOGIN_REQUIRED");
            }

            try
            {
                var wynik = await _klient.AktywujZKontaAsync(token!, idLicencji, _nip, _nazwaBazy, _programInsert, anulowanie).ConfigureAwait(true);
                return wynik.Success
                    ? WynikOperacjiPanelu.Powodzenie()
                    : WynikOperacjiPanelu.Odmowa(ZdaniaKontaPracownika.Dla(wynik.ErrorCode, wynik.Message), wynik.ErrorCode ?? "ACTIVATION_FAILED");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (TransportException)
            {
                // A network failure is returned as a TRANSPORT_ERROR result instead of thrown, so
                // activation ends with a banner.
                return WynikOperacjiPanelu.Odmowa("Nie udało się połączyć z serwerem licencji. Sprawdź połączenie z internetem i spróbuj ponownie.", "TRANSPORT_ERROR");
            }
            catch (LicenseException odmowa)
            {
                var kod = odmowa.ErrorCode ?? "ACTIVATION_FAILED";
                return WynikOperacjiPanelu.Odmowa(
                    odmowa is ActivationException { StanowiskoCzekaNaZwolnienie: true }
                        ? "Masz jeszcze stanowisko na tej licencji, które czeka na zwolnienie przez Pridefen. Spróbuj ponownie po jego zwolnieniu."
                        : ZdaniaKontaPracownika.Dla(kod, odmowa.Message),
                    kod);
            }
        }

        /// <summary>Czy to licencja programu, z którym klient pracuje - puste oznaczenie programu go nie wyklucza.</summary>
        private bool TegoProgramu(LicencjaFirmy licencja)
        {
            // A blank symbol matches any program. Otherwise both sides are trimmed and compared
            // ignoring case, so a null ProgramName matches only blank symbols.
            return string.IsNullOrWhiteSpace(licencja.Symbol)
                || string.Equals(licencja.Symbol.Trim(), _klient.ProgramName?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Czy spośród kart jest licencja tego programu, na której da się zająć stanowisko.
        /// </summary>
        private static bool MaCoAktywowac(IEnumerable<KartaLicencjiPracownika> karty)
        {
            foreach (var karta in karty)
            {
                if (karta.TegoProgramu)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
