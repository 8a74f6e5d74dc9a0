/*
 * Backs the panel that assigns this computer to an already owned license, exposing observable
 * state plus the Aktywuj command. AktywujAsync sends the license key, an optional company tax
 * number, the database name and the program insert to the license client. It then turns the
 * outcome into Komunikat. After a success it sets Udalo, reloads the matching PozycjaLicencji from
 * the license source and raises Aktywowano. Refusals go through PokazOdmowe, which may also flag a
 * missing tax number in the company data. Every change to Udalo, BrakNipuWBazie or Pozycja asks
 * the command to recheck whether it can run. Dispose releases the command.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Aktywacja komputera na licencji, dostepna z karty wybranej licencji - po to,
    /// zeby korzystac ze swojej licencji bez wchodzenia w jej kupno (komputer
    /// po przeinstalowaniu systemu albo wymianie sprzetu).
    /// </summary>
    public sealed class StanAktywacjiUrzadzenia : ObiektObserwowalny, IDisposable
    {
        private readonly ILicenseClient _klient;
        private readonly IZrodloLicencji _zrodlo;
        private readonly string _nazwaBazy;
        private readonly string _programInsert;
        // NIP podany przez hosta; bez niego odmowa serwera z braku NIP-u oznacza
        // brak NIP-u w bazie firmy.
        private readonly bool _nipZHosta;
        private readonly string _nip;

        /// <summary>NIP podany przez hosta.</summary>
        public string Nip
        {
            get { return _nip; }
        }

        /// <summary>
        /// Only PokazOdmowe sets this flag, and only to true. Nothing here clears it, so the panel
        /// must be reopened after the data is completed.
        /// </summary>
        private bool _brakNipuWBazie;

        /// <summary>
        /// Brak NIP-u w bazie firmy.
        /// </summary>
        public bool BrakNipuWBazie
        {
            get { return _brakNipuWBazie; }
            private set
            {
                // Notifies the dependent sentence and re-evaluates Aktywuj only when the value
                // actually changed. Once set, the flag blocks further activation attempts.
                if (Ustaw(ref _brakNipuWBazie, value))
                {
                    Zglos(nameof(ZdanieBrakuNipu));
                    Aktywuj.OdswiezDostepnosc();
                }
            }
        }

        public string ZdanieBrakuNipu
        {
            get
            {
                if (!BrakNipuWBazie)
                {
                    return null;
                }
                return "Ta licencja jest rozliczana na NIP firmy, a program nie odczytał go z danych podmiotu. " +
                    "Uzupełnij NIP w danych firmy w programie, na którego bazie pracujesz, " +
                    "a potem otwórz panel licencji jeszcze raz. NIP-u nie da się tutaj wpisać ręcznie - " +
                    "licencja ma być rozliczana na firmę z bazy, a nie na numer przepisany z pamięci.";
            }
        }

        /// <summary>
        /// Same cyfry z wartosci, bez spacji, myslnikow i innych znakow.
        /// </summary>
        private static string SameCyfry(string wartosc)
        {
            if (string.IsNullOrEmpty(wartosc))
            {
                return string.Empty;
            }
            // Example: "123-456-78-90" gives "1234567890", and "PL 12 34" gives "1234".
            var bufor = new System.Text.StringBuilder(wartosc.Length);
            foreach (var znak in wartosc)
            {
                if (znak >= '0' && znak <= '9')
                {
                    bufor.Append(znak);
                }
            }
            return bufor.ToString();
        }

        private PozycjaLicencji _pozycja;

        /// <summary>
        /// Pozycja licencji, odswiezana po udanej aktywacji.
        /// </summary>
        public PozycjaLicencji Pozycja
        {
            get { return _pozycja; }
            private set
            {
                // A new position can change the seat counts and the display name, so both derived
                // texts are re-announced.
                if (Ustaw(ref _pozycja, value))
                {
                    Zglos(nameof(OstrzezenieOStanowiskach));
                    Zglos(nameof(ZdanieWstepne));
                    Aktywuj?.OdswiezDostepnosc();
                }
            }
        }

        public StanAktywacjiUrzadzenia(
            ILicenseClient klient, PozycjaLicencji pozycja, IZrodloLicencji zrodlo,
            string nip = null, string nazwaBazy = null, string programInsert = null)
        {
            _klient = klient ?? throw new ArgumentNullException(nameof(klient));
            _pozycja = pozycja ?? throw new ArgumentNullException(nameof(pozycja));
            _zrodlo = zrodlo ?? throw new ArgumentNullException(nameof(zrodlo));
            _nip = nip?.Trim() ?? string.Empty;
            // A tax number counts as coming from the host only when it is non-blank after
            // trimming. This decides whether a tax-number refusal is blamed on the company data.
            _nipZHosta = !string.IsNullOrWhiteSpace(_nip);
            _nazwaBazy = nazwaBazy;
            _programInsert = programInsert;
            // The command is available only while no activation has succeeded yet, a key exists,
            // no missing tax number has been detected, and the position is neither blocked by a
            // time change nor marked as belonging to another program.
            Aktywuj = new Polecenie(
                AktywujAsync,
                () => !_udalo && MaKluczDoAktywacji && !BrakNipuWBazie
                    && !Pozycja.ZablokowanaZmianaCzasu && !Pozycja.DotyczyInnegoProgramu);
            // Forwards the command's running-state changes as a change of Trwa, so bindings to
            // Trwa refresh.
            Aktywuj.StanTrwaniaZmieniony += (nadawca, argumenty) => Zglos(nameof(Trwa));
        }

        public Polecenie Aktywuj { get; }

        public bool Trwa => Aktywuj.Trwa;

        /// <summary>
        /// Aktywacja wymaga klucza licencji.
        /// </summary>
        public bool MaKluczDoAktywacji
        {
            get { return !string.IsNullOrWhiteSpace(Pozycja.Klucz); }
        }

        public string ZdanieWstepne
        {
            get
            {
                return
                    "Aktywacja przypisuje ten komputer do licencji " + Pozycja.NazwaDoPokazania + ". " +
                    "Robi się to raz na komputer - po przeinstalowaniu systemu albo wymianie sprzętu " +
                    "trzeba ją powtórzyć, bo komputer jest wtedy rozpoznawany jako nowy.";
            }
        }

        /// <summary>
        /// Informacja orientacyjna - nie podstawa do odmowy. Odmawia serwer, bo
        /// to on wie, co zwolniono w miedzyczasie.
        /// </summary>
        public string OstrzezenieOStanowiskach
        {
            get
            {
                // A maximum of zero or less is treated as "no limit shown". Example: 3 used of 3
                // gives the warning, 2 of 3 gives null.
                if (Pozycja.UrzadzeniaMax <= 0 || Pozycja.UrzadzeniaUzyte < Pozycja.UrzadzeniaMax)
                {
                    return null;
                }
                return "Wszystkie stanowiska tej licencji wyglądają na zajęte (" + Pozycja.UrzadzeniaTekst +
                    "). Możesz spróbować - jeśli stanowisko zostało w tym czasie zwolnione, " +
                    "serwer o tym wie, choć panel mógł jeszcze nie odświeżyć liczby.";
            }
        }

        private string _komunikat;

        /// <summary>Wynik ostatniej aktywacji.</summary>
        public string Komunikat
        {
            get { return _komunikat; }
            private set { Ustaw(ref _komunikat, value); }
        }

        private bool _udalo;

        public bool Udalo
        {
            get { return _udalo; }
            private set
            {
                // Setting Udalo to true disables Aktywuj, so one panel activates at most once.
                if (Ustaw(ref _udalo, value))
                {
                    Aktywuj.OdswiezDostepnosc();
                }
            }
        }

        /// <summary>Wywolane, gdy aktywacja sie udala - host odswieza ekrany.</summary>
        public event EventHandler Aktywowano;

        public void Dispose()
        {
            Aktywuj.Dispose();
        }

        private async Task AktywujAsync(CancellationToken anulowanie)
        {
            // Clears the previous result so an old message never sits beside a new attempt.
            Komunikat = null;
            try
            {
                // The tax number is sent as digits only when exactly ten digits remain. Otherwise
                // it is sent as typed, or as null when empty. Example: "123-456-78-90" is sent as
                // "1234567890", and "12 34" is sent as "12 34".
                var cyfry = SameCyfry(_nip);
                var sukces = await _klient.ActivateLicenseAsync(Pozycja.Klucz,
                    cyfry.Length == 10 ? cyfry : _nip.Length > 0 ? _nip : null,
                    _nazwaBazy, _programInsert, anulowanie).ConfigureAwait(true);
                // Even after a completed call, a cancellation requested meanwhile discards the
                // result and propagates.
                anulowanie.ThrowIfCancellationRequested();
                if (!sukces.Success)
                {
                    PokazOdmowe(sukces.Message);
                    return;
                }
                // Udalo is set before the message and the refresh, so the command is disabled even
                // if the refresh fails.
                Udalo = true;
                Komunikat = "Ten komputer został przypisany do licencji. " +
                    "Zajęte stanowiska: " + sukces.CurrentActivations + " z " + sukces.MaxActivations + ".";
                // The refresh swallows its own non-cancellation errors, so Aktywowano still fires
                // when only the seat count stays stale.
                await OdswiezPozycjeAsync(anulowanie).ConfigureAwait(true);
                Aktywowano?.Invoke(this, EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (ActivationException exc)
            {
                // Activation refusals carry a server error code that is passed on to the refusal
                // wording.
                PokazOdmowe(exc.Message, exc.ErrorCode);
            }
            catch (ValidationException exc)
            {
                PokazOdmowe(exc.Message);
            }
            catch (TransportException exc)
            {
                // Transport failures get a connectivity sentence with a hint that activation needs
                // the internet, not a refusal text.
                Komunikat = ZdaniaAwarii.Lacznosc(exc, "Aktywacja wymaga połączenia z internetem.");
            }
            catch (Exception exc)
            {
                Komunikat = ZdaniaAwarii.Zdanie("aktywacji", exc);
            }
        }

        private void PokazOdmowe(string zSerwera, string kod = null)
        {
            Komunikat = ZdaniaOdmowy.Aktywacja(zSerwera, kod);
            // A tax-number refusal is treated as missing company data only when the host gave no
            // tax number. With a host value, it stays an ordinary refusal message.
            if (!_nipZHosta && ZdaniaOdmowy.CzyBrakNipu(zSerwera))
            {
                BrakNipuWBazie = true;
            }
        }

        // Po aktywacji pobiera swieza pozycje, zeby licznik stanowisk byl aktualny.
        private async Task OdswiezPozycjeAsync(CancellationToken anulowanie)
        {
            try
            {
                // The first match by program name, compared exactly and with case, replaces
                // Pozycja. If nothing matches, the old position stays.
                var licencje = await _zrodlo.PobierzAsync(false, anulowanie).ConfigureAwait(true);
                foreach (var pozycja in licencje)
                {
                    if (string.Equals(pozycja.NazwaProgramu, _pozycja.NazwaProgramu, StringComparison.Ordinal))
                    {
                        Pozycja = pozycja;
                        return;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                // Bez odswiezenia zostaje stara liczba stanowisk.
            }
        }
    }
}
