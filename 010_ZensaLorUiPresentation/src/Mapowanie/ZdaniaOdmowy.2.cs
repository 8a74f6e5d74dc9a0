/*
 * Turns raw server refusal text into Polish user messages for three contexts: key entry,
 * synchronization and activation. Each public method first classifies the text with Rozpoznaj, a
 * keyword matcher that returns one RodzajOdmowy, and then picks that context's sentence, so the
 * same kind can read differently per context. A kind that a context has no case for falls to
 * Nierozpoznana, which echoes the server's own text. The class holds no state, so its methods can
 * be called in any order.
 */
using System;
using System.Text.RegularExpressions;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    public static class ZdaniaOdmowy
    {
        /// <summary>
        /// Nierozpoznana builds the same sentence from its own literals, so editing this constant
        /// does not change that output.
        /// </summary>
        public const string SprobujPonownie =
            "Spróbuj ponownie lub zrestartuj aplikację.";

        /// <summary>
        /// All three public mappers return this whenever Rozpoznaj reports ProgramNieRozpoznany, so
        /// the wording is identical in every context.
        /// </summary>
        public const string ProgramNieRozpoznany =
            "Serwer licencji nie rozpoznał tej kopii programu. Spróbuj ponownie lub zrestartuj aplikację. Jeśli to nie pomoże, napisz na pomoc@wsparcie.example.";

        /// <summary>
        /// Message for a rejected license key. Only five kinds have their own sentence here, so a
        /// rate-limit or NIP refusal reaches the default and shows the server text. Example:
        /// "License key not found" lowercases to text containing "not found", matches no earlier
        /// keyword, and yields the typo hint.
        /// </summary>
        public static string Klucz(string zSerwera)
        {
            var wynik = Rozpoznaj(zSerwera);
            switch (wynik)
            {
                case RodzajOdmowy.NieznanyKlucz:
                    return "Nie rozpoznajemy tego klucza. Sprawdź, czy nie ma w nim literówki — "
                        + "najłatwiej wkleić go wprost z wiadomości, którą od nas dostałeś.";

                case RodzajOdmowy.BrakStanowisk:
                    return "Ten klucz jest już wykorzystany na maksymalnej liczbie komputerów. "
                        + "Stanowiska zwalniamy po naszej stronie — napisz na pomoc@wsparcie.example, "
                        + "a przeniesiemy licencję na ten komputer.";

                case RodzajOdmowy.Wygasla:
                    return "Ten klucz należy do licencji, której okres ważności już minął. " +
                        "Napisz do nas, jeśli uważasz, że to pomyłka.";

                case RodzajOdmowy.NipNiezgodny:
                    return "Ten klucz należy do licencji rozliczanej na inną firmę niż ta, na której "
                        + "bazie pracuje program. Sprawdź, czy otworzyłeś właściwy podmiot i czy klucz "
                        + "jest tym, który dostałeś dla tej firmy.";

                case RodzajOdmowy.ProgramNieRozpoznany:
                    return ProgramNieRozpoznany;

                default:
                    return Nierozpoznana(zSerwera, "Serwer odrzucił ten klucz");
            }
        }

        /// <summary>
        /// Message for a refused license refresh. BrakNipu shares a sentence with NipNieprawidlowy,
        /// and BrakBazyLubProgramu shares one with Niezgodnosc; BrakStanowisk has no case here and
        /// reaches the default.
        /// </summary>
        public static string Synchronizacja(string zSerwera)
        {
            var wynik = Rozpoznaj(zSerwera);
            switch (wynik)
            {
                case RodzajOdmowy.ZaDuzoProb:
                    // If the refusal carries a wait time, the sentence names it, so "retry after
                    // 90 s" becomes "2 min"; otherwise a generic wait hint is used.
                    var za = CzasOczekiwania(zSerwera);
                    return za != null
                        ? "Zbyt wiele prób w krótkim czasie. Kliknij Synchronizuj ponownie za " + za + " - to ograniczenie mija samo, nie trzeba nic zgłaszać."
                        : "Zbyt wiele prób w krótkim czasie. Odczekaj chwilę i kliknij Synchronizuj jeszcze raz - to ograniczenie mija samo.";

                case RodzajOdmowy.NipNiezgodny:
                    return "Ta licencja jest przypisana do innej firmy niż ta, na której bazie pracuje "
                        + "program. Sprawdź, czy otworzyłeś właściwy podmiot - a jeśli licencja ma obejmować także tę firmę, napisz na pomoc@wsparcie.example i podaj klucz licencji.";

                case RodzajOdmowy.NipNieprzypisany:
                    return "Ten komputer nie jest jeszcze aktywowany na firmę, w której bazie pracuje "
                        + "program. Kliknij „Aktywuj ten komputer” - firma dopisze się do licencji i "
                        + "synchronizacja przejdzie.";

                case RodzajOdmowy.BrakNipu:
                case RodzajOdmowy.NipNieprawidlowy:
                    return "Ta licencja jest rozliczana na NIP firmy, a serwer nie dostał numeru, "
                        + "którym mógłby ją rozliczyć. Uzupełnij albo popraw NIP w danych firmy w "
                        + "programie, na którego bazie pracujesz, a potem otwórz panel licencji jeszcze raz.";

                case RodzajOdmowy.LimitNipow:
                    return "Ta licencja obsługuje już tyle firm, na ile została kupiona. Żeby dodać "
                        + "kolejną, napisz na pomoc@wsparcie.example - zwolnimy miejsce po nieużywanej firmie "
                        + "albo podpowiemy, który poziom licencji wybrać.";

                case RodzajOdmowy.Wygasla:
                    return "Okres ważności tej licencji minął, a synchronizacja tego nie zmieni. "
                        + "Przedłuż licencję, żeby wrócić do pracy.";

                case RodzajOdmowy.NieznanyKlucz:
                    return "Serwer nie rozpoznaje licencji zapisanej w tym programie. Zgłoś to nam "
                        + "przyciskiem Zgłoś błąd - w zgłoszeniu jest wszystko, czego potrzebujemy.";

                case RodzajOdmowy.BrakBazyLubProgramu:
                case RodzajOdmowy.Niezgodnosc:
                    return "Serwer nie potwierdził licencji dla tego programu i tej bazy. To "
                        + "ustawienie po naszej stronie - skopiuj dane do zgłoszenia i napisz do nas.";

                case RodzajOdmowy.ProgramNieRozpoznany:
                    return ProgramNieRozpoznany;

                default:
                    return Nierozpoznana(zSerwera, "Serwer odmówił odświeżenia licencji");
            }
        }

        /// <summary>
        /// Message for a refused machine activation. The optional kod is checked before any text
        /// matching, so a clock code wins even when the text would match another kind; a null or
        /// any other kod leaves classification to Rozpoznaj.
        /// </summary>
        public static string Aktywacja(string zSerwera, string kod = null)
        {
            // Non-blank server text, trimmed at the end, stays as the first sentence and the clock
            // advice is appended; blank text is replaced by a default first sentence.
            if (kod == "SYSTEM_TIME_INVALID")
            {
                return (string.IsNullOrWhiteSpace(zSerwera)
                           ? "Data lub godzina na tym komputerze jest niepoprawna."
                           : zSerwera.TrimEnd())
                       + " Aktywacja zaczeka, aż zegar będzie poprawny - ustaw datę i godzinę i "
                       + "spróbuj ponownie.";
            }

            // Unlike the clock case, non-blank server text is returned unchanged with nothing
            // appended; only blank text gets the built-in lock message.
            if (kod == "CLOCK_CHANGE_LOCKED")
            {
                return string.IsNullOrWhiteSpace(zSerwera)
                    ? "Licencja na tym komputerze jest zablokowana po wykryciu zmiany czasu, więc aktywacja nie jest "
                        + "możliwa. Zdjęcie blokady wymaga naszej decyzji: napisz na pomoc@wsparcie.example."
                    : zSerwera;
            }

            var wynik = Rozpoznaj(zSerwera);

            switch (wynik)
            {
                case RodzajOdmowy.ZaDuzoProb:
                    // Same wait-time rule as in Synchronizacja, with activation wording.
                    var za = CzasOczekiwania(zSerwera);
                    return za != null
                        ? "Zbyt wiele prób aktywacji w krótkim czasie. Spróbuj ponownie za "
                            + za + " — to ograniczenie mija samo, nie trzeba nic zgłaszać."
                        : "Zbyt wiele prób aktywacji w krótkim czasie. Odczekaj chwilę i spróbuj "
                            + "ponownie — to ograniczenie mija samo.";

                case RodzajOdmowy.BrakStanowisk:
                    return "Wszystkie stanowiska tej licencji są zajęte. Zwolnieniem stanowiska "
                        + "zajmuje się serwisant — napisz na pomoc@wsparcie.example i podaj, który komputer "
                        + "zwolnić; przeniesiemy licencję po naszej stronie.";

                case RodzajOdmowy.NieznanyKlucz:
                    return "Serwer nie rozpoznaje licencji przypisanej do tego programu. Zgłoś to "
                        + "nam przyciskiem Zgłoś błąd - w zgłoszeniu jest wszystko, czego potrzebujemy.";

                case RodzajOdmowy.Wygasla:
                    return "Licencja wygasła, więc nie da się na niej aktywować kolejnego komputera. "
                        + "Przedłuż licencję i spróbuj ponownie.";

                // Here BrakNipu and NipNieprawidlowy get separate sentences: one says the number
                // was not read, the other that the server rejected it.
                case RodzajOdmowy.BrakNipu:
                    return "Ta licencja jest rozliczana na NIP firmy, a program nie odczytał go z "
                        + "danych podmiotu. Uzupełnij NIP w danych firmy w programie, na którego "
                        + "bazie pracujesz, a potem otwórz panel licencji jeszcze raz. NIP-u nie da "
                        + "się wpisać w panelu — licencja ma być rozliczana na firmę z bazy, a nie "
                        + "na numer przepisany z pamięci.";

                case RodzajOdmowy.NipNieprawidlowy:
                    return "Program odczytał NIP z danych firmy, ale serwer go nie przyjął — numer "
                        + "jest niepełny albo zapisany w postaci, której nie rozpoznajemy. Popraw "
                        + "NIP w danych firmy w programie, na którego bazie pracujesz, a potem otwórz "
                        + "panel licencji jeszcze raz.";

                case RodzajOdmowy.LimitNipow:
                    return "Ta licencja obsługuje już tyle firm, na ile została kupiona. Żeby dodać "
                        + "kolejną, napisz na pomoc@wsparcie.example — zwolnimy miejsce po nieużywanej "
                        + "firmie albo podpowiemy, który poziom licencji wybrać.";

                case RodzajOdmowy.NipNieprzypisany:
                    return "Serwer nie dopisał tej firmy do licencji przy aktywacji. Napisz na "
                        + "pomoc@wsparcie.example i podaj klucz licencji - dopiszemy firmę po naszej stronie.";

                case RodzajOdmowy.NipNiezgodny:
                    return "NIP firmy z tej bazy nie zgadza się z firmą, na którą licencja jest "
                        + "rozliczana. Sprawdź, czy program pracuje na właściwym podmiocie. Jeśli NIP "
                        + "firmy się zmienił albo licencja ma objąć także tę firmę, napisz na pomoc@wsparcie.example "
                        + "i podaj klucz licencji.";

                case RodzajOdmowy.BrakBazyLubProgramu:
                    return "Program nie podał serwerowi, w której bazie pracuje. To usterka po "
                        + "naszej stronie, nie po Twojej — skopiuj dane do zgłoszenia i napisz do nas.";

                case RodzajOdmowy.Niezgodnosc:
                    return "Ta licencja nie obejmuje programu, w którym próbujesz jej użyć. Napisz na "
                        + "pomoc@wsparcie.example — sprawdzimy, co jest przypisane do Twojego konta.";

                case RodzajOdmowy.ProgramNieRozpoznany:
                    return ProgramNieRozpoznany;

                default:
                    return Nierozpoznana(zSerwera, "Serwer odmówił aktywacji tego komputera");
            }
        }

        /// <summary>Czy serwer odrzucil aktywacje dlatego, ze firma nie podala NIP-u.</summary>
        public static bool CzyBrakNipu(string zSerwera) => Rozpoznaj(zSerwera) == RodzajOdmowy.BrakNipu;

        /// <summary>
        /// Odmowa nieujeta przez wzorce: pokazuje realny tekst serwera.
        /// </summary>
        private static string Nierozpoznana(string zSerwera, string wstep)
        {
            // Non-blank text is quoted after the lead-in, so wstep "Serwer odrzucił ten klucz" and
            // text "X" give "Serwer odrzucił ten klucz: X. Spróbuj ponownie…". Null, empty or
            // whitespace text gives the lead-in plus "bez podania powodu" and a request to send
            // report data.
            if (!string.IsNullOrWhiteSpace(zSerwera))
                return wstep + ": " + zSerwera + ". Spróbuj ponownie lub zrestartuj aplikację.";

            return wstep + " bez podania powodu. Spróbuj ponownie lub zrestartuj aplikację. " +
                   "Jeśli to nie pomoże, skopiuj dane do zgłoszenia i napisz do nas.";
        }

        /// <summary>
        /// The kinds Rozpoznaj can return; Nierozpoznana is the result when no keyword matches, and
        /// the public mappers switch on these values.
        /// </summary>
        private enum RodzajOdmowy
        {
            Nierozpoznana,
            NieznanyKlucz,
            BrakStanowisk,
            Wygasla,
            BrakNipu,
            NipNieprawidlowy,
            LimitNipow,
            NipNieprzypisany,
            NipNiezgodny,
            BrakBazyLubProgramu,
            Niezgodnosc,
            ZaDuzoProb,
            ProgramNieRozpoznany
        }

        /// <summary>
        /// Czyta czas oczekiwania prosto z odmowy serwera.
        /// </summary>
        private static string CzasOczekiwania(string zSerwera)
        {
            // Null or blank text has no wait time, so callers use their generic wording.
            if (string.IsNullOrWhiteSpace(zSerwera))
                return null;

            // Looks for "retry after N s" in any letter case and uses the first match. A number
            // too large for int fails TryParse and zero is rejected; both return null, as a
            // missing match does.
            var dopasowanie = Regex.Match(zSerwera, @"retry after (\d+) s", RegexOptions.IgnoreCase);
            if (!dopasowanie.Success || !int.TryParse(dopasowanie.Groups[1].Value, out var sekund) || sekund <= 0)
                return null;

            // Under a minute the seconds are shown as they are, so 45 gives "45 s".
            if (sekund < 60)
                return sekund + " s";

            // From one minute up, seconds round up to whole minutes: 60 gives 1 and the word
            // "minutę", 90 gives ceil(1.5) = 2 and "2 min", and 121 gives "3 min".
            var minut = (int)Math.Ceiling(sekund / 60.0);
            return minut == 1 ? "minutę" : minut + " min";
        }

        /// <summary>
        /// Classifies refusal text by substring checks on the lowercased text. The first check that
        /// matches wins, so the order below settles overlaps. Null becomes empty text and ends as
        /// Nierozpoznana. Substrings also match inside longer words, so "max" matches in "maximum".
        /// </summary>
        private static RodzajOdmowy Rozpoznaj(string zSerwera)
        {
            // Wielkosc liter w odmowach serwera bywa rozna - sprowadzamy tekst do jednej formy.
            var tekst = zSerwera?.ToLowerInvariant() ?? string.Empty;

            // Rate limiting is checked first, so a rate-limit text that also mentions a key or a
            // NIP is still treated as a wait.
            if (tekst.Contains("too many requests"))
                return RodzajOdmowy.ZaDuzoProb;

            if (tekst.Contains("authentication failed") || tekst.Contains("auth_error"))
                return RodzajOdmowy.ProgramNieRozpoznany;

            if (tekst.Contains("databasename") || tekst.Contains("insertprogram"))
                return RodzajOdmowy.BrakBazyLubProgramu;

            // NIP texts are sorted by a second keyword, checked in this order: required, limit,
            // mismatch, not assigned, invalid or format. A NIP text with none of them leaves the
            // block for the general checks, so "NIP expired" becomes Wygasla. Because this block
            // comes earlier, "NIP limit" gives LimitNipow rather than BrakStanowisk.
            if (tekst.Contains("nip"))
            {
                // Brak numeru NIP, serwer rozlicza licencje na NIP i nie umie tego zrobic.
                if (tekst.Contains("required"))
                    return RodzajOdmowy.BrakNipu;
                // Za duzo NIP-ow na jednej licencji.
                if (tekst.Contains("limit"))
                    return RodzajOdmowy.LimitNipow;
                // Firma przypieta do licencji jest inna niz ta, na ktora wskazuje baza.
                if (tekst.Contains("does not match") || tekst.Contains("mismatch"))
                    return RodzajOdmowy.NipNiezgodny;
                if (tekst.Contains("not assigned"))
                    return RodzajOdmowy.NipNieprzypisany;
                // Numer jest po prostu zly - inna kategoria niz 'nie znamy tego klucza'.
                if (tekst.Contains("invalid") || tekst.Contains("format"))
                    return RodzajOdmowy.NipNieprawidlowy;
            }

            // This runs before the seat keywords, so a not-compatible text that mentions
            // activation is not read as a seat shortage.
            if (tekst.Contains("not compatible"))
                return RodzajOdmowy.Niezgodnosc;

            // Broad match: any remaining text containing activation, limit or max counts as no
            // free seats, so "Maximum activations reached" lands here ahead of the expiry and
            // not-found checks.
            if (tekst.Contains("activation") || tekst.Contains("limit") || tekst.Contains("max"))
                return RodzajOdmowy.BrakStanowisk;

            if (tekst.Contains("expired") || tekst.Contains("wygas"))
                return RodzajOdmowy.Wygasla;

            // A bare "invalid" reaches this check only when no NIP keyword matched, so it reads as
            // an unknown key.
            if (tekst.Contains("not found") || tekst.Contains("invalid") || tekst.Contains("nie znaleziono"))
                return RodzajOdmowy.NieznanyKlucz;

            // Anything else, including null or empty text, is unrecognized and sends the mappers
            // to Nierozpoznana.
            return RodzajOdmowy.Nierozpoznana;
        }
    }
}
