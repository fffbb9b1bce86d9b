using CorePlugins.Tabs.Log;
using Semver;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Plugins;
using SolbeTec.Plugins.CoreTabData;
using SolbeTec.Resources;
using SolbeTec.Packages;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using Utils;
using SolbeTec.Core.OSCore;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace SolbeTec.Plugins.PackageManager;

/// <summary>
/// The main package manager controller that handles package management operations including
/// installing, updating, and uninstalling packages from various sources such as local directories,
/// S3 buckets, and private/public npm packages.
/// </summary>
public static class PackageMan
{
	private const string BundledPackagesDir = "./packages";
	private const string kSourcesJsonFilename = "package_sources.json";

	// Registry configuration loaded from config.json
	private static RegistryConfig? registryConfig = null;

	#region public fields and properties
	/// <summary>
	/// Indicates whether the package manager has been initialized.
	/// </summary>
	public static bool Initialised { get; private set; } = false;

	/// <summary>
	/// The package handler used for package management operations.
	/// </summary>
	public static IPackageHandler PackageHandler { get; set; } = new StubPackageHandler();

	/// <summary>
	/// List of bundled packages that are included with the application.
	/// </summary>
	public static IReadOnlyList<InstalledPackage> BundledPackages { get; private set; } = new List<InstalledPackage>();

	/// <summary>
	/// The default URL for fetching registry configuration.
	/// </summary>
	private const string kDefaultConfigUrl = "https://gmpm-config.example/config.json";

	public static string InstallDir { get; private set; }
	public static IReadOnlyList<PackageSource> PackageSources { get { return new List<PackageSource>(packageSources); } }

	public static IToggleableAutomaticPackageUpdates? UserSpecifiedPackageUpdateProvider { get; set; } = null;
	public static IAutomaticPackageUpdater? UserPackageUpdater { get; set; } = null;
	public static IAutomaticPackageUpdater? StartupPackageUpdater { get; set; } = null;

	public static bool IsUpdating => PackageUpdateConsumer.UpdatingPackageRequest != null;
	public static PackageUpdateRequest? UpdatingPackageRequest => PackageUpdateConsumer.UpdatingPackageRequest;
	public static bool HasQueuedAutoUpdates { get; private set; } = false;

	/// <summary>
	/// Package source name constants for different types of packages.
	/// </summary>
	public const string kGMRT_Source = "GMRT";
	public const string kLanguages_Source = "Languages";
	public const string kPrefabs_Source = "Prefabs";
	public const string kIDEPrefabs_Source = "IDE Prefabs";
	public const string kGMTools_Source = "GM Tools";
	public const string kLocalisation_Source = "Localisation";
	public const string kPlugins_Source = "Plugins";

	/// <summary>
	/// Release stage constants for package filtering.
	/// </summary>
	public const string kPackage_ReleaseStage_Release = "Release";
	public const string kPackage_ReleaseStage_Test = "Test";

	/// <summary>
	/// Source subdirectory constants for package installation.
	/// </summary>
	public const string kGMRT_SourceSubdir = "GMRT";
	public const string kLanguages_SourceSubdir = "Languages";

	/// <summary>
	/// Package search path constants for different registries.
	/// </summary>
	public const string kPackageSearchPath_Verdaccio = "-/verdaccio/data/packages";

	private static string SourcesFilePath { get { return System.IO.Path.Combine(InstallDir, kSourcesJsonFilename); } }

	/// <summary>
	/// Delegate for when packages data has been updated from a registry.
	/// </summary>
	public delegate void PackagesUpdated();
	/// <summary>
	/// Event fired when packages data has been updated from a registry.
	/// </summary>
	public static WeakEventStruct<PackagesUpdated> OnPackagesUpdated = new();

	/// <summary>
	/// Delegate for when version data has been updated for a package from a registry.
	/// </summary>
	public delegate void PackageVersionsUpdated();
	/// <summary>
	/// Event fired when version data has been updated from a registry.
	/// </summary>
	public static WeakEventStruct<PackageVersionsUpdated> OnPackageVersionsUpdated = new();

	/// <summary>
	/// Event fired when package sources have been updated.
	/// </summary>
	public delegate void SourcesUpdated();
	public static WeakEventStruct<SourcesUpdated> OnPackageSourcesUpdated = new();

	/// <summary>
	/// The event will be fired when a request to install packages has begun
	/// The package is about to be installed.
	/// The return value of this will determine whether the package will be installed.
	/// </summary>
	public delegate bool InstallBeginEvent(PackageName packageName, SemVersion version);
	public static WeakEventStruct<InstallBeginEvent> OnUpdatePackagesBegin = new();

	/// <summary>
	/// The delegate for a GM package install
	/// </summary>
	public delegate void PackageCompleteUpdate(UpdatePackagesResult result);
	public static WeakEventStruct<PackageCompleteUpdate> OnPackageCompleteUpdate = new();

	/// <summary>
	/// The delegate for a GM package  uninstall begin
	/// The return value of the event is whether or not the uninstall should continue
	/// </summary>
	public delegate bool UninstallBeginEvent(PackageSource source, InstalledPackage package);
	public static WeakEventStruct<UninstallBeginEvent> OnUninstallPackageBegin = new();

	/// <summary>
	/// The delegate for a GM package does a GM package uninstall
	/// </summary>
	public delegate void UninstallEvent(PackageSource source, PackageInfo package);
	public static WeakEventStruct<UninstallEvent> OnUninstallPackage = new();

	/// <summary>
	/// Delegate for when package update requests are queued.
	/// </summary>
	public delegate void AutoUpdatesQueued();
	public static WeakEventStruct<AutoUpdatesQueued> OnAutoUpdatesQueued = new();

	public static ref WeakEventStruct<PackageUpdateConsumer.PackageBeginUpdate> OnPackageBeginUpdate => ref PackageUpdateConsumer.OnPackageBeginUpdate;

	public static void Initialise()
	{
		if (Initialised) return;

		// The flag is set before any work starts, so a second call made while the background load
		// is still running returns at once instead of registering the preferences, tick command
		// and listeners twice.
		Initialised = true; // Set this first!

		PreferencesManager.Register(typeof(PackageManagerPrefs));
		InstallDir = GetInstallDir();

		Log.WriteLine(eLog.DEV, "PackageMan initializing...");

		// Start async registry config loading first, then initialize package sources once it completes
		Task.Run(async () =>
		{
			try
			{
				Log.WriteLine(eLog.DEV, "Starting async registry config load...");
				// This assignment happens on a worker thread, while LoadPackageSources reads
				// registryConfig inside the deferred main-thread callback that is only scheduled
				// after the await completes.
				registryConfig = await LoadRegistryConfigAsync();

				// Schedule post-layout initialization of package sources
				WindowManager.DoNowIfOnMainThreadOrDefer(new PostLayoutEvent(() =>
				{
					Log.WriteLine(eLog.DEV, "Initializing package sources and bundled packages...");
					LoadPackageSources();
					LoadBundledPackages();
					if (registryConfig != null)
					{
						Log.WriteLine(eLog.DEV, $"Package sources initialized: {packageSources.Count} sources, {BundledPackages.Count} bundled packages");
					}
					else
					{
						Log.WriteLine(eLog.DEV, "Package manager initialized with limited functionality (no registry config available)");
					}
				}));
			}
			catch (Exception ex)
			{
				Log.WriteLine(eLog.DEV, "Critical error during PackageMan initialization: " + ex.GetType().Name + " - " + ex.Message);
				Log.WriteLine(eLog.DEV, "Stack trace: " + ex.StackTrace);

				// Still try to initialize in offline mode
				WindowManager.DoNowIfOnMainThreadOrDefer(new PostLayoutEvent(() =>
				{
					Log.WriteLine(eLog.DEV, "Continuing initialization without registry config...");
					registryConfig = null;
					LoadPackageSources();
					LoadBundledPackages();
					Log.WriteLine(eLog.DEV, "PackageMan initialized in offline mode - package management features may be limited");
				}));
			}
		});

		// Subscribe to preferences changed event.
		PreferencesManager.OnChange.DoEveryTime(_changed => HandlePrefsChange());
		// Both a single preference change and a full preferences load go through
		// HandlePrefsChange, so the install directory is checked against the preferences either
		// way.
		PreferencesManager.OnLoaded.DoEveryTime(HandlePrefsChange);

		// Needs to be tick called. We are then assured that IDE applications have -always- been loaded when we are ticked.
		Command.add(Tick, "ide_tick", "package_man_tick", "");

		// Need to queue update requests here after plugins with preferences have loaded
		PluginManager.OnBundlesLoadedForFirstTime.DoOnce(QueueAutomaticUpdates);

		// Assign AvailablePackageChecker
		IDE.AvailablePackageChecker = new AvailablePackageChecker();


		Log.WriteLine(eLog.DEV, "PackageMan initialization started (config loading in background)");
	}

