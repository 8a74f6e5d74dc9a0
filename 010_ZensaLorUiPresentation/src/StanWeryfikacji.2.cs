/*
 * Confirms an e-mail address with a verification code. Potwierdz sends the trimmed address and the
 * code's digits to IKontoApi, and WyslijPonownie asks for a new code. The two commands exclude
 * each other through their predicates, and PoZmianieTrwania re-checks both whenever either starts
 * or stops. The Email and Kod setters refresh whatever depends on them. PrzygotujAsync can run one
 * automatic resend through the same command, at most once per instance.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Stan potwierdzania adresu e-mail kodem weryfikacyjnym.
/// </summary>
public sealed class StanWeryfikacji : ObiektObserwowalny, IDisposable
{
    /// <summary>
    /// Number of digits a code must have after SameCyfry filtering.
    /// </summary>
    private const int DlugoscKodu = 8;

    private readonly IKontoApi _konto;
    private readonly bool _wyslacKodNaWejsciu;
    private string _email;
    private string _kod = string.Empty;
    private string? _komunikat;
    private bool _udalo;
    /// <summary>
    /// Set by PrzygotujAsync so the automatic send happens at most once.
    /// </summary>
    private bool _wejscieObsluzone;

    /// <param name="email">
    /// Adres do pokazania i do ponownego wysłania kodu.
    /// </param>
    /// <param name="wyslacKodNaWejsciu">
    /// Czy <see cref="PrzygotujAsync"/> ma od razu wysłać nowy kod.
    /// </param>
    public StanWeryfikacji(IKontoApi konto,
        string? email = null,
        bool wyslacKodNaWejsciu = false,
        string? komunikatNaWejsciu = null)
    {
        _konto = konto ?? throw new ArgumentNullException(nameof(konto));
        _email = email ?? string.Empty;
        _wyslacKodNaWejsciu = wyslacKodNaWejsciu;
        _komunikat = komunikatNaWejsciu;
        Potwierdz = new Polecenie(PotwierdzAsync,
            () => DaneKompletne && !WyslijPonownie.Trwa);
        WyslijPonownie = new Polecenie(WyslijPonownieAsync,
            () => !string.IsNullOrWhiteSpace(Email) && !Potwierdz.Trwa);
        Potwierdz.StanTrwaniaZmieniony += PoZmianieTrwania;
        WyslijPonownie.StanTrwaniaZmieniony += PoZmianieTrwania;
    }

    public string Email
    {
        get => _email;
        set
        {
            // Null becomes empty, so predicates and Trim never see null. Both commands read Email,
            // so both are re-checked.
            if (Ustaw(ref _email, value ?? string.Empty))
            {
                Zglos(nameof(DaneKompletne));
                Potwierdz.OdswiezDostepnosc();
                WyslijPonownie.OdswiezDostepnosc();
            }
        }
    }

    public string Kod
    {
        get => _kod;
        set
        {
            // Only Potwierdz depends on the code, so WyslijPonownie is not re-checked here.
            if (Ustaw(ref _kod, value ?? string.Empty))
            {
                Zglos(nameof(DaneKompletne));
                Zglos(nameof(PodpowiedzKodu));
                Potwierdz.OdswiezDostepnosc();
            }
        }
    }

    public Polecenie Potwierdz { get; }
    public Polecenie WyslijPonownie { get; }
    public bool Trwa => Potwierdz.Trwa || WyslijPonownie.Trwa;

    /// <summary>
    /// Adres podany, a kod po odrzuceniu znaków innych niż cyfry ma pełną długość.
    /// </summary>
    public bool DaneKompletne
        => !string.IsNullOrWhiteSpace(Email) && SameCyfry(Kod).Length == DlugoscKodu;

    /// <summary>
    /// Podpowiedź, gdy wpisanych cyfr jest za mało albo za dużo; null w pozostałych przypadkach.
    /// </summary>
    public string? PodpowiedzKodu
    {
        get
        {
            // Only digits count. "1234 5678" gives 8 and no hint; "123" gives a hint showing 3;
            // input with no digits gives null.
            var dlugosc = SameCyfry(Kod).Length;
            if (dlugosc == 0)
                return null;
            if (dlugosc < DlugoscKodu)
                return "Kod ma " + DlugoscKodu + " cyfr — wpisane: " + dlugosc + ".";
            if (dlugosc > DlugoscKodu)
                return "Kod ma " + DlugoscKodu +
                       " cyfr, a wpisanych jest więcej. Sprawdź, czy nic nie dokleiło się przy kopiowaniu.";
            return null;
        }
    }

    public string? Komunikat
    {
        get => _komunikat;
        private set => Ustaw(ref _komunikat, value);
    }

    /// <summary>Ton napisu — zielony jak sukces, reszta jak zwykła wiadomość.</summary>
    public bool Udalo
    {
        get => _udalo;
        private set => Ustaw(ref _udalo, value);
    }

    public event EventHandler<string>? Potwierdzono;

    public async Task PrzygotujAsync()
    {
        // Does nothing unless the instance was built with wyslacKodNaWejsciu. The flag is set
        // before the await, so a second call during the send returns at once.
        if (_wejscieObsluzone || !_wyslacKodNaWejsciu)
            return;
        _wejscieObsluzone = true;
        // Przez to samo polecenie co ręczne wysłanie.
        await WyslijPonownie.WykonajAsync(null).ConfigureAwait(true);
    }

    public void Dispose()
    {
        Potwierdz.Dispose();
        WyslijPonownie.Dispose();
    }

    private void PoZmianieTrwania(object? nadawca, EventArgs e)
    {
        Zglos(nameof(Trwa));
        Potwierdz.OdswiezDostepnosc();
        WyslijPonownie.OdswiezDostepnosc();
    }

    /// <summary>
    /// Zostawia z wartości same cyfry 0–9.
    /// </summary>
    internal static string SameCyfry(string? wartosc)
    {
        // Keeps only ASCII 0–9; any other character, including other Unicode digits, is dropped.
        if (string.IsNullOrEmpty(wartosc))
            return string.Empty;

        var bufor = new StringBuilder(wartosc.Length);
        foreach (var znak in wartosc)
        {
            if (znak >= '0' && znak <= '9')
                bufor.Append(znak);
        }

        return bufor.ToString();
    }

    /// <summary>
    /// Zdanie o odmowie serwera, uzupełnione opisem licznika wysyłek, gdy serwer go podał.
    /// </summary>
    private static string ZOpisemLicznika(ApiException blad)
    {
        // The counter description is appended only when InfoOWysylkach yields a non-empty one.
        var odmowa = ZdaniaKonta.OdmowaPotwierdzenia(blad.ErrorCode);
        var licznik = InfoOWysylkach.Odczytaj(blad)?.OpisLicznika();
        return string.IsNullOrEmpty(licznik) ? odmowa : odmowa + " " + licznik;
    }

    private async Task PotwierdzAsync(CancellationToken anulowanie)
    {
        Komunikat = null;
        Udalo = false;
        // The trimmed address is used for the call and also passed to Potwierdzono.
        var adres = Email.Trim();
        try
        {
            // The API call takes no token, so cancellation is checked only after it returns,
            // before any success state is set.
            await _konto.VerifyEmailAsync(adres, SameCyfry(Kod)).ConfigureAwait(true);
            anulowanie.ThrowIfCancellationRequested();
            Udalo = true;
            Komunikat = "Adres potwierdzony. Możesz się zalogować.";
            Potwierdzono?.Invoke(this, adres);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (ApiException e)
        {
            // A server refusal keeps Udalo false, which was set at the start.
            Komunikat = ZOpisemLicznika(e);
        }
        catch (Exception e)
        {
            Komunikat = ZdaniaAwarii.Zdanie("potwierdzania adresu", e);
        }
    }

    private async Task WyslijPonownieAsync(CancellationToken anulowanie)
    {
        Komunikat = null;
        Udalo = false;
        var adres = Email.Trim();
        try
        {
            await _konto.ResendVerificationCodeAsync(adres).ConfigureAwait(true);
            anulowanie.ThrowIfCancellationRequested();
            Udalo = true;
            Komunikat = "Wysłaliśmy nowy kod na " + adres
                                                  + ". Poprzedni przestał działać — wpisz ten z najnowszej wiadomości.";
            // Clearing the code through its setter also refreshes the hint and Potwierdz
            // availability.
            Kod = string.Empty;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (ApiException e)
        {
            Komunikat = ZOpisemLicznika(e);
        }
        catch (Exception e)
        {
            Komunikat = ZdaniaAwarii.Zdanie("wysyłania kodu", e);
        }
    }
}
