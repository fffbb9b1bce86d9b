using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.PackageManager;
using SolbeTec.User.Notifications;
using SolbeTec.Core.Utils;
using Semver;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Log = SolbeTec.Core.Utils.Log;
using SolbeTec;
#nullable enable

namespace SolbeTec.Plugins.PackageManagerUI;

#region plugin

public class PackageNotifierEntryPoint : IPlugin
{
    public void Initialise(out List<PluginFunction> pluginCommands)
    {
        // plugin commands that need to be exported. These can contain things like versions that need to be accessed outside the plugin after load
        pluginCommands = new List<PluginFunction>();
    }

    public void Unload()
    {
    }

    public string Name => "PackageNotifier";
    public string FeatureFlag => "";
}

#endregion

/// <summary>
/// Checks the active package sources for available updates in the installed packages and displays a notification if an update is available
/// </summary>
[Module("Package Notifier", "")]
public class PackageNotifierModule : IProvideIDE, IDisposable, IShortcutContext
{
    #region members

    ModulePackage? m_ide;
    public ModulePackage? Package => m_ide;

    private WeakEventStruct<NotificationsToDisplay> OnNewNotificationsToDisplay = new();
    
    private static bool mCheckedForUpdates = false;
    
    // notifications that are explicitly enabled or disabled for the given package
    private static HashSet<PackageName> whitelist = new();
    private static HashSet<PackageName> blacklist = new();
    
    bool m_disposed = false;
    const string CmdOpenQuickUpdate = "cmd_pkgman_quick_update";
    const string CmdOpenMultiUpdate = "cmd_pkgman_multi_update";
    const string WhitelistFilename = "package_notification_whitelist.json";
    const string BlacklistFilename = "package_notification_blacklist.json";
    const int MultiUpdateCount = 3;
    #endregion

    #region public

    /// <summary>
    /// Explicitly enables notifications for the given package, even if disabled by default in the package config
    /// </summary>
    internal static void EnableNotificationsForPackage(PackageName packageName)
    {
        // The whitelist object serves as the lock for both sets and for writing both files, so the
        // sets and the files change together.
        lock(whitelist)
        {
            // Adding to one set and removing from the other keeps a package in at most one list.
            whitelist.Add(packageName);
            blacklist.Remove(packageName);
            SavePackageNotificationFiles();
        }
    }
    
    /// <summary>
    /// Disables notifications for the given package, even if the package config enabled it by default
    /// </summary>
    internal static void DisableNotificationsForPackage(PackageName packageName)
    {
        lock(whitelist)
        {
            whitelist.Remove(packageName);
            blacklist.Add(packageName);
            SavePackageNotificationFiles();
        }
    }

    /// <summary>
    /// Checks if notifications are enabled for the given package.
    ///
    /// If the package is in the whitelist then we return true.
    /// If the package is in the blacklist then we return false.
    /// </summary>
    internal static bool AreNotificationsEnabledForPackage(PackageInfo package)
    {
        lock(whitelist)
        {
            return AreNotificationsEnabledForPackage(package, whitelist, blacklist);
        }
    }
    
    /// <summary>
    /// Checks if notifications are enabled for the given package.
    ///
    /// If the package is in the whitelist then we return true.
    /// If the package is in the blacklist then we return false.
    /// </summary>
    private static bool AreNotificationsEnabledForPackage(PackageInfo package, HashSet<PackageName> whitelistSet, HashSet<PackageName> blacklistSet)
    {
        // The whitelist is checked first, so it wins if a name somehow sits in both sets. Enable
        // and Disable keep the two sets disjoint.
        if (whitelistSet.Contains(package.PackageName))
        {
            return true;
        }
        
        if (blacklistSet.Contains(package.PackageName))
        {
            return false;
        }

        // With no entry in either list, the package config decides, and a package without a config
        // gets no notifications.
        return package.GmPackageConfig?.NotifyOfUpdates ?? false;
    }