	/// <summary>
	/// Queues automatic update requests when plugins are loaded.
	/// </summary>
	static void QueueAutomaticUpdates()
	{
		// Queue automatic updates when plugins are loaded
		// Run this on a background thread to prevent blocking the UI
		Task.Run(async () =>
		{
			try
			{
				// Queue updates from user preference updater
				if (UserPackageUpdater != null)
				{
					(await UserPackageUpdater.GetAutomaticPackageUpdateRequestsAsync())
						.ForEach(QueuePackageUpdate);
				}

				// Queue updates from startup updater
				if (StartupPackageUpdater != null)
				{
					(await StartupPackageUpdater.GetAutomaticPackageUpdateRequestsAsync())
						.ForEach(QueuePackageUpdate);
				}

				// Mark that auto updates have been queued
				HasQueuedAutoUpdates = true;

				// Notify that updates are ready
				if (OnAutoUpdatesQueued.HasListeners)
				{
					OnAutoUpdatesQueued.Throw();
				}
			}
			catch (Exception e)
			{
				Log.WriteLine(eLog.DEV, "Error queueing PackageMan auto updates - " + e.Message);
			}
		});
	}
	#endregion

	#region public API functions

	/// <summary>
	/// Queues a package update request to be processed.
	/// </summary>
	/// <param name="updateRequest">The update request to queue.</param>
	public static void QueuePackageUpdate(PackageUpdateRequest updateRequest)
	{
		PackageUpdateQueue.Enqueue(updateRequest);
	}

	/// <summary>
	/// Gets all current items in the package update queue.
	/// </summary>
	public static IReadOnlyList<PackageUpdateRequest> GetPackageUpdateRequests()
	{
		return PackageUpdateQueue.ToList();
	}

	/// <summary>
	/// Gets cached packages from a package source.
	/// </summary>
	/// <param name="source">The package source to get packages from.</param>
	/// <returns>The caching results containing available packages.</returns>
	public static AvailablePackagesCache.Result GetCachedPackagesFromSource(PackageSource source)
	{
		// The cache is keyed by URL and search path, so two sources that share a registry also
		// share one cache entry, and each is then filtered by its own scopes.
		var regristry = new Registry(source.URL, source.URLSearchPath);
		if (AvailablePackages.TryGetValue(regristry, out var packages))
		{
			return new AvailablePackagesCache.Result(
				PackagesInSource(source, packages.AvailablePackages.ToList()));
		}

		Log.WriteLine(eLog.DEV, "PackageManage: GetCachedPackagesFromSource Failed for source " + source.Name);
		return AvailablePackagesCache.Result.Failure;
	}

	/// <summary>
	/// Gets cached package versions from a package source.
	/// </summary>
	/// <param name="source">The package source to get versions from.</param>
	/// <param name="package">The package to get versions for.</param>
	/// <returns>A list of available semantic versions for the package.</returns>
	public static IReadOnlyList<SemVersion> GetCachedPackageVersionsFromSource(PackageSource source, PackageInfo package)
	{
		// The fallback always lists the version held by the package info, followed by the
		// installed version when one exists, so it can hold the same version twice.
		IReadOnlyList<SemVersion> GetKnownVersions()
		{
			List<SemVersion> knownVersions = new List<SemVersion>();
			knownVersions.Add(package.Version);
			var installedPackage = GetInstalledPackage(source, package.PackageName);
			if (installedPackage != null)
			{
				knownVersions.Add(installedPackage.Version);
			}

			return knownVersions;
		}

		var regristry = new Registry(source.URL, source.URLSearchPath);
		// A registry with no version cache yet, or a package not yet in it, falls back to the
		// known versions without any network call.
		if (!AvailablePackageVersions.TryGetValue(regristry, out var cachedVersions))
		{
			return GetKnownVersions();
		}

		if (cachedVersions.Entries.TryGetValue(package.PackageName, out var availableVersions))
		{
			return availableVersions.AvailableVersions.ToList();
		}

		return GetKnownVersions();
	}

	/// <summary>
	/// Asynchronously retrieves all packages from a specified source registry.
	/// </summary>
	/// <param name="source">The package source to retrieve packages from.</param>
	/// <returns>A list of package information.</returns>
	public static async Task<IReadOnlyList<PackageInfo>> GetPackagesFromSource(PackageSource source)
	{
		var sourceRegistry = new Registry(source.URL, source.URLSearchPath);
		if (AvailablePackages.TryGetValue(sourceRegistry, out var packages))
		{
			// A complete set of packages has already been retrieved for this source previously
			return PackagesInSource(source, packages.AvailablePackages.ToList());
		}

		var auth = new RegistryAuth(source.Username, source.Password);
		// FetchPackagesFromRegistry returns an empty list on failure, so a failed fetch is cached
		// here as a registry with no packages, and later calls return that cached result without
		// fetching again.
		var allPackages = await FetchPackagesFromRegistry(sourceRegistry, auth);
		AvailablePackages[sourceRegistry] = new AvailablePackagesCache(sourceRegistry, allPackages);
		ThrowAvailablePackagesUpdated();

		return PackagesInSource(source, allPackages);
	}

	/// <summary>
	/// Asynchronously retrieves all available versions for a specific package from a source.
	/// </summary>
	/// <param name="source">The package source to retrieve versions from.</param>
	/// <param name="package">The package to retrieve versions for.</param>
	/// <returns>A list of available semantic versions for the package.</returns>
	public static async Task<IReadOnlyList<SemVersion>> GetPackageVersionsFromSource(PackageSource source, PackageInfo package)
	{
		var sourceRegistry = new Registry(source.URL, source.URLSearchPath);
		if (!AvailablePackageVersions.TryGetValue(sourceRegistry, out var cachedVersions))
		{
			// The first versions fetch for a registry passes the source's username and password,
			// as does the later fetch below.
			var firstAuth = new RegistryAuth(source.Username, source.Password);
			var versions = await FetchPackageVersionsFromRegistry(sourceRegistry, package, firstAuth);
			var entry = new AvailableVersionsCache.Entry(package, versions);
			var cache = new AvailableVersionsCache(sourceRegistry, new[] { entry });
			AvailablePackageVersions[sourceRegistry] = cache;
			ThrowAvailableVersionsUpdated();
			return versions;
		}

		if (cachedVersions.Entries.TryGetValue(package.PackageName, out var existingVersions))
		{
			return existingVersions.AvailableVersions.ToList();
		}

		// If the package is not already cached - then we need to get it
		var auth = new RegistryAuth(source.Username, source.Password);
		var newVersions = await FetchPackageVersionsFromRegistry(sourceRegistry, package, auth);
		var newEntry = new AvailableVersionsCache.Entry(package, newVersions);
		// This writes into a cache entry that other callers can read at the same time; only the
		// outer dictionary is a ConcurrentDictionary.
		cachedVersions.Entries[package.PackageName] = newEntry;
		ThrowAvailableVersionsUpdated();
		return newVersions;
	}

