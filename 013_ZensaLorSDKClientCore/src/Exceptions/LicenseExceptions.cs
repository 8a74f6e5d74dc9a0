/*
 * Defines the license exception hierarchy. LicenseException carries an optional ErrorCode, and
 * ValidationException, ActivationException, ApiException and TransportException derive from it, so
 * a caller can catch the base type and still branch on the subtype or the code. ErrorCode is set
 * only by constructors that take an errorCode argument; the other constructors leave it null.
 * ApiException adds the HTTP status and the raw body. TransportException draws its codes from
 * three constants and exposes checks against them.
 */
using System;

namespace ZensaLor.SDK.Client.Core.Exceptions;

public class LicenseException : Exception
{
    /// <summary>
    /// Kod od serwera (TIME_MANIPULATION_DETECTED, LICENSE_SUSPENDED, ...) albo
    /// kod klienta (TRANSPORT_ERROR, TLS_CERT_TIME_INVALID). Host rozpoznaje
    /// po nim, co pokazać.
    /// </summary>
    public string? ErrorCode { get; set; }

    public LicenseException() : base() { }

    public LicenseException(string message) : base(message) { }

    public LicenseException(string message, Exception innerException) : base(message, innerException) { }

    public LicenseException(string errorCode, string message) : base(message)
    {
        ErrorCode = errorCode;
    }

    public LicenseException(string errorCode, string message, Exception innerException) : base(message, innerException)
    {
        ErrorCode = errorCode;
    }
}

public class ValidationException : LicenseException
{
    public ValidationException() : base() { }

    public ValidationException(string message) : base(message) { }

    public ValidationException(string message, Exception innerException) : base(message, innerException) { }

    public ValidationException(string errorCode, string message) : base(errorCode, message) { }
}

public class ActivationException : LicenseException
{
    public ActivationException() : base() { }

    public ActivationException(string message) : base(message) { }

    public ActivationException(string message, Exception innerException) : base(message, innerException) { }

    public ActivationException(string errorCode, string message) : base(errorCode, message) { }

    public bool StanowiskoCzekaNaZwolnienie { get; set; }
}

public class ApiException : LicenseException
{
    /// <summary>
    /// Status HTTP z odpowiedzi serwera licencji.
    /// </summary>
    public int? StatusCode { get; set; }

    public string? ResponseBody { get; set; }

    public ApiException() : base() { }

    public ApiException(string message) : base(message) { }

    public ApiException(string message, Exception innerException) : base(message, innerException) { }

    public ApiException(string errorCode, string message) : base(errorCode, message) { }

    /// <summary>
    /// Only this constructor fills StatusCode and ResponseBody. With the other constructors
    /// StatusCode stays null, so a null status means none was recorded, not a zero response.
    /// </summary>
    public ApiException(int statusCode, string errorCode, string message, string? responseBody = null)
        : base(errorCode, message)
    {
        StatusCode = statusCode;
        ResponseBody = responseBody;
    }
}

/// <summary>
/// Serwer licencji nie odpowiedział: brak połączenia, timeout,
/// błąd TLS, zły certyfikat.
///
/// To nie jest ApiException, celowo: odmowa serwera to co innego
/// niż brak odpowiedzi.
/// </summary>
public class TransportException : LicenseException
{
    public const string NetworkErrorCode = "TRANSPORT_ERROR";
    public const string TimeoutErrorCode = "TRANSPORT_TIMEOUT";
    public const string CertificateTimeErrorCode = "TLS_CERT_TIME_INVALID";

    /// <summary>
    /// A transport failure built from a message alone is always tagged TRANSPORT_ERROR, so
    /// IsTimeout and IsCertificateTimeError are false for it. The timeout and certificate codes
    /// arrive only through the three-argument constructor.
    /// </summary>
    public TransportException(string message)
        : base(NetworkErrorCode, message)
    {
    }

    public TransportException(string errorCode, string message, Exception innerException)
        : base(errorCode, message, innerException)
    {
    }

    /// <summary>
    /// This is plain ordinal string equality on ErrorCode, so a code passed with different casing
    /// is not recognised.
    /// </summary>
    public bool IsTimeout => ErrorCode == TimeoutErrorCode;

    public bool IsCertificateTimeError => ErrorCode == CertificateTimeErrorCode;
}
