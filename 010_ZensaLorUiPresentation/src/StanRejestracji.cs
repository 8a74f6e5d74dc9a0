using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Dane do założenia konta. Dane i wynik żyją w jednej klasie, a <see cref="Komunikat"/>
/// i <see cref="Udalo"/> mówią, czy formularz czeka, czy już poszło.
/// </summary>
/// <remarks>
/// <para><b>Wymagane pola:</b> e-mail, hasło, powtórzenie hasła, imię, nazwisko, firma, NIP,
/// ulica, miasto, kod pocztowy i telefon oraz dwie zgody (regulamin i polityka prywatności).
/// Zgody na newsletter, telemetrię i biuro rachunkowe są opcjonalne.</para>
/// <para><b>Zdania podpowiedzi</b> mają ton namówienia, nie wytknięcia.</para>
/// </remarks>
public sealed class StanRejestracji : ObiektObserwowalny, IDisposable
{
    public const string AdresRegulaminu = "https://dostawca.example/regulamin-aplikacji/";
    /// <summary>Polityka prywatności (RODO), osobno od regulaminu aplikacji.</summary>
    public const string AdresPrywatnosci = "https://dostawca.example/rodo";
    public const string AdresMarketingu = "https://dostawca.example/wiadomosci-handlowe";
    public const string AdresTelemetrii = "https://dostawca.example/telemetria";

    private readonly IKontoApi _konto;
    /// <summary>
    /// Holds the names of fields the user has changed or left. A name never leaves the set, so a
    /// field judged once stays judged.
    /// </summary>
    private readonly HashSet<string> _dotkniete = new(StringComparer.Ordinal);

    private string _email = string.Empty;
    private string _haslo = string.Empty;
    private string _powtorzHaslo = string.Empty;
    private string _imie = string.Empty;
    private string _nazwisko = string.Empty;
    private string _firma = string.Empty;
    private string _nip = string.Empty;
    private string _adres = string.Empty;
    private string _miasto = string.Empty;
    private string _kodPocztowy = string.Empty;
    private string _telefon = string.Empty;
    private bool _biuroRachunkowe;
    private bool _zgodaRegulamin;
    private bool _zgodaPrywatnosc;
    private bool _zgodaMarketing;
    private bool _zgodaTelemetria;
    private string? _komunikat;
    private bool _udalo;
    private bool _probaWyslania;

    /// <summary>Polskie numery mają 9 cyfr (opcjonalnie poprzedzone kierunkowym).</summary>
    public const int MinimalnaLiczbaCyfrTelefonu = 9;

    /// <summary>Ucięcie wpisu jeszcze zanim trafi do formularza — bez tego ktoś mógłby wkleić
    /// gigantyczny tekst w to pole. 50 znaków mieści się każdy realny numer.</summary>
    public const int MaksymalnaDlugoscTelefonu = 50;

    public StanRejestracji(IKontoApi konto, string? email = null, string? nip = null)
    {
        _konto = konto ?? throw new ArgumentNullException(nameof(konto));
        _email = email ?? string.Empty;
        _nip = nip ?? string.Empty;
        Zaloz = new Polecenie(ZalozAsync);
        // The constructor writes the fields directly, so a preset e-mail or NIP is not marked
        // touched. Trwa is re-announced whenever the command's running state changes, so a bound
        // view sees it update.
        Zaloz.StanTrwaniaZmieniony += (_, _) => Zglos(nameof(Trwa));
    }

    public string Email
    {
        get => _email;
        // Nothing happens unless the value actually changed, so re-setting the same text neither
        // marks the field touched nor raises notifications. Null is stored as an empty string, so
        // the getters never return null.
        set { if (Ustaw(ref _email, value ?? string.Empty)) { _dotkniete.Add(nameof(Email)); Zglos(nameof(PodpowiedzAdresu)); OdswiezGotowosc(); } }
    }

    public string Haslo
    {
        get => _haslo;
        // The repeat hint depends on both passwords, so it is refreshed here as well.
        set { if (Ustaw(ref _haslo, value ?? string.Empty)) { _dotkniete.Add(nameof(Haslo)); Zglos(nameof(PodpowiedzHasla)); Zglos(nameof(PodpowiedzPowtorzenia)); OdswiezGotowosc(); } }
    }

