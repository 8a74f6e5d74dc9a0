using ZensaLor.SDK.Client.Core.Core;

namespace ZensaLor.Ui.Presentation.Mapowanie;

/// <summary>
/// Zdania panelu logowania. Po polsku, bez słów technicznych, i od razu mówią, co dalej zrobić -
/// komunikat o odmowie często niesie w sobie ścieżkę ratunku.
/// </summary>
public static class ZdaniaLogowania
{
    /// <summary>
    /// Only Polish diacritics, in both cases, count. Polish text written without any of them is not
    /// recognised and falls back to the generic sentence.
    /// </summary>
    private const string PolskieZnaki = "ąćęłńóśźżĄĆĘŁŃÓŚŹŻ";

    /// <summary>Zdanie pod polami logowania dla wyniku biblioteki.</summary>
    public static string Odmowa(string kod, string? trescZSerwera) => kod switch
    {
        "EMAIL_NOT_VERIFIED"
            => "Adres nie został jeszcze potwierdzony. Zaraz poprosimy o kod z wiadomości, którą wysłaliśmy na ten adres.",

        "EMAIL_REVERIFICATION_REQUIRED"
            => "Ze względów bezpieczeństwa adres wymaga ponownego potwierdzenia. Zaraz poprosimy o kod z wiadomości.",

        "RATE_LIMIT_EXCEEDED"
            => "Za dużo prób logowania. Odczekaj kilka minut i spróbuj ponownie.",

        "TRANSPORT_ERROR" or "TLS_CERT_TIME_INVALID"
            => ZdaniaAwarii.LacznoscZKodu(kod, null),

        // Konto pracownika odebrane albo zawieszone - inne zdanie niż przy zwykłej odmowie.
        "SUBACCOUNT_REVOKED" or "SUBACCOUNT_SUSPENDED"
            => ZdaniaKontaPracownika.Opis(kod),

        "EMAIL_REQUIRED" or "PASSWORD_REQUIRED"
            => trescZSerwera ?? "Uzupełnij dane logowania.",

        // Pozostałe kody: polska treść serwera idzie wprost, inaczej ogólne zdanie ze ścieżką ratunku.
        _ when WygladaNaPolskie(trescZSerwera) => trescZSerwera,
        _ => "Nie udało się zalogować. Sprawdź adres i hasło - jeśli są na pewno poprawne, napisz do nas na pomoc@wsparcie.example."
    };

    /// <summary>
    /// Czy tekst wygląda na polskojęzyczny - zawiera choć jeden polski znak. Tylko taką treść
    /// serwera pokazuje się użytkownikowi wprost.
    /// </summary>
    private static bool WygladaNaPolskie(string? tresc)
    {
        // Null, empty or whitespace-only server text never counts as Polish, so the generic
        // sentence with the help address is shown.
        if (string.IsNullOrWhiteSpace(tresc))
        {
            return false;
        }

        foreach (var znak in tresc)
        {
            // A single diacritic anywhere is enough. For example, "Błędne hasło" passes, while
            // "Bledne haslo" does not.
            if (PolskieZnaki.IndexOf(znak) >= 0)
            {
                return true;
            }
        }

        return false;
    }
}
