/*
 * Maps server error codes to Polish titles and messages for employee-account operations. Tytul and
 * Opis are exact code lookups that return null for codes they do not know. Opis covers more codes
 * than Tytul, so a code can have a message but no title. Dla builds on Opis: a known code wins;
 * otherwise the server's own sentence is used if it has text; otherwise the generic Ogolne. The
 * four-argument Dla first tries sentences with numbers for three codes and otherwise falls back to
 * the two-argument form, with Liczebnik choosing the Polish plural form for those numbers.
 */
namespace ZensaLor.SDK.Client.Core.Core;

/// <summary>
/// Zdania dla pracownika o operacjach na koncie, dobrane po kodzie z odpowiedzi serwera.
///
/// Dla nieznanego kodu zostaje zdanie z odpowiedzi serwera, a bez niego zdanie ogólne.
/// </summary>
public static class ZdaniaKontaPracownika
{
    /// <summary>
    /// Dla returns this when the code is unknown and the server sent no usable text.
    /// </summary>
    public const string Ogolne = "Nie udało się wykonać operacji na koncie. Spróbuj ponownie za chwilę.";
    public const string BrakLacznosci = "Nie udało się połączyć z serwerem licencji. Sprawdź połączenie z internetem i spróbuj ponownie.";

    /// <summary>
    /// Zdanie dla pracownika, którego poprzednie stanowisko na tej licencji czeka na zwolnienie.
    /// </summary>
    public const string StanowiskoPracownikaCzeka =
        "Masz jeszcze stanowisko na tej licencji, które czeka na zwolnienie przez Pridefen. " +
        "Spróbuj ponownie po jego zwolnieniu.";

    /// <summary>
    /// Tytuł komunikatu dla pracownika, którego poprzednie stanowisko czeka na zwolnienie.
    /// </summary>
    public const string TytulStanowiskaCzekajacego = "Twoje poprzednie stanowisko czeka na zwolnienie przez Pridefen";

    /// <summary>
    /// Tytuł komunikatu dla pracownika. Nieznany kod daje null.
    /// </summary>
    public static string? Tytul(string kod) => kod switch
    {
        "SUBACCOUNT_SUSPENDED" => "Dostęp do konta został wstrzymany przez właściciela",
        "SUBACCOUNT_REVOKED" => "Konto pracownika jest nieczynne",
        "LICENSE_NOT_FOUND" => "Licencja nie jest już dostępna dla Twojego konta",
        "DEVICE_LIMIT_EXCEEDED" => "Wszystkie stanowiska licencji są zajęte",
        "EMPLOYEE_SEAT_LIMIT" => "Masz już stanowisko na tej licencji",
        "NIP_NOT_ASSIGNED" => "Ta firma nie jest przypisana do licencji",
        "SUBACCOUNT_LIMIT_REACHED" => "Wykorzystany limit kont pracowniczych",
        "PASSWORD_CHANGE_LOCKED" => "Zmiana hasła wstrzymana na 15 minut",
        "SEAT_CHOICE_REQUIRED" => "Czyje stanowisko zwolnić?",
        "SEAT_RELEASE_PENDING" => "Czeka na zwolnienie przez Pridefen",
        "SEAT_KEY_INACTIVE" => "Zaloguj się kontem pracownika",
        _ => null
    };

