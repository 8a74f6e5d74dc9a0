namespace Cybevia.License.Data
{
    /// <summary>
    /// One named field of the user data stored in a license.
    /// </summary>
    public class LicenseUserData
    {
        /// <summary>
        /// Nome do campo do Usuário que está registrado na licença.
        /// </summary>
        public string? Key { get; set; }

        /// <summary>
        /// Valor do campo que está registrado na licença.
        /// </summary>
        public string? Value { get; set; }
    }
}
