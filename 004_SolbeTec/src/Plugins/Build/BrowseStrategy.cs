/*
 * Picks how a finished build's output is shown to the user, based on a boolean preference and the
 * host operating system. GetStrategySelector's GetStrategy returns a do-nothing strategy when the
 * preference is off, which it is by default. With the preference on, Windows opens Explorer with
 * the output selected and Mac uses the generic FileSystem.OpenLocation. Linux uses the generic
 * strategy only for a few target platforms. Callers then pass the build path to Browse on
 * whichever strategy they get back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Core.CoreOS;
using CorePlugins.Attributes;
using SolbeTec.Core;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.User;
using Platform = global::Core.CoreOS.System.Platform;

namespace SolbeTec.Plugins.Build
{
    public static class BrowseStrategySelector
    {
        public static IBrowseFileStrategy GetStrategy()
        {
            var openPackagesInExplorer = PreferencesManager.Get<bool>("cloud.General Settings.Compiling.OpenPackagesInExplorer", false);
            
            // A missing preference reads as false, so browsing is opt-in.
            if (!openPackagesInExplorer)
                return new NoBrowsingStrategy();
            
            switch (Platform.OSType)
            {
                case global::Core.CoreOS.OSType.Windows:
                    return new BrowseInWindowsExplorerStrategy();
                    
                case global::Core.CoreOS.OSType.Mac:
                    return new UniversalBrowseStrategy();
                    
                case global::Core.CoreOS.OSType.Linux:
                    // On Linux, browsing happens only when the current target is one of these four
                    // names; any other target gets the no-op strategy.
                    return GetStrategyToBrowseFor("android", "HTML5", "operagx", "reddit");
                    
                default:
                    // Any OS type outside the three handled cases throws, so callers never receive
                    // a null strategy.
                    throw new ArgumentException();
            }
        }

        private static IBrowseFileStrategy GetStrategyToBrowseFor(params string[] platforms)
        {
            // Contains uses exact, case-sensitive string equality, so "html5" would not match
            // "HTML5".
            return platforms.Contains(TargetManager.Platform) 
                ? new UniversalBrowseStrategy() 
                : new NoBrowsingStrategy();
        }
    }

    /// <inheritdoc />
    public sealed class NoBrowsingStrategy : IBrowseFileStrategy
    {
        public void Browse(string buildPath)
        {
            
        }
    }
    
    public sealed class BrowseInWindowsExplorerStrategy : IBrowseFileStrategy
    {
        public void Browse(string buildPath)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe"),
                Arguments = string.Format("/select,{0}", buildPath),
                UseShellExecute = true
            });
        }
    }

    public sealed class UniversalBrowseStrategy : IBrowseFileStrategy
    {
        public void Browse(string buildPath)
        {
            FileSystem.OpenLocation(buildPath);
        }
    }
}
