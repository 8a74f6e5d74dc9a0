using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Stan ekranu logowania — dane, trwające logowanie, ostatni komunikat.
    /// Klasa nie zna okna ani widoku: widok czyta te właściwości i wywołuje <see cref="Zaloguj"/>,
    /// a dzięki temu całą tę logikę da się sprawdzić bez stawiania formularza.
    /// </summary>
    public sealed class StanLogowania : ObiektObserwowalny, IDisposable
    {
        private readonly ILicenseSession _sesja;
        private readonly Func<bool> _czySiecJest;

        private string _email = string.Empty;
        private string _haslo = string.Empty;
        private bool _zapamietaj;
        private string? _komunikat;
        private bool _udalo;

        public StanLogowania(ILicenseSession sesja, string? email = null,
            Func<bool>? czySiecJest = null)
        {
            _sesja = sesja ?? throw new ArgumentNullException(nameof(sesja));
            _email = email ?? string.Empty;
            // The check can be injected so that tests can simulate having no network.
            _czySiecJest = czySiecJest ?? Lacznosc.SiecDostepna;
            // Availability depends only on complete data; whether the network is up is checked
            // when the command runs.
            Zaloguj = new Polecenie(ZalogujAsync, () => DaneKompletne);
            Zaloguj.StanTrwaniaZmieniony += (_, _) => Zglos(nameof(Trwa));
        }

        public string Email
        {
            get => _email;
            set
            {
                // A null value becomes an empty string, so DaneKompletne never sees null.
                if (Ustaw(ref _email, value ?? string.Empty))
                {
                    Zglos(nameof(DaneKompletne));
                    Zglos(nameof(PodpowiedzAdresu));
                    Zaloguj.OdswiezDostepnosc();
                }
            }
        }

        /// <summary>
        /// Hasło trzymane tylko na czas próby logowania — po niej pole jest czyszczone.
        /// </summary>
        public string Haslo
        {
            get => _haslo;
            set
            {
                if (Ustaw(ref _haslo, value ?? string.Empty))
                {
                    Zglos(nameof(DaneKompletne));
                    Zaloguj.OdswiezDostepnosc();
                }
            }
        }

        public bool Zapamietaj
        {
            get => _zapamietaj;
            set => Ustaw(ref _zapamietaj, value);
        }

        public Polecenie Zaloguj { get; }

        public event EventHandler? Zalogowano;

        /// <summary>
        /// Ostrzeżenie o braku połączenia z internetem; <c>null</c>, gdy sieć jest dostępna.
        /// </summary>
        public string OstrzezenieOBrakuSieci
        {
            get
            {
                // The value is computed on every read and is not cached, because the connection
                // can come and go.
                if (_czySiecJest()) return null;
                return "Ten komputer nie widzi połączenia z internetem, a zalogowanie na konto Pridefen go wymaga. " +
                    "Sprawdź połączenie i spróbuj ponownie — jeśli pracujesz przez sieć firmową, może to być chwilowa przerwa.";
            }
        }

        public event EventHandler<PrzejscieDoPotwierdzenia>? TrzebaPotwierdzicAdres;

        /// <summary>
        /// Odmowa z powodu niepotwierdzonego adresu: uzupełnia komunikat i przekazuje przejście
        /// do potwierdzenia adresu — z możliwością ponownej wysyłki kodu albo bez niej, gdy limit jest wyczerpany.
        /// </summary>
        private void PoOdmowieZPowoduPotwierdzenia(SessionResult wynik, string adres)
        {
            var dane = Mapowanie.InfoOWysylkach.OdczytajZTresci(wynik.ResponseBody);

            // Only an explicit false means the limit is used up; when the data is missing, sending
            // the code again stays possible.
            if (dane is { MoznaWyslacPonownie: false })
            {
                var licznik = dane.OpisLicznika();
                var zdanie = "Limit wysyłanych kodów jest wyczerpany." +
                    (string.IsNullOrEmpty(licznik) ? string.Empty : " " + licznik) +
                    " Wpisz kod z wiadomości, którą już dostałeś. Jeśli go nie masz, napisz na " +
                    dane.PomocDoPokazania() + " — potwierdzimy konto po naszej stronie.";

                // The sentence is appended to the refusal text already set by the caller, not put
                // in its place.
                Komunikat = Komunikat + " " + zdanie;
                TrzebaPotwierdzicAdres?.Invoke(this, new PrzejscieDoPotwierdzenia(dane.Email ?? adres, false, zdanie));
                return;
            }

            // Przy ponownym potwierdzeniu dopisujemy, ile dni minęło od ostatniego.
            if (wynik.ErrorCode == "EMAIL_REVERIFICATION_REQUIRED" && dane is not null)
            {
                if (dane.DniOdPotwierdzenia is { } dni)
                    Komunikat = Komunikat + " Ostatnie potwierdzenie: " +
                        OdmianaPolska.Ile(dni, "dzień", "dni", "dni") + " temu.";
            }

            // When the response body cannot be read, the trimmed address entered in the form is
            // used.
            TrzebaPotwierdzicAdres?.Invoke(this, new PrzejscieDoPotwierdzenia(dane?.Email ?? adres, true, null));
        }

        public bool Trwa => Zaloguj.Trwa;

        /// <summary>
        /// The e-mail may not be only whitespace, but the password is checked only for emptiness,
        /// since spaces can be valid characters in a password.
        /// </summary>
        public bool DaneKompletne => !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrEmpty(Haslo);

        /// <summary>
        /// Co powiedzieć przy okazji podświetlenia pola Email — widok tylko to wypisuje,
        /// sama decyzja „czy ten adres wygląda podejrzanie" żyje tutaj i jest sprawdzona bez stawiania okna.
        /// </summary>
        public string? PodpowiedzAdresu
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Email)) return null;
                // This is only a hint; it does not block logging in.
                if (Email.IndexOf('@') >= 0) return null;
                return "W adresie zwykle jest znak @ — sprawdź, czy nic nie zostało pominięte.";
            }
        }

        public string? Komunikat { get => _komunikat; private set => Ustaw(ref _komunikat, value); }

        public bool Udalo { get => _udalo; private set => Ustaw(ref _udalo, value); }

        private async Task ZalogujAsync(CancellationToken anulowanie)
        {
            Komunikat = null;
            Udalo = false;

            // Bez sieci nie próbujemy — próba czekałaby tylko na limit czasu połączenia.
            if (!_czySiecJest())
            {
                // The password is also cleared on this early exit, just as in the finally block.
                Haslo = string.Empty;
                Komunikat = OstrzezenieOBrakuSieci;
                return;
            }

            // Hasło zerujemy po próbie niezależnie od wyniku.
            var daneHasla = Haslo;
            try
            {
                var wynik = await _sesja.LoginAsync(Email.Trim(), daneHasla, Zapamietaj, anulowanie).ConfigureAwait(true);
                // A success that arrives after cancellation is not reported.
                anulowanie.ThrowIfCancellationRequested();

                if (wynik.Success)
                {
                    Udalo = true;
                    Komunikat = "Zalogowano jako " + Email.Trim() + ".";
                    Zalogowano?.Invoke(this, EventArgs.Empty);
                    return;
                }

                Komunikat = ZdaniaLogowania.Odmowa(wynik.ErrorCode, wynik.Message);

                // Odmowa z powodu niepotwierdzonego adresu — przejście do wpisania kodu.
                if (wynik.ErrorCode == "EMAIL_NOT_VERIFIED" || wynik.ErrorCode == "EMAIL_REVERIFICATION_REQUIRED")
                    PoOdmowieZPowoduPotwierdzenia(wynik, Email.Trim());
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                Komunikat = ZdaniaAwarii.Zdanie("logowania", ex);
            }
            finally
            {
                Haslo = string.Empty;
            }
        }

        public void Dispose()
        {
            // The backing field is written directly, so disposing raises no property
            // notifications.
            _haslo = string.Empty;
            Zaloguj.Dispose();
        }
    }
}
