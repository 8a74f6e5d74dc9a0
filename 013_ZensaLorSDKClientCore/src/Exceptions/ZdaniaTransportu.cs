namespace ZensaLor.SDK.Client.Core.Exceptions;


/// <summary>
/// Jedno miejsce na krótkie wyjaśnienia błędów połączenia z licencjonowaniem.
/// Teksty mają być zrozumiałe dla zwykłego użytkownika komunikatu na ekranie,
/// więc mówią co zrobić, a nie jak działa protokół.
/// </summary>
public static class ZdaniaTransportu
{
    /// <summary>
    /// Komputer ma źle ustawiony zegar, więc nie da się bezpiecznie połączyć z serwerem licencji.
    /// </summary>
    public const string ZlaDataKomputera =
        "Data lub godzina na tym komputerze jest niepoprawna, dlatego nie da się bezpiecznie " +
        "połączyć z serwerem licencji. Włącz automatyczne ustawianie czasu w Windows " +
        "(Ustawienia → Czas i język → Synchronizuj teraz) i spróbuj ponownie.";

    /// <summary>Nieznana przyczyna.</summary>
    public const string BrakPolaczenia =
        "Nie udało się połączyć z serwerem licencji. Sprawdź połączenie z internetem oraz " +
        "datę i godzinę na tym komputerze, a potem spróbuj ponownie.";

    /// <summary>
    /// <para>Wyjaśnienie błędu połączenia.</para>
    /// </summary>
    public static string Zdanie(TransportException? blad)
        => blad is { IsCertificateTimeError: true } ? ZlaDataKomputera : BrakPolaczenia;

    /// <summary>Wariant dla aplikacji, które mają tylko ustrukturyzowany kod błędu.</summary>
    public static string ZKodu(string? kod)
        => kod == "TLS_CERT_TIME_INVALID" ? ZlaDataKomputera : BrakPolaczenia;
}
