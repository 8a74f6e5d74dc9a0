/*
 * Carries an API response with a customer's encrypted key, its salt and the algorithm name; the
 * algorithm defaults to AES-256-CBC.
 */
namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Odpowiedź API z zaszyfrowanym kluczem klienta.
    /// </summary>
    public class CustomerKeyResponse
    {
        public int CustomerId { get; set; }
        public string EncryptedKey { get; set; } = string.Empty;
        public string Salt { get; set; } = string.Empty;
        public string Algorithm { get; set; } = "AES-256-CBC";
        public string Message { get; set; } = string.Empty;
    }
}
