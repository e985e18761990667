/*
 * Works out the practice system from an API key, and checks that a practice's mobile host is
 * recent enough to register with. The last character of a key names the system: M for Medisoft,
 * L for Lytec.
 */
using System;

namespace ELLERA.Common.Models
{
    public static class SystemEnumConverter
    {
        /// <summary>
        /// The oldest mobile host this app can work with.
        /// </summary>
        static readonly Version MinimumHostVersion = new Version(3, 0);

        /// <summary>
        /// Never throws; a key that is empty or names no known system gives
        /// MedicalEnterpriseAdministration.
        /// </summary>
        public static SystemEnum ApiKeyToSystemEnum(string apiKey)
        {
            if (String.IsNullOrEmpty(apiKey))
            {
                return SystemEnum.MedicalEnterpriseAdministration;
            }

            switch (Char.ToUpperInvariant(apiKey[apiKey.Length - 1]))
            {
                case 'M':
                    return SystemEnum.Medisoft;
                case 'L':
                    return SystemEnum.Lytec;
                default:
                    return SystemEnum.MedicalEnterpriseAdministration;
            }
        }

        /// <summary>
        /// Returns null when the key names a known system and hostVersion is at least the minimum;
        /// otherwise the message to show the user.
        /// </summary>
        public static string ValidateSystemVersion(string apiKey, string hostVersion)
        {
            SystemEnum system = ApiKeyToSystemEnum(apiKey);
            if (system != SystemEnum.Medisoft && system != SystemEnum.Lytec)
            {
                return "The API key does not belong to a supported practice system.";
            }

            Version version;
            if (!Version.TryParse(hostVersion ?? "", out version) || version < MinimumHostVersion)
            {
                return string.Format("The {0} mobile host of this practice (version {1}) is not supported. Version {2} or higher is required.",
                    system == SystemEnum.Medisoft ? "Medisoft" : "Lytec", hostVersion, MinimumHostVersion);
            }

            return null;
        }
    }
}
