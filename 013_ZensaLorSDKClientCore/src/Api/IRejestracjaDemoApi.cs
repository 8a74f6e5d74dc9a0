/*
 * Declares demo registration by e-mail and product id. The Obsolete attribute makes every use of
 * the interface raise a compiler warning that carries the attribute's message.
 */
using System;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Exceptions;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// <b>Przestarzały. Nie używaj.</b>
    /// </summary>
    /// <remarks>
    /// Demo wydaje się teraz na koncie zalogowanego klienta.
    /// </remarks>
    [Obsolete("Droga odcieta (C1-06). Demo wydaje sie na konto zalogowanego klienta - CustomerApiService.UruchomDemoNaKoncieAsync.")]
    public interface IRejestracjaDemoApi
    {
        /// <summary>
        /// Only email, productId, firstName and lastName lack defaults; the optional strings
        /// default to null and both consents to true.
        /// </summary>
        Task<AuthApiService.DemoRegistrationResponse> RegisterDemoAsync(
            string email,
            int productId,
            string firstName,
            string lastName,
            string companyName = null,
            string nip = null,
            bool consentMarketingEmails = true,
            bool consentAnalytics = true,
            string deviceFingerprint = null);
    }
}
