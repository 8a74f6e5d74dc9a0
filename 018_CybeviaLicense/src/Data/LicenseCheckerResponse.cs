using System;

namespace Cybevia.License.Data
{
    /// <summary>
    /// Reply from the check endpoint. It is read with the camelCase policy, so the JSON names are
    /// licensed, expireDate, key and error. A null ExpireDate means no expiry.
    /// </summary>
    public class LicenseCheckerResponse
    {
        /// <summary>
        /// Define se a chave acima está habilitada ou não para uso.
        /// </summary>
        public bool Licensed { get; set; }

        /// <summary>
        /// Data de expiração do link para utilização. Se a data foi vazia considera que não tem uma data para expirar.
        /// </summary>
        public DateTime? ExpireDate { get; set; }

        /// <summary>
        /// Chave para efetuar a decodificação da licença informada.
        /// </summary>
        public string? Key { get; set; }

        /// <summary>
        /// Descrição do problema ocorrido durante a validação da licença informada.
        /// </summary>
        public string? Error { get; set; }
    }
}
