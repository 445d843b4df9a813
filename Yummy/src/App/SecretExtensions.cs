using Microsoft.Extensions.Configuration;
using System.Linq;

namespace Yummy.App
{
    /// <summary>
    /// Special functions to assist in the extraction of application secrets from the appsettings or user secrets
    /// </summary>
    public static class SecretExtensions
    {
        /// <summary>
        /// Returns a setting for a specific farm (identified by orgCode). If that farm's specific setting
        /// isn't found, return the general setting. A general setting start with "common-". For example
        /// common-smtppassword
        /// </summary>
        /// <param name="config"></param>
        /// <param name="baseName"></param>
        /// <param name="orgCode"></param>
        /// <returns></returns>
        public static string? GetFarmSecret(this IConfiguration config, string baseName, string orgCode)
        {
            // The farm key is tried first with the common value as fallback, e.g. baseName
            // "smtppassword" and orgCode "abc" reads "abc-smtppassword", then
            // "common-smtppassword".
            var commonName = $"common-{baseName}";
            var farmName = $"{orgCode}-{baseName}";

            // Returns null when neither key exists; an empty string stored under the farm key is
            // returned as is rather than falling back.
            var commonValue = config.GetValue<string>(commonName, null);
            return config.GetValue<string>(farmName, commonValue);
        }

        /// <summary>
        /// Returns a setting for a specific farm (identified by orgCode). If that farm's specific setting
        /// isn't found, return the general setting. A general setting start with "common-". For example
        /// common-smtppassword
        /// </summary>
        /// <param name="section"></param>
        /// <param name="baseName"></param>
        /// <param name="orgCode"></param>
        /// <returns></returns>
        public static string? GetFarmSecret(this IConfigurationSection section, string baseName, string orgCode)
        {
            // Same lookup order as the IConfiguration overload, but keys are relative to this
            // section.
            var commonName = $"common-{baseName}";
            var farmName = $"{orgCode}-{baseName}";

            var commonValue = section.GetValue<string>(commonName, null);
            return section.GetValue<string>(farmName, commonValue);
        }
        /// <summary>
        /// Returns a general setting i.e. starts with "common-". For example
        /// common-smtppassword
        /// </summary>
        /// <param name="section"></param>
        /// <param name="baseName"></param>
        /// <returns></returns>
        public static string? GetCommonSecret(this IConfigurationSection section, string baseName)
        {
            var commonName = $"common-{baseName}";
            // Farm-specific keys are never consulted here.
            return section.GetValue<string>(commonName, null);
        }
    }
}
