/*
 * Maps LicenseStatus values to Portuguese user messages, and refills a LicenseResult's Message
 * from its Status.
 */
using Cybevia.License.Data;
using Cybevia.License.Enums;

namespace Cybevia.License
{
    public static class Extensions
    {
        /// <summary>
        /// Statuses without a case, such as Error, LicenseIdNotFound and ProductCodeNotFound, get
        /// the unknown-situation text.
        /// </summary>
        public static string GetErrorMessage(LicenseStatus status)
        {
            return status switch
            {
                LicenseStatus.Valid => "Licença válida.",
                LicenseStatus.LicenseInvalid => "A licença informada é inválida.",
                LicenseStatus.SerialInvalid => "A chave serial informada é inválida.",
                LicenseStatus.LicenseExpired => "A licença informada já expirou.",
                LicenseStatus.SerialExpired => "O serial de utilização já expirou.",
                LicenseStatus.DocumentNotFound => "O CNPJ/CPF não foi informado na licença informada.",
                LicenseStatus.SerialNotFound => "Nenhuma chave serial encontrada na licença informada.",
                LicenseStatus.InvalidValidationKey => "A chave de validação não foi informada.",
                LicenseStatus.DocumentMismatch => "O CNPJ/CPF cadastrado não é o mesmo informado na licença.",
                LicenseStatus.LicenseIdMismatch => "O código de identificação da licença informada não é válida.",
                LicenseStatus.ProductCodeMismatch => "O produto atual não está autorizado para o uso na licença.",
                _ => "Situação desconhecida da licença.",
            };
        }

        /// <summary>
        /// Overwrites any existing Message, including a custom one from the two-argument
        /// constructor. Error gets a generic text instead of the default branch. Returns the same
        /// instance so calls can be chained.
        /// </summary>
        public static LicenseResult WithErrorMessage(this LicenseResult result)
        {
            if (result.Status != LicenseStatus.Error)
                result.Message = GetErrorMessage(result.Status);
            else
                result.Message = "Erro genérico ao validar licença.";

            return result;
        }
    }
}