	/// <summary>
	/// Asynchronous retrieval of all packages from the specified source registry with force update.
	/// Bypasses any cache and retrieves fresh data from the registry.
	/// </summary>
	/// <param name="source">The package source to retrieve packages from.</param>
	/// <returns>True if the cache data for the source has been updated.</returns>
	public static async Task<bool> UpdateAvailablePackagesCacheFromSource(PackageSource source)
	{
		var sourceRegistry = new Registry(source.URL, source.URLSearchPath);
		var auth = new RegistryAuth(source.Username, source.Password);
		var allPackages = await FetchPackagesFromRegistry(sourceRegistry, auth);

		if (!AvailablePackages.TryGetValue(sourceRegistry, out var cachedPackages))
		{
			AvailablePackages[sourceRegistry] = new AvailablePackagesCache(sourceRegistry, allPackages);
			ThrowAvailablePackagesUpdated();
			return true;
		}

		// OnPackagesUpdated is raised even when UpdateCache reports no change, but the return
		// value still reflects whether the cache changed.
		ThrowAvailablePackagesUpdated();
		if (!cachedPackages.UpdateCache(allPackages))
			return false;

		return true;
	}

	/// <summary>
	/// Asynchronously retrieves all available versions for a specific package from a source with force update.
	/// Bypasses any cache and retrieves fresh data from the registry.
	/// </summary>
	/// <param name="source">The package source to retrieve versions from.</param>
	/// <param name="package">The package to retrieve versions for.</param>
	/// <returns>True if the cache data for the package version has been updated.</returns>
	public static async Task<bool> UpdateAvailableVersionsCacheFromSource(PackageSource source, PackageInfo package)
	{
		var sourceRegistry = new Registry(source.URL, source.URLSearchPath);
		var auth = new RegistryAuth(source.Username, source.Password);
		var versions = await FetchPackageVersionsFromRegistry(sourceRegistry, package, auth);

		if (!AvailablePackageVersions.TryGetValue(sourceRegistry, out var cachedVersions))
		{
			var entry = new AvailableVersionsCache.Entry(package, versions);
			var cache = new AvailableVersionsCache(sourceRegistry, new[] { entry });
			AvailablePackageVersions[sourceRegistry] = cache;
			ThrowAvailableVersionsUpdated();
			return true;
		}

		if (!cachedVersions.Entries.TryGetValue(package.PackageName, out var existingVersions))
		{
			var newEntry = new AvailableVersionsCache.Entry(package, versions);
			cachedVersions.Entries[package.PackageName] = newEntry;
			ThrowAvailableVersionsUpdated();
			return true;
		}

		// Unlike the packages refresh above, OnPackageVersionsUpdated is raised here only when the
		// versions cache actually changed.
		if (!existingVersions.UpdateCache(versions))
			return false;

		ThrowAvailableVersionsUpdated();
		return true;
	}

	/// <summary>
	/// Gets the InstalledPackages for a PackageSource and PackageName tuple.
	/// May return null if the Package is not installed.
	/// </summary>
	public static InstalledPackage? GetInstalledPackage(PackageSource source, PackageName packageName)
	{
		try
		{
			var sourceInstallDir = GetSourceInstallDir(InstallDir, source);
			var packageInstallDir = GetPackageInstallDir(sourceInstallDir, packageName);
			var fileName = PackageHandler.GetInstalledPackageJsonFile(packageInstallDir, packageName.ScopedName);

			// Checking the file before loading means a package that was never installed returns
			// null without going through the exception path below.
			if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
			{
				return null;
			}

			return InstalledPackage.LoadFromDisk(fileName);
		}
		catch (Exception)
		{
			// If any exceptionthrown means the package is not installed
		}

		return null;
	}

	/// <summary>
	/// Returns all dependencies of the provided installed package
	/// </summary>
	/// <returns>A List of all installed dependencies to the provided package. Fully recursive; will contain the installed dependencies of the dependencies.</returns>
	public static IReadOnlyList<InstalledPackage> GetInstalledPackageDependencies(PackageSource source, InstalledPackage package)
	{
		if (!package.HasDependencies)
			return new List<InstalledPackage>();

		// Dependencies are looked up in the source's install subdirectory directly, not in the
		// package's own gm.destination folder.
		var sourceInstallDir = Path.Join(InstallDir, source.InstallSubdirectory);
		IReadOnlyList<GetInstalledDependencyResult> results = PackageHandler.GetInstalledPackageDependencies(
			sourceInstallDir,
			new List<string> { package.PackageName.ScopedName });
		// SelectMany merges the dependency names from every result, so a dependency reported more
		// than once is loaded and added more than once.
		IEnumerable<PackageName> packageNames = results.SelectMany(result => result.DependencyPackageNames);

		var dependencies = new List<InstalledPackage>();
		foreach (var packageName in packageNames)
		{
			var fileName = PackageHandler.GetInstalledPackageJsonFile(sourceInstallDir, packageName.ScopedName);
			if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
			{
				Log.WriteLine(eLog.DEV, "Error getting installed package dependencies - could not get installed package file");
				continue;
			}

			var dependecy = InstalledPackage.LoadFromDisk(fileName);
			if (dependecy == null)
			{
				Log.WriteLine(eLog.DEV, "Error getting installed package dependencies - could not parse installed package file");
				continue;
			}

			dependencies.Add(dependecy);
		}

		return dependencies;
	}

	/// <summary>
	/// Returns the highest version installed package matching the provided package name (or null if no installed packages are found)
	/// </summary>
	public static InstalledPackage? FindHighestVersionInstalledPackage(PackageName packageName)
	{
		// The comparison uses SemVer precedence, so the build metadata is ignored and prerelease
		// versions rank below their release, for example 1.2.0-beta is lower than 1.2.0.
		return FindInstalledPackagesMatchingName(packageName)
			.OrderByDescending(p => p.Version, SemVersion.PrecedenceComparer)
			.FirstOrDefault();
	}

	public static void UpdateSources(List<PackageSource> sources)
	{
		if (sources == null) return;

		// The caller's list becomes the stored list itself, so later edits the caller makes to
		// that list also change the package sources.
		packageSources = sources;
		// Listeners are notified before the sources are written to disk, and a failed save is only
		// logged.
		OnPackageSourcesUpdated.Throw();
		SavePackageSources();
	}

	public static ImageRef? GetPackageIcon(PackageInfo _pkg)
	{
		string name = _pkg.PackageName.ScopedName;
		var packageIconData = _pkg.GmPackageConfig?.Icon;
		if (packageIconData is null) return null;
		if (!packageIconData.IsPng) return null;

		string pngDataBase64 = packageIconData.Data;
		if (string.IsNullOrEmpty(pngDataBase64)) return null;

		// The cache is keyed by scoped name only, so once a name has an entry, new icon data for
		// that name is never decoded again.
		if (!PackageIconCache.TryGetValue(name, out var imgRef))
		{
			// Cache the failure to load from base64 as we don't want to retry every time the data changes (expensive)
			PackageIconCache[name] = null;
			ImageFile? imageFile = null;

			// Try to parse the base64 into an image and create an ImageRef
			try
			{
				using var pngDataStream = new System.IO.MemoryStream(System.Convert.FromBase64String(pngDataBase64));
				imageFile = new ImageFile(pngDataStream, string.Empty);
				imgRef = new ImageRef(name, false, false);
				imgRef.UpdateData(imageFile.Width, imageFile.Height, imageFile.GetPixelsUint(0), null);
				// The cache holds one reference to each image; ClearIconCache releases it.
				imgRef.IncRefCount(); // Hold a ref in the PackageMan cache
				PackageIconCache[name] = imgRef;
			}
			catch (Exception) { /* Do nothing */ }
		}

		// Return GM Image the data was loaded in an ImageRef
		return imgRef;
	}

