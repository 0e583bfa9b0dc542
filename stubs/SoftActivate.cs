// Stand-in for the licensing SDK (namespace SoftActivate.Licensing) and its licence service,
// which cannot be had here. It is not that SDK and it ALWAYS REFUSES: no key is valid, no licence
// is valid, and no status it reports is a passing or an expired one. It holds only what FocusLock
// calls, and nothing in it, or in a setting or a date, lets the licence check pass.
using System;

namespace SoftActivate.Licensing
{
    public enum LicenseKeyFieldType
    {
        Integer,
        Date14,
        String,
        LicenseKeyFieldType_Integer,
        LicenseKeyFieldType_DateTime,
        LicenseKeyFieldType_Text
    }

    public enum LICENSE_STATUS
    {
        LS_EXPIRED,
        LS_NOT_ACTIVATED,
        LS_ACTIVATION_REVOKED,
        LICENSE_STATUS_EXPIRED,
        LICENSE_STATUS_INVALID_EXPIRED,
        LICENSE_STATUS_INVALID_ACTIVATION_KEY,
        LICENSE_STATUS_INVALID_HARDWARE_ID
    }

    public class LicenseTemplate
    {
        public int CharactersPerGroup { get; set; }
        public int NumberOfGroups { get; set; }
        public int SignatureSize { get; set; }
        public int DataSize { get; set; }

        public void SetPublicKeyCertificate(string certificate)
        {
        }

        public void AddDataField(string name, LicenseKeyFieldType type, int size, int offset)
        {
        }

        public void AddValidationField(string name, LicenseKeyFieldType type, int size, int offset)
        {
        }
    }

    public class KeyValidator
    {
        public KeyValidator(LicenseTemplate template, string licenseKey)
        {
        }

        public void SetValidationData(string fieldName, string value)
        {
        }

        /// <summary>
        /// The stand-in holds no signing key, so no key is ever valid.
        /// </summary>
        public bool IsKeyValid()
        {
            return false;
        }

        public byte[] QueryValidationData(string fieldName)
        {
            throw new InvalidOperationException("The licence key is not valid.");
        }
    }

    public class LicensingClient
    {
        private readonly string hardwareId;

        public LicensingClient(string licensingServiceUrl, LicenseTemplate keyTemplate, string licenseKey, byte[] licenseKeyValidationData, int productId)
        {
        }

        public LicensingClient(LicenseTemplate keyTemplate, string licenseKey, byte[] licenseKeyValidationData, string hardwareId, string activationKey)
        {
            this.hardwareId = hardwareId;
        }

        public virtual string GetCurrentHardwareId()
        {
            return "";
        }

        public virtual bool MatchCurrentHardwareId(string hardwareId)
        {
            return false;
        }

        /// <summary>
        /// Always false: the licence service cannot be reached, so no licence is valid.
        /// </summary>
        public bool IsLicenseValid()
        {
            return false;
        }

        /// <summary>
        /// A stored hardware id that does not match this computer is reported as such; every
        /// other licence has an activation key the service refuses.
        /// </summary>
        public LICENSE_STATUS LicenseStatus
        {
            get
            {
                return hardwareId != null && !MatchCurrentHardwareId(hardwareId)
                    ? LICENSE_STATUS.LICENSE_STATUS_INVALID_HARDWARE_ID
                    : LICENSE_STATUS.LICENSE_STATUS_INVALID_ACTIVATION_KEY;
            }
        }

        public DateTime LicenseExpirationDate
        {
            get { return DateTime.MinValue; }
        }
    }
}
