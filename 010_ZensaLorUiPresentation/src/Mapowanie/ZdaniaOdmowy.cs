/*
 * Turns free-text refusals from the license server into Polish sentences for the user. Rozpoznaj
 * lowercases the reply and sorts it into one RodzajOdmowy by substring checks in a fixed order.
 * Klucz, Synchronizacja and Aktywacja each map that kind to their own sentence. Any kind they do
 * not handle goes to Nierozpoznana, which echoes the raw reply. For the too-many-attempts kind,
 * CzasOczekiwania pulls a retry delay out of the same text. Aktywacja checks two exact error codes
 * before it classifies anything, and the class holds no state.
 */
using System;
using System.Text.RegularExpressions;

namespace ZensaLor.Ui.Presentation.Mapowanie;

/// <summary>
/// Zdania odmów serwera licencji. Klasyfikacja idzie po słowach z odpowiedzi serwera; gdy żadne
/// słowo kluczowe nie pasuje, użytkownik dostaje uczciwe zdanie z surową odpowiedzią zamiast
/// zgadywanej przyczyny.
///
/// Kolejność sprawdzeń ma znaczenie, bo odpowiedzi dzielą słowa kluczowe
/// (limit, invalid, not found, expired).
/// </summary>
public static class ZdaniaOdmowy
{
    /// <summary>Końcówka zdań dla odpowiedzi nierozpoznanych.</summary>
    public const string SprobujPonownie = "Spróbuj ponownie lub zrestartuj aplikację.";

    /// <summary>
    /// Zdanie, gdy serwer licencji nie rozpoznał tej kopii programu.
    /// </summary>
    public const string ProgramNieRozpoznany
        = "Serwer licencji nie rozpoznał tej kopii programu. Spróbuj ponownie lub zrestartuj "
          + "aplikację. Jeśli to nie pomoże, napisz na pomoc@wsparcie.example.";

    /// <summary>Zdanie do odmowy sprawdzania klucza. Nieznana odpowiedź mówi prawdę zamiast zgadywać.</summary>
    public static string Klucz(string? zSerwera) => Rozpoznaj(zSerwera) switch
    {
        RodzajOdmowy.NieznanyKlucz
            => "Nie rozpoznajemy tego klucza. Sprawdź, czy nie ma w nim literówki - najłatwiej "
               + "wkleić go wprost z wiadomości, którą od nas dostałeś.",
        RodzajOdmowy.BrakStanowisk
            => "Ten klucz jest już wykorzystany na maksymalnej liczbie komputerów. Stanowiska "
               + "zwalniamy po naszej stronie - napisz na pomoc@wsparcie.example, a przeniesiemy "
               + "licencję na ten komputer.",
        RodzajOdmowy.Wygasla
            => "Ten klucz należy do licencji, której okres ważności już minął. Napisz do nas, "
               + "jeśli uważasz, że to pomyłka.",
        RodzajOdmowy.NipNiezgodny
            => "Ten klucz należy do licencji rozliczanej na inną firmę niż ta, na której bazie "
               + "pracuje program. Sprawdź, czy otworzyłeś właściwy podmiot i czy klucz jest tym, "
               + "który dostałeś dla tej firmy.",
        RodzajOdmowy.ProgramNieRozpoznany
            => ProgramNieRozpoznany,
        _ => Nierozpoznana(zSerwera, "Serwer odrzucił ten klucz")
    };