	public static void ClearIconCache()
	{
		// Failed loads are cached as null, so the null check skips them when references are
		// released.
		foreach (var imageRef in PackageIconCache.Values)
		{
			imageRef?.DecRefCount(); // Release PackageMan cache ref - might cause a delete
		}
		PackageIconCache.Clear();
	}

	public static void ProcessGMPMResultFailure(PackageInstallResult result)
	{
		if (result.WasSuccess) return;

		if (result.FailReason == PackageInstallFailReason.InternalException)
		{
			if (!string.IsNullOrEmpty(result.Message))
			{
				MessageDialog.ShowError("PackageMan_InstallExceptionArg", null, result.Message);
			}
		}
		else if (result.FailReason == PackageInstallFailReason.InvokeMultiple)
		{
			MessageDialog.ShowError("GMPM_InvokeMultiple");
		}
		else if (result.FailReason == PackageInstallFailReason.InvalidPackagesFile)
		{
			MessageDialog.ShowWarning("GMPM_Invalid_Title", "GMPM_Invalid_File");
		}
		else if (result.FailReason == PackageInstallFailReason.InvalidInstallDir)
		{
			MessageDialog.ShowWarning("GMPM_Invalid_Title", "GMPM_Invalid_InstallDir");
		}
		else if (result.FailReason == PackageInstallFailReason.InvalidRemote)
		{
			MessageDialog.ShowWarning("GMPM_Invalid_Title", "GMPM_Invalid_Remote");
		}
		else if (result.FailReason == PackageInstallFailReason.GMPMFailed)
		{
			MessageDialog.ShowWarning("GMPM_Failure_Title", "GMPM_Failure", result.ExitCode.ToString());
		}
		else if (result.FailReason == PackageInstallFailReason.UnableToExtractNPM)
		{
			MessageDialog.ShowWarning("Node_Package_ExtractFailed_Title", result.Message);
		}
		else if (result.FailReason == PackageInstallFailReason.GMPMAssemblyNotLoaded)
		{
			MessageDialog.ShowWarning("GMPM_Not_Initialised_Title", "GMPM_Not_Initialised_Body");
		}
		else if (result.FailReason == PackageInstallFailReason.PackageNotValidWithIDE)
		{
			MessageDialog.ShowWarning("GMPM_Failure_Title", "GMPM_Package_Not_Valid_With_IDE_Body");
		}
	}

	public static bool UninstallPackage(PackageSource _psource, InstalledPackage package, bool removeDependencies, out string errorMsg)
	{
		bool success = false;
		errorMsg = null!;

		try
		{
			// Check if the package CAN be uninstalled
			if (!package.IsUninstallable)
			{
				return false;
			}

			var source_installDir = GetSourceInstallDir(InstallDir, _psource);
			var packageInstallDir = GetPackageInstallDir(source_installDir, package.PackageName);

			// Throw the UninstallBeginEvent to see we can uninstall
			object result = OnUninstallPackageBegin.ThrowInterrupt(_ret =>
			{
				// Each listener's answer is recorded, and the interrupt function stops the chain
				// as soon as any listener returns false.
				success = _ret is bool b && b;
				return _ret is bool && ((bool)_ret == false);
			}, _psource, package);

			// Uninstall goes ahead only when the final result is the boolean true, so having no
			// listeners, or any listener refusing, means the package is not uninstalled.
			if (result is bool && ((bool)result == true))
			{
				// Uninstall package from gmpm impl
				int exitCode = PackageHandler.InvokeGMPMRunUninstallProcess(package.PackageName.ScopedName, source_installDir, removeDependencies);

				// Only a process exit code of zero counts as success; any other code leaves the
				// package reported as not uninstalled.
				success = exitCode == 0;
			}
			else
			{
				success = false;
			}
		}
		catch (Exception e)
		{
			errorMsg = LogException(e);
		}

		if (success)
		{
			// The uninstall event is deferred to the main thread because this method can be called
			// from any thread.
			WindowManager.DoNowIfOnMainThreadOrDefer(new PostLayoutEvent(() =>
			{
				// Fire off that we have uninstalled a package GM style
				OnUninstallPackage.Throw(_psource, package);
			}));
		}

		return success;
	}

	#endregion

	#region internal

	internal static async Task<UpdatePackagesResult> InstallPackage(PackageUpdateRequest request)
	{
		// Only one update runs at a time, so a request made while another is running fails at once
		// with InvokeMultiple.
		if (IsUpdating)
		{
			var invokeMultipleResult = PackageInstallResult.Failure(PackageInstallFailReason.InvokeMultiple, "");
			return new UpdatePackagesResult(request, invokeMultipleResult);
		}
		// A begin listener returning false stops the chain and the install.
		object beginResult = OnUpdatePackagesBegin.ThrowInterrupt(_ret => _ret is bool && ((bool)_ret == false), request.Name, request.Version);
		if (beginResult is bool && ((bool)beginResult == false))
		{
			var vetoResult = PackageInstallResult.Failure(PackageInstallFailReason.InternalException, "");
			return new UpdatePackagesResult(request, vetoResult);
		}

		try
		{
			PackageInfo? pkg = await PackageHandler.GetPackageInfo(request.Source.URL, request.Name.ScopedName, request.Version.ToString(),
				request.Source.Username, request.Source.Password);
			if (pkg == null)
			{
				Log.WriteLine(eLog.DEV, "Failed to deserialize package json returned from registry");
				var result = PackageInstallResult.Failure(PackageInstallFailReason.InvalidPackagesFile, "");
				return new UpdatePackagesResult(request, result);
			}

			// Check if the package is valid for the current version of the IDE
			if (!pkg.ValidIDEVersionRange())
			{
				// package is not valid with the current version already installed, do not update.
				var result = PackageInstallResult.Failure(PackageInstallFailReason.PackageNotValidWithIDE, "");
				return new UpdatePackagesResult(request, result);
			}

			var installDir = GetSourceInstallDir(InstallDir, request.Source);
			var destinationDir = Path.Combine(installDir, pkg.GmPackageConfig!.Destination);
			// A gm.destination that resolves outside the source install directory, or to that
			// directory itself, is rejected, because the next steps delete that directory recursively.
			if (!IsPathWithinDirectory(destinationDir, installDir) || IsPathWithinDirectory(installDir, destinationDir))
			{
				Log.WriteLine(eLog.DEV, "Package destination is outside of the source install directory");
				var result = PackageInstallResult.Failure(PackageInstallFailReason.InvalidInstallDir, "");
				return new UpdatePackagesResult(request, result);
			}
			PackageInstallResult contextResult;

			// Remove all previous package files before installing the new version
			if (Directory.Exists(destinationDir))
			{
				// The old files are deleted before the install starts, so if the install fails the
				// previous version is already gone.
				Directory.Delete(destinationDir, true);
			}

			contextResult = await PackageHandler.InstallPackage(request.Name, request.Version, installDir, request.Source.URL, request.Source.Username, request.Source.Password);

			// The search covers only the top level of the destination and matches any name ending
			// in package.json; anything other than exactly one match is reported as a lost
			// package.
			var newPackageFiles = Directory.EnumerateFiles(destinationDir, "*package.json").ToList();
			UpdatePackagesResult.UpdatedPackage? updatedPackage;
			if (newPackageFiles.Count == 0)
			{
				Log.WriteLine(eLog.DEV, "WARNING - Could not find the package.json of the installed package");
				updatedPackage = UpdatePackagesResult.UpdatedPackage.LostPackage(pkg.PackageName, pkg.Version);
			}
			else if (newPackageFiles.Count > 1)
			{
				Log.WriteLine(eLog.DEV, "WARNING - Found multiple package.jsons in the installed package directory");
				updatedPackage = UpdatePackagesResult.UpdatedPackage.LostPackage(pkg.PackageName, pkg.Version);
			}
			else
			{
				updatedPackage = new UpdatePackagesResult.UpdatedPackage(pkg.PackageName, pkg.Version, newPackageFiles[0]);
			}

			// The install result is passed on unchanged, so a failed install can still come back
			// with a lost-package entry.
			return new UpdatePackagesResult(request, contextResult, updatedPackage);
		}
		catch (Exception e)
		{
			Log.WriteLine(eLog.DEV, "GMPMInstallPackages Exception:", e.Message);
			var result = PackageInstallResult.Failure(PackageInstallFailReason.InternalException, e.Message ?? "");

			return new UpdatePackagesResult(request, result);
		}
	}

