/*
 * Describes a package file for the importer: name, local path, display name, version, type and
 * whether it came from the marketplace. The constructor fills in defaults that callers override.
 */
using System;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;
using SolbeTec.User.Packaging;

namespace SolbeTec.Plugins.LocalPackage
{
    internal class PackageInfo
    {
        public enum ePackageType
        {
            Unknown,
            YYMPS,  // *.yymps
            YYMP,   // *.yymp
            GMEZ    // *.gmez
        }

        public string PackageName { get; set; }
        public string LocalFilename { get; set; }
        public string DisplayName { get; set; }
        public string Version { get; set; }
        public ePackageType PackageType { get; set; }
        public bool FromMarketplace { get; set; }

        internal PackageInfo(string _packageName, string _localFilename, string _displayName = null)
        {
            // A null name falls back to the file name without extension. DisplayName falls back to
            // the name argument instead, so it stays null when both are null. The type defaults to
            // YYMP and FromMarketplace to true.
            PackageName = _packageName ?? FileAPIPath.GetFileNameWithoutExtension(_localFilename);
            LocalFilename = _localFilename;
            DisplayName = _displayName ?? _packageName;
            Version = string.Empty;
            PackageType = ePackageType.YYMP;
            FromMarketplace = true;
        }
    }

}
