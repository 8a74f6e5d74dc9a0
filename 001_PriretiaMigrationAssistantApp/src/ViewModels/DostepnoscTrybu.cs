namespace Priretia.MigrationAssistant.App.ViewModels
{
    /// <summary>
    /// Dostępność i nazewnictwo trybów pracy — osobno od okna, żeby da się było sprawdzić
    /// (test) bez otwierania WPF.
    /// </summary>
    public static class DostepnoscTrybu
    {
        /// <summary>Widok serwisanta nie jest jeszcze udostępniony.</summary>
        public const bool SerwisantDostepny = false;

        /// <summary>
        /// The reason text goes with SerwisantDostepny and only makes sense while that flag is
        /// false.
        /// </summary>
        public const string PowodNiedostepnosci =
            "Pełny widok serwisanta jest jeszcze w przygotowaniu — program pracuje w widoku prostym.";

        /// <summary>
        /// Tryb dopuszczony do pracy — dopóki widok serwisanta nie jest udostępniony,
        /// zawsze widok klienta.
        /// </summary>
        public static TrybPracy Dozwolony(TrybPracy tryb)
            => TrybPracy.Klient;
    }

    /// <summary>
    /// Co zmienia się na widoku klienta, a co na serwisanta. Prezentacja trybu pracy —
    /// logika zadań się NIE zmienia.
    /// </summary>
    public sealed class TrybUi
    {
        /// <summary>
        /// The constructor is private, so the only instances are the two shared ones below.
        /// </summary>
        private TrybUi(TrybPracy tryb) => Tryb = tryb;

        public static TrybUi Dla(TrybPracy tryb)
            => tryb != TrybPracy.Klient ? Serwisanta : Klienta;

        public TrybPracy Tryb { get; }
        /// <summary>
        /// The flag compares against Serwisant, while Dla tests for not-Klient; for another mode
        /// Dla hands out Serwisanta, whose Tryb is Serwisant.
        /// </summary>
        public bool Serwis => Tryb == TrybPracy.Serwisant;

        // Elementy serwisowe — widoczne tylko w trybie serwisanta.
        public bool PokazPlan => Serwis;
        public bool PokazProfile => Serwis;
        public bool PokazSymulacje => Serwis;
        public bool PokazIdentyfikatory => Serwis;
        public bool PokazStatusSfery => Serwis;
        public bool PokazWykluczonych => Serwis;
        public bool PokazNarzedziaSerwisowe => Serwis;

        /// <summary>Nazwa bieżącego trybu (pasek tytułu, podpis trybu).</summary>
        public string Nazwa => Serwis ? "Serwisant" : "Klient";

        /// <summary>Nazwa rozwinięta trybu.</summary>
        public string NazwaPelna => Serwis ? "Tryb serwisanta PRIDEFEN" : "Przegląd danych przed migracją";

        /// <summary>Nadtytuł okna.</summary>
        public string PlakietkaEtapu => Serwis ? "ETAP I · PORZĄDKOWANIE GT" : "PRZEGLĄD DANYCH";

        /// <summary>Nagłówek mapy zadań.</summary>
        public string NaglowekKatalogu => Serwis ? "KATALOG ZADAŃ" : "CO SPRAWDZIĆ";

        /// <summary>Nagłówek obszaru opisu zadania.</summary>
        public string NaglowekZadania => Serwis ? "ZADANIE" : "SPRAWDZENIE";

        /// <summary>Nagłówek rolki parametrów.</summary>
        public string NaglowekParametrow => Serwis ? "PARAMETRY" : "USTAWIENIA";

        /// <summary>Nagłówek dziennika / raportu.</summary>
        public string NaglowekDziennika => Serwis ? "DZIENNIK PRZEBIEGU" : "CO SIĘ STAŁO";

        /// <summary>Etykieta przycisku analizy.</summary>
        public string EtykietaAnalizuj => Serwis ? "Uruchom zadanie" : "Sprawdź dane";

        /// <summary>Etykieta przycisku powrotu.</summary>
        public string EtykietaPowrotu => Serwis ? "← Parametry" : "← Wróć do wyboru";

        /// <summary>Eksport raportu — na kliencie nazywa rzecz, którą dostanie.</summary>
        public string EtykietaEksportu => Serwis ? "Eksport XLSX" : "Zapisz raport XLSX";

        /// <summary>Eksport raportu wykonania — na kliencie wprost: raport dla serwisanta.</summary>
        public string EtykietaRaportuWykonania => Serwis ? "Eksport XLSX" : "Zapisz raport dla serwisanta";

        /// <summary>Komunikat po zapisie raportu — po stronie klienta mówi, komu go przekazać.</summary>
        public string KomunikatPoRaporcie(string sciezka)
            => Serwis
                ? "Raport zapisany:" + System.Environment.NewLine + sciezka
                : "Raport zapisany:" + System.Environment.NewLine + sciezka +
                  System.Environment.NewLine + System.Environment.NewLine +
                  "Przekaż ten plik serwisantowi PRIDEFEN — zawiera listę rekordów i to, co się z nimi stało.";

        /// <summary>Przycisk odznaczający wyniki z ostrzeżeniami przed zatwierdzeniem.</summary>
        public string EtykietaOdznaczOstrzezen => Serwis ? "Odznacz ostrzeżenia" : "Odznacz wymagające uwagi";

        /// <summary>Podpowiedź pod mapą przed pierwszym uruchomieniem.</summary>
        public string PodpowiedzStartowa
            => Serwis
                ? "Wybierz zadanie z katalogu po lewej, ustaw parametry i uruchom analizę."
                : "Wybierz po lewej, co sprawdzić w danych. Sprawdzenie tylko czyta bazę — nic nie zostanie zmienione, dopóki sam tego nie zatwierdzisz.";

        /// <summary>Licznik kandydatów — na kliencie mówi, o co chodzi.</summary>
        public string EtykietaKandydatow => Serwis ? "KANDYDATÓW" : "DO POPRAWY";

        /// <summary>Licznik zatwierdzonych — na kliencie bez brzmienia ostatecznej decyzji.</summary>
        public string EtykietaZatwierdzonych => Serwis ? "ZATWIERDZONYCH" : "ZAZNACZONYCH";

        /// <summary>Licznik wyników z ostrzeżeniem.</summary>
        public string EtykietaOstrzezen => Serwis ? "Z OSTRZEŻENIEM" : "WYMAGA UWAGI";

        /// <summary>Stopka kolejki dostosowana do odczytu.</summary>
        public string EtykietaWKolejce => Serwis ? "W KOLEJCE" : "POZOSTAŁO";

        /// <summary>
        /// Etykieta przycisku PRZYJĘCIA DECYZJI (serwisant) / URUCHOMIENIA POPRAWY (klient).
        /// </summary>
        public string EtykietaWykonaj(int zatwierdzonych, bool symulacja)
        {
            // The count is formatted with group separators in the current culture, for example
            // 12345 as "12 345" under Polish settings.
            string ile = zatwierdzonych.ToString("N0",
                System.Globalization.CultureInfo.CurrentCulture);
            if (symulacja)
                return Serwis ? "Symulacja na " + ile + " zatwierdzonych"
                              : "Próba na " + ile + " zaznaczonych";
            return Serwis ? "Wykonaj na " + ile + " zatwierdzonych"
                          : "Popraw " + ile + " zaznaczonych";
        }

        /// <summary>Plakietka symulacji — serwisant dostaje techniczne „SYMULACJA", klient prosty opis.</summary>
        public string PlakietkaSymulacji
            => Serwis ? "SYMULACJA · BEZ ZAPISU" : "TRYB PRÓBNY · BEZ ZAPISU";

        /// <summary>Tekst odpowiedzi „co by było, gdyby" po wykonaniu w symulacji.</summary>
        public string OpisSymulacji
            => Serwis
                ? "Symulacja: zadanie policzyło zmiany, ale nie zapisało w bazie ani jednego wiersza."
                : "Tryb próbny: zobaczyłeś, co program by poprawił — w bazie nic się nie zmieniło.";

        /// <summary>Etykieta liczby zmienionych wierszy w podsumowaniu wyników.</summary>
        public string EtykietaZmienionych(bool symulacja)
        {
            if (symulacja)
                return Serwis ? "DO ZMIANY · SYMULACJA" : "DO POPRAWY · PRÓBA";
            return Serwis ? "ZMIENIONYCH" : "POPRAWIONYCH";
        }

        /// <summary>Nagłówek tabeli wyników analizy — po stronie klienta mówi „co sprawdzono".</summary>
        public string NaglowekAnalizy(System.TimeSpan czas, int przeskanowano)
        {
            // Seconds carry one decimal place, for example 2.345 s shown as "2,3" under Polish
            // settings.
            string sekundy = czas.TotalSeconds.ToString("0.0",
                System.Globalization.CultureInfo.CurrentCulture);
            string reko = przeskanowano.ToString("N0",
                System.Globalization.CultureInfo.CurrentCulture);
            return Serwis
                ? "analiza read-only · " + sekundy + " s · " + reko + " rekordów przeskanowanych"
                : "sprawdzono " + reko + " rekordów w " + sekundy + " s · dane nie zostały zmienione";
        }

        /// <summary>Nadtytuł okna kopii bezpieczeństwa.</summary>
        public string NadtytulKopii => Serwis ? "REGUŁA R5 · KOPIA BAZY" : "KOPIA BEZPIECZEŃSTWA";

        /// <summary>Pytanie w oknie kopii.</summary>
        public string TytulKopii
            => Serwis ? "Potwierdź kopię przed pierwszym zapisem"
                      : "Czy masz kopię bezpieczeństwa bazy?";

        /// <summary>Skąd okno wie o kopii — serwisant poznaje źródło, klient opis ogólny.</summary>
        public string ZrodloKopii
            => Serwis
                ? "Dane odczytano z historii kopii SQL Servera (msdb.dbo.backupset). Potwierdzenie obowiązuje do końca tego uruchomienia — kolejne zadania zapisujące nie zapytają ponownie."
                : "Asystent sprawdził historię kopii na serwerze SQL. Potwierdzenie obowiązuje do zamknięcia programu — kolejne poprawki nie zapytają ponownie.";

        /// <summary>Nagłówek bloku z najświeższą znalezioną kopią.</summary>
        public string OpisZnalezionejKopii(string baza)
            => Serwis
                ? "Ostatnia kopia pełna bazy " + baza + ":"
                : "Ostatnia kopia bazy " + baza + ":";

        /// <summary>Nagłówek ostrzeżenia, gdy w historii msdb nie ma pełnej kopii tej bazy.</summary>
        public string OpisBrakuKopii(string baza)
            => Serwis
                ? "W historii msdb.dbo.backupset NIE MA kopii pełnej bazy " + baza + "."
                : "Asystent nie znalazł żadnej kopii bazy " + baza + " zrobionej przez SQL Server.";

        /// <summary>Na czyją odpowiedzialność idzie potwierdzenie kopii.</summary>
        public string OpisOdpowiedzialnosci
            => Serwis
                ? "Potwierdzasz na własną odpowiedzialność, że kopia istnieje i została sprawdzona."
                : "Potwierdź tylko wtedy, gdy wiesz, że kopia bazy istnieje — na przykład robi ją program do backupu albo administrator. W razie wątpliwości przerwij i zapytaj serwisanta.";

        /// <summary>Tytuł okna kopii.</summary>
        public string TytulOknaKopii
            => Serwis ? "Potwierdzenie kopii bazy" : "Potwierdzenie kopii bezpieczeństwa";

        /// <summary>Etykieta potwierdzenia kopii.</summary>
        public string EtykietaPotwierdzeniaKopii
            => Serwis ? "Tak, kopia jest sprawdzona" : "Tak, kopia istnieje";

        /// <summary>Potwierdzenie kopii zrobionej poza historią SQL Servera.</summary>
        public string EtykietaKopiiPozaHistoria
            => Serwis ? "Tak, mam kopię poza msdb" : "Tak, kopia istnieje";

        /// <summary>Odmowa potwierdzenia kopii.</summary>
        public string EtykietaOdmowyKopii
            => Serwis ? "Nie, przerwij wykonanie" : "Nie, nie zapisuj zmian";

        /// <summary>Plakietka raportu przed uruchomieniem.</summary>
        public string NaglowekAnalizyPrzedStartem
            => Serwis
                ? "analiza nie została jeszcze uruchomiona"
                : "sprawdzenie nie zostało jeszcze uruchomione";

        /// <summary>
        /// The two shared instances hold no mutable state, so any number of views can bind to them.
        /// </summary>
        public static TrybUi Serwisanta { get; } = new TrybUi(TrybPracy.Serwisant);
        public static TrybUi Klienta { get; } = new TrybUi(TrybPracy.Klient);
    }
}