    /// <summary>Zdanie do odmowy odświeżenia licencji.</summary>
    public static string Synchronizacja(string? zSerwera)
    {
        // Classification is done once here, so all the cases below agree with what CzyBrakNipu and
        // the other entry points would report for the same reply.
        var rodzaj = Rozpoznaj(zSerwera);

        switch (rodzaj)
        {
            // Gdy serwer podał czas odblokowania, zdanie go powtarza.
            case RodzajOdmowy.ZaDuzoProb:
                // Null means the reply had no usable "retry after N s" part, so the sentence drops
                // the time and stays generic.
                var czas = CzasOczekiwania(zSerwera);
                return czas is null
                    ? "Zbyt wiele prób w krótkim czasie. Odczekaj chwilę i kliknij Synchronizuj "
                      + "jeszcze raz - to ograniczenie mija samo."
                    : "Zbyt wiele prób w krótkim czasie. Kliknij Synchronizuj ponownie za " + czas
                      + " - to ograniczenie mija samo, nie trzeba nic zgłaszać.";

            // The NIP kinds come from the nested checks under "nip" in Rozpoznaj, so they are only
            // reached when the reply mentions a NIP.
            case RodzajOdmowy.NipNiezgodny:
                return "Ta licencja jest przypisana do innej firmy niż ta, na której bazie pracuje "
                       + "program. Sprawdź, czy otworzyłeś właściwy podmiot - a jeśli licencja ma "
                       + "obejmować także tę firmę, napisz na pomoc@wsparcie.example i podaj klucz licencji.";
            case RodzajOdmowy.NipNieprzypisany:
                return "Ten komputer nie jest jeszcze aktywowany na firmę, w której bazie pracuje "
                       + "program. Kliknij „Aktywuj ten komputer” - firma dopisze się do licencji "
                       + "i synchronizacja przejdzie.";
            // Here BrakNipu and NipNieprawidlowy share one sentence, while Aktywacja gives each
            // its own.
            case RodzajOdmowy.BrakNipu:
            case RodzajOdmowy.NipNieprawidlowy:
                return "Ta licencja jest rozliczana na NIP firmy, a serwer nie dostał numeru, którym "
                       + "mógłby ją rozliczyć. Uzupełnij albo popraw NIP w danych firmy w programie, "
                       + "na którego bazie pracujesz, a potem otwórz panel licencji jeszcze raz.";
            case RodzajOdmowy.LimitNipow:
                return "Ta licencja obsługuje już tyle firm, na ile została kupiona. Żeby dodać "
                       + "kolejną, napisz na pomoc@wsparcie.example - zwolnimy miejsce po nieużywanej "
                       + "firmie albo podpowiemy, który poziom licencji wybrać.";

            case RodzajOdmowy.Wygasla:
                return "Okres ważności tej licencji minął, a synchronizacja tego nie zmieni. Przedłuż licencję, żeby wrócić do pracy.";
            case RodzajOdmowy.NieznanyKlucz:
                return "Serwer nie rozpoznaje licencji zapisanej w tym programie. Zgłoś to nam "
                       + "przyciskiem Zgłoś błąd - w zgłoszeniu jest wszystko, czego potrzebujemy.";

            // Missing database or program name and an incompatible program share one sentence
            // during synchronization.
            case RodzajOdmowy.BrakBazyLubProgramu:
            case RodzajOdmowy.Niezgodnosc:
                return "Serwer nie potwierdził licencji dla tego programu i tej bazy. To ustawienie "
                       + "po naszej stronie - skopiuj dane do zgłoszenia i napisz do nas.";
            case RodzajOdmowy.ProgramNieRozpoznany:
                return ProgramNieRozpoznany;

            // This catches Nierozpoznana and also every kind without its own case above, such as
            // BrakStanowisk. Those replies therefore reach the user as raw server text.
            default:
                return Nierozpoznana(zSerwera, "Serwer odmówił odświeżenia licencji");
        }
    }

