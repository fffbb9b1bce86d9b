/*
 * Describes one package source: its registry URL and search path, its scopes, optional credentials
 * and release stage, and the subfolder that its packages install into. A source comes either from
 * the four-argument constructor, which always creates a new Id, or from FromJson. FromJson logs
 * the problem and returns null when the JSON fails to parse, a JsonRequired property is absent, or
 * a required value is empty. IsValid limits default sources to the "Release" stage unless the
 * current user is an internal developer.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using SolbeTec.Core.Utils;
using SolbeTec;
using System.Diagnostics;

namespace SolbeTec.Plugins.PackageManager
{
    [DebuggerDisplay("{Name,nq}")]
    public class PackageSource
    {
        public string Id { get; }

        /// <summary>
        /// JsonRequired makes deserialization throw when the property is absent; FromJson catches
        /// that and returns null.
        /// </summary>
        [JsonRequired]
        public string Name { get; set; }

        [JsonRequired]
        public string URL { get; set; }

        public string URLSearchPath { get; set; } = "-/verdaccio/data/packages";

        public string? ReleaseStage { get; set; }

        [JsonRequired]
        public string Scopes { get; set; }

        public string? Username { get; set;}

        public string? Password { get; set; }

        [JsonRequired]
        public string InstallSubdirectory { get; set; }

        public bool IsDefault { get; set; }

        public bool ForceAllPackagesVisible { get; set; }

        /// <summary>
        /// Each call gets a new GUID, so two sources built from identical values still have
        /// different Ids.
        /// </summary>
        public PackageSource(string name, string url, string scopes, string installSubdirectory)
        {
            Id = Guid.NewGuid().ToString();
            Name = name;
            URL = url;
            Scopes = scopes;
            InstallSubdirectory = installSubdirectory;
        }

        /// <summary>
        /// The serializer passes these JSON values in by parameter name and sets the remaining
        /// properties, such as ReleaseStage and the credentials, through their setters. A missing
        /// or empty id is replaced with a new GUID, and an empty search path keeps the property's
        /// default.
        /// </summary>
        [JsonConstructor]
        public PackageSource(string id, string name, string url, 
            string urlSearchPath, string scopes, string installSubdirectory)
        {
            Id = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
            Name = name;
            URL = url;
            if (!string.IsNullOrEmpty(urlSearchPath))
            {
                URLSearchPath = urlSearchPath;
            }
            Scopes = scopes;
            InstallSubdirectory = installSubdirectory;
        }

        public static PackageSource? FromJson(string json)
        {
            try
            {
                PackageSource? result = JsonSerializer.Deserialize<PackageSource>(json);
                if (result == null)
                {
                    Log.WriteLine(eLog.Error, "Error deserializing PackageSource - returned null value");
                    return null;
                }
                    

                // JsonRequired only checks that a property is present, so a present but empty or
                // null Name, URL or InstallSubdirectory is caught here instead.
                if (result.IsMissingRequiredProperties())
                {
                    Log.WriteLine(eLog.Error, "Error deserializing PackageSource - source is missing required properties");
                    return null;
                }

                if (string.IsNullOrEmpty(result.URLSearchPath))
                {
                    result.URLSearchPath = "-/verdaccio/data/packages";
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.WriteLine(eLog.Error, "Error deserializing PackageSource - " + ex.Message);
                return null;
            }
        }

        public PackageSource Copy()
        {
            // MemberwiseClone is shallow, but every member is a string or a bool, so the copy can
            // be changed without affecting the original; it keeps the same Id.
            PackageSource source = (PackageSource)this.MemberwiseClone();

            return source;
        }

        public bool IsValid()
        {
            // Example: a default source with ReleaseStage "Beta" is valid only for an internal
            // developer, while any non-default source is valid.
            return IsDefault ? ValidReleaseStage() : true;
        }

        public bool ValidReleaseStage()
        {
            return SolbeTec.IDE.CurrentUser.InternalDeveloper || ReleaseStage == "Release";
        }

        private bool IsMissingRequiredProperties()
        {
            if (string.IsNullOrEmpty(Name))
                return true;
            if (string.IsNullOrEmpty(URL))
                return true;
            if (string.IsNullOrEmpty(InstallSubdirectory))
                return true;

            return false;
        }
    }
}