	/// <summary>
	/// Gets the root directory where packages are installed based on user preferences.
	/// </summary>
	/// <returns>The package installation directory path.</returns>
	private static string GetInstallDir()
	{
		return PreferencesManager.Get<string>("machine.PackageMan.packagesInstallPath");
	}

	/// <summary>
	/// Gets the installation directory for a specific package source.
	/// </summary>
	/// <param name="root">The root package installation directory.</param>
	/// <param name="source">The package source.</param>
	/// <returns>The source-specific installation directory path.</returns>
	private static string GetSourceInstallDir(string root, PackageSource source)
	{
		return Path.Join(root, source.InstallSubdirectory);
	}

	/// <summary>
	/// Checks whether a path resolves to the base directory or a location beneath it.
	/// </summary>
	private static bool IsPathWithinDirectory(string path, string baseDir)
	{
		// An empty path counts as the current directory, so an empty base directory compares
		// against the working directory.
		var fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
		var fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
		var relative = Path.GetRelativePath(fullBase, fullPath);
		// A relative path of "..", or one starting with ".." and a separator, means the path lies
		// above the base, and a rooted result means it is on another drive; anything else is
		// inside, including the base itself, whose relative path is ".".
		return relative != ".."
			&& !relative.StartsWith(".." + Path.DirectorySeparatorChar)
			&& !relative.StartsWith(".." + Path.AltDirectorySeparatorChar)
			&& !Path.IsPathRooted(relative);
	}

	/// <summary>
	/// Gets the installation directory for a specific package within a source installation directory.
	/// </summary>
	/// <param name="sourceInstallDir">The source installation directory.</param>
	/// <param name="packageName">The name of the package.</param>
	/// <returns>The package-specific installation directory path.</returns>
	private static string GetPackageInstallDir(string sourceInstallDir, PackageName packageName)
	{
		var fileName = PackageHandler.GetInstalledPackageJsonFile(sourceInstallDir, packageName.ScopedName);
		// An empty path is returned when the handler finds no package json file, and a file with
		// no gm.destination field throws instead.
		if (string.IsNullOrEmpty(fileName))
		{
			return string.Empty;
		}

		var json = File.ReadAllText(fileName);
		var root = JsonDocument.Parse(json).RootElement;

		if (root.TryGetProperty("gm", out var gmElement) && gmElement.TryGetProperty("destination", out var destinationElement))
		{
			return Path.Combine(sourceInstallDir, destinationElement.GetString());
		}

		throw new Exception("Package is missing a gm.destination field");
	}

	/// <summary>
	/// Updates or adds a package registry.
	/// </summary>
	/// <param name="packageSource">The package source information to update or add.</param>
	/// <param name="_saveSources">Whether to save the package sources to disk after the update.</param>
	private static void AddOrReplacePackageSource(PackageSource packageSource, bool _saveSources = false)
	{
		// Source names act as unique keys, so a source with the same name replaces the old one,
		// and the replacement goes to the end of the list.
		var registryToReplace = packageSources.FirstOrDefault(source => source.Name == packageSource.Name);
		if (registryToReplace != null)
		{
			packageSources.Remove(registryToReplace);
		}

		packageSources.Add(packageSource);

		if (_saveSources)
		{
			SavePackageSources();
		}
	}

	/// <summary>
	/// Removes a package source from the list of available sources.
	/// </summary>
	/// <param name="packageSource">The package source to remove.</param>
	/// <returns>True if the source was successfully removed, false otherwise.</returns>
	private static bool RemovePackageSource(PackageSource packageSource)
	{
		// Removal uses reference equality unless PackageSource overrides Equals.
		return packageSources.Remove(packageSource);
	}

	/// <summary>
	/// Finds all installed packages in a directory.
	/// </summary>
	/// <param name="directory">The directory to search for installed packages.</param>
	/// <returns>A list of installed packages found in the directory.</returns>
	private static IReadOnlyList<InstalledPackage> FindInstalledPackagesFromDirectory(string directory)
	{
		if (!Directory.Exists(directory))
		{
			return new List<InstalledPackage>();
		}

		// Only files in the top level of the directory are searched, and files that fail to load
		// are dropped by OfType.
		return Directory
			.EnumerateFiles(directory, "*package.json", SearchOption.TopDirectoryOnly)
			.Select(InstalledPackage.LoadFromDisk)
			.OfType<InstalledPackage>()
			.ToList();
	}

	/// <summary>
	/// Finds all installed packages from a manifest file.
	/// </summary>
	/// <param name="manifestFile">The path to the manifest file.</param>
	/// <returns>A list of installed packages found in the manifest.</returns>
	private static IReadOnlyList<InstalledPackage> FindInstalledPackagesFromManifest(string manifestFile)
	{
		if (!Path.Exists(manifestFile))
		{
			return new List<InstalledPackage>();
		}

		var directory = Path.GetDirectoryName(manifestFile);
		if (string.IsNullOrEmpty(directory))
		{
			return new List<InstalledPackage>();
		}

		// Each manifest line ending in package.json is read as a path relative to the manifest's
		// own directory.
		return File.ReadAllLines(manifestFile)
			.Where(line => line.EndsWith("package.json"))
			.Select(line => Path.Join(directory, line))
			.Select(InstalledPackage.LoadFromDisk)
			.OfType<InstalledPackage>()
			.ToList();
	}

	/// <summary>
	/// Finds all installed packages matching a specific package name.
	/// </summary>
	/// <param name="packageName">The name of the package to find installations for.</param>
	/// <returns>A list of installed packages matching the provided name.</returns>
	private static IReadOnlyList<InstalledPackage> FindInstalledPackagesMatchingName(PackageName packageName)
	{
		List<InstalledPackage> installedPackages = new List<InstalledPackage>();
		try
		{
			// Only packages already in the cache are checked, so a package in a source that was
			// never fetched is not found here.
			foreach (var source in PackageSources)
			{
				var packageCache = GetCachedPackagesFromSource(source);

				var packages = packageCache.Packages
					.Where(p => p.PackageName == packageName)
					.Select(package => GetInstalledPackage(source, package.PackageName))
					.OfType<InstalledPackage>();

				installedPackages.AddRange(packages);
			}

			// Add in any bundled packages if they apply
			installedPackages.AddRange(BundledPackages.Where(p => p.PackageName == packageName));

			return installedPackages;
		}
		catch (Exception e)
		{
			Log.WriteLine(eLog.DEV, e.Message);
			return installedPackages;
		}
	}

