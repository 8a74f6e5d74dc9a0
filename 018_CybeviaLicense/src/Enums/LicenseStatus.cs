namespace Cybevia.License
{
    /// <summary>
    /// Situação de uma licença ou chave serial. Declared in Cybevia.License so that it is found
    /// before LogicNP.CryptoLicensing.LicenseStatus in the files that import both namespaces.
    /// </summary>
    public enum LicenseStatus
    {
        Valid,
        LicenseInvalid,
        SerialInvalid,
        LicenseExpired,
        SerialExpired,
        DocumentNotFound,
        SerialNotFound,
        InvalidValidationKey,
        DocumentMismatch,
        LicenseIdMismatch,
        ProductCodeMismatch,
        LicenseIdNotFound,
        ProductCodeNotFound,
        Error
    }
}

namespace Cybevia.License.Enums
{
}
