using System.Threading.Tasks;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Kontrakt HTTP rejestracji, weryfikacji e-mail i przypomnienia hasła.
    /// </summary>
    public interface IKontoApi
    {
        /// <summary>
        /// Rejestracja nowego klienta. Po sukcesie konto czeka na weryfikację adresu e-mail.
        /// </summary>
        Task<AuthApiService.RegisterResponse> RegisterAsync(
            string email,
            string password,
            string firstName,
            string lastName,
            string companyName = null,
            string nip = null,
            string address = null,
            string city = null,
            string postalCode = null,
            bool isAccountingOffice = false,
            bool consentMarketingEmails = true,
            bool consentAnalytics = true,
            string phone = null);

        /// <summary>
        /// Potwierdza adres e-mail kodem weryfikacyjnym.
        /// </summary>
        /// <returns>True, gdy kod poprawny i konto aktywowane.</returns>
        Task<bool> VerifyEmailAsync(
            string email,
            string verificationCode);

        /// <summary>
        /// Prosi o ponowną wysyłkę kodu weryfikacyjnego.
        /// </summary>
        Task<bool> ResendVerificationCodeAsync(string email);

        /// <summary>
        /// Wysyła e-mail z linkiem do ustawienia nowego hasła.
        /// </summary>
        Task<bool> RequestPasswordResetAsync(string email);

        /// <summary>
        /// Ustawia nowe hasło na podstawie tokenu z linku z e-maila.
        /// </summary>
        Task<bool> ResetPasswordAsync(
            string email,
            string token,
            string newPassword);
    }
}
