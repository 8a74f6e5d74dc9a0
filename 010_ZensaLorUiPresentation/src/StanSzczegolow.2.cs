/*
 * Holds the state of the details screen for one license and runs three commands on it:
 * synchronizing with the server, paying for another period, and buying a package. Each command's
 * availability predicate requires the other two to be idle, and PoZmianieTrwania re-checks all
 * three whenever any of them starts or stops. After a successful sync, payment or purchase, the
 * license list is fetched again through IZrodloLicencji, and the entry found by ZnajdzTaSama
 * replaces Pozycja. The Pozycja setter then re-announces the properties derived from it. The other
 * properties build display texts and mailto links from Pozycja afresh on each read.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Stan szczegółów jednej licencji. Odświeża ją przez <see cref="IZrodloLicencji"/>.
/// </summary>
public sealed class StanSzczegolow : ObiektObserwowalny, IDisposable
{
    /// <summary>
    /// Every refresh goes through this source's PobierzAsync with synchronization requested, and
    /// the result is a whole list that ZnajdzTaSama narrows down to this license.
    /// </summary>
    private readonly IZrodloLicencji _zrodlo;
    /// <summary>
    /// Optional. When it is null, MoznaPlacic and MoznaDoplacic are false and ZaplacAsync returns
    /// at once.
    /// </summary>
    private readonly IObslugaPlatnosci _platnosc;
    /// <summary>
    /// Optional. When it is null, ZakupPakietuDostepny and MoznaDokupicPakiet are false and
    /// DokupPakietAsync returns at once.
    /// </summary>
    private readonly IObslugaZakupuPakietu _zakupPakietu;
    private PozycjaLicencji _pozycja;
    private string _komunikat;
    private bool _komunikatJestDobry;
    /// <summary>
    /// Set when a refused payment asks for contact. While it is true, both payment routes are off;
    /// a later successful sync or payment clears it.
    /// </summary>
    private bool _potrzebnaWycena;

    /// <summary>Górny próg długości adresu <c>mailto:</c>.</summary>
    public const int MaksymalnaDlugoscMailto = 2000;

    /// <summary>
    /// Only pozycja and zrodlo are required. A missing payment or package handler turns off the
    /// matching command instead of failing.
    /// </summary>
    public StanSzczegolow(PozycjaLicencji pozycja,
        IZrodloLicencji zrodlo,
        IOperacjeStanowiska stanowisko = null,
        IObslugaPlatnosci platnosc = null,
        IObslugaZakupuPakietu zakupPakietu = null)
    {
        _pozycja = pozycja ?? throw new ArgumentNullException(nameof(pozycja));
        _zrodlo = zrodlo ?? throw new ArgumentNullException(nameof(zrodlo));
        _platnosc = platnosc;
        _zakupPakietu = zakupPakietu;

        // Each predicate excludes the other two commands, so at most one server operation runs at
        // a time. Zaplac and DokupPakiet also need the license itself to allow the action.
        Synchronizuj = new Polecenie(
            ct => SynchronizujAsync(ct),
            () => !Zaplac.Trwa && !DokupPakiet.Trwa);

        Zaplac = new Polecenie(
            ct => ZaplacAsync(ct),
            () => (MoznaPlacic || MoznaDoplacic) && !Synchronizuj.Trwa && !DokupPakiet.Trwa);

        DokupPakiet = new Polecenie(
            (p, ct) => DokupPakietAsync(p, ct),
            () => MoznaDokupicPakiet && !Synchronizuj.Trwa && !Zaplac.Trwa);

        // All three commands report start and stop to one handler. Dispose detaches these
        // subscriptions.
        Synchronizuj.StanTrwaniaZmieniony += PoZmianieTrwania;
        Zaplac.StanTrwaniaZmieniony += PoZmianieTrwania;
        DokupPakiet.StanTrwaniaZmieniony += PoZmianieTrwania;
    }

    /// <summary>Ostatnio poznany stan tej jednej licencji.</summary>
    public PozycjaLicencji Pozycja
    {
        get => _pozycja;
        private set
        {
            // Runs only when Ustaw reports a changed value. It announces the listed derived
            // properties and re-checks the two commands whose predicates read Pozycja;
            // Synchronizuj does not depend on it.
            if (Ustaw(ref _pozycja, value))
            {
                Zglos(nameof(MoznaPlacic));
                Zglos(nameof(MoznaDoplacic));
                Zaplac.OdswiezDostepnosc();
                Zglos(nameof(MoznaDokupicPakiet));
                DokupPakiet.OdswiezDostepnosc();
                Zglos(nameof(StanowiskoZajete));
                Zglos(nameof(WyjasnienieStanowiska));
                Zglos(nameof(WymagaAktywacjiTegoKomputera));
                Zglos(nameof(ZdanieBrakuAktywacji));
                Zglos(nameof(TematProsbyOZwolnienie));
                Zglos(nameof(TrescProsbyOZwolnienie));
                Zglos(nameof(AdresProsbyOZwolnienie));
            }
        }
    }

    /// <summary>Ściąga świeży stan z serwera.</summary>
    public Polecenie Synchronizuj { get; }

    /// <summary>Opłaca kolejny okres tej licencji.</summary>
    public Polecenie Zaplac { get; }

    /// <summary>Dokupuje pakiet dla tej licencji. Parametrem — kod pakietu.</summary>
    public Polecenie DokupPakiet { get; }

    /// <summary>Prawda, gdy trwa cokolwiek — do zablokowania powrotu.</summary>
    public bool Trwa => Synchronizuj.Trwa || Zaplac.Trwa || DokupPakiet.Trwa;

    /// <summary>Czy dokup pakietów jest włączony w bieżącej wersji. Dostępność
    /// konkretnego <b>pakietu</b> jest osobną sprawą — patrz
    /// <see cref="MoznaDokupicPakiet"/>.</summary>
    public bool ZakupPakietuDostepny => _zakupPakietu != null;

    /// <summary>Dokup jest włączony, a licencja przyjmie pakiet.</summary>
    public bool MoznaDokupicPakiet => _zakupPakietu != null
                                      && ZdaniaFunkcji.LicencjaPrzyjmiePakiet(Pozycja);

    /// <summary>
    /// Paying needs a handler, a renewable non-demo license that has a key, and no pending quote
    /// request. For example, MoznaPrzedluzyc true with a blank Klucz still gives false.
    /// </summary>
    public bool MoznaPlacic => _platnosc != null
                               && Pozycja.MoznaPrzedluzyc
                               && !Pozycja.JestDemo
                               && MamyCoPrzedluzac
                               && !PotrzebnaWycena;

    /// <summary>
    /// Same conditions as MoznaPlacic, except the license flag checked is MoznaDoplacic (paying
    /// ahead) instead of MoznaPrzedluzyc.
    /// </summary>
    public bool MoznaDoplacic => _platnosc != null
                                 && Pozycja.MoznaDoplacic
                                 && !Pozycja.JestDemo
                                 && MamyCoPrzedluzac
                                 && !PotrzebnaWycena;

    /// <summary>Przedłużenie i dopłata wymagają klucza licencji.</summary>
    private bool MamyCoPrzedluzac
        => !string.IsNullOrWhiteSpace(Pozycja.Klucz);

    /// <summary>Wyjaśnienie przycisku dopłaty; null, gdy dopłata jest niedostępna.</summary>
    public string? WyjasnienieDoplaty => MoznaDoplacic
        ? "Licencja odnowi się sama — płacić nie musisz. Jeśli wolisz opłacić kolejny okres z góry, doliczymy go do obecnego terminu ważności; nic nie przepadnie."
        : null;

    /// <summary>Droga do wersji pełnej dla licencji demo; null dla pozostałych.</summary>
    public string? DrogaDoWersjiPelnej
        => Pozycja.JestDemo
            ? "Wersję pełną dobieramy razem z Tobą — poziom zależy od tego, ile dokumentów przetwarzasz. Napisz do nas albo zadzwoń, przygotujemy ofertę."
            : null;

    /// <summary>Serwer odmówił płatności i odesłał do kontaktu.</summary>
    public bool PotrzebnaWycena
    {
        get => _potrzebnaWycena;
        private set
        {
            // Only the payment side depends on this flag, so the package command is not re-checked
            // here.
            if (Ustaw(ref _potrzebnaWycena, value))
            {
                Zglos(nameof(MoznaPlacic));
                Zglos(nameof(MoznaDoplacic));
                Zaplac.OdswiezDostepnosc();
            }
        }
    }

    /// <summary>Temat wiadomości proszącej o wycenę.</summary>
    public string TematProsbyOWycene
        => "Prosba o przedluzenie licencji - " + Pozycja.NazwaProgramu;

    /// <summary>
    /// Uses the full key and machine name from Dane, and quotes the last Komunikat, or "brak" when
    /// there is none.
    /// </summary>
    public string TrescProsbyOWycene =>
        "Dzień dobry," + Environment.NewLine + Environment.NewLine +
        "proszę o przedłużenie licencji - w oknie programu nie da się tego zrobić." +
        Environment.NewLine + Environment.NewLine + Dane(pelnyKlucz: true) +
        Environment.NewLine + Environment.NewLine +
        "Odpowiedź panelu: " + (Komunikat ?? "brak");

    /// <summary>
    /// Subject and body are reduced by TekstDlaPoczty.Ascii and then percent-encoded. Unlike
    /// AdresZgloszeniaBledu, this link is not checked against MaksymalnaDlugoscMailto.
    /// </summary>
    public string AdresProsbyOWycene
        => "mailto:pomoc@licencje.example?subject=" + Uri.EscapeDataString(TekstDlaPoczty.Ascii(TematProsbyOWycene))
           + "&body=" + Uri.EscapeDataString(TekstDlaPoczty.Ascii(TrescProsbyOWycene));

    /// <summary>Nazwa tego komputera.</summary>
    public string NazwaKomputera => Environment.MachineName;

    public bool MaLicencje => Pozycja.MaLicencje;

    /// <summary>Tytuł okna szczegółów — nazwa i, gdy jest, poziom licencji.</summary>
    public string TytulKarty
        => MaLicencje && !string.IsNullOrWhiteSpace(Pozycja.Poziom)
            ? Pozycja.NazwaDoPokazania + " · " + Pozycja.Poziom
            : Pozycja.NazwaDoPokazania;

    /// <summary>
    /// When the server says whether this machine is activated, that answer alone decides; only a
    /// null AktywowanaTutaj falls back to the used-device count. Example: null with UrzadzeniaUzyte
    /// 1 gives true, while false with 3 devices used gives false.
    /// </summary>
    public bool StanowiskoZajete
        => MaLicencje && (Pozycja.AktywowanaTutaj ?? Pozycja.UrzadzeniaUzyte > 0);

    /// <summary>
    /// Activation is offered only while no seat is counted as taken and the license is neither
    /// blocked for a clock change nor ended.
    /// </summary>
    public bool MoznaAktywowacTenKomputer
        => MaLicencje && !StanowiskoZajete
                      && !Pozycja.ZablokowanaZmianaCzasu && !Pozycja.Zakonczona;

    public bool TenKomputerAktywowany => MaLicencje && Pozycja.AktywowanaTutaj == true;

    /// <summary>
    /// Covers a seat counted as taken without a confirmed activation here. Example: AktywowanaTutaj
    /// null and UrzadzeniaUzyte 2 make StanowiskoZajete true and TenKomputerAktywowany false, so a
    /// retry is offered if the license is not blocked or ended.
    /// </summary>
    public bool MoznaPowtorzycAktywacje
        => MaLicencje && StanowiskoZajete && !TenKomputerAktywowany
                      && !Pozycja.ZablokowanaZmianaCzasu && !Pozycja.Zakonczona;

    /// <summary>
    /// Picks one of three texts: no license, a taken seat, or a free seat.
    /// </summary>
    public string WyjasnienieStanowiska
        => MaLicencje
            ? (StanowiskoZajete
                ? "Stanowiska zwalnia serwisant Pridefen — z panelu nie da się tego zrobić. Jeśli przenosisz program na inny komputer, poproś nas o zwolnienie tego stanowiska: przygotujemy wiadomość z danymi licencji, a my zwolnimy je po naszej stronie."
                : "Ten komputer nie zajmuje jeszcze stanowiska na tej licencji. Aktywuj go, żeby program działał tutaj. Zwolnieniem zajętego stanowiska zajmuje się serwisant Pridefen — z panelu nie da się tego zrobić.")
            : "Stanowiska policzymy, gdy licencja będzie wgrana. Teraz nie ma czego liczyć ani czego aktywować.";

    /// <summary>
    /// Unlike MoznaAktywowacTenKomputer, this tests for a non-blank key rather than MaLicencje. It
    /// feeds ZdanieBrakuAktywacji, which is null whenever this is false.
    /// </summary>
    public bool WymagaAktywacjiTegoKomputera
        => !string.IsNullOrWhiteSpace(Pozycja.Klucz)
           && !StanowiskoZajete && !Pozycja.ZablokowanaZmianaCzasu && !Pozycja.Zakonczona;

    public string? ZdanieBrakuAktywacji
        => WymagaAktywacjiTegoKomputera
            ? "Licencja jest wgrana, ale ten komputer nie jest jeszcze na niej aktywowany — dlatego stanowisk zajętych jest " + Pozycja.UrzadzeniaTekst + ". Aktywuj go, żeby stanowisko było przypisane do tej maszyny."
            : null;

    /// <summary>
    /// The machine name goes into the subject as well as the body, so a request names the computer
    /// even before it is opened.
    /// </summary>
    public string TematProsbyOZwolnienie
        => "Prosba o zwolnienie stanowiska - " + Pozycja.NazwaProgramu + " - " + NazwaKomputera;

    public string TrescProsbyOZwolnienie
        => "Dzień dobry," + Environment.NewLine + Environment.NewLine +
           "proszę o zwolnienie stanowiska licencji zajętego przez ten komputer." +
           Environment.NewLine + Environment.NewLine + DaneZgloszenia +
           Environment.NewLine + Environment.NewLine +
           "Komputer do zwolnienia: " + NazwaKomputera;

    public string AdresProsbyOZwolnienie
        => "mailto:pomoc@licencje.example?subject=" + Uri.EscapeDataString(TekstDlaPoczty.Ascii(TematProsbyOZwolnienie))
           + "&body=" + Uri.EscapeDataString(TekstDlaPoczty.Ascii(TrescProsbyOZwolnienie));

    /// <summary>
    /// The subject carries only the key ending returned by MaskaKlucza.Koncowka, never the full
    /// key.
    /// </summary>
    public string TematZgloszeniaBledu
        => "Zgloszenie bledu - " + Pozycja.NazwaProgramu + " - licencja ..."
           + MaskaKlucza.Koncowka(Pozycja.Klucz);

    public string TrescZgloszeniaBledu
    {
        get
        {
            // Placeholder lines for the user's own description come first. The data block from
            // Dane, with the full key, follows between two 60-dash separators.
            var oddzial = new string('-', 60);
            var tresc = new System.Text.StringBuilder();
            tresc.AppendLine("Dzien dobry,");
            tresc.AppendLine();
            tresc.AppendLine("[ tutaj opisz, co sie stalo - co robiles, czego sie spodziewales");
            tresc.AppendLine("  i co program pokazal zamiast tego ]");
            tresc.AppendLine();
            tresc.AppendLine();
            tresc.AppendLine();
            tresc.AppendLine(oddzial);
            tresc.AppendLine("DANE LICENCYJNE - PROSZE NIE USUWAC");
            tresc.AppendLine("Ponizsze wiersze pozwalaja nam od razu ustalic, czego dotyczy");
            tresc.AppendLine("zgloszenie. Bez nich musimy dopytywac.");
            tresc.AppendLine(oddzial);
            tresc.AppendLine(DaneZgloszeniaBledu);
            tresc.Append(oddzial);
            return tresc.ToString();
        }
    }

    /// <remarks>
    /// Null, gdy adres przekroczyłby <see cref="MaksymalnaDlugoscMailto"/> —
    /// wtedy zostaje <see cref="ZgloszenieDoSchowka"/>.
    /// </remarks>
    public string? AdresZgloszeniaBledu
    {
        get
        {
            // Rebuilt on every read. Percent-encoding makes the link longer than the text, since
            // each escaped character becomes three (a space becomes %20). A result over
            // MaksymalnaDlugoscMailto characters gives null.
            var adres = "mailto:pomoc@licencje.example?subject=" + Uri.EscapeDataString(TekstDlaPoczty.Ascii(TematZgloszeniaBledu))
                        + "&body=" + Uri.EscapeDataString(TekstDlaPoczty.Ascii(TrescZgloszeniaBledu));
            return adres.Length <= MaksymalnaDlugoscMailto ? adres : null;
        }
    }

    /// <summary>Ta sama zawartość co adres, tekstem pod kopiowanie — druga droga,
    /// gdy klient pocztowy nie działa. Temat i adresat idą razem z treścią.</summary>
    public string ZgloszenieDoSchowka
        => "Do: pomoc@licencje.example" + Environment.NewLine
           + "Temat: " + TematZgloszeniaBledu + Environment.NewLine + Environment.NewLine
           + TrescZgloszeniaBledu;

    public string ZdanieDrogiAwaryjnej
        => "Nie udało się otworzyć programu pocztowego. Zgłoszenie jest w schowku - wklej je w wiadomość na pomoc@licencje.example.";

    public string PowodBrakuZmianyPoziomu
        => "Zmianę poziomu wylicza serwisant, bo dopłata zależy od tego, ile zostało z opłaconego okresu. Napisz do nas albo zadzwoń — przygotujemy wycenę.";

    /// <summary>Zdanie o wyniku ostatniej operacji.</summary>
    public string? Komunikat
    {
        get => _komunikat;
        // Each command sets this to null when it starts, so a value left over always comes from
        // the last finished run.
        private set => Ustaw(ref _komunikat, value);
    }

    /// <summary>Ton zdania w oknie — dobry afirmuje, zły obciąża.</summary>
    public bool KomunikatJestDobry
    {
        get => _komunikatJestDobry;
        private set => Ustaw(ref _komunikatJestDobry, value);
    }

    /// <summary>Zgłaszane po odświeżeniu licencji z serwera.</summary>
    public event EventHandler? Odswiezono;

    /// <summary>
    /// Masked variant for the seat-release request. The full-key variant below is used in the bug
    /// report, and Dane(true) also appears in the quote request.
    /// </summary>
    public string DaneZgloszenia => Dane(pelnyKlucz: false);

    private string DaneZgloszeniaBledu => Dane(pelnyKlucz: true);

    /// <summary>
    /// pelnyKlucz picks between the full key ("(brak)" when blank) plus machine name, and only the
    /// key ending; the other lines are shared. The last line has no newline so callers can append
    /// their own separators.
    /// </summary>
    private string Dane(bool pelnyKlucz)
    {
        var s = new System.Text.StringBuilder();
        s.AppendLine("Program: " + Pozycja.NazwaProgramu);
        s.AppendLine("Poziom: " + Pozycja.Poziom + " (" + Pozycja.Typ + ")");
        if (pelnyKlucz)
        {
            s.AppendLine("Klucz licencji: "
                         + (string.IsNullOrWhiteSpace(Pozycja.Klucz) ? "(brak)" : Pozycja.Klucz));
            s.AppendLine("Komputer: " + Environment.MachineName);
        }
        else
        {
            s.AppendLine("Klucz (cztery ostatnie znaki): " + MaskaKlucza.Koncowka(Pozycja.Klucz));
        }
        s.AppendLine("Stan: " + Pozycja.EtykietaStanu);
        s.AppendLine("Ważna do: " + Pozycja.WaznaDoTekst + " (" + Pozycja.DniDoKonca + " dni)");
        s.AppendLine("Ostatnia synchronizacja: " + Pozycja.OstatniaSyncTekst);
        s.AppendLine("Dni bez połączenia: " + Pozycja.DniOffline + " z " + Pozycja.LimitOffline);
        s.AppendLine("Urządzenia: " + Pozycja.UrzadzeniaTekst);
        s.Append("Praca z danych lokalnych: " + (Pozycja.PracujeBezPolaczenia ? "tak" : "nie"));
        return s.ToString();
    }

    /// <summary>
    /// Detaches the shared handler first, then disposes the three commands.
    /// </summary>
    public void Dispose()
    {
        Synchronizuj.StanTrwaniaZmieniony -= PoZmianieTrwania;
        Zaplac.StanTrwaniaZmieniony -= PoZmianieTrwania;
        DokupPakiet.StanTrwaniaZmieniony -= PoZmianieTrwania;
        Synchronizuj.Dispose();
        Zaplac.Dispose();
        DokupPakiet.Dispose();
    }

    private async Task SynchronizujAsync(CancellationToken anulowanie)
    {
        // Clearing first leaves no stale message, whatever branch ends the run.
        Komunikat = null;
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the property changes that
            // follow are raised there.
            var pozycje = await _zrodlo.PobierzAsync(zsynchronizuj: true, anulowanie).ConfigureAwait(true);
            // A cancellation that arrived during the fetch stops the run before any state is
            // changed.
            anulowanie.ThrowIfCancellationRequested();

            var swoja = ZnajdzTaSama(pozycje);
            // The old Pozycja stays in place, and the message points back to the overview list.
            if (swoja == null)
            {
                KomunikatJestDobry = false;
                Komunikat = "Serwer odpowiedział, ale nie znalazł już tej licencji. "
                            + "Wróć na pulpit - lista licencji jest tam odświeżona.";
                return;
            }

            // Pozycja is replaced before Odswiezono fires, so handlers already see the new state.
            Pozycja = swoja;
            Odswiezono?.Invoke(this, EventArgs.Empty);

            // A successful read clears the quote requirement, which can turn payment back on.
            PotrzebnaWycena = false;

            // A Zablokowana license still counts as refreshed, but its message gets the negative
            // tone.
            var zsynchronizowana = swoja.Stan != StanPanelu.Zablokowana;
            KomunikatJestDobry = zsynchronizowana;
            Komunikat = zsynchronizowana
                ? "Licencja zsynchronizowana. Okres pracy bez połączenia odnowiony."
                : "Dane licencji odświeżone. Serwer nie potwierdza jej ważności "
                  + "- powód jest opisany u góry ekranu.";
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown instead of becoming a message, so the generic catch below
            // never sees it.
            throw;
        }
        catch (TransportException e)
        {
            KomunikatJestDobry = false;
            Komunikat = ZdaniaAwarii.Lacznosc(e);
        }
        catch (ValidationException e)
        {
            KomunikatJestDobry = false;
            // Falls back to the error code when the exception message is blank.
            Komunikat = ZdaniaOdmowy.Synchronizacja(
                string.IsNullOrWhiteSpace(e.Message) ? e.ErrorCode : e.Message);
        }
        catch (Exception e)
        {
            KomunikatJestDobry = false;
            Komunikat = ZdaniaAwarii.Zdanie("synchronizacji", e);
        }
    }

    private async Task ZaplacAsync(CancellationToken anulowanie)
    {
        if (_platnosc is null)
            return;

        Komunikat = null;
        try
        {
            var wynik = await _platnosc.ZaplacAsync(Pozycja, anulowanie).ConfigureAwait(true);
            anulowanie.ThrowIfCancellationRequested();

            // Komunikat stays null because it was cleared above.
            if (wynik.Porzucono) // bez komunikatu
                return;

            KomunikatJestDobry = wynik.Zaplacono;
            Komunikat = wynik.Komunikat;

            if (!wynik.Zaplacono)
            {
                // A refused payment switches to the quote path only when the result asks for
                // contact; PotrzebnaWycena then turns off both payment routes.
                PotrzebnaWycena = wynik.WymagaKontaktu;
                return;
            }

            PotrzebnaWycena = false;

            // Płatność przyjęta. Teraz odświeżenie — to ono przestawia datę i flagi
            // widoku. Bez niego panel dalej pokazuje licencję z terminem sprzed opłaty.
            var pozycje = await _zrodlo.PobierzAsync(zsynchronizuj: true, anulowanie).ConfigureAwait(true);
            // If the license is missing from the new list, the old Pozycja stays, but Odswiezono
            // is still raised.
            var swoja = ZnajdzTaSama(pozycje);
            if (swoja != null)
                Pozycja = swoja;

            Odswiezono?.Invoke(this, EventArgs.Empty);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (TransportException) // płatność mogła przejść, lista licencji — nie
        {
            // The catch covers the whole try, so a transport error from the payment handler itself
            // also ends here with this message.
            KomunikatJestDobry = false;
            Komunikat = "Płatność mogła zostać przyjęta, ale nie udało się odświeżyć licencji. "
                        + "Sprawdź połączenie i naciśnij Synchronizuj.";
        }
        catch (Exception e)
        {
            KomunikatJestDobry = false;
            Komunikat = ZdaniaAwarii.Zdanie("płatności", e);
        }
    }

    private async Task DokupPakietAsync(object? parametr, CancellationToken anulowanie)
    {
        // The command parameter must be a non-blank string code; any other value makes the command
        // do nothing.
        var kod = parametr as string;
        if (_zakupPakietu is null || string.IsNullOrWhiteSpace(kod))
            return;

        Komunikat = null;
        try
        {
            var wynik = await _zakupPakietu.KupPakietAsync(Pozycja, kod, anulowanie).ConfigureAwait(true);
            anulowanie.ThrowIfCancellationRequested();

            if (wynik.Porzucono) // bez komunikatu
                return;

            KomunikatJestDobry = wynik.Zaplacono;
            Komunikat = wynik.Komunikat;

            // Unlike ZaplacAsync, a refused purchase leaves PotrzebnaWycena untouched.
            if (!wynik.Zaplacono)
                return;

            // Płatność przyjęta. Teraz odświeżenie — bez niego panel dalej
            // pokazuje stare stanowiska i oferuje pakiet jeszcze raz.
            var pozycje = await _zrodlo.PobierzAsync(zsynchronizuj: true, anulowanie).ConfigureAwait(true);
            var swoja = ZnajdzTaSama(pozycje);
            if (swoja != null)
                Pozycja = swoja;

            Odswiezono?.Invoke(this, EventArgs.Empty);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (TransportException)
        {
            KomunikatJestDobry = false;
            Komunikat = "Płatność mogła zostać przyjęta, ale nie udało się odświeżyć licencji. "
                        + "Sprawdź połączenie i naciśnij Synchronizuj.";
        }
        catch (Exception e)
        {
            KomunikatJestDobry = false;
            Komunikat = ZdaniaAwarii.Zdanie("zakupu pakietu", e);
        }
    }

    /// <summary>
    /// Szuka tej samej licencji po odświeżeniu — po kluczu, a bez klucza po nazwie
    /// programu. Null, gdy jej nie ma.
    /// </summary>
    private PozycjaLicencji? ZnajdzTaSama(IReadOnlyList<PozycjaLicencji> pozycje)
    {
        // The matching mode comes from the current license. With a key, keys are compared ignoring
        // case ("ab-12" matches "AB-12"); without one, program names must match exactly. The first
        // match is returned.
        var maKlucz = !string.IsNullOrWhiteSpace(_pozycja.Klucz);
        foreach (var p in pozycje)
        {
            var takaSama = maKlucz
                ? string.Equals(p.Klucz, _pozycja.Klucz, StringComparison.OrdinalIgnoreCase)
                : string.Equals(p.NazwaProgramu, _pozycja.NazwaProgramu, StringComparison.Ordinal);
            if (takaSama)
                return p;
        }
        return null;
    }

    private void PoZmianieTrwania(object? nadawca, EventArgs e)
    {
        // Trwa depends on all three commands, and each predicate reads the others' Trwa, so all
        // three are re-checked together.
        Zglos(nameof(Trwa));
        Synchronizuj.OdswiezDostepnosc();
        Zaplac.OdswiezDostepnosc();
        DokupPakiet.OdswiezDostepnosc();
    }
}
