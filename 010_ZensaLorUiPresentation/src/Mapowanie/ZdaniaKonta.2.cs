namespace ZensaLor.Ui.Presentation.Mapowanie;

/// <summary>
/// Zdania, którymi założenie konta, potwierdzenie adresu i reset hasła tłumaczą wynik — każde
/// powiedziane ludzkim słowem, z krokiem dalej, nie techniczną etykietą.
/// </summary>
public static class ZdaniaKonta
{
    /// <summary>
    /// Najkrótsze hasło, które przyjmą i rejestracja, i reset.
    /// </summary>
    public const int MinimalnaDlugoscHasla = 12;

    /// <summary>Liczba cyfr kodu z wiadomości.</summary>
    public const int DlugoscKodu = 8;

    /// <summary>
    /// Zdanie z odmowy rejestracji, wybrane po kodzie serwera.
    /// </summary>
    public static string OdmowaRejestracji(string? kod)
        => kod switch
        {
            "MAX_RESENDS_REACHED" =>
                "Wysłaliśmy już kilka kodów na ten adres i na razie nie wyślemy kolejnego. "
                + "Sprawdź skrzynkę razem z folderem ze spamem, a jeśli nic nie przyszło — napisz na pomoc@panel-licencji.example.",
            "EMAIL_EXISTS" =>
                "Na ten adres jest już konto. Wróć i zaloguj się, a jeśli nie pamiętasz hasła — ustaw nowe.",
            "EMAIL_EXISTS_UNVERIFIED" =>
                "Konto na ten adres już istnieje, ale adres nie został potwierdzony. "
                + "Wysłaliśmy nowy kod — wpisz go na następnym ekranie.",
            "PASSWORD_TOO_SHORT" =>
                $"Hasło musi mieć co najmniej {MinimalnaDlugoscHasla} znaków. Nie musi być skomplikowane — "
                + "dłuższe zdanie, które zapamiętasz, jest bezpieczniejsze niż krótkie z gwiazdkami.",
            "RATE_LIMIT_EXCEEDED" =>
                "Za dużo prób w krótkim czasie. Odczekaj kilka minut i spróbuj ponownie.",
            "TRANSPORT_ERROR" or "TLS_CERT_TIME_INVALID" => ZdaniaAwarii.LacznoscZKodu(kod),
            _ => "Nie udało się założyć konta. Sprawdź dane i spróbuj ponownie — "
                + "jeśli to się powtórzy, napisz na pomoc@panel-licencji.example."
        };

    /// <summary>
    /// Zdanie z odmowy wpisania kodu potwierdzenia adresu.
    /// </summary>
    public static string OdmowaPotwierdzenia(string? kod)
        => kod switch
        {
            "INVALID_CODE" =>
                $"Ten kod nie pasuje. Sprawdź, czy przepisałeś wszystkie {DlugoscKodu} cyfr z najnowszej "
                + "wiadomości — starsze kody przestają działać, gdy wyślemy nowy.",
            "CODE_EXPIRED" =>
                "Kod stracił ważność — żyje godzinę od wysłania. Poproś o nowy przyciskiem poniżej.",
            "MAX_RESENDS_REACHED" =>
                "Na razie nie wyślemy kolejnego kodu na ten adres. "
                + "Sprawdź skrzynkę razem z folderem ze spamem, a jeśli nic nie przyszło — napisz na pomoc@panel-licencji.example.",
            "RATE_LIMIT_EXCEEDED" =>
                "Za dużo prób w krótkim czasie. Odczekaj kilka minut i spróbuj ponownie.",
            "CODE_REQUIRED" or "EMAIL_REQUIRED" =>
                "Uzupełnij adres i kod z wiadomości.",
            "TRANSPORT_ERROR" or "TLS_CERT_TIME_INVALID" => ZdaniaAwarii.LacznoscZKodu(kod),
            _ => "Nie udało się potwierdzić adresu. Poproś o nowy kod, a jeśli to się powtórzy — "
                + "napisz na pomoc@panel-licencji.example."
        };

    /// <summary>
    /// Zdanie z odmowy ustawienia nowego hasła. Nic w nim nie zdradza, czy adres ma konto.
    /// </summary>
    public static string OdmowaResetu(string? kod)
        => kod switch
        {
            "INVALID_CODE" or "CODE_EXPIRED" or "INVALID_TOKEN" or "TOKEN_EXPIRED" =>
                "Kod nie pasuje albo stracił ważność — żyje godzinę od wysłania. "
                + "Poproś o nowy i wpisz go razem z nowym hasłem.",
            "PASSWORD_TOO_SHORT" => $"Nowe hasło musi mieć co najmniej {MinimalnaDlugoscHasla} znaków.",
            "RATE_LIMIT_EXCEEDED" =>
                "Za dużo prób w krótkim czasie. Odczekaj kilka minut i spróbuj ponownie.",
            "TRANSPORT_ERROR" or "TLS_CERT_TIME_INVALID" => ZdaniaAwarii.LacznoscZKodu(kod),
            _ => "Nie udało się ustawić nowego hasła. Poproś o nowy kod, a jeśli to się powtórzy — "
                + "napisz na pomoc@panel-licencji.example."
        };

    /// <summary>Zdanie po żądaniu resetu — tak samo dla istniejącego konta i braku adresu.</summary>
    public static string KodWyslany(string adres)
        => $"Jeśli na adres {adres} jest konto, wysłaliśmy na niego kod. Wpisz go poniżej razem z nowym "
           + "hasłem — kod jest ważny godzinę.";

    /// <summary>
    /// Podpowiedź, ilu znaków brakuje do najkrótszego hasła; gdy nic nie brakuje — <c>null</c>.
    /// </summary>
    public static string? PodpowiedzHasla(string? haslo)
    {
        // An empty or null password gives no hint, so the field stays quiet until typing starts.
        if (string.IsNullOrEmpty(haslo))
        {
            return null;
        }
        // For example, 9 characters typed leaves brakuje = 3, which gives "Jeszcze 3 znaki"; 12 or
        // more gives null.
        var brakuje = MinimalnaDlugoscHasla - haslo.Length;
        return brakuje <= 0
            ? null
            : $"Jeszcze {OdmianaPolska.Ile(brakuje, "znak", "znaki", "znaków")} — "
              + $"hasło musi mieć co najmniej {MinimalnaDlugoscHasla}.";
    }
}
