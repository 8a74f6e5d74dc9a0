/*
 * Drives activation of this computer for one licence entry. The Aktywuj command is enabled only
 * while activation has not succeeded, the entry has a key, no missing-NIP refusal has been seen
 * and the entry is not blocked by a clock change. Running it sends the key, an optional NIP, the
 * database name and the program insert to the licence client. It then either shows a refusal or
 * marks success, reloads the entry from the licence source and raises Aktywowano. Udalo and
 * BrakNipuWBazie feed back into whether the command can run again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Stan ekranu aktywacji bieżącego urządzenia dla jednego programu.
    /// Pusty klucz — przycisk aktywacji jest <b>nieaktywny</b>, bez pokazywania błędu:
    /// aktywacji bez klucza nie ma czego wysłać.
    /// </summary>
    public sealed class StanAktywacjiUrzadzenia : ObiektObserwowalny, IDisposable
    {
        private readonly ILicenseClient _klient;
        private readonly IZrodloLicencji _zrodlo;

        private readonly string? _nazwaBazy;
        private readonly string? _programInsert;
        private readonly bool _nipZHosta;
        /// <summary>
        /// Set to true only in PokazOdmowe and never cleared in this class, so once set it keeps
        /// the command disabled for the life of this object.
        /// </summary>
        private bool _brakNipuWBazie;
        private readonly string _nip;

        private PozycjaLicencji _pozycja;
        private string? _komunikat;
        private bool _udalo;

        public StanAktywacjiUrzadzenia(ILicenseClient klient, PozycjaLicencji pozycja,
            IZrodloLicencji zrodlo, string? nip = null, string? nazwaBazy = null, string? programInsert = null)
        {
            _klient = klient ?? throw new ArgumentNullException(nameof(klient));
            _pozycja = pozycja ?? throw new ArgumentNullException(nameof(pozycja));
            _zrodlo = zrodlo ?? throw new ArgumentNullException(nameof(zrodlo));
            // A null NIP becomes an empty string and surrounding whitespace is dropped, so later
            // code never sees null.
            _nip = nip?.Trim() ?? string.Empty;
            // A whitespace-only argument trims to empty and counts as no NIP from the host, which
            // lets a server refusal about a missing NIP set BrakNipuWBazie.
            _nipZHosta = !string.IsNullOrWhiteSpace(_nip);
            _nazwaBazy = nazwaBazy;
            _programInsert = programInsert;

            // The availability check is re-evaluated only when OdswiezDostepnosc is called, which
            // is why the Udalo, BrakNipuWBazie and Pozycja setters call it after a change.
            Aktywuj = new Polecenie(
                uruchom: AktywujAsync,
                czyMoznaWykonac: () => !_udalo && MaKluczDoAktywacji && !BrakNipuWBazie
                    && !Pozycja.ZablokowanaZmianaCzasu);
            Aktywuj.StanTrwaniaZmieniony += (_, _) => Zglos(nameof(Trwa));
        }

        public string Nip => _nip;

        /// <summary>
        /// <c>true</c> = serwer odmówił z powodu braku NIP-u, a host go nie podał.
        /// </summary>
        public bool BrakNipuWBazie
        {
            get => _brakNipuWBazie;
            private set
            {
                // The side effects run only when Ustaw returns true, and ZdanieBrakuNipu is
                // reported together with this flag because it depends on it.
                if (Ustaw(ref _brakNipuWBazie, value, nameof(BrakNipuWBazie)))
                {
                    Zglos(nameof(ZdanieBrakuNipu));
                    Aktywuj.OdswiezDostepnosc();
                }
            }
        }

        /// <summary>
        /// Zdanie pokazywane przy braku NIP-u z bazy.
        /// </summary>
        public string? ZdanieBrakuNipu => BrakNipuWBazie
            ? "Ta licencja jest rozliczana na NIP firmy, a program nie odczytał go z danych podmiotu. Uzupełnij NIP " +
              "w danych firmy w programie, na którego bazie pracujesz, a potem otwórz panel licencji jeszcze raz. " +
              "NIP-u nie da się tutaj wpisać ręcznie — licencja ma być rozliczana na firmę z bazy, a nie na numer przepisany z pamięci."
            : null;

        /// <summary>
        /// Z tekstu wyciąga same cyfry — bez myślników, spacji i kresek, które ktoś mógł wpisać.
        /// </summary>
        private static string SameCyfry(string wartosc)
        {
            if (string.IsNullOrEmpty(wartosc)) return string.Empty;
            var b = new System.Text.StringBuilder(wartosc.Length);
            foreach (var z in wartosc)
                if (z >= '0' && z <= '9') b.Append(z);
            return b.ToString();
        }

        public PozycjaLicencji Pozycja { get => _pozycja; private set
        {
            // OstrzezenieOStanowiskach and ZdanieWstepne are computed from the entry, so both are
            // reported whenever it is replaced.
            if (Ustaw(ref _pozycja, value))
            {
                Zglos(nameof(OstrzezenieOStanowiskach));
                Zglos(nameof(ZdanieWstepne));
                Aktywuj?.OdswiezDostepnosc();
            }
        } }

        public Polecenie Aktywuj { get; }

        public event EventHandler? Aktywowano;

        public bool Trwa => Aktywuj.Trwa;

        public bool MaKluczDoAktywacji => !string.IsNullOrWhiteSpace(Pozycja.Klucz);

        /// <summary>
        /// Co tłumaczymy przy aktywacji: że robi się to raz na komputer.
        /// </summary>
        public string ZdanieWstepne =>
            "Aktywacja przypisuje ten komputer do licencji " + Pozycja.NazwaDoPokazania +
            ". Robi się to raz na komputer — po przeinstalowaniu systemu albo wymianie sprzętu trzeba ją powtórzyć, bo komputer jest wtedy rozpoznawany jako nowy.";

        /// <summary>
        /// Ostrzeżenie „wszystkie miejsca zajęte" — liczby w pozycji mogą być nieaktualne,
        /// więc nie blokujemy przycisku.
        /// </summary>
        public string? OstrzezenieOStanowiskach
        {
            get
            {
                // There is no warning when the maximum is zero or negative, or when places remain.
                // With UrzadzeniaMax 3 and UrzadzeniaUzyte 3 (or 4) the warning appears, but the
                // command stays enabled.
                if (Pozycja.UrzadzeniaMax <= 0 || Pozycja.UrzadzeniaUzyte < Pozycja.UrzadzeniaMax) return null;
                return "Wszystkie stanowiska tej licencji wyglądają na zajęte (" + Pozycja.UrzadzeniaTekst + "). Możesz spróbować —" +
                    " jeśli stanowisko zostało w tym czasie zwolnione, serwer o tym wie, choć panel mógł jeszcze nie odświeżyć liczby.";
            }
        }

        public string? Komunikat { get => _komunikat; private set => Ustaw(ref _komunikat, value); }

        public bool Udalo { get => _udalo; private set { if (Ustaw(ref _udalo, value)) Aktywuj.OdswiezDostepnosc(); } }

        public void Dispose() => Aktywuj.Dispose();

        private async Task AktywujAsync(CancellationToken anulowanie)
        {
            Komunikat = null;
            try
            {
                // The NIP argument is chosen in three steps. If it has exactly ten digits, they
                // are sent without separators ("123-456-78-90" becomes "1234567890"). Otherwise
                // any non-empty NIP is sent as trimmed ("12 34" stays "12 34"). An empty NIP sends
                // null.
                var wynik = await _klient.ActivateLicenseAsync(Pozycja.Klucz!, SameCyfry(_nip) is { Length: 10 } bezMyslinikow ? bezMyslinikow : _nip.Length > 0 ? _nip : null,
                    _nazwaBazy, _programInsert, anulowanie).ConfigureAwait(true);
                // A cancellation that arrives after the reply discards the result instead of
                // showing it.
                anulowanie.ThrowIfCancellationRequested();

                // An unsuccessful result takes the same refusal path as ActivationException, so a
                // missing-NIP refusal is detected either way.
                if (!wynik.Success)
                {
                    PokazOdmowe(wynik.Message);
                    return;
                }

                // Udalo is set before reloading the entry; it disables the command, so a second
                // click cannot start another activation.
                Udalo = true;
                Komunikat = "Ten komputer został przypisany do licencji. Zajęte stanowiska: " +
                            $"{wynik.CurrentActivations} z {wynik.MaxActivations}.";
                // The entry is reloaded before Aktywowano fires, so handlers see the refreshed
                // device counts, and a reload failure does not undo the success.
                await OdswiezPozycjeAsync(anulowanie).ConfigureAwait(true);
                Aktywowano?.Invoke(this, EventArgs.Empty);
            }
            catch (OperationCanceledException) { throw; }
            catch (ActivationException ex) { PokazOdmowe(ex.Message, ex.ErrorCode); }
            catch (ValidationException ex) { PokazOdmowe(ex.Message); }
            catch (TransportException ex)
            {
                Komunikat = ZdaniaAwarii.Lacznosc(ex, "Aktywacja wymaga połączenia z internetem.");
            }
            catch (Exception ex)
            {
                // Any other exception, including one thrown by an Aktywowano handler, becomes a
                // message; only cancellation leaves the try block as an exception.
                Komunikat = ZdaniaAwarii.Zdanie("aktywacji", ex);
            }
        }

        /// <param name="zSerwera">Treść odmowy (jeśli jest).</param>
        /// <param name="kod"><c>errorCode</c> odmowy, gdy jest znany.</param>
        private void PokazOdmowe(string? zSerwera, string? kod = null)
        {
            // The message always comes from ZdaniaOdmowy. The missing-NIP flag is set below only
            // for a refusal that ZdaniaOdmowy.CzyBrakNipu matches, and only when the host gave no
            // NIP.
            Komunikat = ZdaniaOdmowy.Aktywacja(zSerwera, kod);

            // Tylko gdy NIP nie przyszedł z hosta — z argumentu NIP już jest i nie ma co go zgadywać.
            if (!_nipZHosta && ZdaniaOdmowy.CzyBrakNipu(zSerwera)) BrakNipuWBazie = true;
        }

        private async Task OdswiezPozycjeAsync(CancellationToken anulowanie)
        {
            // Sama aktywacja już się udała — brak odświeżenia tylko zostawiłby stare liczby, nie przekreśli aktywacji.
            try
            {
                // Takes the first entry whose program name matches ordinally and replaces Pozycja
                // with it; if none matches, Pozycja stays as it was.
                foreach (var p in await _zrodlo.PobierzAsync(false, anulowanie).ConfigureAwait(true))
                {
                    if (!string.Equals(p.NazwaProgramu, _pozycja.NazwaProgramu, StringComparison.Ordinal)) continue;
                    Pozycja = p;
                    return;
                }
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception) { /* aktywacja jest ważna — dane się odświeżą przy następnej walidacji */ }
        }
    }
}
