/*
 * Drives a two-step password reset form: the first step sends the address to request a code, and
 * the second sends the code and a new password, typed twice, to the account API. Each input setter
 * acts only when the value really changes, then announces the dependent hint and completeness
 * properties and re-checks which commands may run. The request and reset commands report when they
 * start or stop running, which updates Trwa and the availability of the return command. Results
 * end up in Komunikat and Udalo. A successful request moves Krok forward, and a successful reset
 * raises Ustawiono.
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
    public sealed class StanResetuHasla : ObiektObserwowalny, IDisposable
    {
        /// <summary>
        /// The constructor rejects null, so the commands never have to check it.
        /// </summary>
        private readonly IKontoApi _konto;

        private string _email;
        /// <summary>
        /// The setter is private, so only the request command and the return command change the
        /// step.
        /// </summary>
        private KrokResetu _krok;

        /// <summary>
        /// The setters replace null with an empty string, so the Length checks below never meet
        /// null.
        /// </summary>
        private string _kod = string.Empty;
        private string _noweHaslo = string.Empty;
        private string _powtorzHaslo = string.Empty;

        private string _komunikat;
        private bool _udalo;

        public StanResetuHasla(IKontoApi konto, string email = null)
        {
            _konto = konto ?? throw new ArgumentNullException(nameof(konto));
            // A missing address becomes empty, so Email.Trim in the commands cannot fail on null.
            _email = email ?? string.Empty;

            // The predicate is re-evaluated whenever the Email setter calls OdswiezDostepnosc, so
            // the request becomes available as soon as the address has a non-whitespace character.
            PoprosOKod = new Polecenie(
                PoprosOKodAsync,
                () => !string.IsNullOrWhiteSpace(Email));

            UstawHaslo = new Polecenie(
                UstawHasloAsync,
                () => DaneKompletne);

            // Clears the inputs and the message and goes back to the first step. It is allowed
            // only on the second step while nothing runs, so it cannot wipe inputs during a
            // request.
            WrocDoAdresu = new Polecenie(
                (_, __) =>
                {
                    Kod = string.Empty;
                    NoweHaslo = string.Empty;
                    PowtorzHaslo = string.Empty;
                    Komunikat = null;
                    Udalo = false;
                    Krok = KrokResetu.Adres;
                    return Task.CompletedTask;
                },
                () => Krok == KrokResetu.NoweHaslo && !Trwa);

            // These subscriptions keep Trwa and the availability of WrocDoAdresu in step with both
            // asynchronous commands.
            PoprosOKod.StanTrwaniaZmieniony += PoZmianieTrwania;
            UstawHaslo.StanTrwaniaZmieniony += PoZmianieTrwania;
        }

        public string Email
        {
            get => _email;
            set
            {
                // Ustaw's result gates everything below, so assigning the same text again raises
                // no notifications.
                if (Ustaw(ref _email, value ?? string.Empty))
                {
                    Zglos(nameof(PodpowiedzAdresu));
                    Zglos(nameof(DaneKompletne));
                    PoprosOKod.OdswiezDostepnosc();
                    UstawHaslo.OdswiezDostepnosc();
                }
            }
        }

        public string Kod
        {
            get => _kod;
            set
            {
                if (Ustaw(ref _kod, value ?? string.Empty))
                {
                    Zglos(nameof(DaneKompletne));
                    Zglos(nameof(PodpowiedzKodu));
                    UstawHaslo.OdswiezDostepnosc();
                }
            }
        }

        public string NoweHaslo
        {
            get => _noweHaslo;
            set
            {
                if (Ustaw(ref _noweHaslo, value ?? string.Empty))
                {
                    Zglos(nameof(DaneKompletne));
                    Zglos(nameof(PodpowiedzHasla));
                    Zglos(nameof(PodpowiedzPowtorzenia));
                    UstawHaslo.OdswiezDostepnosc();
                }
            }
        }

        public string PowtorzHaslo
        {
            get => _powtorzHaslo;
            set
            {
                if (Ustaw(ref _powtorzHaslo, value ?? string.Empty))
                {
                    Zglos(nameof(DaneKompletne));
                    Zglos(nameof(PodpowiedzPowtorzenia));
                    UstawHaslo.OdswiezDostepnosc();
                }
            }
        }

        public KrokResetu Krok
        {
            get => _krok;
            private set
            {
                if (Ustaw(ref _krok, value))
                {
                    Zglos(nameof(OpisKroku));
                    WrocDoAdresu.OdswiezDostepnosc();
                }
            }
        }

        public Polecenie PoprosOKod { get; }
        public Polecenie UstawHaslo { get; }
        public Polecenie WrocDoAdresu { get; }

        public bool Trwa => PoprosOKod.Trwa || UstawHaslo.Trwa;

        public string OpisKroku => Krok == KrokResetu.Adres
            ? "Krok 1 z 2 — podaj adres konta"
            : "Krok 2 z 2 — wpisz kod z wiadomości i nowe hasło";

        /// <summary>
        /// The digits must number exactly 8, and the password needs at least 12 characters. For
        /// example, an 11-character password fails, while a 12-character one fails unless the
        /// repeat matches it exactly, since the comparison is ordinal and case-sensitive.
        /// </summary>
        public bool DaneKompletne =>
            !string.IsNullOrWhiteSpace(Email) &&
            StanWeryfikacji.SameCyfry(Kod).Length == 8 &&
            NoweHaslo.Length >= 12 &&
            string.Equals(NoweHaslo, PowtorzHaslo, StringComparison.Ordinal);

        public string PodpowiedzAdresu
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Email))
                    return null;

                // A hint appears only for a non-blank address that has no '@'. No other format is
                // checked.
                return Email.IndexOf('@') < 0
                    ? "W adresie zwykle jest znak @ — sprawdź, czy nic nie zostało pominięte."
                    : null;
            }
        }

        public string PodpowiedzKodu
        {
            get
            {
                string cyfry = StanWeryfikacji.SameCyfry(Kod);

                // A hint appears only for a partial or overlong code. With 5 digits the text ends
                // "wpisane: 5."
                if (cyfry.Length == 0 || cyfry.Length == 8)
                    return null;

                return "Kod ma " + 8 + " cyfr — wpisane: " + cyfry.Length + ".";
            }
        }

        public string PodpowiedzHasla => ZdaniaKonta.PodpowiedzHasla(NoweHaslo);

        public string PodpowiedzPowtorzenia
        {
            get
            {
                // Stays silent until the second field has text, so no mismatch is shown before the
                // user starts typing it.
                if (PowtorzHaslo.Length == 0)
                    return null;

                return string.Equals(NoweHaslo, PowtorzHaslo, StringComparison.Ordinal)
                    ? null
                    : "Oba hasła muszą być takie same.";
            }
        }

        /// <summary>Null = komunikatu nie pokazywac.</summary>
        public string Komunikat
        {
            get => _komunikat;
            private set => Ustaw(ref _komunikat, value);
        }

        /// <summary>Info (sukces / "sprawdz skrzynke") vs blad.</summary>
        public bool Udalo
        {
            get => _udalo;
            private set => Ustaw(ref _udalo, value);
        }

        /// <summary>Po ustawieniu nowego hasla; argumentem jest email konta.</summary>
        public event EventHandler<string> Ustawiono;

        /// <summary>
        /// The password fields are cleared directly, skipping notifications and the availability
        /// refresh on commands that are about to be disposed.
        /// </summary>
        public void Dispose()
        {
            _noweHaslo = string.Empty;
            _powtorzHaslo = string.Empty;

            PoprosOKod.Dispose();
            UstawHaslo.Dispose();
            WrocDoAdresu.Dispose();
        }

        private void PoZmianieTrwania(object nadawca, EventArgs e)
        {
            Zglos(nameof(Trwa));
            WrocDoAdresu.OdswiezDostepnosc();
        }

        private async Task PoprosOKodAsync(CancellationToken anulowanie)
        {
            // Clears the previous outcome so a stale message is not shown during the new request.
            Komunikat = null;
            Udalo = false;

            string email = Email.Trim();

            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the property changes
                // that follow raise their notifications there.
                await _konto.RequestPasswordResetAsync(email).ConfigureAwait(true);

                // If cancellation arrives after the API has answered, the step does not advance.
                // The exception is rethrown below instead of reaching the general handler.
                anulowanie.ThrowIfCancellationRequested();

                Udalo = true;
                Komunikat = ZdaniaKonta.KodWyslany(email);
                Krok = KrokResetu.NoweHaslo;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (ApiException ex)
            {
                // API refusals are mapped through their error code. Any other failure gets a
                // generic sentence naming the action.
                Komunikat = ZdaniaKonta.OdmowaResetu(ex.ErrorCode);
            }
            catch (Exception ex)
            {
                Komunikat = ZdaniaAwarii.Zdanie("wysyłania kodu", ex);
            }
        }

        private async Task UstawHasloAsync(CancellationToken anulowanie)
        {
            Komunikat = null;
            Udalo = false;

            string email = Email.Trim();
            // The password is captured before the await, because the finally block clears the
            // field.
            string haslo = NoweHaslo;

            try
            {
                // The code goes through the same SameCyfry call that DaneKompletne checked, so the
                // API receives the value that was validated.
                await _konto
                    .ResetPasswordAsync(email, StanWeryfikacji.SameCyfry(Kod), haslo)
                    .ConfigureAwait(true);

                anulowanie.ThrowIfCancellationRequested();

                Udalo = true;
                Komunikat = "Hasło zmienione. Możesz się zalogować nowym hasłem. Dla bezpieczeństwa wylogowaliśmy Cię z pozostałych urządzeń.";

                // Raised after Udalo and Komunikat are set, so handlers see the success state and
                // receive the trimmed address.
                Ustawiono?.Invoke(this, email);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (ApiException ex)
            {
                Komunikat = ZdaniaKonta.OdmowaResetu(ex.ErrorCode);
            }
            catch (Exception ex)
            {
                Komunikat = ZdaniaAwarii.Zdanie("ustawiania hasła", ex);
            }
            finally
            {
                // Runs on every outcome, including cancellation. Going through the setters makes
                // DaneKompletne false and disables UstawHaslo until both passwords are typed
                // again.
                NoweHaslo = string.Empty;
                PowtorzHaslo = string.Empty;
            }
        }
    }
}
