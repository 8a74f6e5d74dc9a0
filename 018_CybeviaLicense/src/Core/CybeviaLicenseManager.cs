namespace Cybevia.License.Core
{
    /// <summary>
    /// Exposes the path of the application's main executable.
    /// </summary>
    public class CybeviaLicenseManager : ICybeviaLicenseManager
    {
        /// <summary>
        /// Caminho do executável principal da aplicação.
        /// </summary>
        public string? ExecutablePath { get; set; } = null;
    }
}
