/*
 * Backs the form for inviting an employee: email, optional first and last name, and a set of
 * selected license ids. The licenses, access counts, seat numbers, limits and the invitation call
 * itself all come from the shared StanKontPracowniczych. All active licenses start selected.
 * Ostrzezenia and OpisLicencji are recomputed on every read, so they follow changes in the
 * accounts state. MoznaWyslac combines Trwa, Zablokowane and a non-blank email, and each of those
 * setters re-notifies it. WyslijAsync checks the address, builds the request, calls ZaprosAsync,
 * and then either returns the confirmation or turns the refusal into BladEmaila or BladOgolny.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Wysyłanie zaproszenia do pracownika wraz z wyborem licencji, do których ma
    /// dostać dostęp.
    /// </summary>
    public sealed class StanZaproszenia : ObiektObserwowalny
    {
        private readonly StanKontPracowniczych _konta;
        /// <summary>
        /// May hold ids that are no longer among Licencje. Ostrzezenia, ZaznaczoneProgramy and the
        /// request all iterate Licencje, so such ids are ignored.
        /// </summary>
        private readonly HashSet<int> _zaznaczone = new HashSet<int>();

        private string _email = string.Empty;
        private string _imie = string.Empty;
        private string _nazwisko = string.Empty;
        private string _bladEmaila;
        private string _bladOgolny;
        /// <summary>
        /// Set to true only by PokazOdmowe and never cleared in this class, so sending stays off
        /// for the rest of this object's life.
        /// </summary>
        private bool _zablokowane;
        private bool _trwa;

        public StanZaproszenia(StanKontPracowniczych konta)
        {
            _konta = konta ?? throw new ArgumentNullException(nameof(konta));

            // Domyślnie zaznaczone czynne - odznaczać trzeba świadomie.
            foreach (LicencjaFirmy licencja in konta.CzynneLicencje)
            {
                _zaznaczone.Add(licencja.Id);
            }
        }

        public IReadOnlyList<LicencjaFirmy> Licencje => _konta.CzynneLicencje;

        public string Email
        {
            get { return _email; }
            set
            {
                // Editing the address removes the previous email error and re-evaluates
                // MoznaWyslac.
                if (Ustaw(ref _email, value ?? string.Empty))
                {
                    BladEmaila = null;
                    Zglos(nameof(MoznaWyslac));
                }
            }
        }

        public string Imie
        {
            get { return _imie; }
            set { Ustaw(ref _imie, value ?? string.Empty); }
        }

        public string Nazwisko
        {
            get { return _nazwisko; }
            set { Ustaw(ref _nazwisko, value ?? string.Empty); }
        }

        public bool Zaznaczona(int idLicencji)
        {
            return _zaznaczone.Contains(idLicencji);
        }

        public void Zaznacz(int idLicencji, bool zaznacz)
        {
            // HashSet Add and Remove report whether the set changed, so selecting an already
            // selected id or removing an absent one raises no notification.
            bool zmiana = zaznacz ? _zaznaczone.Add(idLicencji) : _zaznaczone.Remove(idLicencji);
            // Ostrzeżenia zależą od zaznaczenia - panel ma je słyszeć natychmiast.
            if (zmiana)
            {
                Zglos(nameof(Ostrzezenia));
            }
        }

        /// <summary>
        /// Dopisek przy nazwie licencji na liście - przeliczany przy każdym odczycie,
        /// żeby nie starzał się razem ze stanem kont.
        /// </summary>
        public string OpisLicencji(LicencjaFirmy licencja)
        {
            // The count is read from the accounts state on each call rather than cached.
            int ilu = _konta.OsobZDostepem(licencja.Id);
            return ZdaniaKontPracowniczych.OpisOpcjiLicencji(licencja, ilu);
        }

        /// <summary>
        /// Zdania o zaznaczonych licencjach, których wybór przekroczyłby ich liczbę
        /// stanowisk.
        /// </summary>
        public IReadOnlyList<string> Ostrzezenia
        {
            get
            {
                var wynik = new List<string>();
                foreach (LicencjaFirmy licencja in Licencje)
                {
                    if (!_zaznaczone.Contains(licencja.Id))
                    {
                        continue;
                    }
                    // The +1 counts the person being invited. Example: with 3 people already
                    // having access and 3 owner seats, Nadmiar receives 4 and 3. A null result
                    // means there is nothing to warn about and is skipped.
                    string zdanie = ZdaniaKontPracowniczych.Nadmiar(
                        licencja,
                        _konta.OsobZDostepem(licencja.Id) + 1,
                        _konta.StanowiskaWlasciciela(licencja.Id)
                    );
                    if (zdanie != null)
                    {
                        wynik.Add(zdanie);
                    }
                }
                return wynik;
            }
        }

        /// <summary>
        /// Informacja o ważności zaproszenia i wykorzystaniu limitu zaproszeń.
        /// </summary>
        public string Informacja
        {
            get
            {
                // Computed on each read from the accounts state: the new link's expiry,
                // invitations used and the limit.
                return ZdaniaKontPracowniczych.InfoZaproszenia(
                    _konta.TerminNowegoLinku, _konta.Uzyte, _konta.Limit);
            }
        }

        public string BladEmaila
        {
            get { return _bladEmaila; }
            private set { Ustaw(ref _bladEmaila, value); }
        }

        public string BladOgolny
        {
            get { return _bladOgolny; }
            private set { Ustaw(ref _bladOgolny, value); }
        }

        public bool Zablokowane
        {
            get { return _zablokowane; }
            private set
            {
                if (Ustaw(ref _zablokowane, value))
                {
                    Zglos(nameof(MoznaWyslac));
                }
            }
        }

        public bool Trwa
        {
            get { return _trwa; }
            private set
            {
                if (Ustaw(ref _trwa, value))
                {
                    Zglos(nameof(MoznaWyslac));
                }
            }
        }

        public bool MoznaWyslac
        {
            get { return !Trwa && !Zablokowane && !string.IsNullOrWhiteSpace(Email); }
        }

        /// <summary>
        /// Nazwy zaznaczonych licencji - trafiają do potwierdzenia wysyłki.
        /// </summary>
        public IReadOnlyList<string> ZaznaczoneProgramy
        {
            get
            {
                var wynik = new List<string>();
                foreach (LicencjaFirmy licencja in Licencje)
                {
                    if (_zaznaczone.Contains(licencja.Id))
                    {
                        wynik.Add(licencja.Nazwa);
                    }
                }
                return wynik;
            }
        }

        /// <summary>
        /// Wysyła zaproszenie. Po powodzeniu zwraca zdanie potwierdzające wysyłkę;
        /// przy odmowie <c>null</c>, a błąd trafia pod pole e-mail albo do błędu ogólnego.
        /// </summary>
        public async Task<PytanieKonta> WyslijAsync(CancellationToken anulowanie = default)
        {
            BladEmaila = null;
            BladOgolny = null;

            string adres = Email.Trim();
            // Only a minimal check: "anna@x" passes, while "@x" (the '@' at index 0) and "anna"
            // (no '@', index -1) fail; the server does any further validation.
            if (adres.Length == 0 || adres.IndexOf('@') <= 0)
            {
                BladEmaila = "Podaj adres e-mail pracownika, na przykład anna.kowalska@firma.example.";
                return null;
            }

            // Blank names are sent as null; other names are trimmed.
            var dane = new NoweKontoPracownicze
            {
                Email = adres,
                Imie = string.IsNullOrWhiteSpace(Imie) ? null : Imie.Trim(),
                Nazwisko = string.IsNullOrWhiteSpace(Nazwisko) ? null : Nazwisko.Trim(),
            };
            foreach (LicencjaFirmy licencja in Licencje)
            {
                if (_zaznaczone.Contains(licencja.Id))
                {
                    dane.IdLicencji.Add(licencja.Id);
                }
            }

            // Captured before the await, so the confirmation lists the licenses selected at send
            // time even if the selection changes during the call.
            IReadOnlyList<string> programy = ZaznaczoneProgramy;
            // Trwa turns MoznaWyslac off; the finally block restores it after success, refusal or
            // an exception from ZaprosAsync, which is not caught here.
            Trwa = true;
            try
            {
                WynikOperacjiKonta<KontoPracownicze> wynik = await _konta
                    .ZaprosAsync(dane, anulowanie)
                    .ConfigureAwait(true);

                if (wynik.Udalo)
                {
                    return ZdaniaKontPracowniczych.ZaproszenieWyslane(
                        adres,
                        wynik.Dane?.ZaproszenieWazneDo ?? _konta.TerminNowegoLinku,
                        dane.Imie,
                        programy
                    );
                }

                PokazOdmowe(wynik);
                return null;
            }
            finally
            {
                Trwa = false;
            }
        }

        private void PokazOdmowe(WynikOperacjiKonta wynik)
        {
            // A taken address, or a validation error whose field is "email" in any letter case, is
            // shown under the email field instead of as a general error.
            if (wynik.Jest("EMAIL_TAKEN")
                || (wynik.Jest("VALIDATION_ERROR") && string.Equals(wynik.Pole, "email", StringComparison.OrdinalIgnoreCase)))
            {
                BladEmaila = wynik.Komunikat;
                return;
            }
            if (wynik.Jest("INVITATION_DAILY_LIMIT"))
            {
                // Blocks sending for this form; the message is built from the limit value in the
                // result rather than taken from the server text.
                BladOgolny = ZdaniaKontPracowniczych.LimitZaproszenNaDobe(wynik.Limit);
                Zablokowane = true;
                return;
            }
            if (wynik.Jest("INVITATIONS_NOT_CONFIGURED")
                || wynik.Jest("SUBACCOUNT_LIMIT_REACHED"))
            {
                BladOgolny = wynik.Komunikat;
                Zablokowane = true;
                return;
            }
            // Any other code shows the server's message as a general error and leaves sending
            // available.
            BladOgolny = wynik.Komunikat;
        }
    }
}