	/// <summary>
	/// Loads bundled packages from the package directory.
	/// </summary>
	private static void LoadBundledPackages()
	{
		List<InstalledPackage> bundledPackages = new List<InstalledPackage>();
		if (!System.IO.Directory.Exists(BundledPackagesDir))
		{
			// The bundle dir doesn't exist - so we don't have any busndled packages to add.
			BundledPackages = new List<InstalledPackage>();
			return;
		}

		foreach (var directory in System.IO.Directory.EnumerateDirectories(BundledPackagesDir))
		{
			var packages = FindInstalledPackagesFromDirectory(directory);
			// Packages bundled with the application are marked so that UninstallPackage refuses to
			// remove them.
			packages.ForEach(package => package.IsUninstallable = false);
			bundledPackages.AddRange(packages);
		}

		foreach (var bundledManifestFile in System.IO.Directory.EnumerateFiles(BundledPackagesDir, "*.manifest", SearchOption.TopDirectoryOnly))
		{
			var packages = FindInstalledPackagesFromManifest(bundledManifestFile);
			packages.ForEach(package => package.IsUninstallable = false);
			bundledPackages.AddRange(packages);
		}

		BundledPackages = bundledPackages;
	}

	/// <summary>
	/// Filters packages by source scope using the scoped name.
	/// For GMRT, GML and Prefabs all packages will be valid in these registries.
	/// Filtering will take place by Scope, along with the platform in some cases.
	/// GML and Prefabs Registries also have a non-platform scope. 
	/// </summary>
	private static IReadOnlyList<PackageInfo> PackagesInSource(PackageSource source, IEnumerable<PackageInfo> packages)
	{
		// A source with no scopes accepts every package; otherwise packages without a scope are
		// dropped.
		if (string.IsNullOrEmpty(source.Scopes))
		{
			return new List<PackageInfo>(packages);
		}

		return packages
			.Where(package =>
				!string.IsNullOrEmpty(package.PackageName.Scope) &&
				source.Scopes.Contains(package.PackageName.Scope))
			.ToList();
	}

	/// <summary>
	/// Retrieves all available packages from a registry.
	/// </summary>
	private static async Task<IReadOnlyList<PackageInfo>> FetchPackagesFromRegistry(Registry registry, RegistryAuth? auth = null)
	{
		try
		{
			var packages = await PackageHandler.GetAvailablePackages(
				registry.Url,
				registry.UrlSearchPath,
				auth?.Username ?? "",
				auth?.Password ?? "");

			// Packages that do not match the current platform are dropped before they are cached,
			// so the caches never hold them.
			return packages
				.Where(package => package.ValidForPlatform())
				.ToList();
		}
		catch (Exception e)
		{
			Log.WriteLine(eLog.DEV, "Error fetching packages from registry - " + e.Message);
			return new List<PackageInfo>();
		}
	}

	/// <summary>
	/// Retrieves all available versions for a specific package.
	/// </summary>
	private static async Task<IReadOnlyList<SemVersion>> FetchPackageVersionsFromRegistry(
		Registry registry,
		PackageInfo package,
		RegistryAuth? auth = null)
	{
		return await PackageHandler.GetPackageVersions(
			registry.Url,
			package.PackageName.ScopedName,
			auth?.Username ?? "",
			auth?.Password ?? "");
	}

	/// <summary>
	/// Raises the OnPackagesUpdated event on the main thread.
	/// </summary>
	private static void ThrowAvailablePackagesUpdated()
	{
		WindowManager.DoNowIfOnMainThreadOrDefer(new PostLayoutEvent(() =>
		{
			// Called on main thread
			OnPackagesUpdated.Throw();
		}));
	}

	/// <summary>
	/// Raises the OnPackageVersionsUpdated event on the main thread.
	/// </summary>
	private static void ThrowAvailableVersionsUpdated()
	{
		WindowManager.DoNowIfOnMainThreadOrDefer(new PostLayoutEvent(() =>
		{
			// Called on main thread
			OnPackageVersionsUpdated.Throw();
		}));
	}

	/// <summary>
	/// Handles changes to preferences that affect package management.
	/// Updates install directory and reloads package sources if needed.
	/// </summary>
	private static void HandlePrefsChange()
	{
		var newInstallDir = GetInstallDir();
		// Sources are reloaded only when the install directory changes, because the sources file
		// lives in that directory; bundled packages are reloaded on every change.
		if (newInstallDir != InstallDir)
		{
			InstallDir = newInstallDir;
			LoadPackageSources();
			OnPackageSourcesUpdated.Throw();
		}

		LoadBundledPackages();
	}

	/// <summary>
	/// Fetches and deserializes registry configuration from the configured URL.
	/// </summary>
	private static async Task<RegistryConfig?> LoadRegistryConfigAsync()
	{
		var url = GetConfigUrl();
		Log.WriteLine(eLog.DEV, "Loading registry configuration from: " + url);

		// Just try to fetch from URL directly - HTTP client handles S3 and other URLs transparently
		// S3 bucket must have public read access configured

		try
		{
			var config = await FetchConfigFromUrlAsync(url);
			if (config != null && config.Registries != null && config.Sources != null)
			{
				Log.WriteLine(eLog.DEV, $"Successfully loaded registry configuration with {config.Registries.Count} registries and {config.Sources.Count} sources");
				return config;
			}
			else
			{
				Log.WriteLine(eLog.DEV, "ERROR: Fetched config was null or incomplete");
				return null;
			}
		}
		catch (HttpRequestException httpEx)
		{
			var innerEx = httpEx.InnerException;
			// A socket error wrapped in the HTTP exception is treated as having no connection, and
			// every failure path ends by returning null so the manager runs offline.
			if (innerEx is System.Net.Sockets.SocketException socketEx)
			{
				Log.WriteLine(eLog.DEV, "WARNING: No internet connection or unable to reach S3 - PackageManager will run in offline mode");
				Log.WriteLine(eLog.DEV, "Network error details: " + socketEx.Message);
			}
			else if (innerEx != null)
			{
				Log.WriteLine(eLog.DEV, "WARNING: Network error loading registry config - PackageManager will run in offline mode");
				Log.WriteLine(eLog.DEV, "Error details: " + innerEx.Message);
			}
			else
			{
				Log.WriteLine(eLog.DEV, "WARNING: HTTP error loading registry config - " + httpEx.Message);
			}
		}
		catch (TaskCanceledException timeoutEx)
		{
			Log.WriteLine(eLog.DEV, "WARNING: Request timeout loading registry config - check your internet connection");
			Log.WriteLine(eLog.DEV, "Timeout details: " + timeoutEx.Message);
		}
		catch (JsonException jsonEx)
		{
			Log.WriteLine(eLog.DEV, "ERROR: Invalid JSON in registry config file - the config may be corrupted");
			Log.WriteLine(eLog.DEV, "JSON error: " + jsonEx.Message);
		}
		catch (Exception ex)
		{
			Log.WriteLine(eLog.DEV, "ERROR: Unexpected error loading registry config: " + ex.GetType().Name);
			Log.WriteLine(eLog.DEV, "Error details: " + ex.Message);
		}

		Log.WriteLine(eLog.DEV, "INFO: PackageManager will continue without registry configuration");
		Log.WriteLine(eLog.DEV, "INFO: Package management features will be limited until connection is restored");
		return null;
	}


