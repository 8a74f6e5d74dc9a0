namespace Cybevia.License.Data
{
    /// <summary>
    /// Dados da requisição para checagem do número de licença de uso.
    /// </summary>
    public class LicenseCheckerRequest
    {
        /// <summary>
        /// Código de identificação do produto utilização.
        /// </summary>
        public string? ProductCode { get; set; }

        /// <summary>
        /// CNPJ/CPF da licença a ser consultada.
        /// </summary>
        public string? Document { get; set; }

        /// <summary>
        /// Versão do software utilizado.
        /// </summary>
        public string? ClientVersion { get; set; }

        /// <summary>
        /// Versão do banco de dados utilizado.
        /// </summary>
        public string? DatabaseVersion { get; set; }
    }
}