    public string PowtorzHaslo
    {
        get => _powtorzHaslo;
        set { if (Ustaw(ref _powtorzHaslo, value ?? string.Empty)) { _dotkniete.Add(nameof(PowtorzHaslo)); Zglos(nameof(PodpowiedzPowtorzenia)); OdswiezGotowosc(); } }
    }

    public string Imie
    {
        get => _imie;
        set { if (Ustaw(ref _imie, value ?? string.Empty)) { _dotkniete.Add(nameof(Imie)); Zglos(nameof(PodpowiedzImienia)); OdswiezGotowosc(); } }
    }

    public string Nazwisko
    {
        get => _nazwisko;
        set { if (Ustaw(ref _nazwisko, value ?? string.Empty)) { _dotkniete.Add(nameof(Nazwisko)); Zglos(nameof(PodpowiedzNazwiska)); OdswiezGotowosc(); } }
    }

    public string Firma
    {
        get => _firma;
        set { if (Ustaw(ref _firma, value ?? string.Empty)) { _dotkniete.Add(nameof(Firma)); Zglos(nameof(PodpowiedzFirmy)); OdswiezGotowosc(); } }
    }

    public string Nip
    {
        get => _nip;
        set { if (Ustaw(ref _nip, value ?? string.Empty)) { _dotkniete.Add(nameof(Nip)); Zglos(nameof(PodpowiedzNipu)); OdswiezGotowosc(); } }
    }

    public string Adres
    {
        get => _adres;
        set { if (Ustaw(ref _adres, value ?? string.Empty)) { _dotkniete.Add(nameof(Adres)); Zglos(nameof(PodpowiedzAdresuPocztowego)); OdswiezGotowosc(); } }
    }

    public string Miasto
    {
        get => _miasto;
        set { if (Ustaw(ref _miasto, value ?? string.Empty)) { _dotkniete.Add(nameof(Miasto)); Zglos(nameof(PodpowiedzMiasta)); OdswiezGotowosc(); } }
    }

    public string KodPocztowy
    {
        get => _kodPocztowy;
        set { if (Ustaw(ref _kodPocztowy, value ?? string.Empty)) { _dotkniete.Add(nameof(KodPocztowy)); Zglos(nameof(PodpowiedzKodu)); OdswiezGotowosc(); } }
    }

    public string Telefon
    {
        get => _telefon;
        set { if (Ustaw(ref _telefon, value ?? string.Empty)) { _dotkniete.Add(nameof(Telefon)); Zglos(nameof(PodpowiedzTelefonu)); OdswiezGotowosc(); } }
    }

    public bool BiuroRachunkowe
    {
        get => _biuroRachunkowe;
        // This is optional and plays no part in DaneKompletne, so there is no touched marking and
        // no readiness refresh.
        set => Ustaw(ref _biuroRachunkowe, value);
    }

    public bool ZgodaRegulamin
    {
        get => _zgodaRegulamin;
        set { if (Ustaw(ref _zgodaRegulamin, value)) { _dotkniete.Add(nameof(ZgodaRegulamin)); Zglos(nameof(PodpowiedzRegulaminu)); OdswiezGotowosc(); } }
    }

    public bool ZgodaPrywatnosc
    {
        get => _zgodaPrywatnosc;
        set { if (Ustaw(ref _zgodaPrywatnosc, value)) { _dotkniete.Add(nameof(ZgodaPrywatnosc)); Zglos(nameof(PodpowiedzPrywatnosci)); OdswiezGotowosc(); } }
    }

    public bool ZgodaMarketing
    {
        get => _zgodaMarketing;
        // This is optional, like the telemetry consent, so the readiness checks are not refreshed.
        set => Ustaw(ref _zgodaMarketing, value);
    }

    /// <summary>Polecenie przycisku "Załóż konto".</summary>
    public Polecenie Zaloz { get; }

    /// <summary>Trwa wysyłanie — dla ekranu, żeby nie klikał dwa razy.</summary>
    public bool Trwa => Zaloz.Trwa;

