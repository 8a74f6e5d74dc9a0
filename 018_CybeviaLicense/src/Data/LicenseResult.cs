using Cybevia.License.Enums;
using System;
using System.Collections.Generic;

namespace Cybevia.License.Data
{
    /// <summary>
    /// Outcome of an offline validation. Status starts as LicenseInvalid, so a result is never
    /// Valid unless Valid is set explicitly.
    /// </summary>
    public class LicenseResult
    {
        /// <summary>
        /// Código de Identificação da utilização. Deve ser um Guid que será utilizado para controle no servidor de checagem de licenças.
        /// </summary>
        public string? LicenseId { get; set; }

        /// <summary>
        /// Mensagem personalizada em texto para apresentação do resultado da validação da licença.
        /// </summary>
        public string? Message { get; set; }

        /// <summary>
        /// Situação atual da Licença.
        /// </summary>
        public LicenseStatus Status { get; set; } = LicenseStatus.LicenseInvalid;

        /// <summary>
        /// CNPJ/CPF que foi registrado na licença de uso.
        /// </summary>
        public string? Document { get; set; }

        /// <summary>
        /// Chave Serial de uso da licença.
        /// </summary>
        public string? SerialKey { get; set; }

        /// <summary>
        /// Código de identificação do produto que está autorizado utilizar a chave serial acima.
        /// </summary>
        public string? ProductCode { get; set; }

        /// <summary>
        /// Data de expiração da licença atual.
        /// </summary>
        public DateTime LicenseExpireDate { get; set; }

        /// <summary>
        /// Data de expiração da chave Serial atual.
        /// </summary>
        public DateTime SerialExpireDate { get; set; }

        /// <summary>
        /// Return the date of first expiration, license or serial, that expires first.
        /// </summary>
        public DateTime ExpirateDate
        {
            get
            {
                // Ties return SerialExpireDate. When no serial was checked, SerialExpireDate stays
                // DateTime.MinValue, and that is what this returns instead of the license date.
                if (LicenseExpireDate < SerialExpireDate)
                    return LicenseExpireDate;
                else
                    return SerialExpireDate;
            }
        }

        /// <summary>
        /// Dicionário com dados de usuários registrado na licença.
        /// </summary>
        public Dictionary<string, string>? UserData { get; set; } = null;


        /// <summary>
        /// Holds only the enum values the license reports as present. It stays empty when no
        /// feature type is given.
        /// </summary>
        public List<Enum> FeaturesEnabled { get; set; } = new List<Enum>();

        public LicenseResult()
        {

        }

        /// <summary>
        /// Message is taken from GetErrorMessage for this status.
        /// </summary>
        public LicenseResult(LicenseStatus status)
        {
            Status = status;
            Message = Extensions.GetErrorMessage(status);
        }

        public LicenseResult(LicenseStatus status, string message)
        {
            Status = status;
            Message = message;
        }
    }
}
