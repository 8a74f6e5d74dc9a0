namespace ZensaLor.Ui.Presentation.Mapowanie;

/// <summary>
/// Zdania, którymi panel tłumaczy odmowę logowania.
/// </summary>
public static class ZdaniaLogowania
{
    /// <summary>Znaki, po których poznaje się, że komunikat serwera jest po polsku.</summary>
    private const string PolskieZnaki = "ąćęłńóśźżĄĆĘŁŃÓŚŹŻ";

    /// <summary>
    /// Zdanie odmowy z kodu serwera. Komunikaty serwera zostają tylko dla kodów, których tu nie nazywamy,
    /// a i to tylko wtedy, gdy wyglądają na zdanie po polsku.
    /// </summary>
    public static string Odmowa(string? kod, string? trescZSerwera)
        => kod switch
        {
            "EMAIL_NOT_VERIFIED" =>
                "Adres nie został jeszcze potwierdzony. "
                + "Zaraz poprosimy o kod z wiadomości, którą wysłaliśmy na ten adres.",
            "EMAIL_REVERIFICATION_REQUIRED" =>
                "Ze względów bezpieczeństwa adres wymaga ponownego potwierdzenia. "
                + "Zaraz poprosimy o kod z wiadomości.",
            "RATE_LIMIT_EXCEEDED" =>
                "Za dużo prób logowania. Odczekaj kilka minut i spróbuj ponownie.",
            "TRANSPORT_ERROR" or "TLS_CERT_TIME_INVALID" => ZdaniaAwarii.LacznoscZKodu(kod),
            "EMAIL_REQUIRED" or "PASSWORD_REQUIRED" =>
                trescZSerwera ?? "Uzupełnij dane logowania.",
            _ when WygladaNaPolskie(trescZSerwera) => trescZSerwera!,
            _ => "Nie udało się zalogować. "
                + "Sprawdź adres i hasło — jeśli są na pewno poprawne, napisz do nas na pomoc@panel-licencji.example."
        };

    /// <summary>Znak polski zdradza komunikat po polsku.</summary>
    private static bool WygladaNaPolskie(string? tresc)
    {
        if (string.IsNullOrWhiteSpace(tresc))
        {
            return false;
        }
        // A single Polish letter is enough. A Polish message written without diacritics is not
        // recognised and gets the fixed sentence instead.
        foreach (var znak in tresc!)
        {
            if (PolskieZnaki.IndexOf(znak) >= 0)
            {
                return true;
            }
        }
        return false;
    }
}
