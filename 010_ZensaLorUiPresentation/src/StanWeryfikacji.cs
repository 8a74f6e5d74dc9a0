/*
 * Holds the state of the screen where the user types the emailed code: the email, the code, two
 * commands (confirm and resend), and a message with a success flag for the view. Each command's
 * availability predicate reads the other command's Trwa. Whenever either command starts or stops,
 * one shared handler re-notifies Trwa and refreshes both commands, so the idle one is reported
 * unavailable while the other runs. The Email and Kod setters raise notifications for the
 * properties derived from them. Both operations first clear Komunikat and Udalo, then set them
 * from the outcome; cancellation is rethrown instead of becoming a message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Ekran wpisania kodu z maila po rejestracji - potwierdzenie adresu i ponowna
    /// wysyłka kodu.
    /// </summary>
    public sealed class StanWeryfikacji : ObiektObserwowalny, IDisposable
    {
        /// <summary>
        /// Number of digits a complete code has, counted after SameCyfry strips everything else;
        /// DaneKompletne and PodpowiedzKodu both compare against it.
        /// </summary>
        private const int DlugoscKodu = 8;

        private readonly IKontoApi _konto;
        /// <summary>
        /// Read only by PrzygotujAsync; together with _wejscieObsluzone it decides whether entering
        /// the screen sends a code.
        /// </summary>
        private readonly bool _wyslacKodNaWejsciu;

        private string _email;
        private string _kod = String.Empty;
        private string _komunikat;
        private bool _udalo;
        /// <summary>
        /// Set before the automatic send is awaited, so a second PrzygotujAsync call, even one made
        /// while the first send is still pending, returns without sending again.
        /// </summary>
        private bool _wejscieObsluzone;

        public StanWeryfikacji(
            IKontoApi konto,
            string email = null,
            bool wyslacKodNaWejsciu = false,
            string komunikatNaWejsciu = null
        )
        {
            _konto = konto ?? throw new ArgumentNullException(nameof(konto));
            _email = email ?? String.Empty;
            _wyslacKodNaWejsciu = wyslacKodNaWejsciu;
            _komunikat = komunikatNaWejsciu;

            // Each predicate reads the other command through its property, so neither may be
            // evaluated before both properties are assigned.
            Potwierdz = new Polecenie(
                (anulowanie) => PotwierdzAsync(anulowanie),
                () => DaneKompletne && !WyslijPonownie.Trwa
            );
            WyslijPonownie = new Polecenie(
                (anulowanie) => WyslijPonownieAsync(anulowanie),
                () => !String.IsNullOrWhiteSpace(Email) && !Potwierdz.Trwa
            );

            // One handler serves both commands because each one's availability depends on the
            // other's running state.
            Potwierdz.StanTrwaniaZmieniony += PoZmianieTrwania;
            WyslijPonownie.StanTrwaniaZmieniony += PoZmianieTrwania;
        }

        public string Email
        {
            get { return _email; }
            set
            {
                // Null is stored as empty. The notifications run only when Ustaw reports a change.
                // Email feeds DaneKompletne and both predicates, since resending also needs a
                // non-blank address.
                if (Ustaw(ref _email, value ?? String.Empty))
                {
                    Zglos(nameof(DaneKompletne));
                    Potwierdz.OdswiezDostepnosc();
                    WyslijPonownie.OdswiezDostepnosc();
                }
            }
        }

        /// <summary>
        /// Kod z wiadomości. Liczą się w nim tylko cyfry (zob. <see cref="SameCyfry"/>).
        /// </summary>
        public string Kod
        {
            get { return _kod; }
            set
            {
                // Kod affects only confirming, so only Potwierdz is refreshed; PodpowiedzKodu is
                // derived from Kod and must be re-notified with it.
                if (Ustaw(ref _kod, value ?? String.Empty))
                {
                    Zglos(nameof(DaneKompletne));
                    Zglos(nameof(PodpowiedzKodu));
                    Potwierdz.OdswiezDostepnosc();
                }
            }
        }

        public Polecenie Potwierdz { get; }
        public Polecenie WyslijPonownie { get; }

        public bool Trwa { get { return Potwierdz.Trwa || WyslijPonownie.Trwa; } }

        public bool DaneKompletne
        {
            // Example: email "a@b" with code "1234-5678" gives "12345678", which has 8 digits, so
            // the data is complete; the email is checked only for being non-blank.
            get { return !String.IsNullOrWhiteSpace(Email) && SameCyfry(Kod).Length == DlugoscKodu; }
        }

        /// <summary>
        /// Komunikat pod polem kodu, albo null gdy nie ma co mówić.
        /// </summary>
        public string PodpowiedzKodu
        {
            get
            {
                // Example with 8 required digits: empty input gives null (no hint for an untouched
                // field), "12 34 5" gives the "wpisane: 5" hint, nine or more digits give the
                // paste warning, and exactly 8 give null.
                string cyfry = SameCyfry(Kod);
                if (cyfry.Length == 0)
                {
                    return null;
                }
                if (cyfry.Length < DlugoscKodu)
                {
                    return "Kod ma " + (DlugoscKodu) + " cyfr - wpisane: " + (cyfry.Length) + ".";
                }
                if (cyfry.Length > DlugoscKodu)
                {
                    return "Kod ma " + (DlugoscKodu) + " cyfr, a wpisanych jest więcej. Sprawdź, czy nic nie dokleiło się przy kopiowaniu.";
                }
                return null;
            }
        }

        /// <summary>
        /// Informacja o potwierdzeniu, o wysłaniu nowego kodu albo o tym, że się nie udało.
        /// </summary>
        public string Komunikat
        {
            get { return _komunikat; }
            private set { Ustaw(ref _komunikat, value); }
        }

        /// <summary>
        /// Czy bieżący komunikat to już dowód powodzenia.
        /// </summary>
        public bool Udalo
        {
            get { return _udalo; }
            private set { Ustaw(ref _udalo, value); }
        }

        public event EventHandler<string> Potwierdzono;

        /// <summary>
        /// Wywołaj przy wejściu na ekran. Gdy ekran ma od razu wysłać kod, wysyła go
        /// tylko za pierwszym razem.
        /// </summary>
        public async Task PrzygotujAsync()
        {
            // Does nothing when no send on entry was requested or when it was already handled.
            if (_wejscieObsluzone || !_wyslacKodNaWejsciu)
            {
                return;
            }
            _wejscieObsluzone = true;

            // Komunikat to rezultat - trafia do widoku przez powiadomienie.
            await WyslijPonownie.WykonajAsync(null).ConfigureAwait(true);
        }

        /// <summary>
        /// Trwa of the whole screen is derived from both commands, so it is re-announced on every
        /// change in either one.
        /// </summary>
        private void PoZmianieTrwania(object nadawca, EventArgs e)
        {
            Zglos(nameof(Trwa));
            Potwierdz.OdswiezDostepnosc();
            WyslijPonownie.OdswiezDostepnosc();
        }

        /// <summary>
        /// Same cyfry z tego, co wpisano, w kolejności - bez spacji, myślników i liter.
        /// </summary>
        internal static string SameCyfry(string wartosc)
        {
            if (String.IsNullOrEmpty(wartosc))
            {
                return String.Empty;
            }
            var wynik = new System.Text.StringBuilder(wartosc.Length);
            foreach (char znak in wartosc)
            {
                // Only the ASCII digits 0 to 9 are kept; other Unicode digits are dropped along
                // with letters and separators.
                if (znak >= '0' && znak <= '9')
                {
                    wynik.Append(znak);
                }
            }
            return wynik.ToString();
        }

        public void Dispose()
        {
            Potwierdz.Dispose();
            WyslijPonownie.Dispose();
        }

        /// <summary>
        /// The base sentence comes from the error's ErrorCode read through LicenseException. The
        /// send-counter description from InfoOWysylkach is appended after a space only when it is
        /// non-empty.
        /// </summary>
        private static string ZOpisemLicznika(ApiException blad)
        {
            string bazowy = ZdaniaKonta.OdmowaPotwierdzenia(
                ((LicenseException)blad).ErrorCode
            );
            string opis = InfoOWysylkach.Odczytaj(blad)?.OpisLicznika();
            return string.IsNullOrEmpty(opis) ? bazowy : bazowy + " " + opis;
        }

        private async Task PotwierdzAsync(CancellationToken anulowanie)
        {
            // Clearing first means a stale success or error from the previous attempt never stays
            // visible next to a new one.
            Komunikat = null;
            Udalo = false;
            string adres = Email.Trim();

            try
            {
                await _konto.VerifyEmailAsync(adres, SameCyfry(Kod)).ConfigureAwait(true);
                // Checked after the call returns, so a cancellation requested during the await
                // discards the result and surfaces as an exception rather than a success.
                anulowanie.ThrowIfCancellationRequested();

                Udalo = true;
                Komunikat = "Adres potwierdzony. Możesz się zalogować.";
                // Raised only after Udalo and Komunikat are set; subscribers receive the trimmed
                // address that was actually verified.
                Potwierdzono?.Invoke(this, adres);
            }
            catch (OperationCanceledException)
            {
                // Without this rethrow the general catch below would turn a cancellation into a
                // failure message.
                throw;
            }
            catch (ApiException blad)
            {
                Komunikat = ZOpisemLicznika(blad);
            }
            catch (Exception blad)
            {
                Komunikat = ZdaniaAwarii.Zdanie("potwierdzania adresu", blad);
            }
        }

        private async Task WyslijPonownieAsync(CancellationToken anulowanie)
        {
            Komunikat = null;
            Udalo = false;
            string adres = Email.Trim();

            try
            {
                await _konto.ResendVerificationCodeAsync(adres).ConfigureAwait(true);
                anulowanie.ThrowIfCancellationRequested();

                Udalo = true;
                Komunikat = "Wysłaliśmy nowy kod na " + adres
                    + ". Poprzedni przestał działać - wpisz ten z najnowszej wiadomości.";
                // Clearing Kod re-notifies DaneKompletne, so Potwierdz stays unavailable until a
                // code from the new message is typed.
                Kod = String.Empty;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (ApiException blad)
            {
                // Same mapping as for confirming, so refusals from both calls read alike.
                Komunikat = ZOpisemLicznika(blad);
            }
            catch (Exception blad)
            {
                Komunikat = ZdaniaAwarii.Zdanie("wysyłania kodu", blad);
            }
        }
    }
}