	/// <summary>
	/// Converts S3 URL format to HTTPS URL format.
	/// Converts 's3://bucket-name/path/to/config.json' to 'https://bucket-name.s3.amazonaws.com/path/to/config.json'
	/// </summary>
	private static string ConvertS3UrlToHttps(string s3Url)
	{
		if (string.IsNullOrEmpty(s3Url) || !s3Url.StartsWith("s3://", StringComparison.OrdinalIgnoreCase))
		{
			return s3Url;
		}

		try
		{
			var withoutProtocol = s3Url.Substring(5); // Remove 's3://'
			var firstSlashIndex = withoutProtocol.IndexOf('/');

			if (firstSlashIndex == -1)
			{
				// Just bucket name, no path
				return $"https://{withoutProtocol}.s3.amazonaws.com/";
			}

			var bucketName = withoutProtocol.Substring(0, firstSlashIndex);
			var keyPath = withoutProtocol.Substring(firstSlashIndex + 1);

			return $"https://{bucketName}.s3.amazonaws.com/{keyPath}";
		}
		catch (Exception ex)
		{
			Log.WriteLine(eLog.DEV, $"Failed to convert S3 URL '{s3Url}': {ex.Message}");
			return s3Url; // Return original if conversion fails
		}
	}

	/// <summary>
	/// Fetches and deserializes registry config from HTTPS URL.
	/// </summary>
	private static async Task<RegistryConfig?> FetchConfigFromUrlAsync(string url)
	{
		// Convert S3 URLs to HTTPS format
		var httpsUrl = ConvertS3UrlToHttps(url);
		Log.WriteLine(eLog.DEV, "Fetching registry config from: " + httpsUrl);

		var response = await httpClient.GetAsync(httpsUrl);
		// A non-success status throws HttpRequestException, which LoadRegistryConfigAsync handles
		// as a network failure.
		response.EnsureSuccessStatusCode();

		// The logged length counts characters in the string, not bytes on the wire.
		var jsonContent = await response.Content.ReadAsStringAsync();
		Log.WriteLine(eLog.DEV, $"Successfully fetched registry config ({jsonContent.Length} bytes)");

		var options = new JsonSerializerOptions
		{
			PropertyNameCaseInsensitive = true,
			ReadCommentHandling = JsonCommentHandling.Skip
		};
		return JsonSerializer.Deserialize<RegistryConfig>(jsonContent, options);
	}

	/// <summary>
	/// Gets the configuration URL from preferences or returns default.
	/// </summary>
	private static string GetConfigUrl()
	{
		var configUrl = PreferencesManager.Get<string>("machine.PackageMan.RegistryConfigUrl");
		if (!string.IsNullOrEmpty(configUrl))
		{
			return configUrl;
		}
		return kDefaultConfigUrl;
	}

	/// <summary>
	/// Loads package sources from local file and external registry config.
	/// </summary>
	private static void LoadPackageSources()
	{
		// The list is cleared first so a missing or bad sources file leaves only the sources built
		// from the registry config, not stale entries.
		packageSources.Clear();

		// Load from local JSON file if it exists
		var jsonSources = FileIO.ReadTextFile(SourcesFilePath);
		if (!string.IsNullOrEmpty(jsonSources))
		{
			try
			{
				PackageSourceFile? packageSourceFile = PackageSourceFile.FromJson(jsonSources);
				if (packageSourceFile?.Sources != null)
				{
					// Invalid entries in the saved file are dropped here; the registry config
					// below then updates sources by name, or adds them.
					packageSources = packageSourceFile.Sources
						.Where(source => source.IsValid())
						.ToList();
				}
			}
			catch (Exception e)
			{
				Log.WriteLine(eLog.DEV, "PackageManager:Error loading package sources: '{0}' :{1}", jsonSources, e.Message);
			}
		}

		// Set up sources from registry config if available
		if (registryConfig != null)
		{
			SetupSourcesFromConfig(registryConfig);
		}
		else
		{
			// No registry config available - this means we're offline or config loading failed
			Log.WriteLine(eLog.DEV, "INFO: Package sources not initialized - running in offline mode");
			Log.WriteLine(eLog.DEV, "INFO: Package installation and updates will be unavailable until connection is restored");
			Log.WriteLine(eLog.DEV, "INFO: Existing bundled packages will continue to work normally");
		}

		// Update the package manager events with the new install directory
		PackageManagerEvents.InstallDir = InstallDir;
		// Listeners are told the install directory on every load, including reloads caused by a
		// change in preferences.
		PackageManagerEvents.OnPackageManagerInitialised.Throw(InstallDir);
	}

	/// <summary>
	/// Sets up package sources based on registry configuration.
	/// </summary>
	private static void SetupSourcesFromConfig(RegistryConfig config)
	{
		Log.WriteLine(eLog.DEV, $"Setting up package sources from config ({config.Sources.Count} source configs)...");

		int sourcesAdded = 0;
		int sourcesSkipped = 0;

		foreach (var sourceConfig in config.Sources)
		{
			// Basic validation
			if (string.IsNullOrEmpty(sourceConfig.Name))
			{
				Log.WriteLine(eLog.DEV, "Skipping source config with empty name");
				sourcesSkipped++;
				continue;
			}

			// Check feature flags
			if (!string.IsNullOrEmpty(sourceConfig.RequiresFeature))
			{
				// Only the GMRT and PrefabLibrary feature names are checked; any other
				// RequiresFeature value lets the source through.
				if (sourceConfig.RequiresFeature == "GMRT" && !IDE.GMRT_FeatureAllowed)
				{
					Log.WriteLine(eLog.DEV, $"Skipping source '{sourceConfig.Name}' - GMRT feature not allowed");
					sourcesSkipped++;
					continue;
				}
				if (sourceConfig.RequiresFeature == "PrefabLibrary" && !IDE.IsFeatureEnabled("prefab-library"))
				{
					Log.WriteLine(eLog.DEV, $"Skipping source '{sourceConfig.Name}' - PrefabLibrary feature not enabled");
					sourcesSkipped++;
					continue;
				}
			}

			// Check internal developer requirement
			if (sourceConfig.RequiresInternalDeveloper && !IDE.CurrentUser.InternalDeveloper)
			{
				Log.WriteLine(eLog.DEV, $"Skipping source '{sourceConfig.Name}' - requires internal developer");
				sourcesSkipped++;
				continue;
			}

			// Get registry info
			if (!config.Registries.TryGetValue(sourceConfig.RegistryKey, out var registryInfo))
			{
				Log.WriteLine(eLog.DEV, $"ERROR: Registry '{sourceConfig.RegistryKey}' not found for source '{sourceConfig.Name}'");
				sourcesSkipped++;
				continue;
			}

			if (string.IsNullOrEmpty(registryInfo.Url))
			{
				Log.WriteLine(eLog.DEV, $"ERROR: Registry '{sourceConfig.RegistryKey}' has empty URL for source '{sourceConfig.Name}'");
				sourcesSkipped++;
				continue;
			}

			// Generate scopes - prefer explicit scopes over template generation
			var scopesList = new List<string>();
			// Explicit scopes take precedence over the template; if neither is set, the source
			// gets an empty scope list, which PackagesInSource treats as accepting every package.
			if (sourceConfig.Scopes != null && sourceConfig.Scopes.Count > 0)
			{
				// Use explicit scopes
				scopesList.AddRange(sourceConfig.Scopes);
				Log.WriteLine(eLog.DEV, $"Source '{sourceConfig.Name}': using {scopesList.Count} explicit scopes");
			}
			else if (!string.IsNullOrEmpty(sourceConfig.ScopeTemplate))
			{
				// Generate scopes from template (e.g., GMRT, GML, Prefabs)
				scopesList = GenerateScopesFromTemplate(sourceConfig);
				Log.WriteLine(eLog.DEV, $"Source '{sourceConfig.Name}': generated {scopesList.Count} scopes from template");
			}

			// Create and configure the source
			SetupSourceFromConfig(
				sourceConfig.Name,
				scopesList,
				registryInfo.Url,
				registryInfo.SearchPath,
				sourceConfig.ReleaseStage,
				sourceConfig.InstallSubdirectory
			);

			sourcesAdded++;
		}

		// Saving happens once after every source has been set up, rather than once per source.
		SavePackageSources();
		Log.WriteLine(eLog.DEV, $"Source setup complete: {sourcesAdded} added, {sourcesSkipped} skipped");
	}

