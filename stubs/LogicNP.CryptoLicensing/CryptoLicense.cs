// Stand-in for LogicNP CryptoLicensing (commercial, not served): only the members that
// 018_CybeviaLicense calls. It cannot verify a licence signature, so it never validates one:
// Status is never Valid, and a licence that is not valid holds no user data, expiry or features.
namespace LogicNP.CryptoLicensing
{
    public enum LicenseStatus
    {
        Valid,
        NotValidated
    }

    public class CryptoLicense
    {
        public CryptoLicense(string licenseCode, string validationKey)
        {
        }

        public LicenseStatus Status => LicenseStatus.NotValidated;

        public DateTime DateExpires => DateTime.MinValue;

        public Dictionary<string, string> ParseUserData(string separator) => new();

        public bool IsFeaturePresentEx(int featureId) => false;
    }
}