    /// <summary>
    /// Zgoda na telemetrię — jak <see cref="ZgodaMarketing"/> opcjonalna i domyślnie odznaczona.
    /// </summary>
    public bool ZgodaTelemetria
    {
        get => _zgodaTelemetria;
        set => Ustaw(ref _zgodaTelemetria, value);
    }

    /// <summary>Czy wszystkie wymagane pola są poprawne i można wysyłać.</summary>
    public bool DaneKompletne =>
        WygladaNaAdres(Email)
        && Haslo.Length >= 12
        && string.Equals(Haslo, PowtorzHaslo, StringComparison.Ordinal)
        && !string.IsNullOrWhiteSpace(Imie)
        && !string.IsNullOrWhiteSpace(Nazwisko)
        && !string.IsNullOrWhiteSpace(Firma)
        && SameCyfry(Nip).Length == 10
        && !string.IsNullOrWhiteSpace(Adres)
        && !string.IsNullOrWhiteSpace(Miasto)
        && !string.IsNullOrWhiteSpace(KodPocztowy)
        && Walidacja.NumerTelefonu.Poprawny(Telefon)
        && ZgodaRegulamin
        && ZgodaPrywatnosc;

    public string? PodpowiedzTelefonu
    {
        get => Dotkniete(nameof(Telefon))
            ? Walidacja.NumerTelefonu.Podpowiedz(Telefon)
            : null;
    }

    /// <summary>
    /// Dopóki pole nie zostało ruszone, formularz zostaje cichy.
    /// </summary>
    public string? PodpowiedzAdresu
    {
        get
        {
            if (string.IsNullOrWhiteSpace(Email))
            {
                return Wymagane(nameof(Email), Email, "Podaj adres e-mail.");
            }

            // The format hint is not gated by touched state. It appears as soon as the field holds
            // text that fails WygladaNaAdres, including an address preset through the constructor.
            if (!WygladaNaAdres(Email))
            {
                return "To nie wygląda na adres e-mail — sprawdź, czy jest znak @ i kropka w części po nim.";
            }

            return null;
        }
    }

    public string? PodpowiedzHasla
    {
        // Only the empty case waits for the field to be touched. Any non-empty password is passed
        // straight to the mapped hint, whether or not the field was left.
        get => Haslo.Length == 0
            ? Wymagane(nameof(Haslo), Haslo, "Podaj hasło (co najmniej 12 znaków).")
            : Mapowanie.ZdaniaKonta.PodpowiedzHasla(Haslo);
    }

    public string? PodpowiedzPowtorzenia
    {
        get
        {
            if (PowtorzHaslo.Length == 0)
            {
                return Wymagane(nameof(PowtorzHaslo), PowtorzHaslo, "Powtórz hasło.");
            }

            return string.Equals(Haslo, PowtorzHaslo, StringComparison.Ordinal)
                ? null
                : "Oba hasła muszą być takie same.";
        }
    }

    public string? PodpowiedzImienia => Wymagane(nameof(Imie), Imie, "Podaj imię.");

    public string? PodpowiedzNazwiska => Wymagane(nameof(Nazwisko), Nazwisko, "Podaj nazwisko.");

    public string? PodpowiedzFirmy => Wymagane(nameof(Firma), Firma, "Podaj nazwę firmy — trafi na fakturę za licencję.");

    /// <summary>Liczą się tylko cyfry NIP-u — kreski i spacje nie są brane pod uwagę.</summary>
    public string? PodpowiedzNipu
    {
        get
        {
            var pusto = Wymagane(nameof(Nip), Nip, "Podaj NIP firmy.");
            if (pusto is not null)
            {
                return pusto;
            }

            var cyfry = SameCyfry(Nip).Length;
            // An entry with no digits at all, such as only dashes, gets no hint here. CzegoBrakuje
            // and DaneKompletne still treat the NIP as missing, because they require exactly 10
            // digits. Example: "123-456-78" counts as 8 digits and produces "wpisane: 8".
            return cyfry == 0 || cyfry == 10 ? null : $"NIP ma 10 cyfr — wpisane: {cyfry}.";
        }
    }