	/// <summary>
	/// Generates scopes from a source configuration's template.
	/// </summary>
	private static List<string> GenerateScopesFromTemplate(SourceConfig sourceConfig)
	{
		var scopes = new List<string>();
		var platforms = PackageInfo.GetPlatformKeysForCurrentPlatform();
		// For example, a template "{stage}-{type}-{platform}" with stage "Release", type "runtime"
		// and platform "win" gives "release-runtime-win", and a target key "x64" adds
		// "release-runtime-win-x64".
		var stageKey = sourceConfig.ReleaseStage.ToLower();

		if (sourceConfig.ScopeTypes != null && sourceConfig.ScopeTypes.Count > 0)
		{
			// GMRT: Generate scopes for each platform and type
			foreach (var platform in platforms)
			{
				foreach (var type in sourceConfig.ScopeTypes)
				{
					var scope = sourceConfig.ScopeTemplate
						.Replace("{type}", type)
						.Replace("{stage}", stageKey)
						.Replace("{platform}", platform);
					scopes.Add(scope);
				}

				// Add target key variants if configured
				if (sourceConfig.TargetKeys != null)
				{
					foreach (var targetKey in sourceConfig.TargetKeys)
					{
						foreach (var type in sourceConfig.ScopeTypes)
						{
							var scope = sourceConfig.ScopeTemplate
								.Replace("{type}", type)
								.Replace("{stage}", stageKey)
								.Replace("{platform}", $"{platform}-{targetKey}");
							scopes.Add(scope);
						}
					}
				}
			}
		}
		else if (sourceConfig.PlatformSpecific)
		{
			// Languages: Generate both base scope and platform-specific scopes
			var baseScope = sourceConfig.ScopeTemplate.Replace("{stage}", stageKey);
			scopes.Add(baseScope);

			foreach (var platform in platforms)
			{
				// For example, a base scope "lang-release" on platform "win" gives
				// "lang-release-win", next to the base scope itself.
				var platformScope = $"{baseScope}-{platform}";
				scopes.Add(platformScope);
			}
		}
		else
		{
			// Single scope: GML, Prefabs - just one scope without platforms
			var scope = sourceConfig.ScopeTemplate.Replace("{stage}", stageKey);
			scopes.Add(scope);
		}

		return scopes;
	}

	/// <summary>
	/// Sets up or updates a package source with the specified configuration.
	/// </summary>
	private static void SetupSourceFromConfig(
		string name,
		List<string> scopes,
		string url,
		string urlSearchPath,
		string releaseStage,
		string installSubdir)
	{
		// Looking up the source by name keeps a saved source's other settings, such as its
		// credentials, and only the registry-driven fields are overwritten.
		var source = GetPackageSource(name);

		if (source is null)
		{
			// Scopes are stored as one comma-joined string, which PackagesInSource checks with a
			// substring match.
			source = new PackageSource(name, url, string.Join(",", scopes), installSubdir)
			{
				ReleaseStage = releaseStage,
				URLSearchPath = urlSearchPath,
				IsDefault =
					true // Mark as default since these come from registry config
			};
		}
		else
		{
			// Update existing source with new config
			source.URL = url;
			source.URLSearchPath = urlSearchPath;
			source.ReleaseStage = releaseStage;
			source.InstallSubdirectory = installSubdir;
			source.Scopes = string.Join(",", scopes);
		}

		AddOrReplacePackageSource(source);
	}

	/// <summary>
	/// Saves the current package sources to a JSON file.
	/// </summary>
	private static void SavePackageSources()
	{
		// The install directory is created first so that writing the sources file does not fail on
		// a first run.
		FileIO.CreateFolder(InstallDir);

		var packageSourceFile = new PackageSourceFile(packageSources);
		try
		{
			var jsonString = JsonSerializer.Serialize(packageSourceFile, new JsonSerializerOptions
			{
				WriteIndented = true
			});

			FileAPI.FileSystem.WriteText(SourcesFilePath, jsonString, FileAPI.eFileMode.Overwrite);
		}
		catch (Exception e)
		{
			Log.WriteLine(eLog.DEV, "PackageManager:Error saving package sources:{0}", e.Message);
		}
	}

	/// <summary>
	/// Gets a package source by name.
	/// </summary>
	/// <param name="name">The name of the package source to find.</param>
	/// <returns>The package source if found, null otherwise.</returns>
	private static PackageSource? GetPackageSource(string name)
	{
		return PackageSources.FirstOrDefault(_ps => _ps.Name == name);
	}

	/// <summary>
	/// Logs an exception and returns the error message.
	/// </summary>
	/// <param name="ex">The exception to log.</param>
	/// <returns>The exception message.</returns>
	private static string LogException(Exception ex)
	{
		string errorText = ex.Message;
		Log.WriteLine(eLog.DEV, "PackageManager: ", ex.Message);
		if (ex.InnerException != null)
		{
			Log.WriteLine(eLog.DEV, "PackageManager:", ex.InnerException.Message);
			// The inner exception's message is returned to the caller in place of the outer one.
			errorText = ex.InnerException.Message; // Use the inner exception for any user facing checking
		}
		return errorText;
	}

	/// <summary>
	/// Main tick function called each frame to process package management events.
	/// </summary>
	private static void Tick()
	{
		// The consumer works through the queue on the main thread tick, and finished results are
		// then raised one by one on this same thread.
		PackageUpdateConsumer.Tick(PackageUpdateQueue);
		while (PackageUpdateConsumer.RequestResults.Count > 0)
		{
			var completedRequest = PackageUpdateConsumer.RequestResults.Dequeue();
			// If no listener is attached, results are still dequeued and dropped, so they are not
			// delivered later.
			if (OnPackageCompleteUpdate.HasListeners)
			{
				OnPackageCompleteUpdate.Throw(completedRequest.Result);
			}
		}
	}

	#endregion

	#region Private Fields

	/// <summary>
	/// This list is read and replaced without locking, so it relies on its callers, mainly the main
	/// thread.
	/// </summary>
	private static List<PackageSource> packageSources = new List<PackageSource>();
	private static ConcurrentDictionary<Registry, AvailablePackagesCache> AvailablePackages { get; } = new();
	private static ConcurrentDictionary<Registry, AvailableVersionsCache> AvailablePackageVersions { get; } = new();
	private static PackageUpdateQueue PackageUpdateQueue { get; } = new PackageUpdateQueue();
	private static PackageUpdateConsumer PackageUpdateConsumer { get; } = new PackageUpdateConsumer();
	private static Dictionary<string, ImageRef?> PackageIconCache { get; } = new();
	/// <summary>
	/// One shared client with a 30 second timeout is used for the config fetch; a timeout shows up
	/// as TaskCanceledException.
	/// </summary>
	private static readonly HttpClient httpClient = new HttpClient
	{
		Timeout = TimeSpan.FromSeconds(30)
	};
	#endregion
}