    /// <summary>
    /// Checks if the given package is already being updated
    /// </summary>
    private static bool IsPackageAlreadyBeingUpdated(PackageInfo package)
    {
        if (PackageMan.UpdatingPackageRequest?.Name == package.PackageName)
        {
            return true;
        }
        
        // Pending requests are matched by scoped name, so any pending update for the same package
        // suppresses the notice.
        return PackageMan.GetPackageUpdateRequests().Any(req => req.Name.ScopedName == package.PackageName.ScopedName);
    }
    
    /// <summary>
    /// Checks to see if we should notify about the installed package
    ///
    /// It checks against the whitelist, and if autonotifications are enabled
    /// </summary>
    private static bool ShouldNotifyOfUpdate(InstalledPackage package, SemVersion latestVersion, HashSet<PackageName> whitelistSet, HashSet<PackageName> blacklistSet)
    {
        // Precedence comparison is used, so build metadata is ignored. Installed 1.3.0 against
        // latest 1.3.0 gives 0, and no notice is shown. Installed 1.2.0 against 1.3.0 gives -1,
        // and the check goes on.
        if (package.Version.ComparePrecedenceTo(latestVersion) >= 0)
        {
            return false;
        }

        if (!AreNotificationsEnabledForPackage(package, whitelistSet, blacklistSet))
        {
            return false;
        }

        return !IsPackageAlreadyBeingUpdated(package);
    }

    private static void SavePackageNotificationFiles()
    {
        // Both files are always rewritten together, so callers must hold the lock.
        SaveNotificationFile(Path.Join(PackageMan.InstallDir, WhitelistFilename), whitelist);
        SaveNotificationFile(Path.Join(PackageMan.InstallDir, BlacklistFilename), blacklist);
    }

    private static void LoadPackageNotificationFiles()
    {
        lock (whitelist)
        {
            // Both sets are replaced with new instances, and an empty set is used on any failure.
            LoadPackageNotificationFile(Path.Join(PackageMan.InstallDir, WhitelistFilename), out whitelist);
            LoadPackageNotificationFile(Path.Join(PackageMan.InstallDir, BlacklistFilename), out blacklist);
        }
    }

    private static void SaveNotificationFile(string path, HashSet<PackageName> notificationSet)
    {
        try
        {
            // The file stores a JSON array of scoped names, which Load reads back through
            // PackageName.Parse.
            var packageNames = notificationSet.Select(p => p.ScopedName);
            var contents = JsonSerializer.Serialize(packageNames);

            File.WriteAllText(path, contents);
        }
        catch (Exception ex)
        {
            // Save failures are only logged. The in-memory sets keep the change for this session.
            Log.WriteLine(eLog.Error, $"Error saving package notification file to {path} - {ex.Message}");
        }
    }

    private static void LoadPackageNotificationFile(string path, out HashSet<PackageName> notificationSet)
    {
        try
        {
            // A missing file is normal before the first save, and it means an empty set.
            if (!File.Exists(path))
            {
                notificationSet = new();
                return;
            }
            
            var contents =  File.ReadAllText(path);
            var list = JsonSerializer.Deserialize<List<string>>(contents);

            // A file holding JSON null yields an empty set. A name that fails to parse throws, and
            // the catch below then leaves the whole set empty.
            var packageNames = list?.Select(PackageName.Parse) ?? [];
            
            notificationSet = packageNames.ToHashSet();
        }
        catch (Exception ex)
        {
            Log.WriteLine(eLog.Error, $"Error loading package notification file from {path} - {ex.Message}");
            notificationSet = new();
        }
    }

