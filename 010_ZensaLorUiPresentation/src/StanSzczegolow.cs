using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Stan okna szczegolow: mapowanie pozycji na karte, polecenie
    /// synchronizacji oraz zdanie do schowka. Okno tylko czyta te wlasciwosci
    /// i wywoluje metody - zadnych decyzji w code-behind.
    /// </summary>
    public sealed class StanSzczegolow : ObiektObserwowalny, IDisposable
    {
        private readonly IZrodloLicencji _zrodlo;
        // Brak obslugi platnosci ukrywa przyciski Zaplac/Doplac - panel zostaje
        // karta informacji, nie sklepem.
        private readonly IObslugaPlatnosci? _platnosc;
        // Dokup pakietu i dokup modulu moga byc wylaczone osobno: brak obslugi
        // ukrywa odpowiednie przyciski.
        private readonly IObslugaZakupuPakietu? _zakupPakietu;
        private readonly IObslugaZakupuFunkcji? _zakupFunkcji;

        private PozycjaLicencji _pozycja;
        private string? _komunikat;
        private bool _komunikatJestDobry;
        private bool _potrzebnaWycena;
        // Czy oferta dokupu modulow juz odebrana z serwera. Nierozstrzygniete
        // zapytanie (np. awaria sieci) zdejmuje flage, wiec mozna zapytac ponownie.
        private bool _ofertaZapytana;
        // Czy zapytanie o oferte zakonczylo sie rozstrzygnieciem serwera. Gdy
        // tak, okno moze wyjasnic brak modulu zamiast czekac.
        private bool _ofertaRozstrzygnieta;
        // Kod funkcji, ktorej okazja otworzyla to okno - null, gdy okno otwarto
        // bez okazji.
        private string? _funkcjaNaStart;
        /// <summary>
        /// This starts empty, so the module section stays hidden until an offer arrives.
        /// </summary>
        private IReadOnlyList<ModulDoKupienia> _moduly = Array.Empty<ModulDoKupienia>();
        /// <summary>
        /// Yearly billing is the default period.
        /// </summary>
        private bool _rozliczenieRoczne = true;

        /// <summary>
        /// Najdluzszy link mailto, ktory okno otwiera samo. Dluzsza wiadomosc
        /// trafia do schowka. Sprawdzany jest link juz po zakodowaniu.
        /// </summary>
        public const int MaksymalnaDlugoscMailto = 2000;

        public StanSzczegolow(
            PozycjaLicencji pozycja,
            IZrodloLicencji zrodlo,
            IOperacjeStanowiska? stanowisko = null,
            IObslugaPlatnosci? platnosc = null,
            IObslugaZakupuPakietu? zakupPakietu = null,
            IObslugaZakupuFunkcji? zakupFunkcji = null)
        {
            // Only the entry and the source are required. A missing payment or purchase handler
            // hides its buttons.
            _pozycja = pozycja ?? throw new ArgumentNullException(nameof(pozycja));
            _zrodlo = zrodlo ?? throw new ArgumentNullException(nameof(zrodlo));
            _platnosc = platnosc;
            _zakupPakietu = zakupPakietu;
            _zakupFunkcji = zakupFunkcji;

            // Each command's availability excludes the other three running, so only one operation
            // runs at a time. Synchronize is the only one with no precondition on the license.
            Synchronizuj = new Polecenie(SynchronizujAsync,
                () => !Zaplac.Trwa && !DokupPakiet.Trwa && !DokupModul.Trwa);
            Zaplac = new Polecenie(ZaplacAsync,
                () => (MoznaPlacic || MoznaDoplacic) && !Synchronizuj.Trwa && !DokupPakiet.Trwa && !DokupModul.Trwa);
            DokupPakiet = new Polecenie(DokupPakietAsync,
                () => MoznaDokupicPakiet && !Synchronizuj.Trwa && !Zaplac.Trwa && !DokupModul.Trwa);
            DokupModul = new Polecenie(DokupModulAsync,
                () => MoznaDokupicModul && !Synchronizuj.Trwa && !Zaplac.Trwa && !DokupPakiet.Trwa);

            // Any change in any command's running state re-evaluates all four commands and Trwa.
            // The handlers are removed again in Dispose.
            Synchronizuj.StanTrwaniaZmieniony += PoZmianieTrwania;
            Zaplac.StanTrwaniaZmieniony += PoZmianieTrwania;
            DokupPakiet.StanTrwaniaZmieniony += PoZmianieTrwania;
            DokupModul.StanTrwaniaZmieniony += PoZmianieTrwania;
        }

        public PozycjaLicencji Pozycja
        {
            get => _pozycja;
            // Pozycja jest odswiezana po opublikowaniu okna; wszystkie zalezne
            // od niej wlasciwosci zglaszaja zmiane jedna sciezka - inaczej
            // ekran pokazuje nowa karte ze starymi przyciskami.
            private set
            {
                // Ustaw returns false for an equal value, and then no dependent notifications are
                // sent.
                if (!Ustaw(ref _pozycja, value))
                {
                    return;
                }

                Zglos(nameof(MoznaPlacic));
                Zglos(nameof(MoznaDoplacic));
                // Commands read their availability only on request, so each one is refreshed after
                // the flags it depends on. Synchronizuj is not refreshed because nothing it
                // depends on comes from Pozycja.
                Zaplac.OdswiezDostepnosc();
                Zglos(nameof(MoznaDokupicPakiet));
                DokupPakiet.OdswiezDostepnosc();
                Zglos(nameof(MoznaDokupicModul));
                Zglos(nameof(PokazModuly));
                Zglos(nameof(WierszeModulow));
                Zglos(nameof(MaWyborOkresu));
                Zglos(nameof(ModulNaStart));
                Zglos(nameof(ZdanieModuluPozaOferta));
                DokupModul.OdswiezDostepnosc();
                Zglos(nameof(StanowiskoZajete));
                Zglos(nameof(WyjasnienieStanowiska));
                Zglos(nameof(WymagaAktywacjiTegoKomputera));
                Zglos(nameof(ZdanieBrakuAktywacji));
                Zglos(nameof(TematProsbyOZwolnienie));
                Zglos(nameof(TrescProsbyOZwolnienie));
                Zglos(nameof(AdresProsbyOZwolnienie));
            }
        }

        /// <summary>Okno rysuje postep z tego stanu; "Trwa" melduje, kiedy.</summary>
        public Polecenie Synchronizuj { get; }

        /// <summary>
        /// Przedluza albo doplaca licencje przez obsluge platnosci. Dostepne,
        /// gdy mozna placic lub doplacic i nie trwa inna operacja.
        /// </summary>
        public Polecenie Zaplac { get; }

        /// <summary>
        /// Kupuje pakiet funkcji o kodzie podanym w argumencie polecenia.
        /// </summary>
        public Polecenie DokupPakiet { get; }

        /// <summary>
        /// Kupuje modul o kodzie podanym w argumencie polecenia, w okresie
        /// wybranym w oknie.
        /// </summary>
        public Polecenie DokupModul { get; }

        /// <summary>Czy którakolwiek operacja działa - do blokady reszty ekranu.</summary>
        public bool Trwa => Synchronizuj.Trwa || Zaplac.Trwa || DokupPakiet.Trwa || DokupModul.Trwa;

        /// <summary>
        /// Czy wstrzyknieto obsluge dokupu funkcji.
        /// </summary>
        public bool ZakupFunkcjiDostepny => _zakupFunkcji != null;

        /// <summary>
        /// Czy licencja przyjmie dokup modulu - tylko przy wstrzyknietej obsludze
        /// dokupu funkcji.
        /// </summary>
        public bool MoznaDokupicModul
        {
            get
            {
                if (_zakupFunkcji == null)
                {
                    return false;
                }

                return ZdaniaModulow.LicencjaPrzyjmieModul(Pozycja);
            }
        }

        /// <summary>
        /// Moduly z oferty serwera powiazanej z ta licencja. Puste, dopoki oferta
        /// nie zostala pobrana.
        /// </summary>
        public IReadOnlyList<ModulDoKupienia> ModulyDoKupienia
        {
            get => _moduly;
            private set
            {
                // Null is stored as an empty list, so readers never see null.
                _moduly = value ?? Array.Empty<ModulDoKupienia>();

                Zglos(nameof(ModulyDoKupienia));
                Zglos(nameof(PokazModuly));
                Zglos(nameof(WierszeModulow));
                Zglos(nameof(MaWyborOkresu));
                Zglos(nameof(ModulNaStart));
                Zglos(nameof(ZdanieModuluPozaOferta));
            }
        }

        /// <summary>
        /// Czy pokazac sekcje modulow: licencja przyjmuje dokup modulu, a oferta
        /// zawiera jakikolwiek modul.
        /// </summary>
        public bool PokazModuly => MoznaDokupicModul && _moduly.Count > 0;

        /// <summary>
        /// Gotowe wiersze sekcji modulow - zdania i stany, zero logiki w code-behindzie.
        /// Puste, gdy nie pokazac modulow.
        /// </summary>
        public IReadOnlyList<WierszModulu> WierszeModulow => PokazModuly
            ? ZdaniaModulow.Wiersze(_moduly, _rozliczenieRoczne, MoznaDokupicModul)
            : Array.Empty<WierszModulu>();

        /// <summary>Czy da się wybrać okres rozliczenia modułów.</summary>
        public bool MaWyborOkresu => PokazModuly && ZdaniaModulow.MaWyborOkresu(_moduly);

        /// <summary>
        /// Wybór okresu dokupu modułu: roczny (domyślny) albo miesięczny.
        /// Zmiana przelicza wiersze okna.
        /// </summary>
        public bool RozliczenieRoczne
        {
            get => _rozliczenieRoczne;
            set
            {
                // Only the rows depend on the billing period. Availability and the start module do
                // not.
                if (Ustaw(ref _rozliczenieRoczne, value))
                {
                    Zglos(nameof(WierszeModulow));
                }
            }
        }

        /// <summary>
        /// Decyzja dla przycisku modulu: licencja przyjmuje dokup modulu, a modul
        /// o tym kodzie jest w ofercie.
        /// </summary>
        public bool MoznaKupicModul(string kodFunkcji)
        {
            // Both conditions are required: the license must accept modules, and the code must be
            // in the current offer.
            return MoznaDokupicModul && ZnajdzModul(kodFunkcji) != null;
        }

        /// <summary>
        /// Funkcja, której okazja otworzyła to okno. null, gdy okno otwarto bez
        /// takiej okazji.
        /// </summary>
        public string? FunkcjaNaStart
        {
            get => _funkcjaNaStart;
            set
            {
                // Empty or whitespace-only values become null and others are trimmed, so " X " and
                // "X" count as the same value and do not notify again.
                if (Ustaw(ref _funkcjaNaStart, string.IsNullOrWhiteSpace(value) ? null : value.Trim()))
                {
                    Zglos(nameof(ModulNaStart));
                    Zglos(nameof(ZdanieModuluPozaOferta));
                }
            }
        }

        /// <summary>
        /// Kod modułu z okazji, jeśli jest w ofercie i nie należy już do licencji;
        /// inaczej null.
        /// </summary>
        public string? ModulNaStart
        {
            get
            {
                // Returns null when the function already belongs to the license or the module
                // section is hidden. The window then has no row to point at.
                if (_funkcjaNaStart == null || FunkcjaWLicencji(_funkcjaNaStart) || !PokazModuly)
                {
                    return null;
                }

                return ZnajdzModul(_funkcjaNaStart)?.Kod;
            }
        }

        /// <summary>
        /// Zdanie pod oknem, gdy otwarto je z okazji dla modułu, którego oferta nie zna.
        /// null, gdy jest wiersz do kupna albo oferta nie jest jeszcze rozstrzygnięta.
        /// </summary>
        public string? ZdanieModuluPozaOferta
        {
            get
            {
                // The sentence waits for a resolved offer, so a missing module is not reported
                // while the request is still running or after a network failure.
                if (_funkcjaNaStart == null || FunkcjaWLicencji(_funkcjaNaStart) || !OfertaRozstrzygnieta || ModulNaStart != null)
                {
                    return null;
                }

                return "Tego modułu nie da się kupić w panelu. Napisz na pomoc@wsparcie.example - " +
                       "przygotujemy ofertę.";
            }
        }

        /// <summary>
        /// If the license does not accept modules there is no offer to wait for, so it counts as
        /// resolved and the out-of-offer sentence can show without a request.
        /// </summary>
        private bool OfertaRozstrzygnieta => _ofertaRozstrzygnieta || !MoznaDokupicModul;

        /// <summary>Czy wstrzyknieto obsluge dokupu pakietu.</summary>
        public bool ZakupPakietuDostepny => _zakupPakietu != null;

        /// <summary>
        /// Decyzja dla przycisku pakietu: obsluga dokupu istnieje, a licencja
        /// przyjmuje pakiet.
        /// </summary>
        public bool MoznaDokupicPakiet => _zakupPakietu != null && ZdaniaFunkcji.LicencjaPrzyjmiePakiet(Pozycja);

        /// <summary>
        /// Requires a payment handler, a renewable non-demo license with a key, and no pending
        /// quote. Every one of these must hold.
        /// </summary>
        public bool MoznaPlacic => _platnosc != null
                                   && Pozycja.MoznaPrzedluzyc
                                   && !Pozycja.JestDemo
                                   && MamyCoPrzedluzac
                                   && !PotrzebnaWycena;

        /// <summary>
        /// Same conditions as MoznaPlacic, but with the license's top-up flag in place of renewal.
        /// </summary>
        public bool MoznaDoplacic => _platnosc != null
                                     && Pozycja.MoznaDoplacic
                                     && !Pozycja.JestDemo
                                     && MamyCoPrzedluzac
                                     && !PotrzebnaWycena;

        /// <summary>
        /// Jest co przedluzac dopiero przy licencji z kluczem.
        /// </summary>
        private bool MamyCoPrzedluzac => !string.IsNullOrWhiteSpace(Pozycja.Klucz);

        /// <summary>
        /// Jedno zdanie nad przyciskiem "Doplac do ...": co sie stanie z licencja,
        /// zeby nikt nie doplacil okresu, z ktorego i tak nie skorzysta. Zwraca null,
        /// gdy przycisku nie ma na ekranie.
        /// </summary>
        public string? WyjasnienieDoplaty
        {
            get
            {
                if (!MoznaDoplacic)
                {
                    return null;
                }

                // A license that does not renew itself gets the paid-until wording. The date
                // appears only when WaznaDo has a value.
                if (!Pozycja.OdnawiaSieSama)
                {
                    return Pozycja.WaznaDo.HasValue
                        ? $"Licencja jest opłacona do {Pozycja.WaznaDoTekst}. " +
                          "Jeśli chcesz opłacić kolejny okres z góry, doliczymy go do obecnego " +
                          "terminu ważności; nic nie przepadnie."
                        : "Licencja jest opłacona. Jeśli chcesz opłacić kolejny okres z góry, " +
                          "doliczymy go do obecnego terminu ważności; nic nie przepadnie.";
                }

                return "Licencja odnowi się sama - płacić nie musisz. Jeśli wolisz opłacić " +
                       "kolejny okres z góry, doliczymy go do obecnego terminu ważności; " +
                       "nic nie przepadnie.";
            }
        }

        /// <summary>
        /// Co zrobi okno demo: prowadzi do umowy, nie do przycisku Zaplac.
        /// Fragment gotowy do wstawienia w istniejace zdanie wyjasniajace.
        /// </summary>
        public string? DrogaDoWersjiPelnej => Pozycja.JestDemo
            ? "Wersję pełną dobieramy razem z Tobą - poziom zależy od tego, " +
              "ile dokumentów przetwarzasz. Napisz do nas albo zadzwoń, przygotujemy ofertę."
            : null;

        /// <summary>
        /// Ustawiane, gdy platnosc wymaga kontaktu z handlowcem - wtedy przyciski
        /// platnosci znikaja do udanej synchronizacji.
        /// </summary>
        public bool PotrzebnaWycena
        {
            get => _potrzebnaWycena;
            private set
            {
                // Buttons hidden by a quote refusal come back only through this setter, after a
                // successful payment or sync.
                if (Ustaw(ref _potrzebnaWycena, value))
                {
                    Zglos(nameof(MoznaPlacic));
                    Zglos(nameof(MoznaDoplacic));
                    Zaplac.OdswiezDostepnosc();
                }
            }
        }

        /// <summary>
        /// Temat maila do handlowca: sam z siebie odpowiada na pytanie "jaki jest
        /// wymiar tej licencji", wiec nadawca dostaje przygotowana odpowiedz.
        /// </summary>
        public string TematProsbyOWycene => "Prosba o przedluzenie licencji - " + Pozycja.NazwaProgramu;

        /// <summary>
        /// Tresc maila do handlowca: prosba plus pelne dane licencji i odpowiedz
        /// serwera, ktora wylaczyla przedluzenie u siebie.
        /// </summary>
        public string TrescProsbyOWycene
        {
            get
            {
                var koperta = "Dzień dobry," + Environment.NewLine +
                              Environment.NewLine;

                // The body includes the last panel message, or "brak" when there is none.
                return koperta +
                       "proszę o przedłużenie licencji - w oknie programu nie da się tego zrobić." +
                       Environment.NewLine + Environment.NewLine +
                       Dane(true) + Environment.NewLine + Environment.NewLine +
                       "Odpowiedź panelu: " + (Komunikat ?? "brak");
            }
        }

        /// <summary>
        /// Cel przycisku "Napisz do handlowca": link mailto z przygotowana wiadomoscia.
        /// </summary>
        public string AdresProsbyOWycene =>
            "mailto:pomoc@wsparcie.example?subject=" +
            Uri.EscapeDataString(TekstDlaPoczty.Ascii(TematProsbyOWycene)) +
            "&body=" + Uri.EscapeDataString(TekstDlaPoczty.Ascii(TrescProsbyOWycene));

        /// <summary>
        /// This is read anew on every call, so a renamed machine shows up in the next message.
        /// </summary>
        public string NazwaKomputera => Environment.MachineName;

        public bool MaLicencje => Pozycja.MaLicencje;

        /// <summary>
        /// Without a license, or with a blank tier, the title is only the display name.
        /// </summary>
        public string TytulKarty => !MaLicencje || string.IsNullOrWhiteSpace(Pozycja.Poziom)
            ? Pozycja.NazwaDoPokazania
            : Pozycja.NazwaDoPokazania + " · " + Pozycja.Poziom;

        /// <summary>
        /// Prawda, gdy stanowisko jest zajete - przez ten komputer albo inny.
        /// </summary>
        public bool StanowiskoZajete => MaLicencje &&
            (Pozycja.AktywowanaTutaj ?? Pozycja.UrzadzeniaUzyte > 0);

        /// <summary>
        /// Przycisk "Aktywuj ten komputer": licencja wgrana, stanowisko wolne,
        /// a licencja nie jest zablokowana, zakonczona ani przypisana innemu programowi.
        /// </summary>
        public bool MoznaAktywowacTenKomputer => MaLicencje && !StanowiskoZajete
            && !Pozycja.ZablokowanaZmianaCzasu && !Pozycja.Zakonczona && !Pozycja.DotyczyInnegoProgramu;

        /// <summary>Czy ten komputer jest aktywowany na tej licencji.</summary>
        public bool TenKomputerAktywowany => MaLicencje && Pozycja.AktywowanaTutaj == true;

        /// <summary>
        /// Ponowna aktywacja: stanowiska sa zajete, ale nie przez ten komputer.
        /// </summary>
        public bool MoznaPowtorzycAktywacje => MaLicencje && StanowiskoZajete && !TenKomputerAktywowany
            && !Pozycja.ZablokowanaZmianaCzasu && !Pozycja.Zakonczona && !Pozycja.DotyczyInnegoProgramu;

        /// <summary>
        /// Zdanie o stanowisku tego komputera na licencji.
        /// </summary>
        public string WyjasnienieStanowiska => MaLicencje
            ? (Pozycja.ZdanieInnegoProgramu ?? (!StanowiskoZajete
                ? "Ten komputer nie zajmuje jeszcze stanowiska na tej licencji. " +
                  "Aktywuj go, żeby program działał tutaj."
                : (KontoPracownika
                    ? "Stanowisko zwalnia właściciel konta firmy."
                    : "Zwolnienie stanowiska wysyła prośbę do Pridefen. Program działa do jej rozpatrzenia.")))
            : "Stanowiska policzymy, gdy licencja będzie wgrana. " +
              "Teraz nie ma czego liczyć ani czego aktywować.";

        /// <summary>
        /// Konto pracownika: prosba do wlasciciela, nie do Pridefen.
        /// </summary>
        public bool KontoPracownika { get; set; }

        /// <summary>Temat prosby o zwolnienie stanowiska zajetego przez ten komputer.</summary>
        public string TematProsbyOZwolnienie =>
            "Prosba o zwolnienie stanowiska - " + Pozycja.NazwaProgramu + " - " + NazwaKomputera;

        /// <summary>Tresc prosby o zwolnienie stanowiska z tego komputera.</summary>
        public string TrescProsbyOZwolnienie
        {
            get
            {
                var koperta = "Dzień dobry," + Environment.NewLine +
                              Environment.NewLine;

                return koperta +
                       "proszę o zwolnienie stanowiska licencji zajętego przez ten komputer." + Environment.NewLine +
                       Environment.NewLine +
                       DaneZgloszenia + Environment.NewLine +
                       Environment.NewLine +
                       "Komputer do zwolnienia: " + NazwaKomputera;
            }
        }

        /// <summary>Adres mailto z prosba o zwolnienie stanowiska.</summary>
        public string AdresProsbyOZwolnienie =>
            "mailto:pomoc@wsparcie.example?subject=" +
            Uri.EscapeDataString(TekstDlaPoczty.Ascii(TematProsbyOZwolnienie)) +
            "&body=" + Uri.EscapeDataString(TekstDlaPoczty.Ascii(TrescProsbyOZwolnienie));

        /// <summary>
        /// Licencja z kluczem jest wgrana, ale ten komputer nie zajmuje na niej
        /// stanowiska.
        /// </summary>
        public bool WymagaAktywacjiTegoKomputera =>
            !string.IsNullOrWhiteSpace(Pozycja.Klucz) &&
            !StanowiskoZajete &&
            !Pozycja.ZablokowanaZmianaCzasu &&
            !Pozycja.Zakonczona &&
            !Pozycja.DotyczyInnegoProgramu;

        /// <summary>
        /// Zdanie wyjasniajace brak aktywacji tego komputera; null, gdy nie dotyczy.
        /// </summary>
        public string? ZdanieBrakuAktywacji => WymagaAktywacjiTegoKomputera
            ? "Licencja jest wgrana, ale ten komputer nie jest jeszcze na niej aktywowany - " +
              "dlatego stanowisk zajętych jest " + Pozycja.UrzadzeniaTekst + ". " +
              "Aktywuj go, żeby stanowisko było przypisane do tej maszyny."
            : null;

        /// <summary>
        /// Temat maila z bledem: program i koncowka klucza licencji.
        /// </summary>
        public string TematZgloszeniaBledu =>
            "Zgloszenie bledu - " + Pozycja.NazwaProgramu + " - licencja ..." +
            MaskaKlucza.Koncowka(Pozycja.Klucz);

        /// <summary>
        /// Tresc zgloszenia: miejsce na opis operatora, potem dane licencyjne -
        /// handlowiec odtwarza sytuacje bez zgadywania ani dopytywania.
        /// </summary>
        public string TrescZgloszeniaBledu
        {
            get
            {
                // This 60-dash line frames the license data so the user can see what must stay in
                // the message.
                var linia = new string('-', 60);
                var builder = new System.Text.StringBuilder();
                builder.AppendLine("Dzien dobry,");
                builder.AppendLine();
                builder.AppendLine("[ tutaj opisz, co sie stalo - co robiles, czego sie spodziewales");
                builder.AppendLine("  i co program pokazal zamiast tego ]");
                builder.AppendLine();
                builder.AppendLine();
                builder.AppendLine();
                builder.AppendLine(linia);
                builder.AppendLine("DANE LICENCYJNE - PROSZE NIE USUWAC");
                builder.AppendLine("Ponizsze wiersze pozwalaja nam od razu ustalic, czego dotyczy");
                builder.AppendLine("zgloszenie. Bez nich musimy dopytywac.");
                builder.AppendLine(linia);
                builder.AppendLine(DaneZgloszeniaBledu);
                // The last line has no trailing newline.
                builder.Append(linia);
                return builder.ToString();
            }
        }

        /// <summary>
        /// Adres przycisku zgloszenia bledu. null, gdy link przekracza
        /// MaksymalnaDlugoscMailto - wtedy zgloszenie idzie przez schowek.
        /// </summary>
        public string? AdresZgloszeniaBledu
        {
            get
            {
                var mailto = "mailto:pomoc@wsparcie.example?subject=" +
                    Uri.EscapeDataString(TekstDlaPoczty.Ascii(TematZgloszeniaBledu)) +
                    "&body=" + Uri.EscapeDataString(TekstDlaPoczty.Ascii(TrescZgloszeniaBledu));
                // The limit applies to the encoded link. Each non-ASCII or reserved character
                // becomes three characters, so a body can pass as plain text and still exceed 2000
                // once encoded.
                return mailto.Length <= MaksymalnaDlugoscMailto ? mailto : null;
            }
        }

        /// <summary>
        /// Cala wiadomosc razem z adresatem - do schowka.
        /// </summary>
        public string ZgloszenieDoSchowka =>
            "Do: pomoc@wsparcie.example" + Environment.NewLine +
            "Temat: " + TematZgloszeniaBledu + Environment.NewLine +
            Environment.NewLine +
            TrescZgloszeniaBledu;

        /// <summary>
        /// Zdanie po drodze awaryjnej, gdy nie udalo sie otworzyc programu pocztowego.
        /// </summary>
        public string ZdanieDrogiAwaryjnej =>
            "Nie udało się otworzyć programu pocztowego. Zgłoszenie jest w schowku - " +
            "wklej je w wiadomość na pomoc@wsparcie.example.";

        /// <summary>
        /// Dlaczego zmiany poziomu nie da sie zrobic w oknie.
        /// </summary>
        public string PowodBrakuZmianyPoziomu =>
            "Zmianę poziomu wylicza serwisant, bo dopłata zależy od tego, " +
            "ile zostało z opłaconego okresu. Napisz do nas albo zadzwoń - przygotujemy wycenę.";

        public string? Komunikat
        {
            get => _komunikat;
            // Setting the same text again raises no notification.
            private set => Ustaw(ref _komunikat, value);
        }

        public bool KomunikatJestDobry
        {
            get => _komunikatJestDobry;
            private set => Ustaw(ref _komunikatJestDobry, value);
        }

        /// <summary>
        /// Obsluga ma dane swiezsze niz karta okna (przedluzenie, synchronizacja
        /// po otwarciu szczegolow) - wlasciciel okna odswieza reczne.
        /// </summary>
        public event EventHandler? Odswiezono;

        // Czesc dotyczaca licencji z zamaskowanym kluczem - tylko cztery
        // ostatnie znaki.
        public string DaneZgloszenia => Dane(pelnyKlucz: false);

        /// <summary>
        /// Zgloszenie bledu zawsze niesie pelny klucz i nazwe komputera.
        /// </summary>
        private string DaneZgloszeniaBledu => Dane(pelnyKlucz: true);

        private string Dane(bool pelnyKlucz)
        {
            var builder = new System.Text.StringBuilder();
            builder.AppendLine("Program: " + Pozycja.NazwaProgramu);
            builder.AppendLine("Poziom: " + Pozycja.Poziom + " (" + Pozycja.Typ + ")");
            // Full key and machine name go only into bug reports. The seat-release message carries
            // only the masked key ending.
            if (pelnyKlucz)
            {
                // A blank key is written as "(brak)" and is never left empty.
                builder.AppendLine("Klucz licencji: " +
                    (string.IsNullOrWhiteSpace(Pozycja.Klucz) ? "(brak)" : Pozycja.Klucz));
                builder.AppendLine("Komputer: " + Environment.MachineName);
            }
            else
            {
                builder.AppendLine("Klucz (cztery ostatnie znaki): " +
                    MaskaKlucza.Koncowka(Pozycja.Klucz));
            }
            builder.AppendLine("Stan: " + Pozycja.EtykietaStanu);
            builder.AppendLine("Ważna do: " + Pozycja.WaznaDoTekst + " (" + Pozycja.DniDoKonca + " dni)");
            builder.AppendLine("Ostatnia synchronizacja: " + Pozycja.OstatniaSyncTekst);
            builder.AppendLine("Dni bez połączenia: " + Pozycja.DniOffline + " z " + Pozycja.LimitOffline);
            builder.AppendLine("Urządzenia: " + Pozycja.UrzadzeniaTekst);
            builder.Append("Praca z danych lokalnych: " +
                (Pozycja.PracujeBezPolaczenia ? "tak" : "nie"));
            return builder.ToString();
        }

        /// <summary>
        /// Handlers are removed before the commands are disposed, so a command that is shutting
        /// down cannot call back into this object.
        /// </summary>
        public void Dispose()
        {
            Synchronizuj.StanTrwaniaZmieniony -= PoZmianieTrwania;
            Zaplac.StanTrwaniaZmieniony -= PoZmianieTrwania;
            DokupPakiet.StanTrwaniaZmieniony -= PoZmianieTrwania;
            DokupModul.StanTrwaniaZmieniony -= PoZmianieTrwania;
            Synchronizuj.Dispose();
            Zaplac.Dispose();
            DokupPakiet.Dispose();
            DokupModul.Dispose();
        }

        /// <summary>
        /// Raz na okno pyta o oferte dokupu modulow powiazana z ta licencja.
        /// Nierozstrzygniete zapytanie nie blokuje kolejnej proby.
        /// </summary>
        public async Task WczytajOferteModulowAsync(CancellationToken anulowanie = default)
        {
            // The offer is asked for at most once per window until a request resolves.
            // _ofertaZapytana stays true only after a resolved answer.
            if (_zakupFunkcji == null || _ofertaZapytana)
            {
                return;
            }

            // A license that does not accept modules sends no request, and the offer stays
            // unresolved in the flags.
            if (!MoznaDokupicModul)
            {
                return;
            }

            await PobierzOferteAsync(anulowanie).ConfigureAwait(true);
        }

        /// <summary>
        /// Wspolna sciezka pobrania oferty modulow: przy otwarciu okna, po
        /// synchronizacji i po kupnie modulu.
        /// </summary>
        private async Task PobierzOferteAsync(CancellationToken anulowanie)
        {
            IReadOnlyList<ModulDoKupienia> wystawione = Array.Empty<ModulDoKupienia>();
            var rozstrzygnieta = false;
            // This is set before the first await, so a WczytajOferteModulowAsync call made while
            // the request is still running returns at once instead of sending a second request.
            _ofertaZapytana = true;

            try
            {
                // This can run without a null check because every caller tests _zakupFunkcji !=
                // null first.
                var oferta = await _zakupFunkcji!.PobierzOferteAsync(Pozycja, anulowanie).ConfigureAwait(true);
                // A null offer is treated as an empty one that is still resolved.
                wystawione = oferta ?? Array.Empty<ModulDoKupienia>();
                rozstrzygnieta = true;
            }
            catch (OperationCanceledException)
            {
                // Anulowanie nie rozstrzyga oferty: kolejne zapytanie moze ja pobrac.
                _ofertaZapytana = _ofertaRozstrzygnieta;
                // On cancellation the shown list and the resolution flag stay as they were.
                // _ofertaZapytana is put back to match _ofertaRozstrzygnieta, so an earlier
                // resolved offer is not asked for again.
                return;
            }
            catch (ApiException wyjatek) when (OdmowaOfertyOstateczna(wyjatek))
            {
                // A final refusal counts as resolved with an empty list, so ZdanieModuluPozaOferta
                // can appear. Only status 400 with one of the codes listed in
                // OdmowaOfertyOstateczna gets here; the same code under another status falls
                // through to the generic catch.
                rozstrzygnieta = true;
            }
            // Awaria sieci i pozostale bledy oferty nie rozstrzygaja.
            catch (TransportException)
            {
            }
            catch (Exception)
            {
            }

            // Both flags are set before ModulyDoKupienia, because its setter announces
            // ZdanieModuluPozaOferta, which reads OfertaRozstrzygnieta. Reversing the order would
            // announce that sentence against the old flags. Any outcome that does not resolve the
            // offer also replaces the earlier list with an empty one.
            _ofertaZapytana = rozstrzygnieta;
            _ofertaRozstrzygnieta = rozstrzygnieta;
            ModulyDoKupienia = wystawione;
        }

        /// <summary>
        /// Odmowy serwera (400), przy ktorych ponowienie nic nie wskora na tej
        /// licencji - oferta jest wtedy rozstrzygnieta.
        /// </summary>
        private static bool OdmowaOfertyOstateczna(ApiException blad) =>
            blad.StatusCode == 400 && blad.ErrorCode switch
            {
                "LICENSE_KEY_REVOKED" => true,
                "PRODUCT_NOT_MODULAR" => true,
                "LICENSE_NOT_ACTIVE" => true,
                "FEATURE_IN_LICENSE" => true,
                "DEMO_NOT_ELIGIBLE" => true,
                "LICENSE_PERPETUAL" => true,
                "FEATURE_NOT_FOUND" => true,
                "LICENSE_NO_TIER" => true,
                "FEATURE_IN_TIER" => true,
                "FEATURE_NOT_PURCHASABLE" => true,
                "PRICE_NOT_CONFIGURED" => true,
                "PURCHASE_TOO_FAR_AHEAD" => true,
                _ => false
            };

        /// <summary>
        /// Synchronizacja licencji z serwerem i odswiezenie karty okna.
        /// </summary>
        private async Task SynchronizujAsync(CancellationToken anulowanie)
        {
            // The previous result is cleared, so a stale message does not stay next to a running
            // sync.
            Komunikat = null;

            try
            {
                var pozycje = await _zrodlo.PobierzAsync(wymusSynchronizacje: true, anulowanie).ConfigureAwait(true);
                // A cancellation that arrives after the fetch stops here, so the card is not
                // replaced with data nobody waited for.
                anulowanie.ThrowIfCancellationRequested();

                // When the license is not found, the old Pozycja stays on the card.
                var nowa = ZnajdzTaSama(pozycje);
                if (nowa == null)
                {
                    KomunikatJestDobry = false;
                    Komunikat = "Serwer odpowiedział, ale nie znalazł już tej licencji. " +
                        "Wróć na pulpit - lista licencji jest tam odświeżona.";
                    return;
                }

                // Pozycja is swapped before Odswiezono fires, so handlers read the new card.
                Pozycja = nowa;
                Odswiezono?.Invoke(this, EventArgs.Empty);

                // A successful sync brings back the payment buttons that a quote-requiring refusal
                // had hidden.
                PotrzebnaWycena = false;
                // A blocked license gets new data but the message is still reported as not good.
                var udana = nowa.Stan != StanPanelu.Zablokowana;
                KomunikatJestDobry = udana;
                Komunikat = udana
                    ? "Licencja zsynchronizowana. Okres pracy bez połączenia odnowiony."
                    : "Dane licencji odświeżone. Serwer nie potwierdza jej ważności - " +
                      "powód jest opisany u góry ekranu.";

                // Oferta modulow, ktorej jeszcze nie pobrano, dociagana jest po
                // udanej synchronizacji.
                if (_zakupFunkcji != null && !_ofertaZapytana && MoznaDokupicModul)
                {
                    await PobierzOferteAsync(anulowanie).ConfigureAwait(true);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so Polecenie sees it, and the message cleared above
                // stays empty.
                throw;
            }
            catch (TransportException wyjatek)
            {
                KomunikatJestDobry = false;
                Komunikat = ZdaniaAwarii.Lacznosc(wyjatek);
            }
            catch (ValidationException wyjatek)
            {
                KomunikatJestDobry = false;
                // When the exception message is empty or whitespace, the server's error code is
                // passed instead.
                Komunikat = ZdaniaOdmowy.Synchronizacja(string.IsNullOrWhiteSpace(wyjatek.Message)
                    ? wyjatek.ErrorCode
                    : wyjatek.Message);
            }
            catch (Exception wyjatek)
            {
                KomunikatJestDobry = false;
                Komunikat = ZdaniaAwarii.Zdanie("synchronizacji", wyjatek);
            }
        }

        /// <summary>
        /// Platnosc za przedluzenie albo doplate; po udanej platnosci odswieza karte.
        /// </summary>
        private async Task ZaplacAsync(CancellationToken anulowanie)
        {
            if (_platnosc == null)
            {
                return;
            }

            Komunikat = null;

            WynikPlatnosci wynik;
            try
            {
                wynik = await _platnosc.ZaplacAsync(Pozycja, anulowanie).ConfigureAwait(true);
                // A cancellation raised after the handler has returned skips all result handling,
                // including the refresh.
                anulowanie.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (TransportException)
            {
                KomunikatJestDobry = false;
                // Transport failure leaves the payment outcome unknown, so the message points to a
                // manual Synchronize.
                Komunikat = "Płatność mogła zostać przyjęta, ale nie udało się odświeżyć licencji. " +
                            "Sprawdź połączenie i naciśnij Synchronizuj.";
                return;
            }
            catch (Exception wyjatek)
            {
                KomunikatJestDobry = false;
                Komunikat = ZdaniaAwarii.Zdanie("płatności", wyjatek);
                return;
            }

            // If the payment was abandoned nothing changes. Komunikat was already cleared above.
            if (wynik.Porzucono)
            {
                return;
            }

            KomunikatJestDobry = wynik.Zaplacono;
            Komunikat = wynik.Komunikat;
            if (!wynik.Zaplacono)
            {
                // Odmowa wymagajaca kontaktu chowa przyciski platnosci.
                PotrzebnaWycena = wynik.WymagaKontaktu;
                return;
            }

            // A successful payment clears the quote flag before the refresh runs.
            PotrzebnaWycena = false;
            await OdswiezPoZaplacieAsync(wynik.Komunikat,
                    "Licencja jest opłacona. Naciśnij Synchronizuj, aby zobaczyć nowy termin.",
                    "Naciśnij Synchronizuj, aby zobaczyć nowy termin.",
                    anulowanie)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// Dokup pakietu funkcji. Argument to kod przyniesiony przez przycisk wiersza.
        /// </summary>
        private async Task DokupPakietAsync(object? parametr, CancellationToken anulowanie)
        {
            // A missing or non-string argument, or a blank code, ends the command without a
            // message.
            var kod = parametr as string;
            if (_zakupPakietu == null || string.IsNullOrWhiteSpace(kod))
            {
                return;
            }

            Komunikat = null;

            WynikPlatnosci wynik;
            try
            {
                wynik = await _zakupPakietu.KupPakietAsync(Pozycja, kod, anulowanie).ConfigureAwait(true);
                anulowanie.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (TransportException)
            {
                KomunikatJestDobry = false;
                Komunikat = "Płatność mogła zostać przyjęta, ale nie udało się odświeżyć licencji. " +
                            "Sprawdź połączenie i naciśnij Synchronizuj.";
                return;
            }
            catch (Exception wyjatek)
            {
                KomunikatJestDobry = false;
                Komunikat = ZdaniaAwarii.Zdanie("zakupu pakietu", wyjatek);
                return;
            }

            if (wynik.Porzucono)
            {
                return;
            }

            KomunikatJestDobry = wynik.Zaplacono;
            Komunikat = wynik.Komunikat;
            if (!wynik.Zaplacono)
            {
                // A package refusal leaves PotrzebnaWycena untouched, unlike ZaplacAsync.
                return;
            }

            await OdswiezPoZaplacieAsync(wynik.Komunikat,
                    "Pakiet jest opłacony. Naciśnij Synchronizuj, aby zobaczyć go przy funkcji.",
                    "Naciśnij Synchronizuj, aby zobaczyć pakiet przy funkcji.",
                    anulowanie)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// Kupno modulu z oferty w okresie wybranym w oknie; po kupnie oferta
        /// jest pobierana ponownie.
        /// </summary>
        private async Task DokupModulAsync(object? parametr, CancellationToken anulowanie)
        {
            var wiersz = ZnajdzModul(parametr as string);
            if (_zakupFunkcji == null || wiersz == null)
            {
                return;
            }

            // Wiersz bez wybranego okresu nie niesie przycisku kupna.
            var okres = wiersz.OkresDla(_rozliczenieRoczne);
            // OkresDla can return null for the selected billing period. In that case nothing is
            // bought.
            if (okres == null)
            {
                return;
            }

            Komunikat = null;

            WynikPlatnosci wynik;
            try
            {
                wynik = await _zakupFunkcji.KupModulAsync(Pozycja, wiersz, okres.RodzajCeny, anulowanie).ConfigureAwait(true);
                anulowanie.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (TransportException)
            {
                KomunikatJestDobry = false;
                Komunikat = "Płatność mogła zostać przyjęta, ale nie udało się odświeżyć licencji. " +
                            "Sprawdź połączenie i naciśnij Synchronizuj.";
                return;
            }
            catch (Exception wyjatek)
            {
                KomunikatJestDobry = false;
                Komunikat = ZdaniaAwarii.Zdanie("zakupu modułu", wyjatek);
                return;
            }

            if (wynik.Porzucono)
            {
                return;
            }

            KomunikatJestDobry = wynik.Zaplacono;
            Komunikat = wynik.Komunikat;
            if (!wynik.Zaplacono)
            {
                return;
            }

            await OdswiezPoZaplacieAsync(wynik.Komunikat,
                    "Moduł jest opłacony. Naciśnij Synchronizuj, aby zobaczyć go na liście.",
                    "Naciśnij Synchronizuj, aby zobaczyć moduł na liście.",
                    anulowanie)
                .ConfigureAwait(true);

            // Kupiony modul znika z oferty - pobieramy ja ponownie.
            if (MoznaDokupicModul)
            {
                await PobierzOferteAsync(anulowanie).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Wspólna ścieżka po udanym kupnie: nowa pozycja licencji i powiadomienie okna.
        /// Awaria odświeżenia nie cofa faktu kupna (jak przedłużenie/pakiet).
        /// </summary>
        private async Task OdswiezPoZaplacieAsync(
            string? komunikatSukcesu,
            string zdanieBezSukcesu,
            string dopisek,
            CancellationToken anulowanie)
        {
            // The purchase already succeeded here, so a failed refresh still reports success and
            // only adds a hint to synchronize.
            try
            {
                var pozycje = await _zrodlo.PobierzAsync(wymusSynchronizacje: true, anulowanie).ConfigureAwait(true);
                var nowa = ZnajdzTaSama(pozycje);
                if (nowa != null)
                {
                    // When the license is not found the old card stays, but Odswiezono still
                    // fires.
                    Pozycja = nowa;
                }

                Odswiezono?.Invoke(this, EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                // Example: "Opłacono. " becomes "Opłacono. Naciśnij Synchronizuj, ...". TrimEnd
                // keeps this to a single space. A blank success message is replaced by
                // zdanieBezSukcesu.
                KomunikatJestDobry = true;
                Komunikat = string.IsNullOrWhiteSpace(komunikatSukcesu)
                    ? zdanieBezSukcesu
                    : komunikatSukcesu.TrimEnd() + " " + dopisek;
            }
        }

        /// <summary>Moduł z oferty po kodzie (bez rozróżnienia wielkości liter).</summary>
        private ModulDoKupienia? ZnajdzModul(string? kod)
        {
            if (string.IsNullOrWhiteSpace(kod))
            {
                return null;
            }

            foreach (var modul in _moduly)
            {
                // The incoming code is trimmed but the module code is not. The comparison ignores
                // case, and the first match wins.
                if (string.Equals(modul.Kod, kod.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return modul;
                }
            }

            return null;
        }

        /// <summary>
        /// Czy funkcja o tym kodzie nalezy juz do licencji.
        /// </summary>
        private bool FunkcjaWLicencji(string kod)
        {
            foreach (var f in Pozycja.Funkcje)
            {
                // Only the first function with a matching code (case ignored) decides. It counts
                // as in the license unless its state is PozaLicencja.
                if (string.Equals(f.Kod, kod, StringComparison.OrdinalIgnoreCase))
                {
                    return ZdaniaFunkcji.StanWLicencji(f, Pozycja) != StanFunkcji.PozaLicencja;
                }
            }
            return false;
        }

        /// <summary>
        /// Identyfikacja "tej samej licencji": po kluczu albo, dla licencji bez
        /// klucza, po nazwie programu.
        /// </summary>
        private PozycjaLicencji? ZnajdzTaSama(IReadOnlyList<PozycjaLicencji> pozycje)
        {
            // Matching uses the current key, ignoring case. Licenses without a key match on the
            // exact program name, so two keyless entries of one program cannot be told apart. The
            // first match is returned.
            var maKlucz = !string.IsNullOrWhiteSpace(_pozycja.Klucz);
            foreach (var p in pozycje)
            {
                var pasuje = maKlucz
                    ? string.Equals(p.Klucz, _pozycja.Klucz, StringComparison.OrdinalIgnoreCase)
                    : string.Equals(p.NazwaProgramu, _pozycja.NazwaProgramu, StringComparison.Ordinal);
                if (pasuje)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Trwa depends on all four commands, so it is announced on every change.
        /// </summary>
        private void PoZmianieTrwania(object? nadawca, EventArgs e)
        {
            Zglos(nameof(Trwa));
            Synchronizuj.OdswiezDostepnosc();
            Zaplac.OdswiezDostepnosc();
            DokupPakiet.OdswiezDostepnosc();
            DokupModul.OdswiezDostepnosc();
        }
    }
}