    /// <summary>
    /// Zdanie po nieudanej aktywacji. Kod błędu zegara, gdy jest podany, wyprzedza klasyfikację
    /// odpowiedzi serwera.
    /// </summary>
    public static string Aktywacja(string? zSerwera, string? kod = null)
    {
        // The code is compared exactly and case-sensitively, and it wins over whatever the reply
        // text says.
        if (kod == "SYSTEM_TIME_INVALID")
        {
            // TrimEnd removes trailing whitespace from the server text, because the appended
            // sentence begins with its own space.
            return (string.IsNullOrWhiteSpace(zSerwera) ? "Data lub godzina na tym komputerze jest niepoprawna." : zSerwera.TrimEnd())
                   + " Aktywacja zaczeka, aż zegar będzie poprawny - ustaw datę i godzinę i spróbuj ponownie.";
        }

        // Licencja zablokowana po wykryciu zmiany czasu - treść serwera ma pierwszeństwo.
        if (kod == "CLOCK_CHANGE_LOCKED")
        {
            // Only non-blank server text is used, and it is returned unchanged with nothing added.
            if (!string.IsNullOrWhiteSpace(zSerwera))
            {
                return zSerwera;
            }

            return "Licencja na tym komputerze jest zablokowana po wykryciu zmiany czasu, więc "
                   + "aktywacja nie jest możliwa. Zdjęcie blokady wymaga naszej decyzji: "
                   + "napisz na pomoc@wsparcie.example.";
        }

        // Only activation failures without either special code reach the shared classification.
        var rodzaj = Rozpoznaj(zSerwera);

        switch (rodzaj)
        {
            case RodzajOdmowy.ZaDuzoProb:
                var czas = CzasOczekiwania(zSerwera);
                return czas is null
                    ? "Zbyt wiele prób aktywacji w krótkim czasie. Odczekaj chwilę i spróbuj ponownie "
                      + "- to ograniczenie mija samo."
                    : "Zbyt wiele prób aktywacji w krótkim czasie. Spróbuj ponownie za " + czas
                      + " - to ograniczenie mija samo, nie trzeba nic zgłaszać.";
            // BrakStanowisk matches any reply containing "activation", "limit" or "max" that no
            // earlier check caught.
            case RodzajOdmowy.BrakStanowisk:
                return "Wszystkie stanowiska tej licencji są zajęte. Zwolnieniem stanowiska "
                       + "zajmuje się serwisant - napisz na pomoc@wsparcie.example i podaj, który komputer "
                       + "zwolnić; przeniesiemy licencję po naszej stronie.";
            case RodzajOdmowy.NieznanyKlucz:
                return "Serwer nie rozpoznaje licencji przypisanej do tego programu. Zgłoś to nam "
                       + "przyciskiem Zgłoś błąd - w zgłoszeniu jest wszystko, czego potrzebujemy.";
            case RodzajOdmowy.Wygasla:
                return "Licencja wygasła, więc nie da się na niej aktywować kolejnego komputera. "
                       + "Przedłuż licencję i spróbuj ponownie.";
            case RodzajOdmowy.BrakNipu:
                return "Ta licencja jest rozliczana na NIP firmy, a program nie odczytał go z danych "
                       + "podmiotu. Uzupełnij NIP w danych firmy w programie, na którego bazie "
                       + "pracujesz, a potem otwórz panel licencji jeszcze raz. NIP-u nie da się "
                       + "wpisać w panelu - licencja ma być rozliczana na firmę z bazy, a nie "
                       + "na numer przepisany z pamięci.";
            case RodzajOdmowy.NipNieprawidlowy:
                return "Program odczytał NIP z danych firmy, ale serwer go nie przyjął - numer jest "
                       + "niepełny albo zapisany w postaci, której nie rozpoznajemy. Popraw NIP w "
                       + "danych firmy w programie, na którego bazie pracujesz, a potem otwórz "
                       + "panel licencji jeszcze raz.";
            case RodzajOdmowy.LimitNipow:
                return "Ta licencja obsługuje już tyle firm, na ile została kupiona. Żeby dodać "
                       + "kolejną, napisz na pomoc@wsparcie.example - zwolnimy miejsce po nieużywanej "
                       + "firmie albo podpowiemy, który poziom licencji wybrać.";
            case RodzajOdmowy.NipNieprzypisany:
                return "Serwer nie dopisał tej firmy do licencji przy aktywacji. Napisz na pomoc@wsparcie.example "
                       + "i podaj klucz licencji - dopiszemy firmę po naszej stronie.";
            case RodzajOdmowy.NipNiezgodny:
                return "NIP firmy z tej bazy nie zgadza się z firmą, na którą licencja jest rozliczana. "
                       + "Sprawdź, czy program pracuje na właściwym podmiocie. Jeśli NIP firmy się zmienił "
                       + "albo licencja ma objąć także tę firmę, napisz na pomoc@wsparcie.example i podaj klucz licencji.";
            case RodzajOdmowy.BrakBazyLubProgramu:
                return "Program nie podał serwerowi, w której bazie pracuje. To usterka po naszej "
                       + "stronie, nie po Twojej - skopiuj dane do zgłoszenia i napisz do nas.";
            case RodzajOdmowy.Niezgodnosc:
                return "Ta licencja nie obejmuje programu, w którym próbujesz jej użyć. Napisz na "
                       + "pomoc@wsparcie.example - sprawdzimy, co jest przypisane do Twojego konta.";
            case RodzajOdmowy.ProgramNieRozpoznany:
                return ProgramNieRozpoznany;

            default:
                return Nierozpoznana(zSerwera, "Serwer odmówił aktywacji tego komputera");
        }
    }