    /// <summary>
    /// Called after the IDE is initialised
    ///
    /// at this point all the commands should be initialised and can be called externally
    /// </summary>
    public void Initialise(ModulePackage _ide)
    {
        m_ide = _ide;
        
        LoadPackageNotificationFiles();

        OnNewNotificationsToDisplay.DoEveryTime(DisplayNotifications);
        
        if (PackageMan.HasQueuedAutoUpdates)
        {
            CheckForUpdates();
        }
        else
        {
            // Checking waits until the package manager has queued its auto-updates. The check runs
            // once, either now or on the first event.
            PackageMan.OnAutoUpdatesQueued.DoOnce(() => { CheckForUpdates(); });
        }
    }

    private bool CheckForUpdates()
    {
        mCheckedForUpdates = true;
        
        HashSet<PackageName> whitelistSet, blacklistSet;
        lock(whitelist)
        {
            // Copies are taken under the lock so the background task never reads the shared sets
            // while Enable or Disable change them.
            whitelistSet = whitelist.ToHashSet();
            blacklistSet = blacklist.ToHashSet();
        }
        

        // This runs in the background and nothing awaits it, so every failure has to be caught and
        // logged inside.
        _ = Task.Run(async () =>
        {
            try
            {
                // Get all installed packages in all sources and check to see if their latest version is newer than their installed version
                    var result = (await Task.WhenAll(PackageMan.PackageSources.Select(FindInstalledPackagesInSource)))
                        .SelectMany(result => result.Packages.Where(p => ShouldNotifyOfUpdate(p.Package, p.LatestVersion, whitelistSet, blacklistSet))
                            .Select(pkg => new KeyValuePair<PackageSource, InstalledPackageAndLatestVersion>(result.Source, pkg)))
                        .ToList();
                    
                List<Notification> notifications;
                // Three or more updates share one notification. Two updates give two separate
                // notifications, and three give one combined notification.
                if (result.Count >= MultiUpdateCount)
                {
                    var packages = result.Select(_kvp => new PkgUpdateItem(_kvp.Key, _kvp.Value.Package, _kvp.Value.LatestVersion)).ToList();
                    
                    // if there are multiple updates then lump them into a single notification
                    var multiUpdateNotification = CreateMultiPackageNotification(packages);

                    notifications = [ multiUpdateNotification ];
                }
                else
                {
                    notifications = result.Select(_kvp => CreateNotificationFromPackage(_kvp.Key, _kvp.Value.Package, _kvp.Value.LatestVersion)).ToList();
                }
                
                // A new list is passed each time, so listeners cannot change the local one.
                if(OnNewNotificationsToDisplay.HasListeners) OnNewNotificationsToDisplay.Throw(notifications.ToList());
            }
            catch (Exception ex)
            {
                Log.WriteLine(eLog.Error, $"Error while checking for package updates: {ex.Message}");
            }
        });
        
        return true;
    }

    private async Task<InstalledPackagesInSource> FindInstalledPackagesInSource(PackageSource source)
    {
        // Packages that are not installed map to null and are dropped here.
        var result = (await PackageMan.GetPackagesFromSource(source))
            .Select(package => GetInstalledPackageAndLatestVersion(source, package))
            .OfType<InstalledPackageAndLatestVersion>();

        return new(source, result.ToList());
    }

    private static InstalledPackageAndLatestVersion? GetInstalledPackageAndLatestVersion(PackageSource source, PackageInfo package)
    {
        var installedPackage = PackageMan.GetInstalledPackage(source, package.PackageName);

        if (installedPackage is null)
        {
            return null;
        }

        // The version reported by the source is treated as the latest version.
        return new(installedPackage, package.Version);
    }
    
    private static bool PackageIsGmrtGroup(PackageSource source, PackageInfo package)
    {
        var packageIsGmrtGroup = package.PackageName.ScopedName.StartsWith("@gmrt-group-");
        var sourceIsGmrt = source.Name == "GMRT";
        return packageIsGmrtGroup && sourceIsGmrt;
    }

