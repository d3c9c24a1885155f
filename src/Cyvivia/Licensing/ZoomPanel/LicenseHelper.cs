using System;
using System.Diagnostics;

namespace Cyvivia.Licensing.ZoomPanel
{
    /// <summary>
    /// Static class LicenseHelper that allows simple license setting for zoom panel
    /// </summary>
    public static class LicenseHelper
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static string[] _licenseData = null;

        private static object _locker = new object();

        private static readonly string[] LicenseTypeNames = new string[]
            {"SingleDeveloperLicense", "TeamDeveloperLicense", "SiteDeveloperLicense", "CorporateDeveloperLicense"};

        /// <summary>
        /// Set license for the zoom panel library
        /// </summary>
        /// <param name="licenseOwner">Name of the owner of the license</param>
        /// <param name="licenseType">Type of the license</param>
        /// <param name="license">License key</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public static void SetLicense(string licenseOwner, string licenseType, string license)
        {
            if (licenseOwner == null)
                throw new ArgumentNullException("licenseOwner");

            if (licenseType == null)
                throw new ArgumentNullException("licenseType");

            if (license == null)
                throw new ArgumentNullException("license");

            // Registration is allowed once per process. A second call throws even with identical
            // values.
            if (_licenseData != null)
                throw new InvalidOperationException("SetLicense method can be called only once");

            // An empty licenseType skips validation and is accepted. A non-empty one must match
            // one of LicenseTypeNames, compared ordinally and ignoring case.
            if (!String.IsNullOrEmpty(licenseType))
            {
                bool isValidLicenseType = TryGetLicenseTypeValue(licenseType) >= 0;
                if (!isValidLicenseType)
                    throw new ArgumentException("'" + licenseType + "' is not a valid value for licenseType parameter");
            }

            var newLicenseData = new string[]
            {
                licenseOwner, licenseType, license
            };

            // The array is fully built before it is published under the lock, so readers see
            // either null or a complete record. The check made earlier happens outside the lock.
            lock (_locker)
                _licenseData = newLicenseData;
        }

        /// <summary>
        /// The owner, type and key stored by SetLicense, or null when it was not called.
        /// </summary>
        internal static string[] LicenseData
        {
            get { lock (_locker) return _licenseData; }
        }

        // (Not thread safe - needs to be called in SetLicense method)
        private static int TryGetLicenseTypeValue(string licenseTypeName)
        {
            // Returns the index in LicenseTypeNames, or -1 for an empty or unknown name.
            if (String.IsNullOrEmpty(licenseTypeName)) return -1;

            int foundIndex = -1;

            for (int i = 0; i < LicenseTypeNames.Length; i++)
            {
                if (LicenseTypeNames[i].Equals(licenseTypeName, StringComparison.OrdinalIgnoreCase))
                {
                    foundIndex = i;
                    break;
                }
            }

            return foundIndex;
        }
    }
}
