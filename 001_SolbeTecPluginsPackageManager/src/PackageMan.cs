using System.Collections.Concurrent;
using System.Linq;
using System.Net.Sockets;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Packages;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.PackageManager
{
    /// <summary>
    /// Central class for Package Management
    /// </summary>       
    public static class PackageMan
    {
        public static bool Initialised { get; private set; } = false;

        /// <summary>
        /// Replaced in unit tests with a stub handler
        /// </summary>
        public static IPackageHandler PackageHandler
        {
            get => packageHandler;
            set
            {
                packageHandler = value;
                if (value is not StubPackageHandler)
                    packageHandlerSet.TrySetResult();
            }
        }
        private static IPackageHandler packageHandler = new StubPackageHandler();

        /// <summary>Completed once a package handler (gmpm's, set up at start) is in place of the stub.</summary>
        private static readonly TaskCompletionSource packageHandlerSet = new();

        // When the package manager process is currently updating this will hold the request that this package manager instance is tracking
        public static bool IsUpdating => PackageUpdateConsumer.UpdatingPackageRequest != null;
        public static PackageUpdateRequest UpdatingPackageRequest => PackageUpdateConsumer.UpdatingPackageRequest;

        public static bool IsBusy => PackageUpdateConsumer.IsBusy;

        public static ref WeakEventStruct<PackageUpdateConsumer.PackageBeginUpdate> OnPackageBeginUpdate
            => ref PackageUpdateConsumer.OnPackageBeginUpdate;

        public const string kGMRT_Source = "GMRT";
        public const string kLanguages_Source = "Languages";
        public const string kPrefabs_Source = "Prefabs";
        public const string kIDEPrefabs_Source = "IDE Prefabs";
        public const string kGMTools_Source = "GM Tools";
        public const string kLocalisation_Source = "Localisation";
        public const string kPlugins_Source = "Plugins";
        public const string kPackage_ReleaseStage_Release = "Release";
        public const string kPackage_ReleaseStage_Test = "Test";
        public const string kGMRT_SourceSubdir = "GMRT";
        public const string kLanguages_SourceSubdir = "Languages";
        public const string kPackageSearchPath_Verdaccio = "-/verdaccio/data/packages";

        private const string BundledPackagesDir = "./packages";

        private static PackageUpdateQueue PackageUpdateQueue { get; } = new PackageUpdateQueue();
        private static PackageUninstallQueue PackageUninstallQueue { get; } = new PackageUninstallQueue();
        private static PackageUpdateConsumer PackageUpdateConsumer { get; } = new PackageUpdateConsumer();

        /// <summary>
        /// Delegate for when packages available from the asynchronous setup are available
        /// </summary>
        public delegate void PackagesUpdated();

        /// <summary>
        /// Delegate for when providing details of a future package install task
        /// </summary>
        public delegate bool InstallBeginEvent(PackageName packageName, Semver.SemVersion version);

        /// <summary>
        /// Delegate for when a package update from GMPM completes
        /// </summary>
        /// <param name="result"></param>
        public delegate void PackageCompleteUpdate(UpdatePackagesResult result);

        /// <summary>
        /// Delegate for when package versions have be updated from the asynchronous setup
        /// </summary>

        public delegate void PackageVersionsUpdated();

        /// <summary>
        /// Delegate for when package sources have been updated
        /// </summary>
        public delegate void SourcesUpdated();

        /// <summary>
        /// Delegate for when a package uninstall is being setup.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="package"></param>
        public delegate bool UninstallBeginEvent(PackageSource source, InstalledPackage package);

        /// <summary>
        /// Delegate for when a package has been uninstalled.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="package"></param>
        public delegate void UninstallEvent(PackageSource source, PackageInfo package);

        /// <summary>
        /// Delegate for when the attempt to uninstall a package is done; whether the uninstall was successful or failed.
        /// </summary>
        /// <param name="result"></param>
        public delegate void UninstallCompleteEvent(UninstallResult result);

        /// <summary>
        /// Delegate for when a package uninstall has been queued to occur asynchronously, in the main thread.
        /// </summary>
        public delegate void UninstallQueuedEvent();

        /// <summary>
        /// Delegate for when all queued uninstall and update operations have been completed.
        /// </summary>
        public delegate void UninstallOperationsCompleteEvent();

        /// <summary>
        /// Delegate for when packages validation.
        /// </summary>
        public delegate bool ValidatePackageEvent(InstalledPackage package);

        /// <summary>
        /// Delegate for when the plugin has automatically queued package updates on startup
        /// </summary>
        public delegate void AutoUpdatesQueued();

        /// <summary>
        /// Called when the list of available packages in a package source have been processed, after following an Update Request. 
        /// Either because it updated the whole package source, or because only one package.
        /// </summary>
        public static WeakEventStruct<PackagesUpdated> OnPackagesUpdated = new();

        /// <summary>
        /// Called when the list of versions of a package in a package source have been processed, after following an Update Request. 
        /// Either because it updated the whole package source, or because only one package.
        /// </summary>
        public static WeakEventStruct<PackageVersionsUpdated> OnPackageVersionsUpdated = new();

        /// <summary>
        /// Called when then list of sources has been updated
        /// </summary>
        public static WeakEventStruct<SourcesUpdated> OnPackageSourcesUpdated = new();

        /// <summary>
        /// Called when a package operation has begun, before GMPM is invoked
        /// Parameter is whether the operation could be begun or not, to abort, set to false, if true, on main thread, return true to invoke the update or false to abort early
        /// </summary>
        public static WeakEventStruct<InstallBeginEvent> OnUpdatePackagesBegin = new();

        /// <summary>
        /// Called when a package operation has been attempted
        /// Parameter is: UpdatePackagesResult, whether we actually attempted to install the package or not, if so, was that attempt a success or not
        /// </summary>
        public static WeakEventStruct<PackageCompleteUpdate> OnPackageCompleteUpdate = new();

        /// <summary>
        /// Called when a package operation has begun.
        /// Parameter is whether the operation could be begun or not, to abort, set to false.
        /// If true, on the main thread, return true to invoke the update or false to abort early
        /// </summary>
        public static WeakEventStruct<UninstallBeginEvent> OnUninstallPackageBegin = new();

        /// <summary>
        /// Called when a package operation has completed.
        /// </summary>
        public static WeakEventStruct<UninstallEvent> OnUninstallPackage = new();
        /// <summary>
        /// Called when a package uninstall has completed.
        /// </summary>
        public static WeakEventStruct<UninstallCompleteEvent> OnUninstallComplete = new();
        /// <summary>
        /// Called when a package uninstall has been queued to occur asynchronously.
        /// </summary>
        public static WeakEventStruct<UninstallQueuedEvent> OnUninstallQueued = new();
        /// <summary>
        /// Called when all queued uninstall and update operations have been completed.
        /// </summary>
        public static WeakEventStruct<UninstallOperationsCompleteEvent> OnUninstallOperationsComplete = new();
        /// <summary>
        /// Called when validating pakages.
        /// </summary>
        public static WeakEventStruct<ValidatePackageEvent> OnValidatePackage = new();
        /// <summary>
        /// Called after the plugin has queued its startup automatic package updates
        /// </summary>
        public static WeakEventStruct<AutoUpdatesQueued> OnAutoUpdatesQueued = new();

        public static IToggleableAutomaticPackageUpdates? UserSpecifiedPackageUpdateProvider { get; set; } = null;
        public static IAutomaticPackageUpdater? UserPackageUpdater { get; set; } = null;
        public static IAutomaticPackageUpdater? StartupPackageUpdater { get; set; } = null;
        public static bool HasQueuedAutoUpdates { get; private set; } = false;

        private const string kSourcesJsonFilename = "package_sources.json";

        private static string SourcesFilePath => Path.Combine(InstallDir, kSourcesJsonFilename);

        private static List<PackageSource> packageSources = new();

        // This is the cache for packages in a package source folder, but ignoring any packages this package manager is installed
        private static ConcurrentDictionary<Registry, AvailablePackagesCache> AvailablePackages { get; } = new();

        // Same thing but for Available Versions
        private static ConcurrentDictionary<Registry, AvailableVersionsCache> AvailablePackageVersions { get; } = new();

        /// <summary>
        /// Cache of icons packages to avoid repeated decode of the image per frame
        /// Maps from package scoped name to the icon image
        /// </summary>
        private static Dictionary<string, ImageRef?> PackageIconCache { get; } = new();

        // Cache of package.json contents queried to the installed directory, scoped by source install directoruy and package scoped name
        private static ConcurrentDictionary<(string, string), InstalledPackage?> InstalledPackageCache { get; } = new();
        // Cache of package.json 1st level dependencies contents queried to the installed directory. Scoped the same way
        private static ConcurrentDictionary<(string, string), IReadOnlyList<InstalledPackage>> InstalledDependenciesCache { get; } = new();

        // HttpClient for fetching remote configurations
        private static readonly HttpClient httpClient = new() 
        { 
            Timeout = TimeSpan.FromSeconds(30) 
        };

        public static string InstallDir { get; private set; }

        /// <summary>
        /// Returns a new list every time, so a caller iterating it is unaffected when
        /// LoadPackageSources clears or replaces the backing list.
        /// </summary>
        public static IReadOnlyList<PackageSource> PackageSources
            => new List<PackageSource>(packageSources);

        // -------------------------------------------------------------------------
        // Initializes the class
        public static void Initialise()
        {
            // Initialised is set before any work starts, so a re-entrant or second call returns
            // immediately.
            if (Initialised)
                return;

            Initialised = true;

            // At this point PackageMan is registered with all dependencies
            PreferencesManager.Register(typeof(PackageManagerPrefs));

            // Read after PackageManagerPrefs is registered, since the install path comes from that
            // preference.
            InstallDir = GetInstallDir();

            Log.WriteLine(eLog.ePackages, "PackageMan initializing...");

            
            // The config is fetched off the main thread. Sources and bundled packages are then
            // loaded on the main thread via a post-layout event. The failure path still loads
            // them, with a null config.
            Task.Run(async () => { 
                try 
                { 
                    Log.WriteLine(eLog.ePackages, "Starting async registry config load..."); 
                    registryConfig = await LoadRegistryConfigAsync(); 
                    
                    WindowManager.DoNowIfOnMainThreadOrDefer(new PostLayoutEvent(() => { 
                        Log.WriteLine(eLog.ePackages, "Initializing package sources and bundled packages...");
                        
                        //  Initialize package sources and bundled packages
                        LoadPackageSources(); 
                        LoadBundledPackages();
                        
                        // Log final status
                        if (registryConfig != null) {
                            Log.WriteLine(eLog.ePackages, $"Package sources initialized: {packageSources.Count} sources, {BundledPackages.Count} bundled packages");
                        } else {
                            Log.WriteLine(eLog.ePackages, "Package manager initialized with limited functionality (no registry config available)");
                        }
                    })); 
                } 
                catch (Exception e) 
                { 
                    Log.WriteLine(eLog.ePackages, "Critical error during PackageMan initialization: " + e.GetType().Name + " - " + e.Message); 
                    Log.WriteLine(eLog.ePackages, "Stack trace: " + e.StackTrace);
                    
                    WindowManager.DoNowIfOnMainThreadOrDefer(new PostLayoutEvent(() => { 
                        Log.WriteLine(eLog.ePackages, "Continuing initialization without registry config...");
                        registryConfig = null; 
                        LoadPackageSources(); 
                        LoadBundledPackages();
                        Log.WriteLine(eLog.ePackages, "PackageMan initialized in offline mode - package management features may be limited");
                    })); 
                } 
            });
            PreferencesManager.OnChange.DoEveryTime(_changed => HandlePrefsChange());
            PreferencesManager.OnLoaded.DoEveryTime(() => HandlePrefsChange());

            // Config filtering depends on the current user, so sources are rebuilt whenever the
            // license changes.
            IDE.OnLicenseChanged.DoEveryTime(() => {
                WindowManager.DoNowIfOnMainThreadOrDefer(new PostLayoutEvent(() => {
                    LoadPackageSources();
                }));
            });

            // Queue processing and result delivery happen once per IDE tick, on the main thread.
            Command.add(Tick, "ide_tick", "package_man_tick");//invoke gmpm as a seperate process asynchronously
            // Automatic updates are queued once, after plugin bundles first finish loading.
            PluginManager.OnBundlesLoadedForFirstTime.DoOnce(QueueAutomaticUpdates);
            IDE.AvailablePackageChecker = new AvailablePackageChecker();
            
            OnValidatePackage.DoEveryTime(ValidateGMPMPackage);

            Log.WriteLine(eLog.ePackages, "PackageMan initialization started (config loading in background)"); 
        }

        /// <summary>
        /// User-specified updates are queued before startup ones. HasQueuedAutoUpdates is set only
        /// if both steps succeed. The completion event is raised on the background task's thread,
        /// not posted to the main thread.
        /// </summary>
        private static void QueueAutomaticUpdates()
        {
            Task.Run(async () => {
                try {
                    // The updates are looked for in the package sources, set up once the registry config is in, through
                    // the package handler.
                    await Task.WhenAll(sourcesLoaded.Task, packageHandlerSet.Task);

                    // User specified package updates
                    if (UserPackageUpdater != null)
                        (await UserPackageUpdater.GetAutomaticPackageUpdateRequestsAsync()).ForEach(QueuePackageUpdate);

                    // Startup automatic updates
                    if (StartupPackageUpdater != null)
                        (await StartupPackageUpdater.GetAutomaticPackageUpdateRequestsAsync()).ForEach(QueuePackageUpdate);

                    HasQueuedAutoUpdates = true;

                    if (OnAutoUpdatesQueued.HasListeners)
                        OnAutoUpdatesQueued.Throw();
                }
                catch (Exception ex) {
                    Log.WriteLine(eLog.ePackages, "Error queueing PackageMan auto updates - " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Queues a request to install/update a package.
        /// </summary>
        /// <param name="updateRequest"></param>
        public static void QueuePackageUpdate(PackageUpdateRequest updateRequest) => PackageUpdateQueue.Enqueue(updateRequest);

        /// <summary>
        /// The current list of pending update requests that haven't been processed. 
        /// </summary>
        /// <returns></returns>
        public static IReadOnlyList<PackageUpdateRequest> GetPackageUpdateRequests()
            => PackageUpdateQueue.ToList();

        /// <summary>
        /// Queues a request to uninstall a package.
        /// </summary>
        /// <param name="uninstallRequest"></param>
        public static void QueuePackageUninstall(PackageUninstallRequest uninstallRequest)
        {
            // Listeners are told only after the request is in the queue, so they can already see
            // it through GetPackageUninstallRequests.
            PackageUninstallQueue.Enqueue(uninstallRequest);
            if (OnUninstallQueued.HasListeners)
                OnUninstallQueued.Throw();
        }

        /// <summary>
        /// The current list of pending uninstall requests that haven't been processed. 
        /// </summary>
        /// <returns></returns>
        public static IReadOnlyList<PackageUninstallRequest> GetPackageUninstallRequests()
            => PackageUninstallQueue.ToList();
       
        /// <summary>
        /// Gets a cached result from an update request on the given source
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static AvailablePackagesCache.Result GetCachedPackagesFromSource(PackageSource source, bool filterBySourceScopes = true)
        {
            // The cache key is URL, search path and RequiresLicense. Sources sharing all three
            // share one cache entry, credentials are not part of the key, and flipping
            // RequiresLicense moves the source to a different entry.
            var sourceRegistry = new Registry(source.URL, source.URLSearchPath, source.RequiresLicense);
            if (AvailablePackages.TryGetValue(sourceRegistry, out var availablePackagesCache)) {
                return new(PackagesInSource(source, availablePackagesCache.AvailablePackages.ToList(), filterBySourceScopes));
            }
            else {
                Log.WriteLine(eLog.ePackages, "PackageManage: GetCachedPackagesFromSource Failed for source " + source.Name);
                return AvailablePackagesCache.Result.Failure;
            }
        }

        /// <summary>
        /// Gets a cached result from a version request for the given source & package
        /// </summary>
        /// <param name="source"></param>
        /// <param name="package"></param>
        /// <returns></returns>
        public static IReadOnlyList<Semver.SemVersion> GetCachedPackageVersionsFromSource(PackageSource source, PackageInfo package)
        {
            // The fallback list holds the package's own version plus the installed version, if
            // any. The same version can therefore appear twice, e.g. [1.2.0, 1.2.0].
            IReadOnlyList<Semver.SemVersion> GetKnownVersions()
            {
                var knownVersions = new List<Semver.SemVersion>();
                knownVersions.Add(package.Version);
                if (GetInstalledPackage(source, package.PackageName) is { } installedVersion)
                    knownVersions.Add(installedVersion.Version);

                return knownVersions;
            }

            var sourceRegistry = new Registry(source.URL, source.URLSearchPath, source.RequiresLicense);
            if (!AvailablePackageVersions.TryGetValue(sourceRegistry, out var cachedVersions))
                return GetKnownVersions();

            if (cachedVersions.Entries.TryGetValue(package.PackageName, out var gotVersions))
                return gotVersions.AvailableVersions.ToList();

            // Only contains our own...
            return GetKnownVersions();
        }        

        /// <summary>
        /// Returns the list of available packages in a source, from the remote registry. 
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static async Task<IReadOnlyList<PackageInfo>> GetPackagesFromSource(PackageSource source, bool filterBySourceScopes = true)
        {
            var sourceRegistry = new Registry(source.URL, source.URLSearchPath, source.RequiresLicense);
            if (AvailablePackages.TryGetValue(sourceRegistry, out var cachedPackages)) {
                return PackagesInSource(source, cachedPackages.AvailablePackages.ToList(), filterBySourceScopes);
            }

            var sourceAuth = new RegistryAuth(source.Username, source.Password);
            var packages = await FetchPackagesFromRegistry(sourceRegistry, sourceAuth);
            // A failed fetch comes back as an empty list and is cached like a real answer. Later
            // calls return empty until UpdateAvailablePackagesCacheFromSource refetches.
            AvailablePackages[sourceRegistry] = new(sourceRegistry, packages);
            ThrowAvailablePackagesUpdated();
            return PackagesInSource(source, packages, filterBySourceScopes);
        }

        /// <summary>
        /// Every package the sources offer (each source's registry is asked when its list is not cached yet), each
        /// knowing the source it was found in.
        /// </summary>
        public static IEnumerable<PackageInfo> GetAllKnownPackages()
        {
            // The sources are set up once the registry config has been fetched (or found missing); they are read
            // through the package handler.
            Task.WaitAll(sourcesLoaded.Task, packageHandlerSet.Task);
            foreach (var source in PackageSources)
            {
                foreach (var package in GetPackagesFromSource(source).Result)
                    yield return package.InSource(source);
            }
        }

        /// <summary>
        /// The versions of the package its source offers.
        /// </summary>
        public static Task<IReadOnlyList<Semver.SemVersion>> GetAvailablePackageVersions(PackageSource source, PackageInfo package)
            => GetPackageVersionsFromSource(source, package);

        /// <summary>
        /// Installs the version through the update queue (as the package manager's window does); the task ends with
        /// the install's result.
        /// </summary>
        public static Task<UpdatePackagesResult> InstallPackageVersion(PackageSource source, PackageInfo package, Semver.SemVersion version)
        {
            var request = new PackageUpdateRequest(source, package.PackageName, version);
            var done = new TaskCompletionSource<UpdatePackagesResult>();
            PackageCompleteUpdate onComplete = null;
            onComplete = result =>
            {
                if (result.Request != request)
                    return;
                OnPackageCompleteUpdate.Remove(onComplete);
                done.TrySetResult(result);
            };
            OnPackageCompleteUpdate.DoEveryTime(onComplete);
            QueuePackageUpdate(request);
            return done.Task;
        }

        /// <summary>
        /// Gets the available versions of a package in the given source, from the remote registry
        /// </summary>
        /// <param name="source"></param>
        /// <param name="package"></param>
        /// <returns></returns>
        public static async Task<IReadOnlyList<Semver.SemVersion>> GetPackageVersionsFromSource(PackageSource source, PackageInfo package)
        {
            var sourceRegistry = new Registry(source.URL, source.URLSearchPath, source.RequiresLicense);
            // The first version query for a registry creates its cache with a single entry.
            // Further packages are added to that same cache below.
            if (!AvailablePackageVersions.TryGetValue(sourceRegistry, out var availableVersionsCache)) {
                var versions = await FetchPackageVersionsFromRegistry(sourceRegistry, package, new RegistryAuth(source.Username, source.Password));
                var entry = new AvailableVersionsCache.Entry(package, versions);
                var cacheForSource = new AvailableVersionsCache(sourceRegistry, new[] { entry });
                AvailablePackageVersions[sourceRegistry] = cacheForSource;
                ThrowAvailableVersionsUpdated();
                return versions;
            }

            if (availableVersionsCache.Entries.TryGetValue(package.PackageName, out var gotVersions))
                return gotVersions.AvailableVersions.ToList();

            var sourceAuth = new RegistryAuth(source.Username, source.Password);
            var packageVersions = await FetchPackageVersionsFromRegistry(sourceRegistry, package, sourceAuth);
            var updatedEntry = new AvailableVersionsCache.Entry(package, packageVersions);
            // Entries is mutated in place, so every holder of this cache sees the new entry.
            availableVersionsCache.Entries[package.PackageName] = updatedEntry;
            ThrowAvailableVersionsUpdated();
            return packageVersions;
        }

        /// <summary>
        /// Updates the cached package list by requesting for it again. Only updates the cache and triggers the OnPackagesUpdated event
        /// if the package IDs in the cache have different across packages. In other words, IDE version & target updates don't count
        /// as a full update check, so callers can also check whether the update succeeded or now.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static async Task<bool> UpdateAvailablePackagesCacheFromSource(PackageSource source)
        {
            var sourceRegistry = new Registry(source.URL, source.URLSearchPath, source.RequiresLicense);
            var sourceAuth = new RegistryAuth(source.Username, source.Password);
            var packages = await FetchPackagesFromRegistry(sourceRegistry, sourceAuth);
            // On a registry's first fetch the list is stored and true returned. Otherwise the
            // return value reports whether UpdateCache changed anything.
            if (!AvailablePackages.TryGetValue(sourceRegistry, out var availablePackagesCache)) {
                AvailablePackages[sourceRegistry] = new(sourceRegistry, packages);
                ThrowAvailablePackagesUpdated();
                return true;
            }

            ThrowAvailablePackagesUpdated();
            if (!availablePackagesCache.UpdateCache(packages))
                return false;

            return true;
        }

        /// <summary>
        /// Updates the cached package versions by requesting it again. Only updates the cache and triggers the OnPackageVersionsUpdated event
        /// if the packages versions in the cache have different semvers across only the determine "known versions" list. In other words, IDE version & target updates don't count
        /// as a full update check, so callers can also check whether the update succeeded or now.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static async Task<bool> UpdateAvailableVersionsCacheFromSource(PackageSource source, PackageInfo package)
        {
            var sourceRegistry = new Registry(source.URL, source.URLSearchPath, source.RequiresLicense);
            var sourceAuth = new RegistryAuth(source.Username, source.Password);
            var versions = await FetchPackageVersionsFromRegistry(sourceRegistry, package, sourceAuth);

            if (!AvailablePackageVersions.TryGetValue(sourceRegistry, out var availableVersionsCache)) {
                var entry = new AvailableVersionsCache.Entry(package, versions);
                var cacheForSource = new AvailableVersionsCache(sourceRegistry, new[] { entry });
                AvailablePackageVersions[sourceRegistry] = cacheForSource;
                ThrowAvailableVersionsUpdated();
                return true;
            }
            if (!availableVersionsCache.Entries.TryGetValue(package.PackageName, out var entryForPackage)) {
                var entry = new AvailableVersionsCache.Entry(package, versions);
                availableVersionsCache.Entries[package.PackageName] = entry;
                ThrowAvailableVersionsUpdated();
                return true;
            }

            // Listeners are notified only when UpdateCache reports a change, so an identical
            // refetch stays silent.
            if (!entryForPackage.UpdateCache(versions))
                return false;

            ThrowAvailableVersionsUpdated();
            return true;
        }

        /// <summary>
        /// Returns the installed package of the given source & package name, or null if it's not installed yet.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="packageName"></param>
        /// <returns></returns>
        public static InstalledPackage? GetInstalledPackage(PackageSource source, PackageName packageName)
        {
            try {
                var sourceInstallDir = GetSourceInstallDir(InstallDir, source);
                var cacheKey = (sourceInstallDir, packageName.ScopedName);
                // Null is cached as well, so "not installed" is remembered until
                // InvalidateInstalledPackageCaches runs. A package that appears on disk by other
                // means stays invisible until then.
                if (InstalledPackageCache.TryGetValue(cacheKey, out InstalledPackage? cachedPackage))
                    return cachedPackage;

                InstalledPackage? installedPackage = null;
                var packageInstallDir = GetPackageInstallDir(sourceInstallDir, packageName);
                // The handler is asked for the package.json inside the package's gm.destination
                // folder. An empty or missing file path means not installed.
                var installedPackageJson = PackageHandler.GetInstalledPackageJsonFile(packageInstallDir, packageName.ScopedName);
                if (!string.IsNullOrEmpty(installedPackageJson) && File.Exists(installedPackageJson))
                    installedPackage = InstalledPackage.LoadFromDisk(installedPackageJson);

                InstalledPackageCache[cacheKey] = installedPackage;
                return installedPackage;
            }
            catch (Exception) {
                return null;
            }
        }

        public static IReadOnlyList<InstalledPackage> GetInstalledPackageDependencies(PackageSource source, InstalledPackage package)
        {
            if (!package.HasDependencies)
                return [];

            // This could be really slow as it may need to resolve multiple packages that the one we're querying inherits from, and so on.
            // For now, we just want the 1st level of results
            var sourceInstallDir = Path.Join(PackageMan.InstallDir, source.InstallSubdirectory);
            var cacheKey = (sourceInstallDir, package.PackageName.ScopedName);
            if (InstalledDependenciesCache.TryGetValue(cacheKey, out var dependencies))
                return dependencies;

            var results = PackageHandler.GetInstalledPackageDependencies(sourceInstallDir, [package.PackageName.ScopedName]);
            var dependentPackagesNames = results
                .SelectMany(result => result.DependencyPackageNames);

            var dependentPackages = new List<InstalledPackage>();

            foreach (var name in dependentPackagesNames) {
                var packageJsonFilename = PackageHandler.GetInstalledPackageJsonFile(sourceInstallDir, name.ScopedName);
                if (string.IsNullOrEmpty(packageJsonFilename) || !File.Exists(packageJsonFilename)) {
                    Log.WriteLine(eLog.ePackages, "Error getting installed package dependencies - could not get installed package file");
                    continue;
                }

                var installedPackage = InstalledPackage.LoadFromDisk(packageJsonFilename);
                if (installedPackage == null) {
                    Log.WriteLine(eLog.ePackages, "Error getting installed package dependencies - could not parse installed package file");
                    continue;
                }

                dependentPackages.Add(installedPackage);
            }

            InstalledDependenciesCache[cacheKey] = dependentPackages;
            return dependentPackages;
        }

        internal static void InvalidateInstalledPackageCaches()
        {
            InstalledPackageCache.Clear();
            InstalledDependenciesCache.Clear();
        }

        /// <summary>
        /// Converting to a set removes duplicates when the same package is queued more than once.
        /// </summary>
        public static IReadOnlySet<string> QueuedUninstallScopedNames()
        {
            return new HashSet<string>(
                PackageUninstallQueue.ToList()
                .Select(request => request.Package.PackageName.ScopedName));
        }

        /// <summary>
        /// Searches all installed packages for all package sources and returns the package with the highest version. 
        /// </summary>
        /// <param name="packageName"></param>
        /// <returns></returns>
        public static InstalledPackage? FindHighestVersionInstalledPackage(PackageName packageName)
        {
            // Ordering uses semver precedence, so build metadata is ignored and 1.0.0+a ties with
            // 1.0.0. The sort is stable, so on a tie the source listed earlier wins, and sources
            // come before bundled packages.
            return FindInstalledPackagesMatchingName(packageName)
                .OrderByDescending(p=>p.Version, Semver.SemVersion.PrecedenceComparer)
                .FirstOrDefault();
        }

        /// <summary>
        /// Update the list of sources.
        /// </summary>
        /// <param name="sources"></param>
        /// <returns></returns>
        public static void UpdateSources(List<PackageSource>? sources)
        {
            // A null list is ignored. Otherwise the given list becomes the live list without a
            // copy, and listeners are told before the file is written.
            if (sources == null)
                return;

            packageSources = sources;
            OnPackageSourcesUpdated.Throw();
            SavePackageSources();
        }

        public static ImageRef? GetPackageIcon(PackageInfo _pkg)
        {
            string scopedName = _pkg.PackageName.ScopedName;
            IconData? iconDataObj = _pkg.GmPackageConfig?.Icon;
            if (iconDataObj == null) return null;

            // Only PNG icons with non-empty base64 data are decoded. Anything else returns null
            // without creating a cache entry.
            if (!iconDataObj.IsPng) return null;
            string? iconData = iconDataObj.Data;
            if (string.IsNullOrEmpty(iconData)) return null;

            if(!PackageIconCache.TryGetValue(scopedName, out ImageRef? icon)) {
                // Immediately set our package icon cache to null, to prevent repeated attempts to decode this icon data
                PackageIconCache[scopedName] = null;

                // decode the image
                ImageFile? image = null;
                try {
                    byte[] imageBytes = Convert.FromBase64String(iconData);
                    using (var ms = new MemoryStream(imageBytes)) {
                        image = new ImageFile(ms, string.Empty);
                    }

                    icon = new ImageRef(scopedName, false, false);
                    icon.UpdateData((uint)image.Width, (uint)image.Height, image.GetPixelsUint(0), null);
                    // Each cached icon holds one reference, and ClearIconCache releases exactly
                    // one per entry. Null entries are skipped there.
                    icon.IncRefCount();
                    PackageIconCache[scopedName] = icon;
                }
                catch (Exception) { }
            }

            return icon;            
        }

        /// <summary>
        /// Releases the cache's reference on every icon before dropping the entries, so the next
        /// GetPackageIcon call decodes afresh.
        /// </summary>
        public static void ClearIconCache()
        {
            foreach (ImageRef? iref in PackageIconCache.Values) {
                iref?.DecRefCount();
            }
            PackageIconCache.Clear();
        }

        /// <summary>
        /// Successful results are ignored. An InternalException with an empty message shows no
        /// dialog, and fail reasons not listed below show nothing.
        /// </summary>
        public static void ProcessGMPMResultFailure(PackageInstallResult result)
        {
            if (result.WasSuccess)
                return;

            if (result.FailReason == PackageInstallFailReason.InternalException) {
                if (!string.IsNullOrEmpty(result.Message)) {
                    MessageDialog.ShowError("PackageMan_InstallExceptionArg"
                        , null
                        , [result.Message]);
                }
                return;
            }

            if (result.FailReason == PackageInstallFailReason.InvokeMultiple) {
                MessageDialog.ShowError("GMPM_InvokeMultiple"
                    , null
                    , null);
                return;
            }


            if (result.FailReason == PackageInstallFailReason.InvalidPackagesFile) {
                MessageDialog.ShowWarning("GMPM_Invalid_Title"
                    , "GMPM_Invalid_File");
                return;
            }

            if (result.FailReason == PackageInstallFailReason.InvalidInstallDir) {
                MessageDialog.ShowWarning("GMPM_Invalid_Title"
                    , "GMPM_Invalid_InstallDir");
                return;
            }

            if (result.FailReason == PackageInstallFailReason.InvalidRemote) {
                MessageDialog.ShowWarning("GMPM_Invalid_Title"
                    , "GMPM_Invalid_Remote");
                return;
            }

            if (result.FailReason == PackageInstallFailReason.GMPMFailed) {
                MessageDialog.ShowWarning("GMPM_Failure_Title"
                    , "GMPM_Failure"
                    , new[] { result.ExitCode.ToString() });
                return;
            }

            if (result.FailReason == PackageInstallFailReason.UnableToExtractNPM) {
                MessageDialog.ShowWarning("Node_Package_ExtractFailed_Title"
                    , result.Message);
                return;
            }

            if (result.FailReason == PackageInstallFailReason.GMPMAssemblyNotLoaded) {
                MessageDialog.ShowWarning("GMPM_Not_Initialised_Title"
                    , "GMPM_Not_Initialised_Body");
                return;
            }

            if (result.FailReason == PackageInstallFailReason.PackageNotValidWithIDE) {
                MessageDialog.ShowWarning("GMPM_Failure_Title"
                    , "GMPM_Package_Not_Valid_With_IDE_Body");
                return;
            }
        }

        /// <summary>
        /// Validate package.
        /// </summary>
        /// <param name="_package">Information about the package to validate.</param>
        /// <returns>Whether the package is valid.</returns>
        public static bool ValidatePackage(InstalledPackage _package)
        {
            bool success = true;
            // The predicate flags an interruption only when a listener answers with a bool false.
            // The final answer comes from ThrowInterrupt's return value, so any non-bool return
            // counts as invalid.
            var ret = OnValidatePackage.ThrowInterrupt(_ret => {
                success = _ret is bool && (bool)_ret;
                return _ret is bool && success == false;
            }, _package);
            success = ret is bool && (bool)ret;
            return success;
        }

        /// <summary>
        /// Walks upward from _dir through at most _depth folders; a depth of 5 checks the start
        /// folder and four parents. The first file whose name starts with _packageName and ends in
        /// ".manifest" wins. Running out of depth or reaching the filesystem root returns an empty
        /// string, which callers treat as not found.
        /// </summary>
        private static string? FindManifest(DirectoryInfo? _dir, string _packageName, int _depth)
        {
            if (_dir == null || _depth <= 0)
                return string.Empty;

            foreach (var file in _dir.GetFiles())
                if (file.Name.StartsWith(_packageName) && file.Name.EndsWith(".manifest"))
                    return file.FullName;

            return FindManifest(_dir.Parent, _packageName, --_depth);
        }

        public static bool ValidateGMPMPackage(InstalledPackage _package)
        {
            string packageDirectory = FileIO.FolderName(_package.Path);

            // The package itself is checked first, then each direct dependency, all against the
            // package's own gm.destination. The first failure stops validation. GmPackageConfig is
            // assumed non-null here.
            if (!ValidateGMPMDependency(packageDirectory, FileIO.PlatformSafePath(_package.GmPackageConfig!.Destination), _package.PackageName))
                return false;

            if (_package.Dependencies != null) {
                foreach (PackageDependency dependency in _package.Dependencies) {
                    if (!ValidateGMPMDependency(packageDirectory, FileIO.PlatformSafePath(_package.GmPackageConfig!.Destination), dependency.Name))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// When installing a package with a pre - existing folder in save path special handling is needed.
        /// </summary>
        /// <param name="_packageDirectory">Directory of downloaded package used in the manifest.</param>
        /// <param name="_packageDestination">Installation path of the package.</param>
        /// <param name="_name">Name of the package.</param>
        /// <returns></returns>
        public static bool ValidateGMPMDependency(string _packageDirectory, string _packageDestination, PackageName _name)
        {
            // Scoped names become file-name prefixes by swapping '/' for '-', so "@acme/tools" is
            // searched as "@acme-tools".
            string? manifest = FindManifest(new DirectoryInfo(_packageDirectory), _name.ScopedName.Replace('/', '-'), 5);
            if (string.IsNullOrWhiteSpace(manifest))
                return false;

            // Splits on both '\n' and '\r' and drops empties, so CRLF and LF manifests give the
            // same lines with no blank entries.
            string[] manLines = FileIO.ReadTextFile(manifest).Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            var packageFilenames = new List<string>();
            DirectoryInfo root = new DirectoryInfo(_packageDirectory);

            // Collects every file under the downloaded package as a path relative to its root.
            // Root "/a/pkg" and file "/a/pkg/sub/x.gml" give "sub/x.gml", using the platform
            // separator.
            RecurseFiles(FileIO.PlatformSafePath(Path.GetFullPath(_packageDirectory)), root, packageFilenames);

            // The manifest's own folder is the second place a listed file may live. A line is
            // accepted if it is found relative to either folder.
            string installDir = FileIO.FolderName(manifest);

            var installedFilenames = new List<string>();
            root = new DirectoryInfo(installDir);

            RecurseFiles(FileIO.PlatformSafePath(Path.GetFullPath(installDir)), root, installedFilenames);

            // An empty manifest has no lines to check and so passes validation. Otherwise every
            // single line must resolve, and the first missing one fails the whole package.
            foreach (string line in manLines) {

                // Some packages are packaged in NPM in a way where the manifest only has destinations
                // plus the package name
                // Remove the destination & package name segments
                var manifestPath = FileIO.PlatformSafePath(line);
                // Lines are reduced in three steps: destination, then scope, then unscoped name.
                // With destination "Assets", Scope "@acme" and name "tools", the line
                // "Assets/acme/tools/a.gml" becomes "acme/tools/a.gml", then "tools/a.gml", then
                // "a.gml".
                if (manifestPath.StartsWith(FileIO.PlatformSafePath(_packageDestination))) {
                    manifestPath = manifestPath.Substring(_packageDestination.Length + 1);
                }
                // The leading character of Scope is not compared, but Scope.Length characters are
                // removed. That strips the scope text plus the following separator: "acme/" is
                // five characters, the same as the length of "@acme".
                if (!string.IsNullOrEmpty(_name.Scope) && manifestPath.StartsWith(_name.Scope.Substring(1))) {
                    manifestPath = manifestPath.Substring(_name.Scope.Length);
                }
                if (manifestPath.StartsWith($"{_name.UnscopedName}{Path.DirectorySeparatorChar}")) {
                    manifestPath = manifestPath.Substring(_name.UnscopedName.Length + 1);
                }

                if (!packageFilenames.Contains(manifestPath) && !installedFilenames.Contains(manifestPath)) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Get all file names in the package (excluding any folders).
        /// </summary>
        /// <param name="_root">Root directory to ignore.</param>
        /// <param name="_dir">Directory to iterate in.</param>
        /// <param name="_filenames">List of filenames in the directory.</param>
        /// <returns></returns>
        private static void RecurseFiles(string _root, DirectoryInfo _dir, List<string> _filenames)
        {
            // Removes the root prefix plus one separator, so listed paths are relative and
            // comparable with the reduced manifest lines.
            foreach (FileInfo file in _dir.GetFiles()) {
                _filenames.Add(file.FullName.Replace(_root + Path.DirectorySeparatorChar, ""));
            }

            foreach (DirectoryInfo dir in _dir.GetDirectories()) {
                RecurseFiles(_root, dir, _filenames);
            }
        }

        /// <summary>
        /// Blocks the caller until the handler returns. The handler runs on the calling thread,
        /// because Task.FromResult only wraps its already computed exit code.
        /// </summary>
        public static bool UninstallPackage(PackageSource _psource, InstalledPackage package, bool removeDependencies, out string? errorMsg)
        {
            var result = UninstallPackageCore(
                new PackageUninstallRequest(_psource, package, removeDependencies),
                (scopedName, installDir, removeDeps) =>
                    Task.FromResult(PackageHandler.InvokeGMPMRunUninstallProcess(scopedName, installDir, removeDeps)))
                .GetAwaiter().GetResult();
            errorMsg = result.ErrorMsg;
            return result.Success;
        }

        // Runs the same pipeline as UninstallPackage but moves the blocking GMPM call
        // onto a background thread, so async plugin pipeline stages can await it without
        // parking the pipeline task on a thread-pool thread-block.
        internal static Task<UninstallResult> UninstallPackageAsync(PackageUninstallRequest request)
            => UninstallPackageCore(
                request,
                (scopedName, installDir, removeDeps) =>
                    Task.Run(() => PackageHandler.InvokeGMPMRunUninstallProcess(scopedName, installDir, removeDeps)));

        /// <summary>
        /// Steps run in a fixed order: uninstallable check, gm.destination check, begin event,
        /// handler call, cache invalidation, then the main-thread event. Failing at any step before
        /// the handler returns a failed result without touching disk.
        /// </summary>
        private static async Task<UninstallResult> UninstallPackageCore(
            PackageUninstallRequest request,
            Func<string, string, bool, Task<int>> runUninstall)
        {
            var source = request.Source;
            var package = request.Package;
            var removeDependencies = request.RemoveDependencies;

            bool success = false;
            string? errorMsg = null;

            string installDir;
            bool hasBegun;

            try {
                // Bundled packages are flagged non-uninstallable in LoadBundledPackages. For them
                // this returns failure with a null message, so callers see no error text.
                if (!package.IsUninstallable)
                    return new UninstallResult(request, false, null);

                installDir = GetSourceInstallDir(InstallDir, source);

                if (string.IsNullOrEmpty(package.GmPackageConfig?.Destination)) {
                    var failMessage = "Package is missing a gm.destination field";

                    return new UninstallResult(request, false, failMessage);
                }

                // The success value written inside the predicate is overwritten later. Whether the
                // uninstall proceeds depends only on the bool returned by ThrowInterrupt.
                var beginResult = OnUninstallPackageBegin.ThrowInterrupt(ret => {
                    success = ret is bool && (bool)ret;//Uninstall abort
                    return ret is bool && success == false;
                }, source, package);

                // A non-bool begin result counts as not begun, which ends with success false and
                // no error message.
                hasBegun = beginResult is bool && (bool)beginResult;// Uninstall aborted.
            }
            catch (Exception ex) {
                errorMsg = LogException(ex);
                return new UninstallResult(request, false, errorMsg);
            }

            // send the uninstall request to the package handler if we're not aborting
            if (hasBegun) {
                try {
                    var exitCode = await runUninstall(package.PackageName.ScopedName, installDir, removeDependencies);
                    // Only exit code 0 from the handler counts as success; any other code fails
                    // without a message.
                    success = exitCode == 0;
                }
                catch (Exception ex) {
                    errorMsg = LogException(ex);
                    success = false;
                }

                // Caches are cleared whenever the handler was invoked, even if it threw, because
                // files may already have changed on disk.
                InvalidateInstalledPackageCaches();
            }
            else {
                success = false;
            }

            if (success) {
                // Lets Tick raise OnUninstallOperationsComplete once both queues have drained. The
                // flag is volatile because it can be set off the main thread.
                uninstallWorkPending = true;
                // Listeners always receive OnUninstallPackage on the main thread, after layout,
                // whichever thread finished the uninstall.
                WindowManager.DoNowIfOnMainThreadOrDefer(new PostLayoutEvent(() => {
                    OnUninstallPackage.Throw(source, package);
                }));
            }

            return new UninstallResult(request, success, errorMsg);
        }

        /// <summary>
        /// Asynchronously installs a gmpm package from a source, returning success or failure.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        internal static async Task<UpdatePackagesResult> InstallPackage(PackageUpdateRequest request)
        {
            // Only one install may be tracked at a time. A second request while one is updating
            // returns InvokeMultiple without contacting the registry.
            if(IsUpdating) {
                PackageInstallResult abortFailure = PackageInstallResult.Failure(PackageInstallFailReason.InvokeMultiple, "", 0);
                return new(request, abortFailure);
            }

            // A begin listener returning false aborts the install early.
            if (OnUpdatePackagesBegin.ThrowInterrupt(_ret => _ret is false, request.Name, request.Version) is false) {
                return new UpdatePackagesResult(request, PackageInstallResult.Failure(PackageInstallFailReason.InternalException, "", 0));
            }
            
            try {
                // Package manager no longer controls the package install path, which means we always want to 
                // update package.json so that the package installs into the actual folder specified in "gm.destination"
                var packageInfo = await PackageHandler.GetPackageInfo(request.Source.URL,
                                                                      request.Name.ScopedName,
                                                                      request.Version.ToString(),
                                                                      request.Source.Username, 
                                                                      request.Source.Password,
                                                                      LicenseAccessToken(request.Source), LicenseDeviceId(request.Source));

                if (packageInfo == null) {
                    Log.WriteLine(eLog.ePackages, "Failed to deserialize package json returned from registry");
                    var unableToFindPackageInfoResult = PackageInstallResult.Failure(PackageInstallFailReason.InvalidPackagesFile, "", 0);
                    return new UpdatePackagesResult(request, unableToFindPackageInfoResult);
                }

                if (!packageInfo.ValidIDEVersionRange()) {
                    var versionRangeFailure = PackageInstallResult.Failure(PackageInstallFailReason.PackageNotValidWithIDE, "", 0);
                    return new UpdatePackagesResult(request, versionRangeFailure);
                }

                var installDir = GetSourceInstallDir(InstallDir, request.Source);
                // A missing gm.destination means the package installs straight into the source
                // folder. Otherwise the destination is joined to it: "/pk/GMRT" plus "Assets/x"
                // gives "/pk/GMRT/Assets/x". Path.Combine returns a rooted destination unchanged,
                // and the containment check below then rejects it unless it already lies under the
                // install folder.
                var actualDestination = packageInfo.GmPackageConfig?.Destination is null ? installDir : Path.Combine(installDir, packageInfo.GmPackageConfig.Destination);
                // This runs before PackageHandler.InstallPackage, so a destination that escapes
                // the install folder fails with InvalidInstallDir before anything is written.
                if (!IsPathInsideFolder(installDir, actualDestination)) {
                    Log.WriteLine(eLog.ePackages, "Package gm.destination points outside the install directory");
                    var destinationFailure = PackageInstallResult.Failure(PackageInstallFailReason.InvalidInstallDir, "", 0);
                    return new UpdatePackagesResult(request, destinationFailure);
                }
                var gmpmResult = PackageHandler.InstallPackage(request.Name,
                                                               request.Version, 
                                                               installDir, 
                                                               request.Source.URL, 
                                                               request.Source.Username, 
                                                               request.Source.Password,
                                                               LicenseAccessToken(request.Source), LicenseDeviceId(request.Source)).Result;
                // Invalidated right after the handler returns, so the next GetInstalledPackage
                // rereads the package.json from disk instead of returning a cached "not
                // installed".
                InvalidateInstalledPackageCaches();

                // Exactly one top-level file whose name ends in "package.json" must exist in the
                // destination. Zero or several yield a LostPackage result, although the install
                // result itself is still reported. A destination folder that doesn't exist makes
                // EnumerateFiles throw, which ends up as InternalException below.
                var installedPackages = Directory.EnumerateFiles(actualDestination, "*package.json").ToList();
                UpdatePackagesResult.UpdatedPackage updatedPackage;
                if (installedPackages.Count == 0) {
                    Log.WriteLine(eLog.ePackages, "WARNING - Could not find the package.json of the installed package");
                    updatedPackage = UpdatePackagesResult.UpdatedPackage.LostPackage(packageInfo.PackageName, packageInfo.Version);
                }
                else if (installedPackages.Count > 1) {
                    Log.WriteLine(eLog.ePackages, "WARNING - Found multiple package.jsons in the installed package directory");
                    updatedPackage = UpdatePackagesResult.UpdatedPackage.LostPackage(packageInfo.PackageName, packageInfo.Version);
                }
                else {
                    updatedPackage = new UpdatePackagesResult.UpdatedPackage(packageInfo.PackageName, packageInfo.Version, installedPackages[0]);
                }

                var result = new UpdatePackagesResult(request, gmpmResult, updatedPackage);
                return result;
            }
            catch (Exception ex) {
                // Any exception, including one raised through .Result from the handler, becomes an
                // InternalException result carrying ex.Message, so this method never throws to its
                // caller.
                Log.WriteLine(eLog.ePackages, "GMPMInstallPackages Exception:", ex.Message);
                var failure = PackageInstallResult.Failure(PackageInstallFailReason.InternalException, ex.Message, 0);
                return new UpdatePackagesResult(request, failure);
            }
        }

        private static string GetInstallDir()
            => PreferencesManager.Get<string>("machine.PackageMan.packagesInstallPath");

        /// <summary>
        /// Path.Join keeps the subdirectory under root even if it starts with a separator, whereas
        /// Path.Combine would return the subdirectory alone.
        /// </summary>
        private static string GetSourceInstallDir(string root, PackageSource source)
            => Path.Join(root, source.InstallSubdirectory);

        /// <summary>
        /// Returns an empty string when the handler finds no package.json. It throws when
        /// gm.destination is missing or points outside the source folder; GetInstalledPackage turns
        /// those throws into null.
        /// </summary>
        private static string GetPackageInstallDir(string sourceInstallDir, PackageName packageName)
        {
            var packageJson = PackageHandler.GetInstalledPackageJsonFile(sourceInstallDir, packageName.ScopedName);
            if (string.IsNullOrEmpty(packageJson))
                return string.Empty;

            var jsonText = File.ReadAllText(packageJson);

            var document = System.Text.Json.JsonDocument.Parse(jsonText);
            var root = document.RootElement;

            if (root.TryGetProperty("gm", out var gm)) {
                if (gm.TryGetProperty("destination", out var destination)) {
                    var packageDir = Path.Combine(sourceInstallDir, destination.GetString()!);
                    // The same containment rule as at install time, so a package.json edited on
                    // disk cannot redirect lookups outside the source folder.
                    if (!IsPathInsideFolder(sourceInstallDir, packageDir))
                        throw new Exception("Package gm.destination points outside the install directory");
                    return packageDir;
                }
            }

            throw new Exception("Package is missing a gm.destination field");
        }

        /// <summary>
        /// Tests containment by the relative path rather than by string prefix. With base
        /// "/pk/src", the path "/pk/srcX" gives "../srcX" and is rejected, although a prefix check
        /// would accept it. "/pk/src/../other" normalises to "../other" and is also rejected. A
        /// path on another Windows drive comes back rooted and is rejected. The base itself gives
        /// "." and counts as inside.
        /// </summary>
        private static bool IsPathInsideFolder(string baseDir, string path)
        {
            // An empty argument is replaced with "." so GetFullPath does not throw; empty then
            // means the process's current directory.
            var fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            var fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            var relative = Path.GetRelativePath(fullBase, fullPath);
            // "..", "../x" and "..\x" all mean the path climbs out of the base, so both separator
            // forms are checked.
            return relative != ".."
                && !relative.StartsWith(".." + Path.DirectorySeparatorChar)
                && !relative.StartsWith(".." + Path.AltDirectorySeparatorChar)
                && !Path.IsPathRooted(relative);
        }

        /// <summary>
        /// Add or update a package source.
        /// </summary>
        private static void AddOrReplacePackageSource(PackageSource packageSource, bool _saveSources = false)
        {
            // remove existing if exists & then add
            var toRemove = packageSources.FirstOrDefault(source => source.Name == packageSource.Name);
            if (toRemove != null)
                packageSources.Remove(toRemove);

            packageSources.Add(packageSource);
            if (_saveSources)
                SavePackageSources();
        }

        /// <summary>
        /// Remove a package source.
        /// </summary>
        private static bool RemovePackageSource(PackageSource packageSource)
            => packageSources.Remove(packageSource);
        
        /// <summary>
        /// Returns bundled packages within the top-level installed package installation directory folder,
        /// that contain a package.json file but not installed via a proper package source.
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        private static IReadOnlyList<InstalledPackage> FindInstalledPackagesFromDirectory(string directory)
        {
            if (!Directory.Exists(directory))
                return [];

            // Only the top level is searched, for files whose names end in "package.json". Files
            // that fail to load are dropped by OfType.
            return Directory.EnumerateFiles(directory, "*package.json", SearchOption.TopDirectoryOnly)
                .Select(InstalledPackage.LoadFromDisk)
                .OfType<InstalledPackage>()
                .ToList();
        }

        /// <summary>
        /// Returns bundled packages that were installed from an installation manifest file
        /// that contains packages that weren't installed via a proper package source.
        /// </summary>
        /// <param name="manifestFile"></param>
        /// <returns></returns>
        private static IReadOnlyList<InstalledPackage> FindInstalledPackagesFromManifest(string manifestFile)
        {
            if (!Path.Exists(manifestFile))
                return [];

            var directory = Path.GetDirectoryName(manifestFile);
            if (string.IsNullOrEmpty(directory))
                return [];

            // Manifest lines are paths relative to the manifest's folder. Only those ending in
            // "package.json" are loaded, and unparseable ones are dropped.
            return File.ReadAllLines(manifestFile)
                .Where(line => line.EndsWith("package.json"))
                .Select(line => Path.Join(directory, line))
                .Select(InstalledPackage.LoadFromDisk)
                .OfType<InstalledPackage>()
                .ToList();
        }

        public static IReadOnlyList<InstalledPackage> BundledPackages { get; private set; } = new List<InstalledPackage>();

        /// <summary>
        /// Uses only cached package lists, never the network, so a source that has not been fetched
        /// yet contributes nothing. An exception returns whatever was found up to that point.
        /// </summary>
        static IReadOnlyList<InstalledPackage> FindInstalledPackagesMatchingName(PackageName packageName)
        {
            var found = new List<InstalledPackage>();
            try {
                // find in package sources
                // need to be iterated through all the sources.
                foreach (var source in PackageSources) {
                    found.AddRange(GetCachedPackagesFromSource(source, true).Packages
                        .Where(p => p.PackageName == packageName)
                        .Select(package => GetInstalledPackage(source, package.PackageName))
                        .OfType<InstalledPackage>());
                }

                // Find in bundled packages
                found.AddRange(BundledPackages.Where(p => p.PackageName == packageName));

                return found;
            }
            catch (Exception ex) {
                Log.WriteLine(eLog.ePackages, ex.Message);
                return found;
            }
        }

        /// <summary>
        /// BundledPackagesDir is relative, so it resolves against the process's current directory.
        /// The property is replaced with a new list, so readers holding the old one are unaffected.
        /// </summary>
        private static void LoadBundledPackages()
        {
            var results = new List<InstalledPackage>();
            var bundledPackagesDir = BundledPackagesDir;
            if (!Directory.Exists(bundledPackagesDir)) {
                BundledPackages = [];
                return;
            }

            // First get packages installed by package directories
            foreach (var directory in Directory.EnumerateDirectories(bundledPackagesDir)) {
                var packages = FindInstalledPackagesFromDirectory(directory);
                // Bundled packages cannot be uninstalled; UninstallPackageCore checks this flag.
                packages.ForEach(package => package.IsUninstallable = false);
                results.AddRange(packages);
            }

            // Now get packages installed by installation manifests
            foreach (var manifestFile in Directory.EnumerateFiles(bundledPackagesDir, "*.manifest", SearchOption.TopDirectoryOnly)) {
                var packages = FindInstalledPackagesFromManifest(manifestFile);
                packages.ForEach(package => package.IsUninstallable = false);
                results.AddRange(packages);
            }

            BundledPackages = results;
        }
        
        /// <summary>
        /// In the case that a source doesn't have it's own set of packages/scopes and instead filters it's packages out of GMPCM (i.e. GMRT & Localisation)
        /// We do optionally perform the filtering in the plugin. This way we don't need to duplicate this logic into the three or four sources that do this kind of filtering.
        /// </summary>
        private static IReadOnlyList<PackageInfo> PackagesInSource(PackageSource source, IEnumerable<PackageInfo> packages, bool filterBySourceScopes)
        {
            // An empty Scopes string disables filtering. When filtering is on, unscoped packages
            // are always excluded. Every path returns a new list, so callers cannot alter the
            // cached one.
            if (string.IsNullOrEmpty(source.Scopes))
                return new List<PackageInfo>(packages);

            if (filterBySourceScopes) {
                return packages
                    .Where(package => !string.IsNullOrEmpty(package.PackageName.Scope) && source.Scopes.Contains(package.PackageName.Scope))
                    .ToList();
            }
            else {
                return packages.ToList();
            }
        }

        private static async Task<IReadOnlyList<PackageInfo>> FetchPackagesFromRegistry(Registry registry, RegistryAuth? auth = null)
        {
            IReadOnlyList<PackageInfo> registryPackages;
            try
            {
                registryPackages = await PackageHandler.GetAvailablePackages(registry.Url, registry.UrlSearchPath, auth?.Username ?? "", auth?.Password ?? "", LicenseAccessToken(registry), LicenseDeviceId(registry));
            }
            catch (Exception ex)
            {
                Log.WriteLine(eLog.ePackages, "Error fetching packages from registry - " + ex.Message);
                return new List<PackageInfo>();
            }
            // The platform filter is applied before caching, so cached lists never contain
            // packages invalid for this platform.
            return registryPackages.Where(package => package.ValidForPlatform()).ToList();
        }

        private static async Task<IReadOnlyList<Semver.SemVersion>> FetchPackageVersionsFromRegistry(Registry registry, PackageInfo package, RegistryAuth? auth = null)
        {
            // Exceptions from the handler are not caught here and reach the caller, unlike
            // FetchPackagesFromRegistry, which swallows them.
            return await PackageHandler.GetPackageVersions(registry.Url, package.PackageName.ScopedName, auth?.Username ?? "", auth?.Password ?? "", LicenseAccessToken(registry), LicenseDeviceId(registry));
        }

        /// <summary>
        /// Account token and device id are sent only to registries that require a license. For all
        /// others both are null.
        /// </summary>
        private static string? LicenseAccessToken(bool requiresLicense)
        {
            return requiresLicense ? IDE.CurrentUser.AccessToken : null;
        }
        private static string? LicenseDeviceId(bool requiresLicense)
        {
            return requiresLicense ? IDE.CurrentUser.DeviceId : null;
        }
        private static string? LicenseAccessToken(Registry registry)
        {
            return LicenseAccessToken(registry.RequiresLicense);
        }
        private static string? LicenseDeviceId(Registry registry)
        {
            return LicenseDeviceId(registry.RequiresLicense);
        }
        private static string? LicenseAccessToken(PackageSource source)
        {
            return LicenseAccessToken(source.RequiresLicense);
        }
        private static string? LicenseDeviceId(PackageSource source)
        {
            return LicenseDeviceId(source.RequiresLicense);
        }

        /// <summary>
        /// sources whose hostname is a switch subdomain of packages.example need to have license auth.
        /// The Verdaccio package source came over from a list of packages with a different way of setting things, and can't easily add in a new property. So, just hardcode it.
        /// </summary>
        private static bool UrlRequiresLicense(string? url)
        {
            if (string.IsNullOrEmpty(url)) return false;
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? uri)) return false;
            string host = uri.Host.ToLowerInvariant();
            return host.EndsWith("packages.example") && host.Contains("switch");
        }

        static void ThrowAvailablePackagesUpdated()
        {
            WindowManager.DoNowIfOnMainThreadOrDefer(new PostLayoutEvent(() => {
                OnPackagesUpdated.Throw();
            }));
        }

        static void ThrowAvailableVersionsUpdated()
        {
            WindowManager.DoNowIfOnMainThreadOrDefer(new PostLayoutEvent(() => {
                OnPackageVersionsUpdated.Throw();
            }));
        }
        
        /// <summary>
        /// Sources are reloaded only when the install folder actually changes. Bundled packages are
        /// rescanned on every preference change or load.
        /// </summary>
        static void HandlePrefsChange()
        {
            var installDir = GetInstallDir();

            if (installDir != InstallDir) {

                InstallDir = installDir;
                // The caches are keyed by folders under the old InstallDir, so they are cleared
                // before sources reload from the new one.
                InvalidateInstalledPackageCaches();
                LoadPackageSources();
                OnPackageSourcesUpdated.Throw();
            }

            LoadBundledPackages();
        }

        /// <summary>
        /// Converts S3 URLs to HTTPS URLs that can be accessed without AWS credentials
        /// </summary>
        /// <param name="s3Url">S3 URL in format s3://bucket-name/path/to/file.json</param>
        /// <returns>HTTPS URL in format https://bucket-name.s3.amazonaws.com/path/to/file.json</returns>
        private static string? ConvertS3UrlToHttps(string? s3Url)
        {
            if (string.IsNullOrEmpty(s3Url))
                return s3Url;

            if (s3Url.StartsWith("s3://", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // Remove s3:// prefix
                    string urlWithoutPrefix = s3Url.Substring(5);
                    
                    // Find the first '/' after removing the s3:// prefix
                    int firstSlashIndex = urlWithoutPrefix.IndexOf('/');
                    
                    if (firstSlashIndex == -1)
                    {
                        // No path, just bucket name (shouldn't happen for config URLs, but handle it)
                        return $"https://{urlWithoutPrefix}.s3.amazonaws.com/";
                    }
                    
                    // Split bucket name and path
                    string bucketName = urlWithoutPrefix.Substring(0, firstSlashIndex);
                    string path = urlWithoutPrefix.Substring(firstSlashIndex + 1);
                    
                    // Convert to HTTPS URL
                    string httpsUrl = $"https://{bucketName}.s3.amazonaws.com/{path}";
                    
                    return httpsUrl;
                }
                catch (Exception ex)
                {
                    Log.WriteLine(eLog.ePackages, $"Failed to convert S3 URL '{s3Url}': {ex.Message}");
                    return s3Url; // Return original URL if conversion fails
                }
            }
            
            // Not an S3 URL, return as-is
            return s3Url;
        }

        /// <summary>
        /// Loads registry configuration from the appropriate source (remote, local override, or default)
        /// </summary>
        private static async Task<RegistryConfig?> LoadRegistryConfigAsync()
        {
            // This never throws. Every failure is logged and becomes null, and a config missing
            // either Registries or Sources is also treated as null.
            var configUrl = GetConfigUrl();
            Log.WriteLine(eLog.ePackages, $"Loading registry configuration from: {configUrl}");

            try
            {
                var config = await FetchConfigFromUrlAsync(configUrl);
                if (config != null && config.Registries != null && config.Sources != null)
                {
                    Log.WriteLine(eLog.ePackages, $"Successfully loaded registry configuration with {config.Registries.Count} registries and {config.Sources.Count} sources");
                    return config;
                }

                Log.WriteLine(eLog.ePackages, "ERROR: Fetched config was null or incomplete");
                return null;
            }
            catch (HttpRequestException httpEx)
            {
                // Network-specific errors
                if (httpEx.InnerException is SocketException sockEx)
                {
                    Log.WriteLine(eLog.ePackages, $"WARNING: No internet connection or unable to reach S3 - PackageManager will run in offline mode");
                    Log.WriteLine(eLog.ePackages, $"Network error details: {sockEx.Message}");
                }
                else if (httpEx.InnerException != null)
                {
                    Log.WriteLine(eLog.ePackages, $"WARNING: Network error loading registry config - PackageManager will run in offline mode");
                    Log.WriteLine(eLog.ePackages, $"Error details: {httpEx.InnerException.Message}");
                }
                else
                {
                    Log.WriteLine(eLog.ePackages, $"WARNING: HTTP error loading registry config - {httpEx.Message}");
                }
            }
            catch (TaskCanceledException tcEx)
            {
                // Timeout errors
                Log.WriteLine(eLog.ePackages, $"WARNING: Request timeout loading registry config - check your internet connection");
                Log.WriteLine(eLog.ePackages, $"Timeout details: {tcEx.Message}");
            }
            catch (System.Text.Json.JsonException jsonEx)
            {
                // JSON parsing errors
                Log.WriteLine(eLog.ePackages, $"ERROR: Invalid JSON in registry config file - the config may be corrupted");
                Log.WriteLine(eLog.ePackages, $"JSON error: {jsonEx.Message}");
            }
            catch (Exception ex)
            {
                // Generic errors
                Log.WriteLine(eLog.ePackages, $"ERROR: Unexpected error loading registry config: {ex.GetType().Name}");
                Log.WriteLine(eLog.ePackages, $"Error details: {ex.Message}");
            }

            Log.WriteLine(eLog.ePackages, "INFO: PackageManager will continue without registry configuration");
            Log.WriteLine(eLog.ePackages, "INFO: Package management features will be limited until connection is restored");
            return null;
        }

        /// <summary>
        /// Fetches registry configuration from a remote URL
        /// </summary>
        private static async Task<RegistryConfig?> FetchConfigFromUrlAsync(string url)
        {
            // Convert S3 URLs to HTTP URLs for public access
            var httpUrl = ConvertS3UrlToHttps(url);
            Log.WriteLine(eLog.ePackages, $"Fetching registry config from: {httpUrl}");

            // EnsureSuccessStatusCode turns any non-2xx status into an HttpRequestException
            // without an inner exception, which the caller logs as an HTTP error.
            var response = await httpClient.GetAsync(httpUrl);
            response.EnsureSuccessStatusCode();
            
            var jsonContent = await response.Content.ReadAsStringAsync();
            Log.WriteLine(eLog.ePackages, $"Successfully fetched registry config ({jsonContent.Length} bytes)");
            
            // Parse JSON into RegistryConfig object with case-insensitive deserialization
            var options = new System.Text.Json.JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                ReadCommentHandling = System.Text.Json.JsonCommentHandling.Skip
            };
            // Property names match case-insensitively and comments in the JSON are skipped. A
            // literal "null" document deserialises to null.
            return System.Text.Json.JsonSerializer.Deserialize<RegistryConfig>(jsonContent, options);
        }

        // Default configuration URL
        private const string kDefaultConfigUrl = "https://config.packages.example/config.json";

        private static RegistryConfig? registryConfig;

        /// <summary>Completed once the package sources have first been set up.</summary>
        private static readonly TaskCompletionSource sourcesLoaded = new();

        /// <summary>
        /// Gets the effective configuration URL (preference override or default)
        /// </summary>
        private static string GetConfigUrl()
        {
            // A non-empty preference replaces the default config URL entirely.
            var overrideUrl = PreferencesManager.Get<string>("machine.PackageMan.RegistryConfigUrl");
            if (!string.IsNullOrEmpty(overrideUrl))
                return overrideUrl;

            return kDefaultConfigUrl;
        }

        /// <summary>
        /// Order matters. Saved sources are loaded first, then the config overlays them, then
        /// license defaults are applied. This way config values win over saved ones and the license
        /// default also covers config-supplied sources.
        /// </summary>
        private static void LoadPackageSources()
        {
            // The list is cleared before reading, so a missing or corrupt file leaves only
            // config-supplied sources.
            packageSources.Clear();

            var contents = FileIO.ReadTextFile(SourcesFilePath);
            if (!string.IsNullOrEmpty(contents)) {
                try {
                    var packageSourceFile = PackageSourceFile.FromJson(contents);
                    if (packageSourceFile?.Sources != null) {
                        // Sources failing IsValid are dropped silently. They are also missing from
                        // the next save, since saving writes this list.
                        packageSources = packageSourceFile.Sources.Where(source => source.IsValid()).ToList();
                    }
                }
                catch (Exception ex) {
                    Log.WriteLine(eLog.ePackages, "PackageManager:Error loading package sources: '{0}' :{1}", contents, ex.Message);
                }
            }

            // Now setup package sources from JSON config (this will override/add to the stored sources)
            if (registryConfig != null) {
                SetupSourcesFromConfig(registryConfig);
            } else {
                Log.WriteLine(eLog.ePackages, "INFO: Package sources not initialized - running in offline mode");
                Log.WriteLine(eLog.ePackages, "INFO: Package installation and updates will be unavailable until connection is restored");
                Log.WriteLine(eLog.ePackages, "INFO: Existing bundled packages will continue to work normally");
            }

            // Sources pointing at a GameMaker-account-licensed registry need the
            // GmPackage.AccessToken (from IDE.CurrentUser) sent as a Bearer header.
            // The config schema doesn't carry this flag, so default it for hostnames
            // that obviously belong to license-gated registries (e.g. any
            // *.packages.example host with "switch" in it). Sources loaded from a
            // previously saved sources file land here too, so the file doesn't
            // need the flag persisted to work.
            foreach (var source in packageSources)
            {
                // Only ever turns the flag on. A source already marked as requiring a license is
                // never reset here.
                if (!source.RequiresLicense && UrlRequiresLicense(source.URL))
                {
                    source.RequiresLicense = true;
                    Log.WriteLine(eLog.ePackages, $"Source '{source.Name}': defaulting RequiresLicense=true for license-gated registry {source.URL}");
                }
            }

            sourcesLoaded.TrySetResult();

            // The Package Manager Events interface wants to receive notifications about these events to avoid needing a reference to the dll
            // than it does to PackageMan itself
            PackageManagerEvents.InstallDir = InstallDir;
            // Fires on every reload, including license and install-folder changes, not only on the
            // first load.
            PackageManagerEvents.OnPackageManagerInitialised.Throw(InstallDir);
        }

        /// <summary>
        /// Sets up package sources from configuration
        /// </summary>
        private static void SetupSourcesFromConfig(RegistryConfig config)
        {
            // Sources that are not in the config, such as ones the user added, are left untouched.
            // The file is saved once, after all configs are processed.
            Log.WriteLine(eLog.ePackages, $"Setting up package sources from config ({config.Sources.Count} source configs)...");
            int sourcesAdded = 0;
            int sourcesSkipped = 0;
            
            foreach (var sourceConfig in config.Sources)
            {
                if (string.IsNullOrEmpty(sourceConfig.Name))
                {
                    Log.WriteLine(eLog.ePackages, "Skipping source config with empty name");
                    sourcesSkipped++;
                    continue;
                }

                // Handle feature flag restrictions (for backward compatibility)
                if (!string.IsNullOrEmpty(sourceConfig.RequiresFeature))
                {
                    // Only the feature names "GMRT" and "PrefabLibrary" are checked. Any other
                    // RequiresFeature value lets the source through.
                    if (sourceConfig.RequiresFeature == "GMRT" && !SolbeTec.IDE.GMRT_FeatureAllowed)
                    {
                        Log.WriteLine(eLog.ePackages, $"Skipping source '{sourceConfig.Name}' - GMRT feature not allowed");
                        sourcesSkipped++;
                        continue;
                    }
                    else if (sourceConfig.RequiresFeature == "PrefabLibrary" && !SolbeTec.IDE.IsFeatureEnabled("prefab-library"))
                    {
                        Log.WriteLine(eLog.ePackages, $"Skipping source '{sourceConfig.Name}' - PrefabLibrary feature not enabled");
                        sourcesSkipped++;
                        continue;
                    }
                }

                // Check if source requires internal developer access
                if (sourceConfig.RequiresInternalDeveloper && !IDE.CurrentUser.InternalDeveloper)
                {
                    Log.WriteLine(eLog.ePackages, $"Skipping source '{sourceConfig.Name}' - requires internal developer");
                    sourcesSkipped++;
                    continue;
                }

                // Get registry info for this source
                if (!config.Registries.TryGetValue(sourceConfig.RegistryKey, out var registryInfo))
                {
                    Log.WriteLine(eLog.ePackages, $"ERROR: Registry '{sourceConfig.RegistryKey}' not found for source '{sourceConfig.Name}'");
                    sourcesSkipped++;
                    continue;
                }

                if (string.IsNullOrEmpty(registryInfo.Url))
                {
                    Log.WriteLine(eLog.ePackages, $"ERROR: Registry '{sourceConfig.RegistryKey}' has empty URL for source '{sourceConfig.Name}'");
                    sourcesSkipped++;
                    continue;
                }

                // Determine scopes: prefer explicit scopes, fallback to template generation
                var scopes = new List<string>();
                if (sourceConfig.Scopes != null && sourceConfig.Scopes.Count > 0)
                {
                    scopes.AddRange(sourceConfig.Scopes);
                    Log.WriteLine(eLog.ePackages, $"Source '{sourceConfig.Name}': using {scopes.Count} explicit scopes");
                }
                else if (!string.IsNullOrEmpty(sourceConfig.ScopeTemplate))
                {
                    scopes = GenerateScopesFromTemplate(sourceConfig);
                    Log.WriteLine(eLog.ePackages, $"Source '{sourceConfig.Name}': generated {scopes.Count} scopes from template");
                }
                
                SetupSourceFromConfig(sourceConfig.Name, scopes, registryInfo.Url, registryInfo.SearchPath, 
                                     sourceConfig.ReleaseStage, sourceConfig.InstallSubdirectory, 
                                     sourceConfig.RequiresLicense);
                sourcesAdded++;
            
            }

            SavePackageSources();
            Log.WriteLine(eLog.ePackages, $"Source setup complete: {sourcesAdded} added, {sourcesSkipped} skipped");
        }

        /// <summary>
        /// Generates scope list from configuration template with platform-dimension support
        /// </summary>
        private static List<string> GenerateScopesFromTemplate(SourceConfig sourceConfig)
        {
            // Stage is lower-cased before substitution, so "Release" fills {stage} as "release".
            var scopes = new List<string>();
            var platformKeys = PackageInfo.GetPlatformKeysForCurrentPlatform();
            var cleanStage = sourceConfig.ReleaseStage.ToLower();
            
            // For each platform key, there is one scope per type, plus one per (target, type) pair
            // when TargetKeys is set, so there are P × T × (1 + K) scopes in all. Template
            // "@x-{type}-{stage}-{platform}", types [a, b], stage "Release", platform "win" and
            // target "t1" give "@x-a-release-win", "@x-b-release-win", "@x-a-release-win-t1" and
            // "@x-b-release-win-t1".
            if (sourceConfig.ScopeTypes != null && sourceConfig.ScopeTypes.Count > 0)
            {
                // Template with scope types (e.g. GMRT). One base scope per type.
                // When TargetKeys is set, also emit one suffixed scope per (type, target)
                // so a single source can serve multiple hardware targets.
                foreach (var platformKey in platformKeys)
                {
                    foreach (var scopeType in sourceConfig.ScopeTypes)
                    {
                        var scope = sourceConfig.ScopeTemplate
                            .Replace("{type}", scopeType)
                            .Replace("{stage}", cleanStage)
                            .Replace("{platform}", platformKey);
                        scopes.Add(scope);
                    }

                    if (sourceConfig.TargetKeys != null)
                    {
                        foreach (var targetKey in sourceConfig.TargetKeys)
                        {
                            foreach (var scopeType in sourceConfig.ScopeTypes)
                            {
                                var scope = sourceConfig.ScopeTemplate
                                    .Replace("{type}", scopeType)
                                    .Replace("{stage}", cleanStage)
                                    .Replace("{platform}", $"{platformKey}-{targetKey}");
                                scopes.Add(scope);
                            }
                        }
                    }
                }
            }
            else if (sourceConfig.PlatformSpecific)
            {
                // Template with {platform} - generate multiple scopes
                var baseScope = sourceConfig.ScopeTemplate.Replace("{stage}", cleanStage);
                scopes.Add(baseScope); // Unscoped version
                
                foreach (var platformKey in platformKeys)
                {
                    var platformScope = baseScope + "-" + platformKey;
                    scopes.Add(platformScope);
                }
            }
            else
            {
                // Simple template without {platform} - single scope
                var scope = sourceConfig.ScopeTemplate.Replace("{stage}", cleanStage);
                scopes.Add(scope);
            }
            
            return scopes;
        }

        /// <summary>
        /// Sets up a package source from configuration data
        /// </summary>
        private static void SetupSourceFromConfig(string name, List<string> scopes, string url, string urlSearchPath, 
                                                 string releaseStage, string installSubdir, bool requiresLicense)
        {
            // An existing source keeps its username, password and IsDefault. Only registry-derived
            // fields are overwritten. New sources are marked IsDefault.
            var packageSource = GetPackageSource(name);
            if (packageSource == null) {
                // Create new source
                packageSource = new PackageSource(
                    name: name,
                    url: url,
                    scopes: string.Join(",", scopes),
                    installSubdirectory: installSubdir
                )
                {
                    ReleaseStage = releaseStage,
                    URLSearchPath = urlSearchPath,
                    IsDefault = true,
                    RequiresLicense = requiresLicense
                };
            }
            else {
                // Update existing source with new configuration
                // Keep existing user credentials but update other properties
                packageSource.URL = url;
                packageSource.URLSearchPath = urlSearchPath;
                packageSource.ReleaseStage = releaseStage;
                packageSource.InstallSubdirectory = installSubdir;
                packageSource.Scopes = string.Join(",", scopes);
                packageSource.RequiresLicense = requiresLicense;
            }

            // The source is removed by name and appended, so each configured source ends up after
            // any user-added ones.
            AddOrReplacePackageSource(packageSource);
        }

        /// <summary>
        /// The folder is created first so the write cannot fail for a missing directory.
        /// Serialisation or write errors are logged, never thrown.
        /// </summary>
        private static void SavePackageSources()
        {
            // Indirectly create our folder if needed
            FileIO.CreateFolder(InstallDir);

            var sourcesFile = new PackageSourceFile(packageSources);

            try {
                var options = new System.Text.Json.JsonSerializerOptions { WriteIndented = true };
                var json = System.Text.Json.JsonSerializer.Serialize(sourcesFile, options);
                FileSystem.WriteText(SourcesFilePath, json, eFileMode.Create);
            }
            catch (Exception ex) {
                Log.WriteLine(eLog.ePackages, "PackageManager:Error saving package sources:{0}", ex.Message);
            }
        }

        /// <summary>
        /// Searches a snapshot of the list but returns the stored source instance, so edits made by
        /// the caller change the live entry.
        /// </summary>
        private static PackageSource? GetPackageSource(string name)
            => PackageSources.FirstOrDefault(_ps => _ps.Name == name);

        /// <summary>
        /// Returns the inner exception's message when there is one, because that is usually the
        /// more specific cause.
        /// </summary>
        private static string LogException(Exception ex)
        {
            var msg = ex.Message;
            Log.WriteLine(eLog.ePackages, "PackageManager: ", ex.Message);
            if (ex.InnerException != null) {
                Log.WriteLine(eLog.ePackages, "PackageManager:", ex.InnerException.Message);
                msg = ex.InnerException.Message;
            }
            return msg;
        }

        /// <summary>
        /// The consumer advances first, so results it finishes this tick are delivered in the same
        /// tick. Results are drained completely each tick even when no one listens.
        /// </summary>
        private static void Tick()
        {
            PackageUpdateConsumer.Tick(PackageUpdateQueue, PackageUninstallQueue);

            while (PackageUpdateConsumer.RequestResults.Count > 0) {
                var completedRequest = PackageUpdateConsumer.RequestResults.Dequeue();
                if (OnPackageCompleteUpdate.HasListeners)
                    OnPackageCompleteUpdate.Throw(completedRequest.Result);
            }

            while (PackageUpdateConsumer.UninstallResults.Count > 0) {
                var completedUninstall = PackageUpdateConsumer.UninstallResults.Dequeue();
                if (OnUninstallComplete.HasListeners)
                    OnUninstallComplete.Throw(completedUninstall.Result);
            }

            // The completion event needs all four conditions: a successful uninstall happened, the
            // consumer is idle, and both queues are empty. It then fires once and resets.
            if (uninstallWorkPending && !PackageUpdateConsumer.IsBusy
                && PackageUpdateQueue.Count == 0 && PackageUninstallQueue.Count == 0) {
                uninstallWorkPending = false;
                if (OnUninstallOperationsComplete.HasListeners)
                    OnUninstallOperationsComplete.Throw();
            }
        }

        /// <summary>
        /// Written by uninstall continuations on any thread and read in Tick on the main thread, so
        /// it is volatile.
        /// </summary>
        private static volatile bool uninstallWorkPending;
    }
}
