using System;

namespace ZensaLor.SDK.Client.Core.Exceptions;

/// <summary>
/// Awaria transportu - połączenie z serwerem licencji nie doszło do skutku.
/// </summary>
public class TransportException : LicenseException
{
    /// <summary>Nie udało się nawiązać połączenia.</summary>
    public const string NetworkErrorCode = "TRANSPORT_ERROR";

    /// <summary>Serwer nie odpowiedział w czasie.</summary>
    public const string TimeoutErrorCode = "TRANSPORT_TIMEOUT";

    /// <summary>
    /// Certyfikat serwera odrzucony z powodu daty na stanowisku - zła data, nie awaria sieci.
    /// </summary>
    public const string CertificateTimeErrorCode = "TLS_CERT_TIME_INVALID";

    /// <summary>
    /// This constructor always carries the network error code; timeout and certificate errors need
    /// the three-argument constructor.
    /// </summary>
    public TransportException(string message)
        : base(NetworkErrorCode, message)
    {
    }

    public TransportException(string errorCode, string message, Exception innerException)
        : base(errorCode, message, innerException)
    {
    }

    /// <summary>Serwer nie odpowiedział w czasie.</summary>
    public bool IsTimeout => ErrorCode == TimeoutErrorCode;

    /// <summary>
    /// Przyczyną awarii jest data na komputerze, nie sieć.
    /// </summary>
    public bool IsCertificateTimeError => ErrorCode == CertificateTimeErrorCode;
}

/// <summary>
/// Zdania, które powłoka pokazuje zamiast surowego wyjątku - w jednym miejscu.
/// </summary>
public static class ZdaniaTransportu
{
    /// <summary>
    /// Shown only for the certificate-date code, because a network hint would mislead here.
    /// </summary>
    public const string ZlaDataKomputera =
        "Data lub godzina na tym komputerze jest niepoprawna, dlatego nie da się bezpiecznie "
        + "połączyć z serwerem licencji. Włącz automatyczne ustawianie czasu w Windows "
        + "(Ustawienia → Czas i język → Synchronizuj teraz) i spróbuj ponownie.";

    public const string BrakPolaczenia =
        "Nie udało się połączyć z serwerem licencji. Sprawdź połączenie z internetem oraz datę "
        + "i godzinę na tym komputerze, a potem spróbuj ponownie.";

    /// <summary>Który komunikat wybrać dla awarii, którą klient zmapował na wyjątek.</summary>
    public static string Zdanie(TransportException? blad) =>
        blad is { IsCertificateTimeError: true } ? ZlaDataKomputera : BrakPolaczenia;

    /// <summary>To samo, ale od kodu awarii zapisanego w wyniku.</summary>
    public static string ZKodu(string? kod) =>
        kod == TransportException.CertificateTimeErrorCode ? ZlaDataKomputera : BrakPolaczenia;
}