    /// <summary>
    /// Czy odpowiedź serwera odmawia, bo NIP nie został podany.
    /// </summary>
    public static bool CzyBrakNipu(string? zSerwera) => Rozpoznaj(zSerwera) == RodzajOdmowy.BrakNipu;

    /// <summary>
    /// Zdanie dla odpowiedzi nierozpoznanej - z surową treścią serwera, a gdy jej nie ma,
    /// ogólne zdanie ze ścieżką ratunku zamiast zgadywania przyczyny.
    /// </summary>
    private static string Nierozpoznana(string? zSerwera, string wstep)
    {
        // Whitespace-only text counts as no reason, so the user never sees an empty quote.
        if (!string.IsNullOrWhiteSpace(zSerwera))
        {
            // Example: wstep "Serwer odrzucił ten klucz" and reply "Key revoked" give "Serwer
            // odrzucił ten klucz: Key revoked. Spróbuj ponownie lub zrestartuj aplikację."
            return wstep + ": " + zSerwera + ". Spróbuj ponownie lub zrestartuj aplikację.";
        }

        return wstep + " bez podania powodu. Spróbuj ponownie lub zrestartuj aplikację. "
               + "Jeśli to nie pomoże, skopiuj dane do zgłoszenia i napisz do nas.";
    }

    /// <summary>
    /// Rodzaj odmowy rozpoznany z odpowiedzi serwera. Synchronizacja, aktywacja i sprawdzanie
    /// klucza klasyfikują tym samym sposobem, a każde dobiera własne zdanie.
    /// </summary>
    private enum RodzajOdmowy
    {
        /// <summary>
        /// The first member, so it is the enum's default value, and Rozpoznaj returns it when no
        /// keyword matches.
        /// </summary>
        Nierozpoznana,
        NieznanyKlucz,
        BrakStanowisk,
        Wygasla,

        /// <summary>Licencja rozliczana na NIP, a program nie podał żadnego numeru.</summary>
        BrakNipu,

        /// <summary>Numer podany, ale w postaci, której serwer nie przyjął.</summary>
        NipNieprawidlowy,

        /// <summary>Licencja obsługuje już tyle NIP-ów, na ile została kupiona.</summary>
        LimitNipow,

        /// <summary>Firma nie została przypisana do licencji.</summary>
        NipNieprzypisany,

        /// <summary>NIP firmy nie zgadza się z firmą, na którą licencja jest rozliczana.</summary>
        NipNiezgodny,
        BrakBazyLubProgramu,
        Niezgodnosc,
        /// <summary>
        /// Only Synchronizacja and Aktywacja have a sentence for this kind, while Klucz sends it to
        /// its raw-text fallback.
        /// </summary>
        ZaDuzoProb,
        ProgramNieRozpoznany
    }

    /// <summary>
    /// Wyłuskuje z odpowiedzi czas, po którym serwer pozwala ponowić próbę: poniżej minuty
    /// w sekundach, dalej w minutach zaokrąglonych w górę. Bez czasu w odpowiedzi zwraca null.
    /// </summary>
    private static string? CzasOczekiwania(string? zSerwera)
    {
        // A blank reply cannot hold a delay, so this returns early and the Regex never runs on
        // null.
        if (string.IsNullOrWhiteSpace(zSerwera))
        {
            return null;
        }

        // The match is case-insensitive and takes the first "retry after <digits> s" in the text.
        // For example, "Too many requests, Retry after 90 s" yields "90".
        var dopasowanie = Regex.Match(zSerwera, @"retry after (\d+) s", RegexOptions.IgnoreCase);

        // int.TryParse fails on digit strings that overflow an int, and zero is rejected too. In
        // both cases the caller falls back to the sentence without a time.
        if (!dopasowanie.Success
            || !int.TryParse(dopasowanie.Groups[1].Value, out var sekundy)
            || sekundy <= 0)
        {
            return null;
        }

        // Example: 45 seconds gives "45 s".
        if (sekundy < 60)
        {
            return sekundy + " s";
        }

        // Minutes are rounded up, so the user never retries too early. For example, 90 s gives
        // 1.5, rounded up to "2 min". Exactly 60 s gives 1, which prints "minutę".
        var minuty = (int)Math.Ceiling(sekundy / 60.0);
        return minuty == 1 ? "minutę" : minuty + " min";
    }