    /// <summary>
    /// Treść komunikatu. Nieznany kod daje null, żeby zastąpić go zdaniem ogólnym.
    /// </summary>
    public static string? Opis(string kod) => kod switch
    {
        "SUBACCOUNT_SUSPENDED" =>
            "Dostęp do konta został wstrzymany przez właściciela. Konto i Twoje stanowisko zostały, ale do czasu przywrócenia dostępu nie zalogujesz się, a program na tym komputerze nie działa. Zapytaj właściciela konta firmy o przywrócenie. Potem zaloguj się ponownie, bez ponownej aktywacji.",

        "SUBACCOUNT_REVOKED" =>
            "Konto pracownika jest nieczynne. Skontaktuj się z właścicielem konta firmy. Program na tym komputerze nie działa, dopóki nie zalogujesz się czynnym kontem albo ktoś nie aktywuje komputera kluczem licencji.",

        "LICENSE_NOT_FOUND" =>
            "Licencja nie jest już dostępna dla Twojego konta. Właściciel konta firmy odpiął ją albo zwolnił Twoje stanowisko. Program na tym komputerze nie działa. Jeśli to pomyłka, skontaktuj się z właścicielem konta firmy.",

        "DEVICE_LIMIT_EXCEEDED" =>
            "Wszystkie stanowiska licencji są zajęte. Poproś właściciela konta firmy o zwolnienie jednego z nich.",

        "EMPLOYEE_SEAT_LIMIT" =>
            "Masz już stanowisko na tej licencji. Jeśli przenosisz się na ten komputer, poproś właściciela konta firmy o zwolnienie poprzedniego.",

        "NIP_NOT_ASSIGNED" =>
            "Ta firma nie jest przypisana do licencji. Program pracuje na bazie firmy, której nie ma na licencji. Poproś właściciela konta firmy o dopisanie jej.",

        "ACCOUNT_ACTIVATION_LIMIT" =>
            "Za dużo aktywacji z konta firmy w ciągu godziny. Spróbuj później.",

        "DEVICE_FINGERPRINT_REQUIRED" =>
            "Nie udało się rozpoznać tego komputera. Zaktualizuj program i spróbuj ponownie.",

        "EMAIL_TAKEN" =>
            "Ten adres e-mail ma już konto. Podaj inny adres.",

        "SUBACCOUNT_LIMIT_REACHED" =>
            "Wykorzystany limit kont pracowniczych. Żeby zaprosić kolejną osobę, usuń konto, którego nikt nie używa, np. z wygasłym zaproszeniem.",

        "INVITATION_DAILY_LIMIT" =>
            "Wysłano już limit zaproszeń w ciągu doby. Spróbuj jutro. Ponowne wysłania też się liczą.",

        "INVITATIONS_NOT_CONFIGURED" =>
            "Zaproszenia pracowników nie są jeszcze włączone na tym serwerze. Skontaktuj się z nami: pomoc@licencje.example.",

        "INVITATION_ALREADY_ACCEPTED" =>
            "Pracownik już przyjął zaproszenie.",

        "SUBACCOUNT_NOT_FOUND" =>
            "Nie znaleziono konta pracownika ani licencji na Twoim koncie. Odśwież listę.",

        "SUBACCOUNTS_BUSY" =>
            "Trwa inna zmiana kont pracowniczych albo aktywacja. Spróbuj za chwilę.",

        "SEAT_CHOICE_REQUIRED" =>
            "Na tym komputerze pracuje kilka osób, każda na swoim stanowisku. Wskaż, czyje stanowisko zwolnić.",

        "SEAT_RELEASE_PENDING" =>
            "Prośba o zwolnienie stanowiska wysłana. Stanowisko zwolni Pridefen po akceptacji, do tego czasu program na nim działa i zajmuje miejsce w licencji.",

        "SEAT_KEY_INACTIVE" =>
            "Klucz stanowiska na tym komputerze jest nieczynny. Zaloguj się kontem pracownika, a program aktywuje stanowisko ponownie. Klucza licencji nie potrzebujesz.",

        "NO_ACTIVE_ACTIVATION" =>
            "Na tym komputerze nie ma czynnego stanowiska tej licencji.",

        "INVALID_CURRENT_PASSWORD" =>
            "Obecne hasło jest błędne.",

        "PASSWORD_CHANGE_LOCKED" =>
            "Pięć razy podano błędne obecne hasło. Zmiana hasła jest wstrzymana na 15 minut. Jeśli go nie pamiętasz, wyloguj się i użyj „Nie pamiętam hasła”.",

        "FIELD_NOT_EDITABLE" =>
            "Dane firmy zmienia właściciel konta firmy. Ty zmieniasz swoje imię, nazwisko, telefon i hasło.",

        "PASSWORD_TOO_SHORT" =>
            "Nowe hasło musi mieć co najmniej 12 znaków.",

        "PASSWORD_TOO_LONG" =>
            "Nowe hasło jest za długie.",

        "PASSWORD_SAME_AS_CURRENT" =>
            "Nowe hasło musi być inne niż obecne.",

        "PASSWORD_EQUALS_EMAIL" =>
            "Hasło nie może być adresem e-mail.",

        "FORBIDDEN" =>
            "Tę operację wykonuje właściciel konta firmy.",

        "LOGIN_REQUIRED" =>
            "Zaloguj się na konto Pridefen, żeby wykonać tę operację.",

        "RATE_LIMIT_EXCEEDED" =>
            "Za dużo prób w krótkim czasie. Odczekaj chwilę i spróbuj ponownie.",

        _ => null
    };

