namespace ZensaLor.Ui.Presentation.Mapowanie;

/// <summary>
/// Zdania widoku stanowiska licencji. Po polsku, bez słów technicznych, i od razu mówi co dalej -
/// użytkownik nie powinien dostać „błędu 409”, gdy rozwiązaniem jest skontaktowanie się z nami.
/// </summary>
public static class ZdaniaStanowiska
{
    /// <summary>Adres pomocy w zdaniach odmowy.</summary>
    public const string Kontakt = "pomoc@wsparcie.example";

    /// <summary>Zdanie, gdy zwolnienie stanowiska wymaga zalogowania na konto.</summary>
    public const string WymagaKonta
        = "Zwolnienie stanowiska dotyczy konta, nie komputera - zaloguj się na konto Pridefen "
          + "i spróbuj ponownie.";

    /// <summary>Zdanie do nieudanego zwolnienia gdy nie wiadomo, co pokazać.</summary>
    public const string NieUdaloSie
        = "Nie udało się zwolnić stanowiska. Napisz na pomoc@wsparcie.example - zwolnimy je "
          + "po naszej stronie.";

    /// <summary>Zdanie po udanym zwolnieniu, z aktualnym stanem stanowisk na licencji.</summary>
    public static string Zwolniono(int zajete, int limit)
    {
        // Computed before the limit check. A limit of zero or below gives the sentence without any
        // counts.
        var wolne = limit - zajete;

        if (limit <= 0)
        {
            return "Stanowisko zwolnione. Możesz uruchomić program na innym komputerze.";
        }

        // Also covers more occupied seats than the limit, for example 5 occupied with a limit of
        // 3.
        if (wolne <= 0)
        {
            return $"Stanowisko zwolnione, ale wszystkie {limit} miejsc jest nadal "
                   + "zajętych przez inne komputery.";
        }

        // For example, 2 of 3 gives "zostało jedno wolne miejsce", and 2 of 5 gives "wolnych
        // miejsc: 3".
        return $"Stanowisko zwolnione. Zajęte {zajete} z {limit} - "
               + (wolne == 1 ? "zostało jedno wolne miejsce."
                             : $"wolnych miejsc: {wolne}.");
    }

    /// <summary>
    /// Zdanie dla odmowy po kodzie z serwera; nieznany kod daje ogólne zdanie.
    /// </summary>
    public static string Odmowa(string? kod) => kod switch
    {
        "DEVICE_NOT_FOUND"
            => "Ten komputer nie zajmuje stanowiska na tej licencji - nie ma czego zwalniać. "
               + "Jeśli program mimo to nie chce ruszyć, napisz na " + Kontakt + ".",
        "LICENSE_NOT_FOUND"
            => "Nie znaleźliśmy tej licencji na Twoim koncie. Sprawdź, czy jesteś "
               + "zalogowany na właściwe konto.",
        "DEACTIVATION_LIMIT_REACHED" or "TOO_MANY_DEACTIVATIONS"
            => "Wyczerpał się limit przenoszenia stanowisk w tym okresie. Napisz na " + Kontakt
               + " - przeniesiemy je ręcznie.",
        "DEACTIVATION_COOLDOWN"
            => "To stanowisko było niedawno zwalniane i przez chwilę jest zablokowane. "
               + "Spróbuj później albo napisz na " + Kontakt + ".",
        "RATE_LIMIT_EXCEEDED"
            => "Za dużo prób w krótkim czasie. Odczekaj kilka minut i spróbuj ponownie.",
        "TLS_CERT_TIME_INVALID" or "TRANSPORT_ERROR"
            => ZdaniaAwarii.LacznoscZKodu(kod, "Zwolnienie stanowiska wymaga połączenia."),
        _ => NieUdaloSie
    };
}