    private static Notification CreateNotificationFromPackage(PackageSource packageSource, PackageInfo packageInfo, SemVersion version)
    {
        // The unscoped name fills the message text. Source, package and version become the
        // arguments of the quick update command.
        var notification = NotificationManager.CreateLocalisedNotification("Notification_PackageManager", "Notification_PackageUpdateAvailable", [packageInfo.PackageName.UnscopedName], CmdOpenQuickUpdate, new object[] {
            packageSource,
            packageInfo, 
            version
        });

        return notification;
    }
    
    private static Notification CreateMultiPackageNotification(List<PkgUpdateItem> _packages)
    {
        // The whole list is one argument, matching the single parameter of OpenMultiUpdateWindow.
        var notification = NotificationManager.CreateLocalisedNotification("Notification_PackageManager", "Notification_MultiPackageUpdateAvailable", null, CmdOpenMultiUpdate, [ _packages ]);

        return notification;
    }
    
    delegate void NotificationsToDisplay(IReadOnlyList<Notification> notifications);
    void DisplayNotifications(IReadOnlyList<Notification> notifications)
    {
        // Notifications are added on the main thread, or deferred until after layout when called
        // from the background task.
        WindowManager.DoNowIfOnMainThreadOrDefer(new PostLayoutEvent(() =>
        {
            notifications.ForEach(NotificationManager.AddNotification);
        }));
    }

    /// <summary>
    /// Opens the quick update window, with a popup window to update the given package
    /// </summary>
    [PluginFunction(CmdOpenQuickUpdate, "", "Opens the package manager quick update window", "command", null)]
    public void OpenQuickUpdateWindow(PackageSource _packageSource, PackageInfo _package, SemVersion _updateVersion)
    {
        var quickUpdateWindow = new QuickUpdateWindow();
        var window = quickUpdateWindow.CreateWindow(_packageSource, _package, _updateVersion);
        if (window is not null)
        {
            // m_ide is set in Initialise, so these commands rely on Initialise having run.
            m_ide!.WindowManager.AddWindow(window, false, false);
            m_ide.WindowManager.SetFocus(window);
        }
    }
    
    /// <summary>
    /// Opens the multi-update window, a popup window to update the given packages
    /// </summary>
    [PluginFunction(CmdOpenMultiUpdate, "", "Opens the package manager multi update window", "command", null)]
    public void OpenMultiUpdateWindow(List<PkgUpdateItem> _packages)
    {
        var multiUpdateWindow = new MultiUpdateWindow();
        var window = multiUpdateWindow.CreateWindow(_packages);
        if (window is not null)
        {
            m_ide!.WindowManager.AddWindow(window, false, false);
            m_ide.WindowManager.SetFocus(window);
        }
    }

    #endregion

    #region mid level

    public record PkgUpdateItem(PackageSource packageSource, PackageInfo packageInfo, SemVersion updateVersion) 
    {
    }

    private class InstalledPackagesInSource
    {
        public PackageSource Source { get; }
        public IReadOnlyList<InstalledPackageAndLatestVersion> Packages { get; }

        public InstalledPackagesInSource(PackageSource source, IReadOnlyList<InstalledPackageAndLatestVersion> packages)
        {
            Source = source;
            Packages = packages;
        }
    }

    private class InstalledPackageAndLatestVersion
    {
        public InstalledPackage Package { get; }
        public SemVersion LatestVersion { get; }

        public InstalledPackageAndLatestVersion(InstalledPackage package, SemVersion latestVersion)
        {
            Package = package;
            LatestVersion = latestVersion;
        }
    }

    #endregion
    
    private static bool ForceUpdateTest = false;

    #region IDisposable

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~PackageNotifierModule() => Dispose(false);

    private void Dispose(bool _alsoManaged)
    {
        // Repeated calls do nothing once the managed part has been disposed.
        if (m_disposed) return;
        if (_alsoManaged)
        {
            m_disposed = true;
            // Unsubscribing stops a late background check from adding notifications after
            // disposal.
            OnNewNotificationsToDisplay.Remove(DisplayNotifications);
        }
    }

    #endregion
}