    public string? PodpowiedzAdresuPocztowego => Wymagane(nameof(Adres), Adres, "Podaj ulicę i numer.");

    public string? PodpowiedzMiasta => Wymagane(nameof(Miasto), Miasto, "Podaj miasto.");

    public string? PodpowiedzKodu => Wymagane(nameof(KodPocztowy), KodPocztowy, "Podaj kod pocztowy.");

    /// <summary>
    /// Bez zaznaczenia zgody formularz nie ruszy, więc mówimy o niej zawczasu.
    /// </summary>
    public string? PodpowiedzRegulaminu
    {
        // The hint stays silent while the box is ticked. It also stays silent until the box has
        // been changed or a send has been tried, so an untouched form shows nothing here.
        get => ZgodaRegulamin || !Dotkniete(nameof(ZgodaRegulamin))
            ? null
            : "Zaznacz akceptację regulaminu — bez niej nie założymy konta.";
    }

    /// <summary>Osobna zgoda na politykę prywatności (RODO), też wymagana.</summary>
    public string? PodpowiedzPrywatnosci
    {
        get => ZgodaPrywatnosc || !Dotkniete(nameof(ZgodaPrywatnosc))
            ? null
            : "Zaznacz akceptację polityki prywatności — bez niej nie założymy konta.";
    }

