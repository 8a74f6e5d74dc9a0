/*
 * Holds the state behind an account window: it loads account data from the server, lets the user
 * edit personal fields (and company fields when the server allows it), and changes the password.
 * Three commands run the private async methods, and the availability predicates of Zapisz and
 * ZmienHaslo read _dane, so they open up only after Przepisz has stored server data and refreshed
 * them. Przepisz copies the data into the editable fields and then raises change notifications for
 * every dependent property in one batch. A password change is first checked locally by
 * SprawdzNoweHaslo and then sent through MojeKontoWSesji. A server refusal is routed by error code
 * to the matching field, to a lock ribbon or to a general message, and the three password fields
 * are wiped after each attempt and in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Okno Mojego konta - dane konta i zmiana hasła. Co widać, pochodzi z odpowiedzi serwera;
    /// pola haseł są czyszczone po każdej próbie zmiany.
    /// </summary>
    public sealed class StanMojegoKonta : ObiektObserwowalny, IDisposable
    {
        /// <summary>Najkrótsze hasło przyjmowane przy zmianie.</summary>
        public const int MinimalnaDlugoscHasla = 12;

        /// <summary>
        /// Supplies the access token, the account API (MojeKonto) and the session that the password
        /// change is sent through.
        /// </summary>
        private readonly UslugiKontaFirmy _uslugi;

        /// <summary>
        /// Last account data from the server, null until a load or save response carries data.
        /// Every read-only property and the availability of Zapisz and ZmienHaslo are derived from
        /// it.
        /// </summary>
        private DaneKonta _dane;
        private string _imie = string.Empty;
        private string _nazwisko = string.Empty;
        private string _telefon = string.Empty;
        private string _nazwaFirmy = string.Empty;
        /// <summary>
        /// Country starts as "PL", and Przepisz restores that default whenever the server sends a
        /// blank country.
        /// </summary>
        private string _kraj = "PL";
        private string _adres = string.Empty;
        private string _kodPocztowy = string.Empty;
        private string _miasto = string.Empty;
        private string _bladWczytania;
        private string _komunikatDanych;
        private bool _zapisano;
        /// <summary>
        /// Password inputs held as plain strings; ZmienHasloAsync clears them after every attempt
        /// and Dispose clears them without notifying.
        /// </summary>
        private string _obecneHaslo = string.Empty;
        private string _noweHaslo = string.Empty;
        private string _powtorzHaslo = string.Empty;
        private string _bladObecnegoHasla;
        private string _bladNowegoHasla;
        private string _bladPowtorzenia;
        private string _komunikatHasla;
        /// <summary>
        /// Non-null after the server reports that password change is locked; while it is set, the
        /// ZmienHaslo predicate keeps the command unavailable.
        /// </summary>
        private WstazkaKontaPracownika _blokadaHasla;

        /// <summary>Usługi konta są wymagane.</summary>
        public StanMojegoKonta(UslugiKontaFirmy uslugi)
        {
            _uslugi = uslugi ?? throw new ArgumentNullException(nameof(uslugi));
            Wczytaj = new Polecenie(WczytajAsync, null);
            // ZmienHaslo needs loaded data and no lock ribbon, so any code that changes _dane or
            // BlokadaHasla must call OdswiezDostepnosc on these commands afterwards.
            Zapisz = new Polecenie(ZapiszAsync, () => _dane != null);
            ZmienHaslo = new Polecenie(ZmienHasloAsync, () => _dane != null && BlokadaHasla == null);

            // Trwa is computed from all three commands, so a change in the running state of any
            // one of them is reported as a change of Trwa.
            foreach (var polecenie in new[] { Wczytaj, Zapisz, ZmienHaslo })
            {
                polecenie.StanTrwaniaZmieniony += (_, _) => Zglos(nameof(Trwa));
            }
        }

        /// <summary>Wczytuje dane konta z serwera. Błąd ląduje w <see cref="BladWczytania"/>.</summary>
        public Polecenie Wczytaj { get; }

        /// <summary>Zapisuje zmienione pola.</summary>
        public Polecenie Zapisz { get; }

        /// <summary>Zmiana hasła do konta.</summary>
        public Polecenie ZmienHaslo { get; }

        /// <summary>Hasło zmienione - argumentem jest zdanie do pokazania.</summary>
        public event EventHandler<string> ZmienionoHaslo;

        /// <summary>Dane przyszły z serwera i zostały przepisane do pól.</summary>
        public event EventHandler Wczytano;

        /// <summary>Czy trwa którakolwiek operacja. Steruje wskaźnikiem w oknie.</summary>
        public bool Trwa => Wczytaj.Trwa || Zapisz.Trwa || ZmienHaslo.Trwa;

        /// <summary>Dane z serwera, albo null zanim nie przyszły.</summary>
        public DaneKonta Dane
        {
            get { return _dane; }
        }

        /// <summary>Czy konto jest kontem pracownika.</summary>
        public bool JestKontemPracownika => _dane?.JestKontemPracownika ?? false;

        /// <summary>Czy dane firmy wolno zmienić - według danych z serwera.</summary>
        public bool DaneFirmyEdytowalne => _dane?.DaneFirmyEdytowalne ?? false;

        /// <summary>Komunikat, gdy wczytanie się nie udało.</summary>
        public string BladWczytania
        {
            get { return _bladWczytania; }
            private set { Ustaw(ref _bladWczytania, value); }
        }

        /// <summary>Adres logowania - z serwera, nie do edycji.</summary>
        public string Email
        {
            // Returns an empty string rather than null before data arrives, so the e-mail check in
            // SprawdzNoweHaslo is skipped until then.
            get { return _dane?.Email ?? string.Empty; }
        }

        /// <summary>NIP, jeśli konto firmowe.</summary>
        public string Nip
        {
            get { return _dane?.Nip ?? string.Empty; }
        }

        /// <summary>Imię i nazwisko na jednej linii, a gdy serwer ich nie zna - adres e-mail.</summary>
        public string NazwaOsoby
        {
            get
            {
                // Example: Imie "Anna" with Nazwisko null gives "Anna " trimmed to "Anna"; when
                // both are empty the result is "", and the e-mail is shown instead.
                var razem = ((_dane?.Imie ?? string.Empty) + " " + (_dane?.Nazwisko ?? string.Empty)).Trim();
                return razem.Length > 0 ? razem : Email;
            }
        }

        /// <summary>NIP i adres firmy na jednej linii, z pominięciem pustych części.</summary>
        public string OpisFirmy
        {
            get
            {
                var czesci = new List<string>();
                if (!string.IsNullOrWhiteSpace(_dane?.Nip))
                {
                    czesci.Add("NIP " + _dane.Nip.Trim());
                }

                // Postal code and city are joined by a space first, then joined with Adres1 and
                // the country by ", ". Example: Adres1 "Długa 5", KodPocztowy "00-001", Miasto
                // null and Kraj "PL" give "Długa 5, 00-001, PL"; with a NIP the full line becomes
                // "NIP 123 · Długa 5, 00-001, PL".
                var adres = string.Join(", ", NiePuste(
                    _dane?.Adres1, string.Join(" ", NiePuste(_dane?.KodPocztowy, _dane?.Miasto)), _dane?.Kraj));

                if (adres.Length > 0)
                {
                    czesci.Add(adres);
                }
                return string.Join(" · ", czesci);
            }
        }

        /// <summary>
        /// Lazily yields each part trimmed, skipping null, empty and whitespace-only values. An
        /// inner join that produced "" is therefore dropped from the outer join.
        /// </summary>
        private static IEnumerable<string> NiePuste(params string[] czesci)
        {
            foreach (var czesc in czesci)
            {
                if (!string.IsNullOrWhiteSpace(czesc))
                {
                    yield return czesc.Trim();
                }
            }
        }

        /// <summary>Komunikat po zapisie danych.</summary>
        public string KomunikatDanych
        {
            get { return _komunikatDanych; }
            private set { Ustaw(ref _komunikatDanych, value); }
        }

        /// <summary>Czy ostatni zapis się udał.</summary>
        public bool Zapisano
        {
            get { return _zapisano; }
            private set { Ustaw(ref _zapisano, value); }
        }

        /// <summary>Obecne hasło wpisane w widoku. Czyszczone po każdej próbie zmiany.</summary>
        public string ObecneHaslo
        {
            get { return _obecneHaslo; }
            // Editing a password field clears only that field's error, so a stale message does not
            // stay under a changed value.
            set { if (Ustaw(ref _obecneHaslo, value ?? string.Empty)) BladObecnegoHasla = null; }
        }

        public string NoweHaslo
        {
            get { return _noweHaslo; }
            set { if (Ustaw(ref _noweHaslo, value ?? string.Empty)) BladNowegoHasla = null; }
        }

        public string PowtorzHaslo
        {
            get { return _powtorzHaslo; }
            set { if (Ustaw(ref _powtorzHaslo, value ?? string.Empty)) BladPowtorzenia = null; }
        }

        /// <summary>Zdanie pod polem obecnego hasła.</summary>
        public string BladObecnegoHasla
        {
            get { return _bladObecnegoHasla; }
            private set { Ustaw(ref _bladObecnegoHasla, value); }
        }

        /// <summary>Zdanie pod polem nowego hasła.</summary>
        public string BladNowegoHasla
        {
            get { return _bladNowegoHasla; }
            private set { Ustaw(ref _bladNowegoHasla, value); }
        }

        public string BladPowtorzenia
        {
            get { return _bladPowtorzenia; }
            private set { Ustaw(ref _bladPowtorzenia, value); }
        }

        /// <summary>Zdanie o wyniku zmiany hasła.</summary>
        public string KomunikatHasla
        {
            get { return _komunikatHasla; }
            private set { Ustaw(ref _komunikatHasla, value); }
        }

        /// <summary>Wstążka nad polami hasła po zablokowaniu zmiany hasła, albo null.
        /// Blokada obejmuje tylko zmianę hasła.</summary>
        public WstazkaKontaPracownika BlokadaHasla
        {
            get { return _blokadaHasla; }
            // The lock ribbon takes part in the ZmienHaslo predicate, so the command's
            // availability is refreshed whenever Ustaw reports a change.
            private set { if (Ustaw(ref _blokadaHasla, value)) ZmienHaslo.OdswiezDostepnosc(); }
        }

        /// <summary>
        /// Editable fields go through UstawPole, which turns null into an empty string and clears
        /// the save message after any change.
        /// </summary>
        public string Imie { get { return _imie; } set { UstawPole(ref _imie, value); } }
        public string Nazwisko { get { return _nazwisko; } set { UstawPole(ref _nazwisko, value); } }
        public string Telefon { get { return _telefon; } set { UstawPole(ref _telefon, value); } }
        public string NazwaFirmy { get { return _nazwaFirmy; } set { UstawPole(ref _nazwaFirmy, value); } }
        public string Kraj { get { return _kraj; } set { UstawPole(ref _kraj, value); } }
        public string Adres { get { return _adres; } set { UstawPole(ref _adres, value); } }
        public string KodPocztowy { get { return _kodPocztowy; } set { UstawPole(ref _kodPocztowy, value); } }
        public string Miasto { get { return _miasto; } set { UstawPole(ref _miasto, value); } }
        /// <summary>
        /// Password fields are wiped directly, without change notifications, before the three
        /// commands are disposed.
        /// </summary>
        public void Dispose()
        {
            _obecneHaslo = string.Empty;
            _noweHaslo = string.Empty;
            _powtorzHaslo = string.Empty;
            Wczytaj.Dispose();
            Zapisz.Dispose();
            ZmienHaslo.Dispose();
        }

        /// <summary>
        /// Sprawdza nowe hasło przed wysłaniem: długość, zgodność z obecnym hasłem
        /// i z adresem e-mail. Zwraca zdanie o problemie albo null.
        /// </summary>
        public static string SprawdzNoweHaslo(string obecne, string nowe, string email)
        {
            // The checks run in a fixed order and only the first problem is returned. A null
            // password, or one shorter than 12 characters, fails here even if it also equals the
            // current password or the e-mail.
            if (string.IsNullOrEmpty(nowe) || nowe.Length < MinimalnaDlugoscHasla)
            {
                return ZdaniaKontaPracownika.Opis("PASSWORD_TOO_SHORT");
            }

            // The comparison is ordinal, so a new password that differs from the current one only
            // in letter case passes.
            if (string.Equals(nowe, obecne, StringComparison.Ordinal))
            {
                return ZdaniaKontaPracownika.Opis("PASSWORD_SAME_AS_CURRENT");
            }

            // Compared after trimming and ignoring case; the check is skipped when the e-mail is
            // blank, for example before data has loaded.
            if (!string.IsNullOrWhiteSpace(email)
                && string.Equals(nowe.Trim(), email.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return ZdaniaKontaPracownika.Opis("PASSWORD_EQUALS_EMAIL");
            }

            return null;
        }

        private void UstawPole(ref string pole, string wartosc)
        {
            // KomunikatDanych is cleared only when Ustaw reports a change, so setting a field to
            // the same value keeps the last save message.
            if (Ustaw(ref pole, wartosc ?? string.Empty))
            {
                KomunikatDanych = null;
            }
        }

        private async Task WczytajAsync(CancellationToken anulowanie)
        {
            // A null token is sent as an empty string.
            var token = await _uslugi.TokenAsync(anulowanie).ConfigureAwait(true);

            var odp = await _uslugi.MojeKonto.PobierzDaneAsync(token ?? string.Empty, anulowanie).ConfigureAwait(true);
            // On failure, or when the response has no data, _dane and the field values keep their
            // previous state and only BladWczytania is set from the response.
            if (!odp.Udalo || odp.Dane == null)
            {
                BladWczytania = odp.Komunikat;
                return;
            }

            // The earlier error is cleared before Przepisz notifies the view.
            BladWczytania = null;
            Przepisz(odp.Dane);
        }

        private async Task ZapiszAsync(CancellationToken anulowanie)
        {
            KomunikatDanych = null;
            // Personal fields are always sent trimmed. Company fields are set only when the server
            // marked them editable; otherwise they stay at whatever ZmianaDanychKonta defaults to.
            var zmiana = new ZmianaDanychKonta
            {
                Imie = Imie.Trim(),
                Nazwisko = Nazwisko.Trim(),
                Telefon = Telefon.Trim(),
            };

            if (DaneFirmyEdytowalne)
            {
                zmiana.NazwaFirmy = NazwaFirmy.Trim();
                zmiana.Adres1 = Adres.Trim();
                zmiana.KodPocztowy = KodPocztowy.Trim();
                zmiana.Miasto = Miasto.Trim();
                // A blank country is sent as null; any other value is trimmed and uppercased, so "
                // pl " becomes "PL".
                zmiana.Kraj = string.IsNullOrWhiteSpace(Kraj) ? null : Kraj.Trim().ToUpperInvariant();
            }

            var token = await _uslugi.TokenAsync(anulowanie).ConfigureAwait(true);

            var odp = await _uslugi.MojeKonto.ZmienDaneAsync(token ?? string.Empty, zmiana, anulowanie).ConfigureAwait(true);
            // The typed values stay in the fields so the user can correct them; only the flag and
            // the message change.
            if (!odp.Udalo)
            {
                // Okno zostaje, żeby można było poprawić.
                Zapisano = false;
                KomunikatDanych = odp.Komunikat;
                return;
            }

            // A successful response without data keeps the typed values; when it has data, the
            // server's version replaces the fields.
            if (odp.Dane != null)
            {
                Przepisz(odp.Dane);
            }

            Zapisano = true;
            KomunikatDanych = "Dane konta są aktualne.";
        }

        private async Task ZmienHasloAsync(CancellationToken anulowanie)
        {
            KomunikatHasla = null;
            BladObecnegoHasla = null;
            BladNowegoHasla = null;
            BladPowtorzenia = null;

            // Values are captured before the try block because the finally block wipes the backing
            // fields even after an early return.
            var obecne = ObecneHaslo;
            var noweHaslo = NoweHaslo;
            var powtorz = PowtorzHaslo;

            try
            {
                // Proste błędy sprawdzane przed wysłaniem żądania.
                if (string.IsNullOrEmpty(obecne))
                {
                    BladObecnegoHasla = "Wpisz obecne hasło.";
                    return;
                }

                // Email comes from the server data, so a new password equal to the login address
                // is rejected here before any request is made.
                var problem = SprawdzNoweHaslo(obecne, noweHaslo, Email);
                if (problem != null)
                {
                    BladNowegoHasla = problem;
                    return;
                }

                // The repeat check runs after the rule checks, so a short password with a
                // mismatching repeat shows only the length error.
                if (!string.Equals(noweHaslo, powtorz, StringComparison.Ordinal))
                {
                    BladPowtorzenia = "Hasła się różnią. Wpisz nowe hasło jeszcze raz.";
                    return;
                }

                var wynik = await MojeKontoWSesji.ZmienHasloAsync(
                    _uslugi.MojeKonto,
                    _uslugi.Sesja,
                    obecne,
                    noweHaslo,
                    anulowanie).ConfigureAwait(true);

                if (wynik.Udalo)
                {
                    // The event text is built from the number of logged-out sessions, which is 0
                    // when the response carries no data.
                    ZmienionoHaslo?.Invoke(this, ZdaniaKontPracowniczych.PoZmianieHasla(wynik.Dane?.WylogowaneSesje ?? 0));
                }
                else
                {
                    PokazOdmoweHasla(wynik);
                }
            }
            finally
            {
                // Pola haseł czyszczone zawsze, także w razie wyjątku.
                _obecneHaslo = string.Empty;
                _noweHaslo = string.Empty;
                _powtorzHaslo = string.Empty;
                Zglos(nameof(ObecneHaslo));
                Zglos(nameof(NoweHaslo));
                Zglos(nameof(PowtorzHaslo));
            }
        }

        private void PokazOdmoweHasla(WynikOperacjiKonta wynik)
        {
            // Routes a refusal by error code: a wrong current password goes under the current
            // field, a password rule violation under the new field, a lock into the ribbon, and
            // any other code into the general message.
            switch (wynik.KodBledu)
            {
                case "INVALID_CURRENT_PASSWORD":
                {
                    BladObecnegoHasla = wynik.Komunikat;
                    return;
                }

                // The title names the wait time only when PonowZaMinut is present and differs from
                // 15, for example 20 builds it with OdmianaMinut(20); a null value or 15 uses the
                // fixed title. Setting BlokadaHasla also disables ZmienHaslo.
                case "PASSWORD_CHANGE_LOCKED":
                {
                    // Zmiana hasła zablokowana po błędnych próbach - wstążka zamiast zdania pod polem.
                    BlokadaHasla = new WstazkaKontaPracownika(
                        wynik.KodBledu,
                        StanPanelu.Ostrzezenie,
                        wynik.PonowZaMinut is { } minut && minut != 15
                            ? "Zmiana hasła wstrzymana na " + OdmianaMinut(minut)
                            : ZdaniaKontaPracownika.Tytul(wynik.KodBledu),
                        "Pięć razy podano błędne obecne hasło. Jeśli go nie pamiętasz, wyloguj się i użyj „Nie pamiętam hasła”.");
                    return;
                }

                case "PASSWORD_TOO_SHORT":
                case "PASSWORD_TOO_LONG":
                case "PASSWORD_SAME_AS_CURRENT":
                case "PASSWORD_EQUALS_EMAIL":
                {
                    BladNowegoHasla = wynik.Komunikat;
                    return;
                }

                // Pozostałe kody - zdanie z odpowiedzi w ogólnym komunikacie.
                default:
                {
                    KomunikatHasla = wynik.Komunikat;
                    return;
                }
            }
        }

        /// <summary>
        /// Passes the singular, few and many word forms to OdmianaPolska.Ile.
        /// </summary>
        private static string OdmianaMinut(int minut) =>
            OdmianaPolska.Ile(minut, "minutę", "minuty", "minut");


        /// <summary>
        /// Backing fields are written directly, skipping UstawPole, so a load does not clear
        /// KomunikatDanych. Null values become empty strings, and a blank country falls back to
        /// "PL".
        /// </summary>
        private void Przepisz(DaneKonta dane)
        {
            _dane = dane;
            _imie = dane.Imie ?? string.Empty;
            _nazwisko = dane.Nazwisko ?? string.Empty;
            _telefon = dane.Telefon ?? string.Empty;
            _nazwaFirmy = dane.NazwaFirmy ?? string.Empty;
            _kraj = string.IsNullOrWhiteSpace(dane.Kraj) ? "PL" : dane.Kraj;
            _adres = dane.Adres1 ?? string.Empty;
            _kodPocztowy = dane.KodPocztowy ?? string.Empty;
            _miasto = dane.Miasto ?? string.Empty;

            // The list also names the computed properties (NazwaOsoby, OpisFirmy, Email, Nip and
            // the flags), which depend on _dane and raise no notifications of their own.
            foreach (var nazwa in new[]
            {
                nameof(Dane), nameof(JestKontemPracownika), nameof(DaneFirmyEdytowalne), nameof(Email), nameof(Nip),
                nameof(Imie), nameof(Nazwisko), nameof(Telefon), nameof(NazwaFirmy), nameof(Kraj),
                nameof(Adres), nameof(KodPocztowy), nameof(Miasto), nameof(NazwaOsoby), nameof(OpisFirmy),
            })
            {
                Zglos(nazwa);
            }

            // Availability is refreshed only after _dane is set, because both predicates read it;
            // Wczytano fires last, once the fields and notifications are consistent.
            Zapisz.OdswiezDostepnosc();
            ZmienHaslo.OdswiezDostepnosc();
            Wczytano?.Invoke(this, EventArgs.Empty);
        }
    }
}
