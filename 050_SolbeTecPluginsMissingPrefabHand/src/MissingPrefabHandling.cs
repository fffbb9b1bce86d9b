/*
 * Finds and installs the prefab collections a project references but does not have, then reports
 * the outcome for each prefab to the caller. HandleMissingPrefabs asks the user to confirm. It
 * then seeds PrefabsToFind with false for every id, stores the caller's callback and runs
 * InstallMissingPrefabs on a background task. That method sorts the ids via
 * GetMissingPrefabResolutions, may show a redirect dialog, and hands package pairs to
 * QueueMissingPrefabInstalls. OnPackageInstalled, subscribed in Initialise, marks successful
 * prefabs true and drives the progress bar, and OnPrefabsImported fires the callback once nothing
 * is queued. Separate static helpers reinstall or uninstall a single collection after a yes/no
 * dialog, and all UI work is posted to the main thread.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using CorePlugins.Attributes;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.GUI;
using SolbeTec.Plugins;
using SolbeTec.Plugins.PackageManager;
using SolbeTec.Resources.Prefabs;
using System;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Core.Utils;
using Language = SolbeTec.Core.Utils.Language;
using SolbeTec.User.Notifications;

namespace SolbeTec.Plugins.MissingPrefabHandler
{
  [Module("MissingPrefabHandling", "")]
  public class MissingPrefabHandling : IProvideIDE, IDisposable, IShortcutContext
  {
    /// <summary>
    /// Project paths with an install run in progress; HandleMissingPrefabs refuses a second run for
    /// any path listed here.
    /// </summary>
    private List<string> projectsWaitingOnInstallations = new List<string>();
    /// <summary>
    /// Requests sent to the package manager that have not yet reported completion; an empty list is
    /// what lets OnPrefabsImported fire the callback.
    /// </summary>
    private List<PackageUpdateRequest> queuedMissingPrefabUpdateRequests = new List<PackageUpdateRequest>();
    /// <summary>
    /// Requests already reported complete, kept only to compute the progress fraction and cleared
    /// when the queue empties.
    /// </summary>
    private List<PackageUpdateRequest> completedMissingPrefabUpdateRequests = new List<PackageUpdateRequest>();
    /// <summary>
    /// Prefab id to whether its package installed successfully; this map is what the completion
    /// callback receives.
    /// </summary>
    private Dictionary<string, bool> PrefabsToFind = new Dictionary<string, bool>();
    /// <summary>
    /// Package scoped name to the prefab id it was queued for, so a completion can be traced back;
    /// a later prefab queued under the same package name replaces the earlier entry.
    /// </summary>
    private Dictionary<string, String> PackagesToPrefabs = new Dictionary<string, string>();

    /// <summary>
    /// Pending completion callback; null means no run is waiting, and OnPrefabsImported returns
    /// early in that case.
    /// </summary>
    private Action<Dictionary<string, bool>> onMissingPrefabComplete;

    [PluginFunction("HandleMissingPrefabs", "", "", "function", null)]
    public void HandleMissingPrefabs(IReadOnlyList<string> missingPrefabs, string projectPath, Action<Dictionary<string, bool>> onComplete)
    {
      // The maps and callback are instance-wide, so this only blocks a repeat for the same project
      // path, not a run for another project.
      if (projectsWaitingOnInstallations.Contains(projectPath))
      {
        MessageDialog.ShowError("ProjectWaitingOnInstall", null, Path.GetFileNameWithoutExtension(projectPath));
        return;
      }

      // The delegate runs when the user answers, and only Yes starts any work; any other answer
      // leaves all state untouched.
      ConfirmDialog confirmDialog = ConfirmDialog.ShowDialog("MissingPrefabsDialog",
        delegate (ConfirmDialog.eResult _result)
        {
          try
          {
            if (_result == ConfirmDialog.eResult.Yes)
            {
              // Added before the task starts so a second call made while the task is still running
              // is refused.
              projectsWaitingOnInstallations.Add(projectPath);
              try
              {
                Task.Run(async () =>
                {
                  try
                  {
                    // Fresh maps for each run; every missing id starts as false and only becomes
                    // true when its package install succeeds.
                    PrefabsToFind = new Dictionary<string, bool>();
                    PackagesToPrefabs = new Dictionary<string, string>();
                    foreach (var prefab in missingPrefabs)
                    {
                      PrefabsToFind[prefab] = false;
                    }

                    // Stored before installing so both OnPrefabsImported and
                    // QueueMissingPrefabInstalls can find it.
                    onMissingPrefabComplete = onComplete;
                    await InstallMissingPrefabs(projectPath, missingPrefabs);
                  }
                  catch (Exception e)
                  {
                    // Failure drops the pending callback and maps, so the caller's callback is
                    // never invoked for this run.
                    Log.WriteLine(eLog.Error, e.Message);
                    onMissingPrefabComplete = null;
                    PrefabsToFind = new Dictionary<string, bool>();
                    PackagesToPrefabs = new Dictionary<string, string>();
                  }
                  finally
                  {
                    // Posted to the main thread once InstallMissingPrefabs returns, which is after
                    // requests are queued or the redirect dialog is posted, not after the installs
                    // finish.
                    WindowManager.DoLaterOnMainThread(delegate ()
                    {
                      projectsWaitingOnInstallations.Remove(projectPath);
                    });
                  }
                });
              }
              catch (Exception e)
              {
                // Covers a failure to start the task, where no finally block will run, so the path
                // is removed here directly.
                Log.WriteLine(eLog.Error, e.Message);
                onMissingPrefabComplete = null;
                PrefabsToFind = new Dictionary<string, bool>();
                PackagesToPrefabs = new Dictionary<string, string>();
                projectsWaitingOnInstallations.Remove(projectPath);
              }
            }
          }
          catch (Exception e)
          {
            Log.WriteLine(eLog.Error, e.Message);
            onMissingPrefabComplete = null;
            PrefabsToFind = new Dictionary<string, bool>();
            PackagesToPrefabs = new Dictionary<string, string>();
          }
        }, null, null, null, true, -1, null, false, null);

      confirmDialog.LocaliseTitle = "ProjectLoad_ErrorTitle";
      confirmDialog.SetLocalisedText("Dialog_Warning", "ProjectMissingPrefabs");
      confirmDialog.SetLocalisationArguments(Path.GetFileNameWithoutExtension(projectPath));
      confirmDialog.StyleName = "loadfailures_dialog";
      // Set after ShowDialog returns, since the gadget exists only then; it lists the missing ids
      // one per line.
      confirmDialog.FindGadget<MultiLineTextBox>("textbox", true).Text = string.Join(Environment.NewLine, missingPrefabs);
    }

    [PluginFunction("refresh_prefabs", null, null, "command", null)]
    public void OnPrefabsImported()
    {
      // Does nothing unless a run is pending and every queued request has reported back.
      if (onMissingPrefabComplete == null || queuedMissingPrefabUpdateRequests.Count() != 0)
        return;

      WindowManager.DoLaterOnMainThread(delegate ()
      {
        // The map is read when the delegate runs on the main thread, so it reflects every
        // completion recorded up to that point.
        onMissingPrefabComplete?.Invoke(PrefabsToFind);
        onMissingPrefabComplete = null;
        PrefabsToFind = new Dictionary<string, bool>();
        PackagesToPrefabs = new Dictionary<string, string>();
      });
    }

    [PluginFunction("OfferToReinstallPrefabCollection", "", "", "function", null)]
    public static void OfferToReinstallPrefabCollection(string _projectPath, Action<bool> _onSuccess = null)
    {
      // Takes the collection id from the project file name, so "/a/b/MyPack.ext" gives "MyPack".
      string packageId = Path.GetFileNameWithoutExtension(_projectPath);
      string prefabCollectionsFolder = SolbeTec.Resources.ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath;
      // Projects under the current local prefabs path are restored there, and all others go to the
      // environment packages folder.
      if (_projectPath.StartsWith(SolbeTec.Resources.ProjectInfo.Current.LocalPrefabsPath))
      {
        prefabCollectionsFolder = SolbeTec.Resources.ProjectInfo.Current.LocalPrefabsPath;
      }
      MessageDialog.ShowYesNoDialog("Prefab_Reinstall", delegate ()
      {
        Task.Run(async () =>
        {
          try
          {
            bool foundPackage = await ReinstallPrefabCollectionAsync(packageId, prefabCollectionsFolder);
            // The callback and result dialog run on the main thread, and the callback receives the
            // same flag that picks the dialog.
            WindowManager.DoLaterOnMainThread(delegate ()
            {
              _onSuccess?.Invoke(foundPackage);
              if (foundPackage)
              {
                MessageDialog.ShowSuccess("Prefab_Install_Title", "Prefab_Installed", new string[] { packageId });
              }
              else
              {
                MessageDialog.ShowError("Prefab_Reinstalled_PackageNotFound", null, packageId);
              }
            });
          }
          catch (Exception e)
          {
            // Only logged, so _onSuccess is not called if the task throws.
            Log.WriteLine(eLog.Error, e.Message);
          }
        });
      }, delegate ()
      {
      }, "", null, new string[] { packageId });
    }

    /// <summary>
    /// Public form that always targets the environment packages folder.
    /// </summary>
    [PluginFunction("ReinstallPrefabCollectionAsync", "", "", "function", null)]
    public static async Task<bool> ReinstallPrefabCollectionAsync(string packageId)
    {
      string prefabCollectionsFolder = SolbeTec.Resources.ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath;
      return await ReinstallPrefabCollectionAsync(packageId, prefabCollectionsFolder);
    }

    /// <summary>
    /// Tries three sources in turn. It first uses installed packages listing "&lt;id&gt;.yymps",
    /// then bundled packages with a matching name and version, then the bundled IDE prefab files.
    /// Returns true once any source yields an extraction, and any exception is logged, returning
    /// whatever flag was reached so far.
    /// </summary>
    private static async Task<bool> ReinstallPrefabCollectionAsync(string packageId, string prefabCollectionsFolder)
    {
      bool foundPackage = false;
      try
      {
        string searchTag = packageId + ".yymps";

        // Queries the package sources for every package whose file list contains the search tag.
        var results = await new PackageFinder().WithPackageFilter(package =>
            (package.Files?.Contains(searchTag) ?? false)).Find();

        // This finder only filters the results already fetched and makes no new query.
        var installedResults = new PackageFinder()
            .WithPackageFilter(package => package is InstalledPackage)
            .Filter(results)
            .ToList();

        if (installedResults.Any())
        {
          foreach (var result in installedResults)
          {
            if (result.Package is InstalledPackage requestedInstalledPackage)
            {
              // Extract the package's prefab files into the prefab collection folder
              var installedPackages = (IReadOnlyList<string>)Command.execute("FindPrefabFilesInPackage", new object[] { requestedInstalledPackage });
              // Every prefab file the command reports for the package is extracted, and
              // foundPackage becomes true even when that list is empty.
              foreach (string prefabFile in installedPackages)
              {
                Command.execute("ExtractPrefabFileToPrefabFolder", new object[] { prefabFile, prefabCollectionsFolder });
              }
              foundPackage = true;
            }
          }
        }
        else
        {
          // Try to find a bundled version of the prefab collection
          installedResults = new PackageFinder()
            .WithPackageFilter(package => PackageMan.BundledPackages.Any(_bundled =>
              _bundled.PackageName == package.PackageName && _bundled.Version == package.Version))
            .Filter(results)
            .ToList();

          // Only reached when no installed match exists. The bundled filter compares name and
          // version, but a match still has to be an InstalledPackage to be extracted.
          foreach (var result in installedResults)
          {
            if (result.Package is InstalledPackage requestedInstalledPackage)
            {
              // Extract the package's prefab files into the prefab collection folder
              var installedPackages = (IReadOnlyList<string>)Command.execute("FindPrefabFilesInPackage", new object[] { requestedInstalledPackage });
              foreach (string prefabFile in installedPackages)
              {
                Command.execute("ExtractPrefabFileToPrefabFolder", new object[] { prefabFile, prefabCollectionsFolder });
              }

              foundPackage = true;
            }
          }

          if (!foundPackage)
          {
            // Last resort - Look for the prefab file in the IDE Prefabs folder
            string ideFile = ((IReadOnlyList<string>)Command.execute("GetBundledIDEPrefabs", new object[] { "gm-ide-prefabs" })).FirstOrDefault(_x => _x.EndsWith(searchTag));
            if (!string.IsNullOrWhiteSpace(ideFile))
            {
              Command.execute("ExtractPrefabFileToPrefabFolder", new object[] { ideFile, prefabCollectionsFolder });
              foundPackage = true;
            }
          }
        }
      }
      catch (Exception e)
      {
        Log.WriteLine(eLog.Error, e.Message);
      }

      return foundPackage;
    }

    [PluginFunction("OfferToDeleteProject", "", "", "function", null)]
    public static void OfferToDeleteProject(string _projectPath, Action<bool> _onSuccess = null)
    {
      // Used both as the search tag base and as the argument of each dialog.
      string projectName = Path.GetFileNameWithoutExtension(_projectPath);
      MessageDialog.ShowYesNoDialog("Prefab_Uninstall", delegate ()
      {
        Task.Run(async () =>
        {
          try
          {
            try
            {
              string searchTag = projectName + ".yymps";
              // Same two-step lookup as the reinstall path: query by file name, then keep only
              // installed packages.
              var results = await new PackageFinder().WithPackageFilter(package => (package.Files?.Contains(searchTag) ?? false)).Find();

              var installedResults = new PackageFinder().WithPackageFilter(package => package is InstalledPackage).Filter(results).ToList();
              if (installedResults.Any())
              {
                foreach (var result in installedResults)
                {
                  if (result.Package is InstalledPackage requestedInstalledPackage)
                  {
                    // Double check that this package doesn't match a bundle package
                    if (PackageMan.BundledPackages.Contains(result.Package as InstalledPackage))
                    {
                      WindowManager.DoLaterOnMainThread(delegate ()
                      {
                        _onSuccess?.Invoke(false);
                        MessageDialog.ShowError("Package_Is_Bundled_Error", null, projectName);
                      });
                      return;
                    }
                    else
                    {
                      // Uninstall the prefab collection via Package Manager. This has the benefit of removing entries from the package history and such
                      if (PackageManagerUI.Uninstalling.UninstallPackageWithDialog(result.Source, requestedInstalledPackage))
                      {
                        continue;
                      }
                      else
                      {
                        return;
                      }
                    }
                  }
                }
              }
              else
              {
                // Some prefab collections wont be installed but are bundled, so we want to avoid deleting these
                installedResults = new PackageFinder().WithPackageFilter(package => PackageMan.BundledPackages.Any(_bundled =>
                  _bundled.PackageName == package.PackageName && _bundled.Version == package.Version)).Filter(results).ToList();

                // A collection that is bundled but not installed is refused rather than having its
                // folder deleted.
                if (installedResults.Any())
                {
                  WindowManager.DoLaterOnMainThread(delegate ()
                  {
                    _onSuccess?.Invoke(false);
                    MessageDialog.ShowError("Package_Is_Bundled_Error", null, projectName);
                  });
                  return;
                }
                else
                {
                  // Last resort - Just delete the project folder
                  string folderPath = Path.GetDirectoryName(_projectPath);
                  if (Directory.Exists(folderPath))
                  {
                    Directory.Delete(folderPath, true);
                  }
                }
              }
            }
            catch (Exception e)
            {
              Log.WriteLine(eLog.Error, e.Message);
              // Any failure reports false to the caller on the main thread and skips the success
              // message.
              WindowManager.DoLaterOnMainThread(delegate ()
              {
                _onSuccess?.Invoke(false);
              });
              return;
            }

            // Reached after all matches uninstall successfully or the folder path was handled, and
            // reports true.
            WindowManager.DoLaterOnMainThread(delegate ()
            {
              _onSuccess?.Invoke(true);
              MessageDialog.ShowSuccess("Prefab_Uninstalled_Title", "Prefab_Uninstalled_Success", new string[] { projectName });
            });
          }
          catch (Exception e)
          {
            Log.WriteLine(eLog.Error, e.Message);
          }
        });
      }, delegate ()
      {
      }, "", null, new string[] { projectName });
    }

    /// <summary>
    /// Package-manager completion handler for every update; requests that this class did not queue
    /// are ignored.
    /// </summary>
    private void OnPackageInstalled(UpdatePackagesResult result)
    {
      PackageUpdateRequest request = result.Request;

      if (!queuedMissingPrefabUpdateRequests.Contains(request))
        return;

      // Moving the request between lists keeps the total constant for the progress fraction below.
      queuedMissingPrefabUpdateRequests.Remove(request);
      completedMissingPrefabUpdateRequests.Add(request);

      // A failed install is logged and notified, and its prefab stays false in PrefabsToFind.
      if (!result.Success)
      {
        string failMessage = "Failed installing prefab package " + request.Name.ScopedName + " via package manager - " + result.InstallResult.Message;
        Log.WriteLine(eLog.Error, failMessage);
        PushNotificationMessage(failMessage);
      }
      else
      {
        // Marks the prefab id the package was queued for; for a redirect this is the original
        // missing id, not the redirect id.
        if (PackagesToPrefabs.TryGetValue(request.Name.ScopedName, out string prefabId))
        {
          PrefabsToFind[prefabId] = true;
        }
      }

      // The last completion finishes the bar and clears the completed list. The callback itself is
      // left to OnPrefabsImported.
      if (queuedMissingPrefabUpdateRequests.Count == 0)
      {
        CompleteProgressBar();
        PushLocalisedNotificationMessage("FinishedInstalledPrefabs");
        completedMissingPrefabUpdateRequests.Clear();
      }
      else
      {
        // Example: with three requests, the first completion gives completed 1 and queued 2, so
        // the bar is set to 1/3.
        int completedCount = completedMissingPrefabUpdateRequests.Count;
        int requestedCount = queuedMissingPrefabUpdateRequests.Count + completedCount;

        UpdateProgressBar((float)completedCount / requestedCount);
      }
    }

    private void UpdateProgressBar(float progress)
    {
      // Posted to the main thread; progress is a fraction from 0 to 1 for the "InstallingPrefabs"
      // bar.
      WindowManager.DoLaterOnMainThread(delegate ()
      {
        Package.WindowManager.UpdateProgressBar("InstallingPrefabs", progress);
      });
    }

    private void CompleteProgressBar()
    {
      WindowManager.DoLaterOnMainThread(delegate ()
      {
        Package.WindowManager.CompleteProgressBar("InstallingPrefabs");
      });
    }

    [PluginFunction("FindPrefabPackageInfoFromPrefabId", "", "", "function", null)]
    public SolbeTec.Plugins.PackageManager.PackageFinder.Result FindPrefabPackageInfoFromPrefabId(string prefabId)
    {
      // Matches a package whose keywords contain the id exactly or any of whose file names contain
      // it as a substring.
      var results = new PackageFinder().WithPackageFilter(package =>
        (package.Keywords?.Contains(prefabId) ?? false) || (package.Files?.Any(x => x.Contains(prefabId)) ?? false)).Find();

      // Blocks the calling thread until the search finishes, then returns the first match or null.
      results.Wait();
      return results.Result.FirstOrDefault();
    }

    /// <summary>
    /// Resolution result for a set of missing prefab identifiers.  Returns
    /// the chosen package per id when available, otherwise the next-best candidate ids
    /// grouped by their original input - so the caller decides how (and whether) to surface
    /// deprecations to the user.
    /// </summary>
    private readonly record struct MissingPrefabResolution(
        IReadOnlyList<(string PrefabId, PackageFinder.Result)> Resolved,
        IReadOnlyList<(string PrefabId, string[] SuggestedIds)> Deprecated,
        IReadOnlyList<string> NotFound,
        IReadOnlyList<string> Malformed
    );

    /// <summary>
    /// Sorts each id into one of four groups. Malformed ids cannot be parsed. Resolved ids have a
    /// stable package version that lists "&lt;id&gt;.yymps". Deprecated ids have only other prefab
    /// ids of the same collection found, and NotFound ids have neither.
    /// </summary>
    private static async Task<MissingPrefabResolution> GetMissingPrefabResolutions(IReadOnlyList<string> prefabIds)
    {
      var resolved = new List<(string, PackageFinder.Result)>();
      var deprecated = new List<(string, string[])>();
      var notFound = new List<string>();
      var malformed = new List<string>();

      foreach (string prefabId in prefabIds)
      {
        if (!SolbeTec.Resources.Prefabs.PackageIdentifierParser.CanParse(prefabId))
        {
          malformed.Add(prefabId);
          continue;
        }

        string collectionId = PackageIdAndVersion.Parse(prefabId).PackageID;
        // The exact file that must appear in a package's file list for the id to count as
        // resolved.
        string prefabFile = prefabId + ".yymps";

        var packageFinder = new PackageFinder().WithPackageFilter(package =>
          (package.Keywords?.Contains(collectionId) ?? false)
          || (package.Files?.Any(file => file.Contains(collectionId)) ?? false));
        var results = await packageFinder.Find();

        // Only consider stable (non-pre-release) versions of the collection, newest first.
        packageFinder = packageFinder.WithVersionFilter(version => !version.IsPrerelease);
        // Filters the fetched results without a new query, drops pre-releases and orders them
        // newest first by SemVer precedence.
        results = packageFinder.Filter(results).OrderByDescending(result => result.Version, Semver.SemVersion.PrecedenceComparer).ToList();

        PackageFinder.Result install = null;
        var siblings = new HashSet<string>();

        // Example: if versions 3.0, 2.1 and 2.0 are found and only 2.0 lists the file, 3.0 and 2.1
        // are checked first and their prefab ids recorded as siblings, then 2.0 becomes the
        // install.
        foreach (var result in results)
        {
          var packageInfo = await PackageMan.PackageHandler.GetPackageInfo(
            result.Source.URL,
            result.Package.PackageName.ScopedName,
            result.Version.ToString(),
            result.Source.Username,
            result.Source.Password);

          // Versions whose package info cannot be fetched or has no file list are skipped.
          if (packageInfo?.Files == null)
            continue;

          // Record sibling versions of the collection advertised under this package (useful for redirect candidates).
          foreach (string file in packageInfo.Files)
          {
            string candidateId = CollectionPrefabIdOrNull(file, collectionId);
            if (candidateId != null)
            {
              siblings.Add(candidateId);
            }
          }

          // Exact match?  We prefer this package and skip the remaining siblings.
          if (packageInfo.Files.Contains(prefabFile))
          {
            install = result;
            break;
          }
        }

        if (install != null)
        {
          resolved.Add((prefabId, install));
        }
        else if (siblings.Count > 0)
        {
          // Candidates are ordered by their parsed version, ascending under VersionComparer.
          deprecated.Add((prefabId, siblings.OrderBy(id => PackageIdAndVersion.Parse(id).Version, VersionComparer.Instance).ToArray()));
        }
        else
        {
          notFound.Add(prefabId);
        }
      }

      return new MissingPrefabResolution(resolved, deprecated, notFound, malformed);
    }

    /// <summary>
    /// If the given prefab file name targets the collection - returns the full prefab id, otherwise null.
    /// </summary>
    private static string CollectionPrefabIdOrNull(string file, string collectionId)
    {
      // Accepts any case of the extension; any other file yields null.
      if (!file.EndsWith(".yymps", StringComparison.OrdinalIgnoreCase))
        return null;

      // Strips the directory and extension, so the remaining name must itself parse as a prefab
      // id.
      string prefabId = Path.GetFileNameWithoutExtension(file);
      if (!SolbeTec.Resources.Prefabs.PackageIdentifierParser.CanParse(prefabId))
        return null;

      // Only ids of the same collection count as siblings.
      if (PackageIdAndVersion.Parse(prefabId).PackageID != collectionId)
        return null;

      return prefabId;
    }

    private async Task InstallMissingPrefabs(string projectPath, IReadOnlyList<string> prefabIds)
    {
      // Announces the count of all requested ids, including ones that later prove malformed or
      // missing.
      PushLocalisedNotificationMessage("BeginInstallingMissingPrefabs", prefabIds.Count.ToString());
      UpdateProgressBar(0);

      var (resolved, deprecated, notFound, malformed) = await GetMissingPrefabResolutions(prefabIds);

      // Unfound ids are only reported; they stay false in PrefabsToFind, as do malformed ids,
      // which are not reported at all.
      foreach (string prefabId in notFound)
      {
        string notFoundMessage = "Failed installing prefab collection " + prefabId + " via Package Manager - could not find a valid version of this collection.";
        Log.WriteLine(eLog.Error, notFoundMessage);
        PushNotificationMessage(notFoundMessage);
      }

      // If only other versions of any of the missing collections were found, ask the user
      // whether to redirect to them.  The cleanly resolved collections are installed together
      // with the accepted redirects.
      if (deprecated.Count > 0)
      {
        foreach (var (prefab, siblings) in deprecated)
        {
          Log.WriteLine(eLog.Error, ("Prefab collection " + prefab + " is unavailable.  Redirect candidates: " + string.Join(", ", siblings)));
        }

        var deprecationOptions = deprecated.ToList();

        // Receives the user's chosen pairs of original id and redirect id; the resolved list is
        // captured here so it is installed only with the choices.
        Action<System.Collections.Generic.List<(string PrefabId, string RedirectId)>> onApplied = chosen =>
        {
          Task.Run(async () =>
          {
            try
            {
              // Resolve the redirect targets once so we can find the matching results by exact id.
              var redirectResolutions = await GetMissingPrefabResolutions(chosen.Select(_pair => _pair.RedirectId).Distinct().ToList());
              var resolvedByPrefabId = redirectResolutions.Resolved.ToDictionary(_result => _result.PrefabId, _result => _result.Item2);

              var redirects = new List<(string, PackageFinder.Result)>();

              foreach (var (prefab, redirectId) in chosen)
              {
                // A redirect target counts only if it resolves as an exact match; otherwise the
                // original prefab is reported as failed.
                if (resolvedByPrefabId.TryGetValue(redirectId, out PackageFinder.Result match))
                {
                  redirects.Add((prefab, match));
                }
                else
                {
                  string failMessage = "Failed installing prefab collection " + prefab + " via Package Manager - redirect target " + redirectId + " could not be resolved.";
                  Log.WriteLine(eLog.Error, failMessage);
                  PushNotificationMessage(failMessage);
                }
              }

              // Combine the immediately-resolved versions with whatever the user accepted in
              // the dialog.  Both go through the same install path so progress tracking and
              // package-version propagation behave consistently.
              QueueMissingPrefabInstalls(resolved.Concat(redirects));
            }
            catch (Exception e)
            {
              Log.WriteLine(eLog.Error, e.Message);
              // A failure drops the pending callback, so the caller is never told about this run.
              ClearMissingPrefabState();
            }
          });
        };

        // Declining also abandons the cleanly resolved collections; the callback is dropped and
        // the bar is set to full.
        Action onCancelled = () =>
        {
          // User declined - give up on installing the missing prefabs.
          Log.WriteLine(eLog.Error, ("User declined to redirect missing prefab collections"));
          ClearMissingPrefabState();
          UpdateProgressBar(1);
        };

        // The dialog command is posted to the main thread with the project path, candidates and
        // both callbacks, and it decides which callback runs.
        WindowManager.DoLaterOnMainThread(() => Command.execute("show_deprecate_collection_versions_dialog",
          new object[] { projectPath, deprecationOptions, onApplied, onCancelled }));

        // Nothing is queued here; installs wait for the dialog's answer.
        return;
      }

      QueueMissingPrefabInstalls(resolved);
    }

    /// <summary>
    /// Queues package-manager installs for the given (prefabId, package) pairs.  Shared by the
    /// up-front resolution pass and the deprecation flow so both produce identical progress
    /// updates and project-resume behaviour.
    /// </summary>
    private void QueueMissingPrefabInstalls(IEnumerable<(string PrefabId, PackageFinder.Result)> installs)
    {
      foreach (var (prefabId, result) in installs)
      {
        // One request per pair, for the exact source, package name and version that were resolved.
        var request = new PackageUpdateRequest(result.Source, result.Package.PackageName, result.Version);
        queuedMissingPrefabUpdateRequests.Add(request);
        PackagesToPrefabs[request.Name.ScopedName] = prefabId;
      }

      // With nothing queued, no completion event will arrive, so the bar is filled and the
      // callback fired here with the map as it stands.
      if (!queuedMissingPrefabUpdateRequests.Any())
      {
        UpdateProgressBar(1);

        if (onMissingPrefabComplete != null)
        {
          WindowManager.DoLaterOnMainThread(delegate ()
          {
            onMissingPrefabComplete?.Invoke(PrefabsToFind);
            ClearMissingPrefabState();
          });
        }
      }

      // Passes every request currently in the queue list to the package manager.
      foreach (var item in queuedMissingPrefabUpdateRequests)
      {
        PackageMan.QueuePackageUpdate(item);
      }
    }

    private void ClearMissingPrefabState()
    {
      // Resets the shared run state; with the callback null, OnPrefabsImported becomes a no-op.
      onMissingPrefabComplete = null;
      PrefabsToFind = new Dictionary<string, bool>();
      PackagesToPrefabs = new Dictionary<string, string>();
    }

    private static void PushNotificationMessage(string message)
    {
      // Created on the calling thread, but only added on the main thread.
      Notification notification = NotificationManager.CreateNotification("PrefabsNotificationCategory", message, "");
      WindowManager.DoLaterOnMainThread(delegate ()
      {
        NotificationManager.AddNotification(notification);
      });
    }

    private static void PushLocalisedNotificationMessage(string message, params string[] args)
    {
      Notification notification = NotificationManager.CreateLocalisedNotification("PrefabsNotificationCategory", message, args, "");
      WindowManager.DoLaterOnMainThread(delegate ()
      {
        NotificationManager.AddNotification(notification);
      });
    }


    /// <summary>
    /// Unsubscribes the handler registered in Initialise.
    /// </summary>
    public void Dispose()
    {
      PackageMan.OnPackageCompleteUpdate.Remove(OnPackageInstalled);
    }

    public void Initialise(ModulePackage _ide)
    {
      // Must run before any install run, since the progress helpers use Package and completions
      // only arrive once the handler is subscribed.
      Package = _ide;
      PackageMan.OnPackageCompleteUpdate.DoEveryTime(OnPackageInstalled);
    }

    /// <summary>
    /// Set only by Initialise and used by the progress bar helpers.
    /// </summary>
    public ModulePackage Package { get; private set; }
  }
}