    /// <summary>
    /// Czy pole jest wymagane do wysłania. Widok nie trzyma takiej listy osobno —
    /// pyta modelu, żeby nie rozjechała się przy następnej zmianie.
    /// </summary>
    public static bool CzyWymagane(string pole)
    {
        foreach (var wymagane in PolaWymagane)
        {
            // The comparison is ordinal, so the name must match the property name exactly,
            // including case.
            if (string.Equals(wymagane, pole, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Ustawiane po nieudanej próbie wysłania — od tej chwili podpowiedzi pokazują się przy wszystkich polach.
    /// </summary>
    public bool ProbaWyslania
    {
        get => _probaWyslania;
        // Raises every hint together, because Dotkniete returns true for all fields once this is
        // set.
        private set { if (Ustaw(ref _probaWyslania, value)) ZglosPodpowiedzi(); }
    }

    /// <summary>One-liner pod formularzem po nieudanej próbie — to samo, co mówi
    /// <see cref="CzegoBrakuje"/>, ale tylko po kliknięciu "Załóż konto", żeby z góry
    /// nie krzyczeć za każdym razem gdy ktoś tylko otwiera ekran.</summary>
    public string? PodsumowanieBrakow => ProbaWyslania ? CzegoBrakuje : null;

    /// <summary>
    /// Pole, od którego widok ma postawić kursor po nieudanej próbie wysłania — pierwsze od góry formularza.
    /// </summary>
    /// <returns>Nazwa pola z <c>StanRejestracji</c> albo <c>null</c>, gdy wszystko jest w porządku.</returns>
    public string? PierwszeBlednePole
    {
        get
        {
            foreach (var pole in PolaWymagane)
            {
                if (!PolePoprawne(pole))
                {
                    return pole;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Zdanie podpowiedzi dla <b>jednego pola</b>, podanego po nazwie.
    /// </summary>
    public string? BladPola(string pole)
    {
        // Unknown names, including optional fields such as BiuroRachunkowe, have no hint and
        // return null.
        return pole switch
        {
            nameof(Email) => PodpowiedzAdresu,
            nameof(Haslo) => PodpowiedzHasla,
            nameof(PowtorzHaslo) => PodpowiedzPowtorzenia,
            nameof(Imie) => PodpowiedzImienia,
            nameof(Nazwisko) => PodpowiedzNazwiska,
            nameof(Firma) => PodpowiedzFirmy,
            nameof(Nip) => PodpowiedzNipu,
            nameof(Adres) => PodpowiedzAdresuPocztowego,
            nameof(Miasto) => PodpowiedzMiasta,
            nameof(KodPocztowy) => PodpowiedzKodu,
            nameof(Telefon) => PodpowiedzTelefonu,
            nameof(ZgodaRegulamin) => PodpowiedzRegulaminu,
            nameof(ZgodaPrywatnosc) => PodpowiedzPrywatnosci,
            _ => null,
        };
    }

    /// <summary>
    /// Widok woła to, gdy kursor wyszedł z pola — od tej chwili to pole wolno już oceniać,
    /// bez czekania na <see cref="ProbaWyslania"/>. Jeden raz wystarcza: pole nie przestaje być dotknięte.
    /// </summary>
    public void OpuscPole(string pole)
    {
        // HashSet.Add returns false for a name already present, so leaving the same field again
        // raises no notifications. Empty names are ignored.
        if (string.IsNullOrEmpty(pole) || !_dotkniete.Add(pole))
        {
            return;
        }

        ZglosPodpowiedzi();
    }

    public event EventHandler<string>? TrzebaWskazacPole;

    public string? CzegoBrakuje
    {
        get
        {
            if (DaneKompletne)
            {
                return null;
            }

            var braki = new List<string>();
            if (!WygladaNaAdres(Email))
            {
                braki.Add("adres e-mail");
            }

            // A short password is reported alone. A mismatch is listed only once the password is
            // long enough, so one entry covers both password fields.
            if (Haslo.Length < 12)
            {
                braki.Add("hasło (co najmniej 12 znaków)");
            }
            else if (!string.Equals(Haslo, PowtorzHaslo, StringComparison.Ordinal))
            {
                braki.Add("powtórzone hasło");
            }

            if (string.IsNullOrWhiteSpace(Imie))
            {
                braki.Add("imię");
            }

            if (string.IsNullOrWhiteSpace(Nazwisko))
            {
                braki.Add("nazwisko");
            }

            if (string.IsNullOrWhiteSpace(Firma))
            {
                braki.Add("nazwa firmy");
            }

            // Trzeba porównywać bez kresek i odstępów — "123-456-78-90" to wciąż 10 cyfr NIP-u.
            if (SameCyfry(Nip).Length != 10)
            {
                braki.Add("NIP");
            }

            if (string.IsNullOrWhiteSpace(Adres))
            {
                braki.Add("ulica i numer");
            }

            if (string.IsNullOrWhiteSpace(Miasto))
            {
                braki.Add("miasto");
            }

            if (string.IsNullOrWhiteSpace(KodPocztowy))
            {
                braki.Add("kod pocztowy");
            }

            if (!Walidacja.NumerTelefonu.Poprawny(Telefon))
            {
                braki.Add("telefon");
            }

            if (!ZgodaRegulamin)
            {
                braki.Add("zgoda na regulamin");
            }

            if (!ZgodaPrywatnosc)
            {
                braki.Add("zgoda na politykę prywatności");
            }

            if (braki.Count == 0)
            {
                return null;
            }

            // For example, one gap gives "Zostało jedno pole: miasto.", and two gaps give "Zostało
            // do uzupełnienia: imię, miasto.".
            return braki.Count == 1
                ? $"Zostało jedno pole: {braki[0]}."
                : $"Zostało do uzupełnienia: {string.Join(", ", braki)}.";
        }
    }

    /// <summary>Zwięzłe, widoczne zdanie o stanie wysłania (bez JSON-a). Pusty na starcie założenia konta.</summary>
    public string? Komunikat
    {
        get => _komunikat;
        private set => Ustaw(ref _komunikat, value);
    }

    /// <summary>Czy serwer przyjął wniosek.</summary>
    public bool Udalo
    {
        get => _udalo;
        private set => Ustaw(ref _udalo, value);
    }

    public event EventHandler<PrzejscieDoPotwierdzenia>? TrzebaPotwierdzicAdres;

    public void Dispose()
    {
        // Hasła nie zostawiamy w pamięci po sobie.
        _haslo = string.Empty;
        // Only the backing fields are overwritten here, with no notifications, since the object is
        // being discarded. Afterwards the command is disposed.
        _powtorzHaslo = string.Empty;
        Zaloz.Dispose();
    }

    /// <summary>
    /// Prosty test: "coś @ coś . coś" bez spacji i bez drugiego @, żeby podpowiedź
    /// (<see cref="PodpowiedzAdresu"/>) pojawiła się w miejscu, a nie dopiero po kliknięciu.
    /// </summary>
    internal static bool WygladaNaAdres(string? wartosc)
    {
        if (string.IsNullOrWhiteSpace(wartosc))
        {
            return false;
        }

        var trimmed = wartosc!.Trim();
        var at = trimmed.IndexOf('@');
        if (at <= 0 || at != trimmed.LastIndexOf('@') || at == trimmed.Length - 1)
        {
            return false;
        }

        var domena = trimmed.Substring(at + 1);
        var kropka = domena.IndexOf('.');
        // The dot must have at least one character before it and one after it within the domain.
        // For example, "a@.pl" and "a@pl." fail. Spaces are checked across the whole trimmed
        // value, not only the domain.
        return kropka > 0 && kropka < domena.Length - 1 && trimmed.IndexOf(' ') < 0;
    }

    // Dopóki pole nie zostało dotknięte (i nie próbowano wysłać), nie ma miejsca na zdanie —
    // formularz nie krzyczy na kogoś, kto dopiero zaczął wypełniać.
    private string? Wymagane(string pole, string? wartosc, string zdanie)
    {
        if (!string.IsNullOrWhiteSpace(wartosc))
        {
            return null;
        }

        return Dotkniete(pole) ? zdanie : null;
    }

    /// <summary>
    /// A send attempt counts as having touched every field.
    /// </summary>
    private bool Dotkniete(string pole) => ProbaWyslania || _dotkniete.Contains(pole);

    /// <summary>Spójne z <see cref="PierwszeBlednePole"/> i <see cref="DaneKompletne"/> — jedno źródło prawdy o
    /// "czy to pole jest w porządku".</summary>
    private bool PolePoprawne(string pole) => pole switch
    {
        nameof(Email) => WygladaNaAdres(Email),
        nameof(Haslo) => Haslo.Length >= 12,
        nameof(PowtorzHaslo) => PowtorzHaslo.Length > 0 && string.Equals(Haslo, PowtorzHaslo, StringComparison.Ordinal),
        nameof(Imie) => !string.IsNullOrWhiteSpace(Imie),
        nameof(Nazwisko) => !string.IsNullOrWhiteSpace(Nazwisko),
        nameof(Firma) => !string.IsNullOrWhiteSpace(Firma),
        nameof(Nip) => SameCyfry(Nip).Length == 10,
        nameof(Adres) => !string.IsNullOrWhiteSpace(Adres),
        nameof(Miasto) => !string.IsNullOrWhiteSpace(Miasto),
        nameof(KodPocztowy) => !string.IsNullOrWhiteSpace(KodPocztowy),
        nameof(Telefon) => Walidacja.NumerTelefonu.Poprawny(Telefon),
        nameof(ZgodaRegulamin) => ZgodaRegulamin,
        nameof(ZgodaPrywatnosc) => ZgodaPrywatnosc,
        _ => true,
    };

    private void ZglosPodpowiedzi()
    {
        Zglos(nameof(PodpowiedzAdresu));
        Zglos(nameof(PodpowiedzHasla));
        Zglos(nameof(PodpowiedzPowtorzenia));
        Zglos(nameof(PodpowiedzImienia));
        Zglos(nameof(PodpowiedzNazwiska));
        Zglos(nameof(PodpowiedzFirmy));
        Zglos(nameof(PodpowiedzNipu));
        Zglos(nameof(PodpowiedzAdresuPocztowego));
        Zglos(nameof(PodpowiedzMiasta));
        Zglos(nameof(PodpowiedzKodu));
        Zglos(nameof(PodpowiedzTelefonu));
        Zglos(nameof(PodpowiedzRegulaminu));
        Zglos(nameof(PodpowiedzPrywatnosci));
        Zglos(nameof(PodsumowanieBrakow));
    }

    /// <summary>Same cyfry z wpisu — spacje i kreski w NIP-ie nie mają znaczenia.</summary>
    internal static string SameCyfry(string? wartosc)
    {
        if (string.IsNullOrEmpty(wartosc))
        {
            return string.Empty;
        }

        var bufor = new StringBuilder(wartosc!.Length);
        foreach (var znak in wartosc)
        {
            // Only ASCII 0 to 9 count. Other Unicode digits are dropped like dashes and spaces, so
            // for example "123 456 78 90" yields "1234567890".
            if (znak is >= '0' and <= '9')
            {
                bufor.Append(znak);
            }
        }

        return bufor.ToString();
    }

    private async Task ZalozAsync(System.Threading.CancellationToken anulowanie)
    {
        // Both fields are reset on every attempt, so an earlier success or rejection never stays
        // on screen beside a new outcome.
        Komunikat = null;
        Udalo = false;
        if (!DaneKompletne)
        {
            // Podpowiedzi pojawiają się we wszystkich polach naraz dopiero po próbie wysłania,
            // a widok dostaje pierwsze błędne pole od góry, żeby postawić w nim kursor.
            ProbaWyslania = true;
            // PolePoprawne checks the same conditions as DaneKompletne, so when the data is
            // incomplete some field is returned here. The null check only guards the event call.
            var pierwsze = PierwszeBlednePole;
            if (pierwsze is not null)
            {
                TrzebaWskazacPole?.Invoke(this, pierwsze);
            }

            return;
        }

        // The trimmed address is captured once. The success message, the confirmation event and
        // the rejection handling all use this same value, not the raw field.
        var adres = Email.Trim();
        // The password is captured before the call. The finally block empties Haslo, but that runs
        // only after RegisterAsync has its arguments.
        var haslo = Haslo;
        try
        {
            await _konto.RegisterAsync(
                adres,
                haslo,
                Imie.Trim(),
                Nazwisko.Trim(),
                Firma.Trim(),
                Nip.Trim(),
                Adres.Trim(),
                Miasto.Trim(),
                KodPocztowy.Trim(),
                isAccountingOffice: BiuroRachunkowe,
                consentMarketingEmails: ZgodaMarketing,
                consentAnalytics: ZgodaTelemetria,
                phone: Walidacja.NumerTelefonu.Normalizuj(Telefon)).ConfigureAwait(true);
            // The server has already accepted the account by this point. A cancellation arriving
            // now still skips the success message and the confirmation event. The exception is
            // rethrown below, and the finally block still clears both passwords.
            anulowanie.ThrowIfCancellationRequested();
            Udalo = true;
            Komunikat = $"Konto założone. Wysłaliśmy na {adres} kod potwierdzający.";
            TrzebaPotwierdzicAdres?.Invoke(this, new PrzejscieDoPotwierdzenia(adres, false));
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (ApiException blad)
        {
            ObsluzOdmowe(blad, adres);
        }
        catch (Exception blad)
        {
            Komunikat = Mapowanie.ZdaniaAwarii.Zdanie("zakładania konta", blad);
        }
        finally
        {
            // Hasła nie zostawiamy w pamięci po sobie.
            Haslo = string.Empty;
            // Both passwords are cleared through the properties, not the fields. That marks both
            // fields as touched, refreshes their hints and readiness, and disables sending until
            // the user types them again. This happens after success, rejection, failure and
            // cancellation alike.
            PowtorzHaslo = string.Empty;
        }
    }

    /// <summary>
    /// Odmowa rejestracji — osobno dwie: <c>EMAIL_EXISTS_UNVERIFIED</c> (konto istnieje, ale niepotwierdzone)
    /// i <c>MAX_RESENDS_REACHED</c> (limit wysłanych kodów wyczerpany).
    /// </summary>
    private void ObsluzOdmowe(ApiException blad, string adres)
    {
        // This is read once, before branching, because both special error codes append the counter
        // sentence taken from it.
        var info = Mapowanie.InfoOWysylkach.Odczytaj(blad);
        // info can be null when the error carries no send details. The property pattern below is
        // false for null, so a missing info falls through to the normal path to the code screen.
        if (blad.ErrorCode == "EMAIL_EXISTS_UNVERIFIED")
        {
            // Gdy kolejnego kodu wysłać już nie można, nie ma sensu przechodzić do ekranu kodu.
            if (info is { MoznaWyslacPonownie: false })
            {
                Komunikat =
                    "Konto na ten adres istnieje, ale nie zostało potwierdzone, a limit wysyłanych kodów jest wyczerpany. "
                    + Dopisz(info.OpisLicznika()) + "Napisz na " + info.PomocDoPokazania() + " — potwierdzimy konto po naszej stronie.";
                return;
            }

            // This is the path where another code may still be sent, so the confirmation screen is
            // told to send one as soon as it opens.
            Komunikat = Mapowanie.ZdaniaKonta.OdmowaRejestracji(blad.ErrorCode) + Poprzedz(info?.OpisLicznika());
            // Przejście na ekran kodu z adresem podanym przez serwer, jeśli go przysłał.
            TrzebaPotwierdzicAdres?.Invoke(this, new PrzejscieDoPotwierdzenia(info?.Email ?? adres, wyslacKodNaWejsciu: true));
        }
        else if (blad.ErrorCode == "MAX_RESENDS_REACHED")
        {
            // Limit już wyczerpany — zostajemy na tym ekranie.
            Komunikat = Mapowanie.ZdaniaKonta.OdmowaRejestracji(blad.ErrorCode) + Poprzedz(info?.OpisLicznika());
        }
        else
        {
            // Other error codes get only the mapped sentence, without the counter text and without
            // leaving this screen.
            Komunikat = Mapowanie.ZdaniaKonta.OdmowaRejestracji(blad.ErrorCode);
        }
    }

    /// <summary>
    /// Every change to a required field passes through here, so the send command's availability
    /// follows DaneKompletne.
    /// </summary>
    private void OdswiezGotowosc()
    {
        Zglos(nameof(DaneKompletne));
        Zglos(nameof(CzegoBrakuje));
        Zglos(nameof(PodsumowanieBrakow));
        Zaloz.OdswiezDostepnosc();
    }

    /// <summary>Zdanie licznika jako wstawka przed dalszym tekstem — pusto, gdy serwer go nie przysłał.</summary>
    private static string Dopisz(string? zdanie)
        => string.IsNullOrEmpty(zdanie) ? string.Empty : zdanie + " ";

    /// <summary>Zdanie licznika dopisane na końcu odmowy — pusto, gdy serwer go nie przysłał.</summary>
    private static string Poprzedz(string? zdanie)
        => string.IsNullOrEmpty(zdanie) ? string.Empty : " " + zdanie;

    /// <summary>
    /// Kolejność jak na formularzu: najpierw e-mail i hasło, potem dane osobowe i firmy, na końcu zgody.
    /// </summary>
    public static IReadOnlyList<string> PolaWymagane { get; } = new[]
    {
        nameof(Email), nameof(Haslo), nameof(PowtorzHaslo),
        nameof(Imie), nameof(Nazwisko), nameof(Firma), nameof(Nip), nameof(Adres), nameof(Miasto), nameof(KodPocztowy), nameof(Telefon),
        nameof(ZgodaRegulamin), nameof(ZgodaPrywatnosc)
    };
}

/// <summary>Dane dla ekranu potwierdzenia adresu.</summary>
public sealed class PrzejscieDoPotwierdzenia
{
    /// <summary>
    /// The e-mail is stored exactly as it is given. Callers in this file pass the trimmed address,
    /// or the one the server returned.
    /// </summary>
    public PrzejscieDoPotwierdzenia(string email, bool wyslacKodNaWejsciu, string? komunikat = null)
    {
        Email = email;
        WyslacKodNaWejsciu = wyslacKodNaWejsciu;
        Komunikat = komunikat;
    }

    /// <summary>Opcjonalne zdanie do pokazania na ekranie potwierdzenia.</summary>
    public string? Komunikat { get; }

    /// <summary>Adres, którego dotyczy potwierdzenie.</summary>
    public string Email { get; }

    /// <summary>Czy ekran potwierdzenia ma od razu wysłać kod.</summary>
    public bool WyslacKodNaWejsciu { get; }
}
