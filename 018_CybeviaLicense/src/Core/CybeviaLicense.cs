/*
 * Validates a license code offline. ValidateLicense decodes the code with CryptoLicense using
 * ValidationKey and reads identifiers from its user data. It compares those identifiers with any
 * Document, LicenseId and ProductCode set on the instance, and collects the enabled features of a
 * given enum type. If a serial key is supplied or stored in the license, it is checked with SKGL's
 * Validate. Each failed step returns a new LicenseResult holding only the status and its standard
 * message, so fields already read are dropped. Exceptions become an Error result.
 */
using Cybevia.License.Data;
using Cybevia.License.Enums;
using LogicNP.CryptoLicensing;
using SKGL;
using System;
using System.Collections.Generic;

namespace Cybevia.License.Core
{
    /// <summary>
    /// The instance properties act as expected values; a null or empty value skips the matching
    /// comparison.
    /// </summary>
    public class CybeviaLicense
    {
        /// <summary>
        /// Chave para decoficação da licença informada.
        /// </summary>
        public string? ValidationKey { get; set; } = null;

        /// <summary>
        /// Código de identificação do produto a ser validado junto do objeto de licença de uso.
        /// </summary>
        public string? ProductCode { get; set; } = null;

        /// <summary>
        /// CNPJ/CPF da licença a ser validada.
        /// </summary>
        public string? Document { get; set; } = null;

        /// <summary>
        /// Código de identificação da licença informada a ser validada. Deve ser um Guid.
        /// </summary>
        public string? LicenseId { get; set; }

        public CybeviaLicense()
        {

        }

        /// <summary>
        /// ProductCode and LicenseId stay null here, so those two comparisons are skipped.
        /// </summary>
        public CybeviaLicense(string validationKey, string document)
        {
            this.ValidationKey = validationKey;
            this.Document = document;
        }

        /// <summary>
        /// Checks run in order: empty serial, empty license id, invalid key, expired key. Only a
        /// key that passes all four gets Valid and its expiry date.
        /// </summary>
        private SerialResult ValidateSerial(string licenseId, string serial)
        {
            if (string.IsNullOrEmpty(serial))
                return new SerialResult(LicenseStatus.SerialNotFound);

            if (string.IsNullOrEmpty(licenseId))
                return new SerialResult(LicenseStatus.LicenseIdNotFound);

            var validate = new Validate();
            // The license id acts as the secretPhase, so a serial only validates together with the
            // license it was issued for.
            validate.secretPhase = licenseId;
            validate.Key = serial;

            if (!validate.IsValid)
                return new SerialResult(LicenseStatus.SerialInvalid);

            if (validate.IsExpired)
                return new SerialResult(LicenseStatus.SerialExpired);

            return new SerialResult() { Status = LicenseStatus.Valid, ExpireDate = validate.ExpireDate };

        }

        /// <summary>
        /// Yields every value of the enum type; Enum.GetValues throws for a non-enum type, and
        /// ValidateLicense catches that as Error.
        /// </summary>
        private IEnumerable<Enum> ParseFeatures(Type featureType)
        {
            foreach (var feature in Enum.GetValues(featureType))
            {
                yield return (Enum)feature;
            }
        }

        /// <summary>
        /// Returns null for a null or empty dictionary or for a missing key.
        /// </summary>
        private string? GetUserData(Dictionary<string, string> userData, string field)
        {
            if (userData is null || userData.Count == 0) return null;
            if (userData.ContainsKey(field))
            {
                return userData[field];
            }
            return null;
        }

        /// <summary>
        /// Efetua a realização não on-line de uma licença.
        /// </summary>
        /// <param name="licenseCode">Código da licença a ser validada.</param>
        /// <param name="featureType">Objeto de Tipagem das features disponíveis pelo produto.</param>
        /// <param name="serialKey">Código da chave serial a ser usada no produto.</param>
        public LicenseResult ValidateLicense(string licenseCode, Type featureType = null, string serialKey = null)
        {
            try
            {
                if (string.IsNullOrEmpty(this.ValidationKey))
                    return new LicenseResult(LicenseStatus.InvalidValidationKey);


                var license = new CryptoLicense(licenseCode, this.ValidationKey);

                // Every library status other than Valid maps to LicenseInvalid.
                if (license.Status != LogicNP.CryptoLicensing.LicenseStatus.Valid)
                {
                    return new LicenseResult(LicenseStatus.LicenseInvalid);
                }

                var result = new LicenseResult();

                // The identifiers come from the user data keys "idlicenca", "serial", "cnpjcpf"
                // and "idproduto".
                result.UserData = license.ParseUserData("#");
                result.LicenseId = GetUserData(result.UserData, "idlicenca");
                result.SerialKey = GetUserData(result.UserData, "serial");
                result.Document = GetUserData(result.UserData, "cnpjcpf");
                result.ProductCode = GetUserData(result.UserData, "idproduto");
                result.LicenseExpireDate = license.DateExpires;

                // The license id and product code are required. The document may be absent from
                // the license, but it then fails the comparison below if Document is set.
                if (string.IsNullOrEmpty(result.LicenseId))
                    return new LicenseResult(LicenseStatus.LicenseIdNotFound);

                if (string.IsNullOrEmpty(result.ProductCode))
                    return new LicenseResult(LicenseStatus.ProductCodeNotFound);

                //CNPJ Checando se informado e validado
                if (!string.IsNullOrEmpty(this.Document) && !this.Document.Equals(result.Document))
                    return new LicenseResult(LicenseStatus.DocumentMismatch);

                //Código de Utilização Checando se informado e validado
                if (!string.IsNullOrEmpty(this.LicenseId) && !this.LicenseId.Equals(result.LicenseId))
                    return new LicenseResult(LicenseStatus.LicenseIdMismatch);

                // These comparisons use string.Equals, which is ordinal and case-sensitive.
                if (!string.IsNullOrEmpty(this.ProductCode) && !this.ProductCode.Equals(result.ProductCode))
                    return new LicenseResult(LicenseStatus.ProductCodeMismatch);

                //Verifica as opções atribuídas para a uso da licença
                if (featureType is not null)
                    foreach (var feature in ParseFeatures(featureType))
                    {
                        // Uses the member's underlying value. For example, a member equal to 3
                        // asks whether feature 3 is present.
                        int featureId = Convert.ToInt32(feature);
                        if (license.IsFeaturePresentEx(featureId))
                            result.FeaturesEnabled.Add(feature);
                    }


                // A serialKey argument takes precedence over the serial stored in the license.
                if (string.IsNullOrEmpty(serialKey))
                    serialKey = result.SerialKey;

                //Chave Serial
                if (!string.IsNullOrEmpty(serialKey))
                {
                    // LicenseId is already known to be non-empty here, so only the key checks can
                    // fail.
                    var serialResult = ValidateSerial(result.LicenseId, serialKey);
                    if (serialResult.Status != LicenseStatus.Valid)
                        return new LicenseResult(serialResult.Status);

                    result.SerialExpireDate = serialResult.ExpireDate;
                }

                // Status is set last because a new LicenseResult defaults to LicenseInvalid.
                result.Status = LicenseStatus.Valid;
                return result;
            }
            catch (Exception ex)
            {
                return new LicenseResult(LicenseStatus.Error, "Erro ao efetuar validação da licença: $" + ex.Message);
            }
        }
    }
}
