/*
 * Turns a licence and its features into display rows and Polish sentences for the customer's
 * feature list. Wiersze walks the licence's features, builds each row with Wiersz and puts
 * consumption-billed rows after the rest; a feature whose computed state is out of licence gets no
 * row. Wiersz first works out the shown state and the term (the module's own term or the
 * licence's), fills in the term pastille and sentence, then for consumption rows replaces parts of
 * that with usage, renewal and add-on pack data. Last, it decides whether the pack button appears
 * and whether it is active and primary. Amounts and dates are all formatted through one fixed
 * pl-PL culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Wszystkie zdania, które widzi klient, gdy czyta swoje funkcje: pastylki stanu,
    /// podpisy wskaźników, terminy i jak to się ma do pakietu. Jednym miejscem, żeby
    /// dało się je przejrzeć i poprawić bez czytania ViewModelu.
    ///
    /// Reguła, której pilnujemy: klient nie czyta sum kontrolnych, liczb wykorzystanych
    /// wywołań, segmentów funkcji ani nazw typów. Każde zdanie mówi, co się stanie, i co
    /// z tym zrobić, gdy stanie źle.
    /// </summary>
    public static class ZdaniaFunkcji
    {
        /// <summary>
        /// Shared by every formatter below, so numbers and month names come out in Polish whatever
        /// the machine's current culture is.
        /// </summary>
        private static readonly CultureInfo Polski = new CultureInfo("pl-PL");

        /// <summary>Od tego procenta limit widzimy już jako kończący się.</summary>
        public const double ProgKonczacegoSieLimitu = 75d;

        /// <summary>
        /// Od tego procenta zużycia przycisk pakietu staje się głównym przyciskiem karty
        /// funkcji.
        /// </summary>
        public const double ProgPrzyciskuGlownego = 80d;

        /// <summary>
        /// Set as the footer of every consumption-billed row in UzupelnijZuzycie.
        /// </summary>
        public const string KolejnoscZuzycia = "Najpierw zużywany jest limit z licencji, potem pakiet.";

        /// <summary>
        /// Co pisać zamiast przycisku zakupu, dopóki zakup w panelu nie jest dostępny.
        /// </summary>
        public const string ZakupPoWdrozeniu =
            "Zakup w panelu uruchomimy razem z płatnościami za funkcje i pakiety. Do tego czasu napisz do nas: pomoc@wsparcie.example.";

        public const string ZakupPakietuWPrzegladarce =
            "Pokażemy cenę pakietu, a płatność otworzy się w przeglądarce.";

        public const string PakietTylkoDoCzynnejLicencji =
            "Pakiet dokupisz tylko do czynnej licencji pełnej.";

        public const string PakietNieDlaTejFunkcji =
            "Do tej funkcji nie sprzedajemy pakietów - działa w okresie modułu.";

        /// <summary>
        /// Czy pod tę funkcję wolno dokupić pakiet. Pakiet przyjmuje tylko funkcja z limitem,
        /// która nie działa w okresie modułu.
        /// </summary>
        public static bool FunkcjaPrzyjmiePakiet(PozycjaFunkcji funkcja)
        {
            if (funkcja == null) throw new ArgumentNullException(nameof(funkcja));
            // A feature with its own module term does not take a pack even if it has a limit;
            // UzupelnijDokupPakietu then shows PakietNieDlaTejFunkcji.
            return funkcja.MaLimit && !funkcja.MaTermin;
        }

        /// <summary>
        /// Czy pod tę licencję wolno dokupić pakiet. Kupujemy go tylko do czynnej, pełnej
        /// licencji z kluczem. Demo, zakończonej ani licencji wymagającej nowej nie ruszamy.
        /// </summary>
        public static bool LicencjaPrzyjmiePakiet(PozycjaLicencji licencja)
        {
            if (licencja == null) throw new ArgumentNullException(nameof(licencja));

            // A licence without an end date passes the last check; one with an end date needs at
            // least one day left, so DniDoKonca of 0 or less rejects it even if Zakonczona is
            // false.
            return licencja.MaLicencje
                && !string.IsNullOrWhiteSpace(licencja.Klucz)
                && !licencja.JestDemo
                && !licencja.Zakonczona
                && !licencja.WymagaNowejLicencji
                && (!licencja.WaznaDo.HasValue || licencja.DniDoKonca > 0);
        }

        /// <summary>
        /// Wiersze funkcji do listy "Moje funkcje". Funkcje poza licencją nie trafiają
        /// tutaj nigdy.
        ///
        /// Najpierw funkcje terminowe, potem te rozliczane zużyciem.
        ///
        /// Bez klikalnego przycisku pakietu.
        /// Wersja z przyciskiem to <see cref="Wiersze(PozycjaLicencji, bool)"/>.
        /// </summary>
        public static IReadOnlyList<WierszFunkcji> Wiersze(PozycjaLicencji licencja)
        {
            // Delegates with pack sales off, so pack buttons never become active in this overload.
            return Wiersze(licencja, false);
        }

        public static IReadOnlyList<WierszFunkcji> Wiersze(
            PozycjaLicencji licencja,
            bool zakupPakietuDostepny)
        {
            // A null module check means no expired module ever gets an active "Wznów" button.
            return Wiersze(licencja, zakupPakietuDostepny, null);
        }

        /// <summary>
        /// Wiersze "Moje funkcje" ze wszystkimi regułami: stan, zdanie o terminie,
        /// zużycie limitu i pakiet.
        ///
        /// <paramref name="modulDoKupienia"/> mówi, czy dany moduł da się kupić teraz
        /// od ręki. Bez tego parametru traktujemy, że nie da.
        /// </summary>
        public static IReadOnlyList<WierszFunkcji> Wiersze(
            PozycjaLicencji licencja,
            bool zakupPakietuDostepny,
            Func<string, bool> modulDoKupienia)
        {
            if (licencja == null) throw new ArgumentNullException(nameof(licencja));

            // Two lists make a stable split: Zwykly and Licznik rows keep their input order in the
            // first list, Zuzycie rows keep theirs in the second.
            var dzialajace = new List<WierszFunkcji>();
            var zuzywane = new List<WierszFunkcji>();

            foreach (var funkcja in licencja.Funkcje)
            {
                var wiersz = Wiersz(funkcja, licencja, zakupPakietuDostepny, modulDoKupienia);
                // Wiersz returns null for features out of licence, which are dropped here.
                if (wiersz == null) continue;
                (wiersz.Rodzaj == RodzajWierszaFunkcji.Zuzycie ? zuzywane : dzialajace).Add(wiersz);
            }

            // Appending the consumption rows puts them after the others, e.g. input Zuzycie A,
            // Licznik B, Zwykly C gives B, C, A.
            dzialajace.AddRange(zuzywane);
            return dzialajace;
        }

        public static WierszFunkcji Wiersz(PozycjaFunkcji funkcja, PozycjaLicencji licencja)
        {
            return Wiersz(funkcja, licencja, false);
        }

        public static WierszFunkcji Wiersz(
            PozycjaFunkcji funkcja,
            PozycjaLicencji licencja,
            bool zakupPakietuDostepny)
        {
            return Wiersz(funkcja, licencja, zakupPakietuDostepny, null);
        }

        public static WierszFunkcji Wiersz(
            PozycjaFunkcji funkcja,
            PozycjaLicencji licencja,
            bool zakupPakietuDostepny,
            Func<string, bool> modulDoKupienia)
        {
            if (funkcja == null) throw new ArgumentNullException(nameof(funkcja));
            if (licencja == null) throw new ArgumentNullException(nameof(licencja));

            // The state must be known before anything else, as both pastille and sentence depend
            // on it and an out-of-licence state ends the method with null.
            var stan = StanWLicencji(funkcja, licencja);
            if (stan == StanFunkcji.PozaLicencja) return null;

            // Kind is chosen by billing: tokens with a limit is Zuzycie, a limit alone is Licznik,
            // otherwise Zwykly. Both purchase hints start as the not-yet-available sentence and
            // are replaced further down only when buying is possible.
            var wiersz = new WierszFunkcji(funkcja)
            {
                Stan = stan,
                Rodzaj = funkcja.RozliczanaWTokenach && funkcja.MaLimit
                    ? RodzajWierszaFunkcji.Zuzycie
                    : funkcja.MaLimit ? RodzajWierszaFunkcji.Licznik : RodzajWierszaFunkcji.Zwykly,
                PodpowiedzZakupu = ZakupPoWdrozeniu,
                PodpowiedzDokupPakietu = ZakupPoWdrozeniu
            };

            // Term comes from the module when it has its own, else from the licence.
            var termin = Termin(funkcja, licencja);
            // The term pastille is set first; for consumption rows UzupelnijZuzycie may replace it
            // with the usage pastille, so this order matters.
            var (pastylkaU, tekstU) = PastylkaTerminu(stan, termin.data, termin.dni);
            wiersz.StanPastylki = pastylkaU;
            wiersz.TekstPastylki = tekstU;
            var (zdanieU, wagaU) = ZdanieTerminu(stan, funkcja, termin.data, termin.dni);
            wiersz.ZdanieTerminu = zdanieU;
            wiersz.WagaTerminu = wagaU;

            // Moduł, którego okres minął, dostaje jawny czasownik.
            if (stan == StanFunkcji.Wygasla && funkcja.MaTermin)
            {
                wiersz.NapisAkcji = "Wznów";
                // The base feature never gets an active button; other modules only when the
                // callback, given the feature code, says they can be bought now.
                if (!funkcja.JestPodstawa && modulDoKupienia != null && modulDoKupienia(funkcja.Kod))
                {
                    wiersz.AkcjaAktywna = true;
                    wiersz.PodpowiedzZakupu = "Pokażemy cenę modułu, a płatność otworzy się w przeglądarce.";
                }
            }

            if (wiersz.Rodzaj == RodzajWierszaFunkcji.Zuzycie)
            {
                // Passes the term date from Termin, which for a module with its own term is the
                // module's last day, not the licence's.
                UzupelnijZuzycie(wiersz, funkcja, licencja, stan, termin.data);
            }

            // Consumption rows show the pack area even when pack sales are off; the hint then
            // explains why the button is inactive.
            var pozucie = wiersz.Rodzaj == RodzajWierszaFunkcji.Zuzycie;

            // Funkcja rozliczana zużyciem zawsze pokazuje miejsce na pakiet; pozostałe tylko
            // wtedy, gdy sprzedaż pakietów działa i funkcja pakiet przyjmuje.
            wiersz.PokazDokupPakiet = pozucie || (zakupPakietuDostepny && FunkcjaPrzyjmiePakiet(funkcja));
            if (wiersz.PokazDokupPakiet)
            {
                // Sets whether the button is active and its hint before its primary flag is
                // decided below.
                UzupelnijDokupPakietu(wiersz, funkcja, licencja, stan, zakupPakietuDostepny);

                // Przycisk pakietu jest główny, gdy limit się wyczerpał albo jest blisko progu.
                wiersz.DokupPakietGlowny = funkcja.LimitWykorzystany
                    || (funkcja.ProcentZuzycia.HasValue
                        && funkcja.ProcentZuzycia.Value >= ProgPrzyciskuGlownego);
            }

            return wiersz;
        }

        /// <summary>
        /// Stan pokazany klientowi: wprost ze statusu funkcji, albo z terminu licencji, gdy
        /// status mówi tylko "aktywna" i funkcja nie ma własnego terminu.
        /// </summary>
        public static StanFunkcji StanWLicencji(PozycjaFunkcji funkcja, PozycjaLicencji licencja)
        {
            // Only an active feature without its own term takes its state from the licence; every
            // other status, and any feature with its own term, is shown as it is.
            if (funkcja.Stan != StanFunkcji.Aktywna || funkcja.MaTermin) return funkcja.Stan;

            if (!licencja.WaznaDo.HasValue) return StanFunkcji.Aktywna;
            // Licence days are checked in order: 0 or fewer gives expired, 1 to 7 gives ending
            // soon, e.g. 5 days left shows "Kończy się", 8 shows active.
            if (licencja.DniDoKonca <= 0) return StanFunkcji.Wygasla;
            if (licencja.DniDoKonca <= 7) return StanFunkcji.KonczySie;
            return StanFunkcji.Aktywna;
        }

        /// <summary>
        /// Pastylka funkcji rozliczanej zużyciem, według wykorzystania limitu i pakietu.
        /// </summary>
        public static (StanPanelu pastylka, string tekst) PastylkaZuzycia(PozycjaFunkcji funkcja)
        {
            // Exhausted limit takes priority over percentage: with a pack still running the
            // pastille is a warning, without one it is blocked.
            if (funkcja.LimitWykorzystany)
            {
                return funkcja.DzialaZPakietu
                    ? (StanPanelu.Ostrzezenie, "Działa z pakietu")
                    : (StanPanelu.Zablokowana, "Limit wykorzystany");
            }

            // Only reached when the limit is not exhausted; a missing percentage counts as no
            // warning.
            if (funkcja.ProcentZuzycia.HasValue && funkcja.ProcentZuzycia.Value >= ProgKonczacegoSieLimitu)
                return (StanPanelu.Ostrzezenie, "Limit się kończy");

            return (StanPanelu.Aktywna, "Aktywna");
        }

        /// <summary>Procent wykorzystania w formie do pokazania: "62%".</summary>
        public static string ProcentTekst(PozycjaFunkcji funkcja)
        {
            // Floors rather than rounds, so 62.9 shows as "62%" and a limit is never shown as 100%
            // before it really is; no percentage gives "?".
            return funkcja.ProcentZuzycia.HasValue
                ? ((int)Math.Floor(funkcja.ProcentZuzycia.Value)).ToString(Polski) + "%"
                : "?";
        }

        /// <summary>Podpis pod wskaźnikiem limitu - jedno zdanie.</summary>
        public static string PodpisWskaznika(PozycjaFunkcji funkcja)
        {
            if (funkcja.LimitWykorzystany)
            {
                if (funkcja.DzialaZPakietu) return "Limit wykorzystany, działa pakiet.";
                // A renewal day means a monthly limit, so the sentence says until when it is
                // blocked; without one the limit covers the whole licence period.
                return funkcja.DzienOdnowienia.HasValue
                    ? "Limit wykorzystany do " + Dzien(funkcja.DzienOdnowienia.Value) + "."
                    : "Limit wykorzystany.";
            }

            return funkcja.DzienOdnowienia.HasValue
                ? "Odnowi się " + Dzien(funkcja.DzienOdnowienia.Value) + "."
                : "Limit na cały okres licencji.";
        }

        // -----------------------------------------------------------------
        //  Pastylki i zdania funkcji terminowej
        // -----------------------------------------------------------------

        private static (DateTime? data, int dni) Termin(PozycjaFunkcji funkcja, PozycjaLicencji licencja)
        {
            // A module without a day count gets 0, which the "ending soon" pastille would then
            // show as zero days.
            return funkcja.MaTermin
                ? (funkcja.OstatniDzienModulu, funkcja.PozostaloDniModulu ?? 0)
                : (licencja.WaznaDo, licencja.DniDoKonca);
        }

        private static (StanPanelu pastylka, string tekst) PastylkaTerminu(StanFunkcji stan, DateTime? data, int dni)
        {
            switch (stan)
            {
                case StanFunkcji.KonczySie:
                    return (StanPanelu.Ostrzezenie, "Kończy się za " + OdmianaPolska.Dni(dni));
                case StanFunkcji.Wygasla:
                    // The date is added only when known, e.g. "Wygasła 05.03." followed by the
                    // year.
                    return (StanPanelu.Zablokowana, data.HasValue ? "Wygasła " + Data(data.Value) : "Wygasła");
                case StanFunkcji.CzekaNaPlatnosc:
                    return (StanPanelu.Ostrzezenie, "Czeka na płatność");
                case StanFunkcji.PozaLicencja:
                    return (StanPanelu.Spokoj, "Poza licencją");
                default:
                    return (StanPanelu.Aktywna, "Aktywna");
            }
        }

        private static (string tekst, WagaTekstu waga) ZdanieTerminu(
            StanFunkcji stan,
            PozycjaFunkcji funkcja,
            DateTime? data,
            int dni)
        {
            switch (stan)
            {
                case StanFunkcji.CzekaNaPlatnosc:
                    return ("Dokończ płatność w przeglądarce. Panel sam sprawdzi, kiedy przyjdzie.", WagaTekstu.Zwykla);
                case StanFunkcji.PozaLicencja:
                    return ("Dołączy do tej licencji, bez nowego klucza i bez ponownej aktywacji.", WagaTekstu.Zwykla);
                case StanFunkcji.Wygasla:
                    // Same expired state, different advice: a module with its own term must be
                    // renewed separately and counts from today; a licence-bound feature comes back
                    // with the licence.
                    return (funkcja.MaTermin
                            ? "Nie została przedłużona razem z licencją. Wznowienie liczymy od dziś, dni po terminie przepadają."
                            : "Wygasła razem z licencją. Wróci po przedłużeniu licencji.",
                        WagaTekstu.Alarm);
                default:
                    // Consumption features get their own sentence about the kind of limit, chosen
                    // by whether a renewal day exists, before the generic date sentence below.
                    if (funkcja.RozliczanaWTokenach && funkcja.MaLimit)
                    {
                        var bazowe = funkcja.DzienOdnowienia.HasValue
                            ? "W cenie poziomu, z limitem miesięcznym."
                            : "W cenie poziomu, z limitem na cały okres licencji.";
                        return (data.HasValue
                                ? bazowe + " Ważna do " + Data(data.Value) + "."
                                : bazowe,
                            stan == StanFunkcji.KonczySie ? WagaTekstu.Ostrzezenie : WagaTekstu.Zwykla);
                    }

                    // No date means the feature lives as long as the licence does.
                    if (!data.HasValue) return ("Bez terminu, działa razem z licencją.", WagaTekstu.Zwykla);

                    var tekst = "Ważna do " + Data(data.Value) + ", " + OdmianaPolska.Zostalo(dni) + ". Przedłużysz ją razem z licencją.";

                    // Ending soon raises the weight to a warning; every other state reaching here
                    // stays normal.
                    return (tekst, stan == StanFunkcji.KonczySie ? WagaTekstu.Ostrzezenie : WagaTekstu.Zwykla);
            }
        }

        // -----------------------------------------------------------------
        //  Zużycie tokenów i pakiet dodatkowy
        // -----------------------------------------------------------------

        private static void UzupelnijZuzycie(
            WierszFunkcji wiersz,
            PozycjaFunkcji funkcja,
            PozycjaLicencji licencja,
            StanFunkcji stan,
            DateTime? dataLicencji)
        {
            // Przy wygasłej i czekającej na płatność zostaje pastylka terminu.
            var okreslony = stan == StanFunkcji.Wygasla || stan == StanFunkcji.CzekaNaPlatnosc;

            // The usage pastille replaces the term pastille only when the state is not expired or
            // awaiting payment and usage data is present; otherwise the term pastille stays.
            if (!okreslony && !funkcja.BrakDanych)
            {
                var (pastylka, tekst) = PastylkaZuzycia(funkcja);
                wiersz.StanPastylki = pastylka;
                wiersz.TekstPastylki = tekst;
            }

            var miesieczny = funkcja.DzienOdnowienia.HasValue;
            wiersz.ProcentTekst = ProcentTekst(funkcja);
            // Without server data the header says usage will appear later instead of showing "?".
            wiersz.NaglowekZuzycia = funkcja.BrakDanych
                ? "Zużycie pokażemy po połączeniu z serwerem"
                : "Wykorzystano " + wiersz.ProcentTekst + (miesieczny ? " limitu miesięcznego" : " limitu");

            if (miesieczny)
            {
                var odnowienie = funkcja.DzienOdnowienia.Value;
                // Compares dates only; if the licence ends before the renewal day, e.g. licence to
                // the 10th and renewal on the 15th, the sentence adds ", po przedłużeniu".
                var poPrzedluzeniu = licencja.WaznaDo.HasValue && licencja.WaznaDo.Value.Date < odnowienie.Date;
                wiersz.ZdanieOdnowienia = "odnowi się " + Dzien(odnowienie) + (poPrzedluzeniu ? ", po przedłużeniu" : string.Empty);
            }

            // An exhausted limit with a running pack is a normal note; without a pack it is an
            // alarm saying when the AI features come back.
            if (funkcja.LimitWykorzystany)
            {
                if (funkcja.DzialaZPakietu)
                {
                    wiersz.ZdanieWyczerpania = "Limit miesięczny wykorzystany, teraz zużywany jest pakiet dodatkowy.";
                    wiersz.WagaWyczerpania = WagaTekstu.Zwykla;
                }
                else
                {
                    wiersz.ZdanieWyczerpania = miesieczny
                        ? "Funkcje AI wrócą " + Dzien(funkcja.DzienOdnowienia.Value) + " albo po dokupieniu pakietu."
                        : "Funkcje AI wrócą po dokupieniu pakietu.";
                    wiersz.WagaWyczerpania = WagaTekstu.Alarm;
                }
            }

            // Fills the pack caption from the feature's pack, or the no-pack texts when there is
            // none.
            UzupelnijPakiet(wiersz, funkcja.Pakiet);

            // Same rule as in Wiersz: exhausted, or at least 80% used.
            wiersz.DokupPakietGlowny = funkcja.LimitWykorzystany
                || (funkcja.ProcentZuzycia.HasValue
                    && funkcja.ProcentZuzycia.Value >= ProgPrzyciskuGlownego);
            wiersz.StopkaZuzycia = KolejnoscZuzycia;
        }

        private static void UzupelnijDokupPakietu(
            WierszFunkcji wiersz,
            PozycjaFunkcji funkcja,
            PozycjaLicencji licencja,
            StanFunkcji stan,
            bool zakupPakietuDostepny)
        {
            // Bez sprzedaży pakietów przycisk by prosił o to, czego nie ma.
            if (!zakupPakietuDostepny)
            {
                // Pack sales off: the button stays inactive with the not-yet-available hint.
                wiersz.DokupPakietAktywny = false;
                wiersz.PodpowiedzDokupPakietu = ZakupPoWdrozeniu;
                return;
            }

            // Checked before the licence, so a feature with its own term always gets the sentence
            // that packs are not sold for it.
            if (!FunkcjaPrzyjmiePakiet(funkcja))
            {
                wiersz.DokupPakietAktywny = false;
                wiersz.PodpowiedzDokupPakietu = PakietNieDlaTejFunkcji;
                return;
            }

            // Besides the licence rule, the feature itself must not be expired or awaiting
            // payment.
            var licencjaPrzyjmuje = LicencjaPrzyjmiePakiet(licencja)
                                    && stan != StanFunkcji.Wygasla
                                    && stan != StanFunkcji.CzekaNaPlatnosc;

            wiersz.DokupPakietAktywny = licencjaPrzyjmuje;
            wiersz.PodpowiedzDokupPakietu = wiersz.DokupPakietAktywny
                ? ZakupPakietuWPrzegladarce
                : PakietTylkoDoCzynnejLicencji;
        }

        private static void UzupelnijPakiet(WierszFunkcji wiersz, PakietDodatkowy pakiet)
        {
            // No pack: the sentences tell when a pack is worth buying and how long it lasts.
            if (pakiet == null)
            {
                wiersz.MaPakiet = false;
                wiersz.PodpisPakietu = "Brak pakietu dodatkowego";
                wiersz.ZdanieBrakuPakietu = "Pakiet dokupisz, gdy limit z licencji przestanie wystarczać. Jest ważny 12 miesięcy.";
                wiersz.WagaPakietu = WagaTekstu.Zwykla;
                return;
            }

            wiersz.MaPakiet = true;
            wiersz.UdzialPakietu = pakiet.UdzialWykorzystany;
            // Only an exhausted pack raises the pack weight to an alarm.
            wiersz.WagaPakietu = pakiet.Wyczerpany ? WagaTekstu.Alarm : WagaTekstu.Zwykla;

            string zdanie;
            if (pakiet.MaKwoty)
            {
                // When MaKwoty is true both amounts are read through .Value; an exhausted pack
                // repeats the total, as in "wykorzystano 200,00 zł z 200,00 zł".
                var calosc = Kwota(pakiet.WartoscZl.Value);
                zdanie = pakiet.Wyczerpany
                    ? "wykorzystano " + calosc + " z " + calosc
                    : "zostało " + Kwota(pakiet.PozostaloZl.Value) + " z " + calosc;
            }
            else
            {
                zdanie = pakiet.Wyczerpany ? "pakiet wykorzystany" : "pakiet aktywny";
            }

            // The validity date is appended after a middle dot only when the pack has one.
            wiersz.PodpisPakietu = pakiet.WaznyDo.HasValue
                ? zdanie + " · ważny do " + Data(pakiet.WaznyDo.Value)
                : zdanie;
        }

        // -----------------------------------------------------------------
        //  Formatowanie
        // -----------------------------------------------------------------

        public static string Kwota(decimal kwota)
        {
            // Groups thousands with the culture's separator and always two decimals after a comma,
            // e.g. 1234.5 gives "1 234,50 zł".
            return kwota.ToString("#,0.00", Polski) + " zł";
        }

        public static string Data(DateTime data)
        {
            return data.ToString("dd.MM.yyyy", Polski);
        }

        public static string Dzien(DateTime data)
        {
            // With a day before the full month name, .NET uses the genitive month form, e.g. "5
            // marca", which fits sentences like "odnowi się 5 marca".
            return data.ToString("d MMMM", Polski);
        }
    }
}
