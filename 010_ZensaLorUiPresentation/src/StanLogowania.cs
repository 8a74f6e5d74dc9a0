using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Ekran logowania na konto. Hasło jest czyszczone po każdej próbie logowania
    /// i przy zwolnieniu stanu.
    /// </summary>
    public sealed class StanLogowania : ObiektObserwowalny, IDisposable
    {
        private readonly ILicenseSession _sesja;
        private readonly Func<bool> _czySiecJest;
        private string _email = string.Empty;
        private string _haslo = string.Empty;
        private bool _zapamietaj;
        private string _komunikat;
        private bool _udalo;
        private WstazkaKontaPracownika _wstazka;

        /// <summary>
        /// <paramref name="czySiecJest"/> pozwala w testach nie zależeć od tego, czy komputer
        /// ma sieć; bez niego idzie standardowe widzenie sieci przez system.
        /// </summary>
        public StanLogowania(ILicenseSession sesja, string email = null, Func<bool> czySiecJest = null)
        {
            _sesja = sesja ?? throw new ArgumentNullException(nameof(sesja));
            _email = email ?? string.Empty;
            // Without an injected check, the default network check is evaluated on every call, not
            // once.
            _czySiecJest = czySiecJest ?? (Func<bool>)Lacznosc.SiecDostepna;
            // The button follows DaneKompletne. The Email and Haslo setters refresh availability
            // whenever either one changes.
            Zaloguj = new Polecenie(anulowanie => ZalogujAsync(anulowanie), () => DaneKompletne);
            // Trwa is read straight from the command, so its changes must be forwarded from the
            // command's event.
            Zaloguj.StanTrwaniaZmieniony += (_, _) => Zglos(nameof(Trwa));
        }

        /// <summary>Adres e-mail konta.</summary>
        public string Email
        {
            get { return _email; }
            // Null becomes empty. Both derived properties depend on Email, so they are
            // re-announced here.
            set { if (Ustaw(ref _email, value ?? string.Empty)) { Zglos(nameof(DaneKompletne)); Zglos(nameof(PodpowiedzAdresu)); Zaloguj.OdswiezDostepnosc(); } }
        }

        /// <summary>
        /// Hasło wpisane w widoku. Czyszczone po każdej próbie logowania.
        /// </summary>
        public string Haslo
        {
            get { return _haslo; }
            set { if (Ustaw(ref _haslo, value ?? string.Empty)) { Zglos(nameof(DaneKompletne)); Zaloguj.OdswiezDostepnosc(); } }
        }

        /// <summary>Czy trzymać sesję na komputerze.</summary>
        public bool Zapamietaj
        {
            get { return _zapamietaj; }
            set { Ustaw(ref _zapamietaj, value); }
        }

        /// <summary>Logowanie kontem.</summary>
        public Polecenie Zaloguj { get; }

        /// <summary>Trwa wysyłanie żądania, steruje wskaźnikiem w oknie.</summary>
        public bool Trwa { get { return Zaloguj.Trwa; } }

        /// <summary>Oba pola niepuste - bez tego przycisk zostaje nieaktywny.</summary>
        public bool DaneKompletne => !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrEmpty(Haslo);

        /// <summary>
        /// Podpowiedź przy adresie bez znaku @ - nie ogranicza wpisu. Null, gdy pole jest puste
        /// albo adres zawiera @.
        /// </summary>
        public string PodpowiedzAdresu
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Email))
                {
                    return null;
                }
                return Email.IndexOf('@') >= 0
                    ? null
                    : "W adresie zwykle jest znak @ - sprawdź, czy nic nie zostało pominięte.";
            }
        }

        /// <summary>Odmowa serwera, albo null gdy nie było czego rzec.</summary>
        public string Komunikat
        {
            get { return _komunikat; }
            private set { Ustaw(ref _komunikat, value); }
        }

        /// <summary>Czy ostatnie logowanie się udało.</summary>
        public bool Udalo
        {
            get { return _udalo; }
            private set { Ustaw(ref _udalo, value); }
        }

        /// <summary>
        /// Wstążka tłumacząca odmowę dla konta pracownika, albo null.
        /// </summary>
        public WstazkaKontaPracownika Wstazka
        {
            get { return _wstazka; }
            private set { Ustaw(ref _wstazka, value); }
        }

        /// <summary>
        /// Odmowa podpisana kodem konta pracownika zamienia się w tłumaczącą wstążkę.
        /// </summary>
        public void PokazPowodKontaPracownika(string kod)
        {
            Wstazka = WstazkaKontaPracownika.Dla(kod, null);
        }

        /// <summary>
        /// Logowanie przeszło.
        /// </summary>
        public event EventHandler Zalogowano;

        /// <summary>
        /// Odmowa z powodu niepotwierdzonego adresu - widok przechodzi do ekranu potwierdzania.
        /// </summary>
        public event EventHandler<PrzejscieDoPotwierdzenia> TrzebaPotwierdzicAdres;

        /// <inheritdoc/>
        public void Dispose()
        {
            // The field is cleared directly, so no notification is raised during disposal.
            _haslo = string.Empty;
            Zaloguj.Dispose();
        }

        /// <summary>
        /// Uzupełnia komunikat i prosi widok o przejście do ekranu potwierdzania adresu.
        /// </summary>
        private void PoOdmowieZPowoduPotwierdzenia(SessionResult wynik, string adres)
        {
            // info is null when the body cannot be read. The code then reaches the final branch
            // and offers resending.
            var info = InfoOWysylkach.OdczytajZTresci(wynik.ResponseBody);

            // Licznik wysyłek wyczerpany - nowego kodu nie da się już wysłać.
            if (info?.MoznaWyslacPonownie == false)
            {
                string liczba = info.OpisLicznika();
                string zdanie =
                    "Limit wysyłanych kodów jest wyczerpany."
                    + (string.IsNullOrEmpty(liczba) ? string.Empty : " " + liczba)
                    + " Wpisz kod z wiadomości, którą już dostałeś. Jeśli go nie masz, napisz na "
                    + info.PomocDoPokazania() + " - potwierdzimy konto po naszej stronie.";

                // Appended to the refusal sentence set earlier. A null Komunikat concatenates as
                // empty text.
                Komunikat = Komunikat + " " + zdanie;
                // The address from the response wins over the typed one. False tells the next
                // screen not to offer another code.
                TrzebaPotwierdzicAdres?.Invoke(this, new PrzejscieDoPotwierdzenia(info.Email ?? adres, false, zdanie));
                return;
            }

            // Adres wymaga ponownego potwierdzenia - dopisuje, ile dni minęło od ostatniego.
            if (wynik.ErrorCode == "EMAIL_REVERIFICATION_REQUIRED" && info != null)
            {
                if (info.DniOdPotwierdzenia.HasValue)
                {
                    // The day count is added only for re-verification and only when the server
                    // sent it.
                    Komunikat = Komunikat +
                        " Ostatnie potwierdzenie: " +
                        OdmianaPolska.Ile(info.DniOdPotwierdzenia.Value, "dzień", "dni", "dni") + " temu.";
                }
            }

            // Resending is allowed here, and there is no extra sentence for the next screen.
            TrzebaPotwierdzicAdres?.Invoke(this, new PrzejscieDoPotwierdzenia(info?.Email ?? adres, true, null));
        }

        /// <summary>
        /// Zdanie o braku połączenia, albo null gdy sieć jest widoczna.
        /// </summary>
        public string OstrzezenieOBrakuSieci
        {
            get
            {
                // The network is checked again on every read, so the text follows the current
                // state.
                return _czySiecJest() ? null : "Ten komputer nie widzi połączenia z internetem, a zalogowanie na konto Pridefen go wymaga. Sprawdź połączenie i spróbuj ponownie - jeśli pracujesz przez sieć firmową, może to być chwilowa przerwa.";
            }
        }

        private async Task ZalogujAsync(CancellationToken anulowanie)
        {
            Komunikat = null;
            Udalo = false;

            // With no network the request is never sent, but the password is still cleared, as
            // after any attempt.
            if (!_czySiecJest())
            {
                Haslo = string.Empty;
                Komunikat = OstrzezenieOBrakuSieci;
                return;
            }

            // The request uses this snapshot, independent of later edits to the Haslo property.
            var haslo = Haslo;
            try
            {
                // The same trimmed address is used for the request and for the success message.
                var wynik = await _sesja.LoginAsync(Email.Trim(), haslo, Zapamietaj, anulowanie).ConfigureAwait(true);
                // A cancellation that arrives after the answer discards it. No event is raised,
                // and finally still clears the password.
                anulowanie.ThrowIfCancellationRequested();

                if (wynik.Success)
                {
                    Udalo = true;
                    Komunikat = $"Zalogowano jako {Email.Trim()}.";
                    Zalogowano?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    // A default sentence is set first. The branches below may replace it or add to
                    // it.
                    Komunikat = ZdaniaLogowania.Odmowa(wynik.ErrorCode, wynik.Message);

                    // Odmowa dla konta pracownika - powód pokazuje wstążka.
                    if (WstazkaKontaPracownika.Dotyczy(wynik.ErrorCode))
                    {
                        PokazPowodKontaPracownika(wynik.ErrorCode);

                        // Samo zdanie dublowałoby wstążkę.
                        Komunikat = null;
                    }

                    // Adres niepotwierdzony albo wymagający ponownego potwierdzenia.
                    if (wynik.ErrorCode == "EMAIL_NOT_VERIFIED" || wynik.ErrorCode == "EMAIL_REVERIFICATION_REQUIRED")
                    {
                        // These two codes lead to the confirmation screen even when the ribbon has
                        // already replaced the sentence.
                        PoOdmowieZPowoduPotwierdzenia(wynik, Email.Trim());
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception wyjatek)
            {
                // Any other failure becomes a sentence. Udalo stays false.
                Komunikat = ZdaniaAwarii.Zdanie("logowania", wyjatek);
            }
            finally
            {
                // Hasło nie zostaje w stanie po wysłaniu.
                Haslo = string.Empty;
            }
        }
    }
}
