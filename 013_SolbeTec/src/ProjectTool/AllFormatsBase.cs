/*
 * Gives every format a shared setup message that names the format, so subclasses must also
 * implement IProjectFormat for the cast to succeed.
 */
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;

namespace ProjectTool
{
    public class AllFormatsBase
    {
        public string SettingUpCoreResourcesMessage => $"Setting up CoreResources for {((IProjectFormat)this).FormatName()}";
    }
}
