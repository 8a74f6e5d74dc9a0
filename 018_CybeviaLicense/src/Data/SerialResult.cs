using Cybevia.License.Enums;
using System;

namespace Cybevia.License.Data
{
    /// <summary>
    /// Outcome of a serial key check. ExpireDate is set only on the Valid path and is
    /// DateTime.MinValue otherwise.
    /// </summary>
    public class SerialResult
    {
        /// <summary>
        /// Situação do chave serial atual.
        /// </summary>
        public LicenseStatus Status { get; set; }

        /// <summary>
        /// Mensagem complementar do erro retornado.
        /// </summary>
        public string? Message { get; set; }

        /// <summary>
        /// Data de expiração da chave serial.
        /// </summary>
        public DateTime ExpireDate { get; set; }

        public SerialResult()
        {
        }

        /// <summary>
        /// Message is taken from GetErrorMessage for this status.
        /// </summary>
        public SerialResult(LicenseStatus status)
        {
            this.Status = status;
            this.Message = Extensions.GetErrorMessage(status);
        }

        public SerialResult(LicenseStatus status, string message)
        {
            this.Status = status;
            this.Message = message;
        }

    }
}
