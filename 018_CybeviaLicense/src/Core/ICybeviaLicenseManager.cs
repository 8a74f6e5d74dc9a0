namespace Cybevia.License.Core
{
    public interface ICybeviaLicenseManager
    {
        /// <summary>
        /// Caminho do executável principal da aplicação.
        /// </summary>
        string? ExecutablePath { get; set; }
    }
}