    /// <summary>
    /// Matching on kod is exact and case-sensitive. "EMAIL_TAKEN" gets the fixed sentence even if
    /// the server sent its own, while "email_taken" falls through to the server text. A null kod
    /// matches no arm and also takes the fallback.
    /// </summary>
    public static string Dla(string kod, string? zdanieSerwera)
    {
        var opis = Opis(kod);
        if (opis == null)
        {
            // Whitespace-only server text counts as absent, so " " yields Ogolne. The ! only
            // silences the nullability warning, because the check has already excluded null.
            return !string.IsNullOrWhiteSpace(zdanieSerwera) ? zdanieSerwera! : Ogolne;
        }

        return opis;
    }

    /// <summary>
    /// Zdanie z liczbami, tam gdzie serwer je podał.
    /// </summary>
    public static string Dla(string kod, string? zdanieSerwera, int? limit, int? uzyte)
    {
        // Both numbers are needed here. With only one, the code falls through to the fixed Opis
        // sentence. For example, limit 10 and uzyte 7 give "Masz już 7 z 10 kont
        // pracowniczych...".
        if (kod == "SUBACCOUNT_LIMIT_REACHED" && limit != null && uzyte != null)
        {
            return
                $"Masz już {uzyte} z {limit} kont pracowniczych. Limit to łączna liczba stanowisk czynnych licencji. Żeby zaprosić kolejną osobę, usuń konto, którego nikt nie używa, np. z wygasłym zaproszeniem.";
        }

        // Only limit is read for this code. Limit 5 gives "5 zaproszeń" and limit 3 gives "3
        // zaproszenia".
        if (kod == "INVITATION_DAILY_LIMIT" && limit != null)
        {
            return
                $"Wysłano już {limit} {Liczebnik(limit.Value, "zaproszenie", "zaproszenia", "zaproszeń")} w ciągu doby. Spróbuj jutro. Ponowne wysłania też się liczą.";
        }

        if (kod == "EMPLOYEE_SEAT_LIMIT" && limit != null)
        {
            // limit fills both numbers in the sentence and uzyte is not read. Limit 1 gives "1 z 1
            // stanowiska"; limit 2 gives "2 z 2 stanowisk".
            return
                $"Masz już {limit} z {limit} {Liczebnik(limit.Value, "stanowiska", "stanowisk", "stanowisk")} na tej licencji. Jeśli przenosisz się na ten komputer, poproś właściciela konta firmy o zwolnienie poprzedniego.";
        }

        // Any other code, or a call with a required number missing, takes the two-argument path.
        return Dla(kod, zdanieSerwera);
    }

    /// <summary>
    /// Picks one of three Polish noun forms: the singular for exactly 1, the "few" form for numbers
    /// ending in 2–4 except 12–14, and the "many" form for everything else.
    /// </summary>
    internal static string Liczebnik(int liczba, string jeden, string kilka, string wiele)
    {
        if (liczba == 1)
            return jeden;

        // Trace: 22 gives remainders 2 and 22, so kilka; 13 gives 3 but 13, so wiele; 21 gives 1,
        // so wiele. A negative input yields negative remainders, so -2 takes wiele.
        var reszta10 = liczba % 10;
        var reszta100 = liczba % 100;

        if (reszta10 >= 2 && reszta10 <= 4 && (reszta100 < 12 || reszta100 > 14))
            return kilka;

        // This covers 0, 5–9 and 11–14, and endings of 0, 1 or 5–9 such as 21 or 25.
        return wiele;
    }
}
