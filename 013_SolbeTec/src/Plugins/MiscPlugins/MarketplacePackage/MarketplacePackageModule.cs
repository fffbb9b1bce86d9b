/*
 * PackageInfo describes a package by name, local file, display name, version and type; a new
 * instance defaults to the YYMP type and is marked as coming from the marketplace.
 * MarketplacePackageModule maps a filename's extension to one of the package types.
 */
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.MiscPlugins.MarketplacePackage
{
    public class PackageInfo
    {
        public enum ePackageType
        {
            Unknown,
            YYMPS,
            YYMP,
            GMEZ,
            YYMPPS,
            Console,
        }

        public string PackageName
        {
            get;
            set;
        }

        public string LocalFilename
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public string Version
        {
            get;
            set;
        }

        public ePackageType PackageType
        {
            get;
            set;
        }

        public bool FromMarketplace
        {
            get;
            set;
        }

        internal PackageInfo(string _packageName, string _localFilename, string _displayName = null)
        {
            // With no package name given, the name is the local filename without its extension,
            // e.g. "C:/pkgs/tiles.yymps" gives "tiles".
            PackageName = _packageName != null ? _packageName : FileAPIPath.GetFileNameWithoutExtension(_localFilename);
            LocalFilename = _localFilename;

            // This falls back to the `_packageName` argument, not to the derived PackageName, so
            // DisplayName stays null when neither name was passed.
            DisplayName = _displayName != null ? _displayName : _packageName;
            Version = string.Empty;
            PackageType = ePackageType.YYMP;

            FromMarketplace = true;
        }
    }

    public static class MarketplacePackageModule
    {
        internal const string kPackageExtension = ".yymps";
        internal const string kGMS2PackageExtension = ".yymp";
        internal const string k1xPackageExtension = ".gmez";

        public static PackageInfo.ePackageType PackageTypeFromFilename(string _filename)
        {
            // Lowercasing makes the match case-insensitive, e.g. "Pack.YYMPS" yields ".yymps" and
            // so YYMPS. Any extension not listed stays Unknown, and YYMPPS and Console are never
            // returned by this method.
            var ext = FileAPIPath.GetExtension(_filename).ToLower();
            PackageInfo.ePackageType type = PackageInfo.ePackageType.Unknown;

            switch(ext)
            {
                case kPackageExtension: 
                    type = PackageInfo.ePackageType.YYMPS;
                    break;
                case kGMS2PackageExtension: 
                    type = PackageInfo.ePackageType.YYMP;
                    break;
                case k1xPackageExtension:
                    type = PackageInfo.ePackageType.GMEZ;
                    break;
            }

            return type;
        }
    }
}