    private static RodzajOdmowy Rozpoznaj(string? zSerwera)
    {
        // Null becomes an empty string, which matches no keyword and ends as Nierozpoznana.
        // Lowercasing lets every check below use lowercase literals.
        var tekst = zSerwera?.ToLowerInvariant() ?? string.Empty;

        // Checks run in order and the first hit wins. A rate-limit reply is classified as such
        // even if it also contains words like "limit" or "invalid".
        if (tekst.Contains("too many requests"))
        {
            return RodzajOdmowy.ZaDuzoProb;
        }

        // A failed program authentication must be caught before the generic "invalid" and "not
        // found" checks, which would otherwise call it an unknown key.
        if (tekst.Contains("authentication failed") || tekst.Contains("auth_error"))
        {
            return RodzajOdmowy.ProgramNieRozpoznany;
        }

        // These are the lowercased forms of field names a reply may mention, and they are checked
        // before the NIP branch.
        if (tekst.Contains("databasename") || tekst.Contains("insertprogram"))
        {
            return RodzajOdmowy.BrakBazyLubProgramu;
        }

        // When the reply mentions a NIP but none of the inner words match, control falls through
        // to the general checks below, such as "expired".
        if (tekst.Contains("nip"))
        {
            // "required" is tested first, so a reply saying a NIP is required is BrakNipu even if
            // it also contains "invalid" or "format".
            if (tekst.Contains("required"))
            {
                return RodzajOdmowy.BrakNipu;
            }

            // This has to sit inside the NIP branch before the general "limit" check at the
            // bottom. Otherwise a NIP limit would be reported as no free seats.
            if (tekst.Contains("limit"))
            {
                return RodzajOdmowy.LimitNipow;
            }

            // Both "does not match" and "mismatch" count as a NIP belonging to another company.
            if (tekst.Contains("does not match") || tekst.Contains("mismatch"))
            {
                return RodzajOdmowy.NipNiezgodny;
            }

            if (tekst.Contains("not assigned"))
            {
                return RodzajOdmowy.NipNieprzypisany;
            }

            // This catches "invalid" before the general check further down, so a malformed NIP is
            // not reported as an unknown key.
            if (tekst.Contains("invalid") || tekst.Contains("format"))
            {
                return RodzajOdmowy.NipNieprawidlowy;
            }
        }

        // Program incompatibility is checked before "activation", since an incompatibility reply
        // may also mention activation.
        if (tekst.Contains("not compatible"))
        {
            return RodzajOdmowy.Niezgodnosc;
        }

        // These are broad words, so anything with "max" or "limit" that got this far counts as a
        // full seat count.
        if (tekst.Contains("activation") || tekst.Contains("limit") || tekst.Contains("max"))
        {
            return RodzajOdmowy.BrakStanowisk;
        }

        // "wygas" is a Polish stem, so Polish replies about expiry are caught as well as English
        // "expired".
        if (tekst.Contains("expired") || tekst.Contains("wygas"))
        {
            return RodzajOdmowy.Wygasla;
        }

        // "invalid" here is the last resort, so it only applies when no more specific rule above
        // matched first.
        if (tekst.Contains("not found") || tekst.Contains("invalid") || tekst.Contains("nie znaleziono"))
        {
            return RodzajOdmowy.NieznanyKlucz;
        }

        // Callers turn this into the honest raw-text sentence instead of guessing a cause.
        return RodzajOdmowy.Nierozpoznana;
    }
}
