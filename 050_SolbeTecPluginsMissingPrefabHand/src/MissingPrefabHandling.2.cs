using CorePlugins.Attributes;
using Semver;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using SolbeTec.Core;
using SolbeTec.Core.Resources;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.Default;
using SolbeTec.Plugins.Gadgets;
using SolbeTec.Plugins.PackageManager;
using SolbeTec.Plugins.PackageManagerUI;
using SolbeTec.Plugins.Resources;
using SolbeTec.Plugins.Settings;
using SolbeTec.Plugins.WindowManagement;
using SolbeTec.Resources;
using SolbeTec.Resources.Base;
using SolbeTec.Resources.Tree;
using SolbeTec.Threading;
using SolbeTec.User;
using SolbeTec.User.Notifications;

namespace SolbeTec.Plugins.MissingPrefabHandler
{
	/// <summary>
	/// IDE functions which help the user handle missing prefabs, from assets, colliders, spine etc
	/// </summary>
	[Module("MissingPrefabHandling")]
	public class MissingPrefabHandling : IProvideIDE, IDisposable, IShortcutContext
	{
		/// <summary>
		/// Called when the missing prefab dialog is closed / accepted etc
		/// </summary>
		private Action<Dictionary<string, bool>> onMissingPrefabComplete;

		/// <summary>
		/// All the projects which are currently waiting on package installations.
		/// this is a cheap way to avoid showing multiple dialogues / installs when the system attempts to load
		/// the project multiple times
		/// </summary>
		private List<string> projectsWaitingOnInstallations = new List<string> ();        

		private List<PackageUpdateRequest> queuedMissingPrefabUpdateRequests = new List<PackageUpdateRequest> ();

		private List<PackageUpdateRequest> completedMissingPrefabUpdateRequests = new List<PackageUpdateRequest> ();

		/// <summary>
		/// The list of prefabs we're looking for, indexed to a boolean, which starts out false
		/// and is marked if we manage to install the package
		/// </summary>
		private Dictionary<string, bool> PrefabsToFind = new Dictionary<string, bool>();

		/// <summary>
		/// We don't know what the packages are called when searching for prefabs.
		/// so the data we eventually get from the package manager doesn't help us
		/// either to find the prefab - only to check if it succeeded
		/// This dictionary, which is reset along with the above, exists to help us 
		/// keep track of that data and what prefabs the newly installed packages feed
		/// </summary>
		private Dictionary<string, string> PackagesToPrefabs = new Dictionary<string, string>();

		/// <summary>
		/// Handle any missing prefabs
		/// </summary>
		[PluginFunction ("HandleMissingPrefabs")]
		public void HandleMissingPrefabs (IReadOnlyList<string> missingPrefabs, string projectPath, Action<Dictionary<string, bool>> onComplete)
		{
			//check you're not already handling some missing prefabs
			if ( projectsWaitingOnInstallations.Contains (projectPath) ) {

				// A second request for the same project is refused here, so only one dialog and
				// one install run exist for a path at a time.
				MessageDialog.ShowError ("ProjectWaitingOnInstall", null, new[] { Path.GetFileNameWithoutExtension (projectPath) } );

				return;
			}

			// With 7 missing prefabs, the first 5 are joined and the "and more" text gets 2.
			var maxPrefabsListed = 5;

			// - add up to 5 prefabs - then go "and x others"
			var prefabsList = missingPrefabs.Count > maxPrefabsListed ? 
				string.Join (", ", missingPrefabs.Take (maxPrefabsListed)) + 
					Language.GetString ("ProjectMissingPrefabs_AndMore", new object[] { missingPrefabs.Count - maxPrefabsListed } ) : 
				string.Join (", ", missingPrefabs);

			var localisedText = new string[] { Path.GetFileNameWithoutExtension (projectPath) };

			//let the user know they're missing prefabs - prompt them if they'd like to reinstall them
			var dlgConfirm = ConfirmDialog.ShowDialog ("MissingPrefabsDialog", HandleMissingPrefabsCallback, null, null, null, true );

			dlgConfirm.LocaliseTitle = "ProjectLoad_ErrorTitle";
			dlgConfirm.SetLocalisedText ("Dialog_Warning", "ProjectMissingPrefabs");
			dlgConfirm.SetLocalisationArguments ( localisedText );

			dlgConfirm.StyleName = "loadfailures_dialog";

			// The text box always shows every missing id, one per line, however many there are.
			dlgConfirm.FindGadget<MultiLineTextBox> ("textbox").Text = string.Join ( Environment.NewLine, missingPrefabs );

			//called after we confirm 
			void HandleMissingPrefabsCallback (ConfirmDialog.eResult _result)
			{
				try {
					if ( _result == ConfirmDialog.eResult.Yes ) {

						//we can install prefabs - let's get 'restin
						//start off saying we're awaiting installation
						projectsWaitingOnInstallations.Add ( projectPath );

						// Task.Run returns as soon as the work is scheduled; the path leaves the
						// wait list only once the background searches have finished and the
						// installs are queued.
						try {
							Task.Run ( async () => {
								try {
									// Both maps are replaced before filling so that entries from
									// an earlier run never leak into the result handed to
									// onComplete.
									PrefabsToFind = new Dictionary<string, bool> ();
									PackagesToPrefabs = new Dictionary<string, string> ();

									foreach ( var prefabId in missingPrefabs ) {
										// Every requested id starts as false; only
										// OnPackageInstalled flips an entry to true, so ids that
										// are never installed are reported as false.
										PrefabsToFind[prefabId] = false;
									}

									// Stored so that OnPrefabsImported or the all-failed branch of
									// InstallMissingPrefabs can report the result later and then
									// clear it.
									onMissingPrefabComplete = onComplete;

									await InstallMissingPrefabs ( missingPrefabs );
								}
								catch ( Exception ex ) {
									// On failure the callback is dropped and the maps are reset,
									// so no partial result is ever reported for this run.
									Log.WriteLine ( eLog.Error, ex.Message );
									onMissingPrefabComplete = null;
									PrefabsToFind = new Dictionary<string, bool> ();
									PackagesToPrefabs = new Dictionary<string, string> ();
								}
								finally {
									//and remove us from the waitlist so we can try again
									WindowManager.DoLaterOnMainThread ( () => {
										projectsWaitingOnInstallations.Remove ( projectPath );
									} );
								}
							} );
						}
						catch ( Exception x) {
							Log.WriteLine ( eLog.Error, x.Message );
							onMissingPrefabComplete = null;
							PrefabsToFind = new Dictionary<string, bool> ();
							PackagesToPrefabs = new Dictionary<string, string> ();
							projectsWaitingOnInstallations.Remove ( projectPath );
						}
					}
					else {

						//If you're trying to select a project that you don't have any of its prefabs, it won't let you
						//return back the project selection screen through the dialog
						string filePath = Path.GetFullPath(projectPath);
						// If no project is open, the current path stays null and the delete is offered.
						string userProjectPath = ProjectInfo.UserProject?.pathToYYP;
						string currentProjectPath = userProjectPath != null ? Path.GetFullPath(userProjectPath) : null;
						if (filePath != currentProjectPath )
							OfferToDeleteProject ( projectPath );
					}
				}
				catch (Exception x) {
					Log.WriteLine ( eLog.Error, x.Message );
					onMissingPrefabComplete = null;
					PrefabsToFind = new Dictionary<string, bool> ();
					PackagesToPrefabs = new Dictionary<string, string> ();
				}
			}
		}

		/// <summary>
		/// Once we've finished prefab importing - we can go ahead and decide whether there's anything still missing 
		/// </summary>
		[PluginFunction ("refresh_prefabs", null, null, "command", null )]
		public void OnPrefabsImported ()
		{
			//check to see if we can return something if we managed to resolve the missing prefab
			if ( null != onMissingPrefabComplete && 0 == queuedMissingPrefabUpdateRequests.Count () ) { 
				// The result is only handed back once no queued install requests remain; while any
				// are pending this call does nothing.
				WindowManager.DoLaterOnMainThread(()=>
				{
					// The callback gets the live dictionary, and a fresh one is assigned right
					// after, so later runs do not change what the caller received.
					onMissingPrefabComplete?.Invoke ( PrefabsToFind );
					onMissingPrefabComplete = null;

					PrefabsToFind = new Dictionary<string, bool> ();
					PackagesToPrefabs = new Dictionary<string, string> ();
				} );
			}
		}

		/// <summary>
		/// Offer to reinstall a prefab collection based on its id
		/// </summary>
		/// <param name="_projectPath">project path</param>
		[PluginFunction ("OfferToReinstallPrefabCollection" )]
		public static void OfferToReinstallPrefabCollection ( string _projectPath, Action<bool> _onSuccess = null )
		{
			var packageId = Path.GetFileNameWithoutExtension ( _projectPath );

			var prefabCollectionsFolder = ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath;

			//reinstall local packages to their folder
			if ( _projectPath.StartsWith ( ProjectInfo.Current.LocalPrefabsPath ) ) {

				// Collections whose path begins with the project's local prefab folder are
				// reinstalled there; all others go to the shared environment folder.
				prefabCollectionsFolder = ProjectInfo.Current.LocalPrefabsPath;
			}

			//let the user decide to reinstall it
			//after we confirm - proceed
			MessageDialog.ShowYesNoDialog ( "Prefab_Reinstall", () => 
				{ 
					//reinstall
					Task.Run ( async () => { 

						try {
							var foundPackage = await ReinstallPrefabCollectionAsync ( packageId, prefabCollectionsFolder );

							WindowManager.DoLaterOnMainThread(()=>{ 
			  					// Both the callback and the dialog run on the main thread, after
			  					// the reinstall attempt has finished.
			  					if ( null != _onSuccess ) {

				  					_onSuccess ( foundPackage );
			  					}

			  					if ( foundPackage )
				  					MessageDialog.ShowSuccess ( "Prefab_Install_Title", "Prefab_Installed", new string[] { packageId } );
			  					else
				  					MessageDialog.ShowError ( "Prefab_Reinstalled_PackageNotFound", null, new string[] { packageId } );
							} );
						}
						catch (Exception x) {
							Log.WriteLine ( eLog.Error, x.Message );
						}
					} );
				}, () => 
            {
            }, "", null, new string[] { packageId } );
		}

		/// <summary>
		/// Reinstall a prefab collection based on its id
		/// </summary>
		/// <param name="packageId">id</param>
		[PluginFunction ("ReinstallPrefabCollectionAsync" )]
		public static async Task<bool> ReinstallPrefabCollectionAsync ( string packageId )
		{
			var prefabCollectionsFolder = ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath;

			return await ReinstallPrefabCollectionAsync ( packageId, prefabCollectionsFolder );
		}

		/// <summary>
		/// Reinstall a prefab collection based on its id and folder
		/// </summary>
		/// <param name="packageId">package id</param>
		/// <param name="prefabCollectionsFolder">folder to install any resulting prefabs</param>
		/// <returns>whether a matching package was found</returns>
		private static async Task<bool> ReinstallPrefabCollectionAsync ( string packageId, string prefabCollectionsFolder )
		{						
			//did we find a matching package?
			var foundPackage = false;

			try {

				//look for the package in the package sources
				var packageFilesHint = packageId + ".yymps";

				var packageFinder = new PackageFinder ();
				var results = await packageFinder
					.WithPackageFilter ( (package) => package.Files != null && package.Files.Contains ( packageFilesHint ) )
					.Find ();

				//if we didn't find our package, then see if it was maybe installed locally instead
				var installedResults = new PackageFinder ()
					.WithPackageFilter ( (package) => package is InstalledPackage ).Filter ( results ).ToList ();

				//the user was able to find this prefab via our repo sources
				if ( installedResults.Any () ) {

					foreach ( var result in installedResults ) {

						var installedPackage = result.Package as InstalledPackage;

						if ( installedPackage != null ) {

							//extract any prefab files we find into the prefab folder
							var prefabFiles = (IReadOnlyList<string>) Command.execute ( "FindPrefabFilesInPackage", new object[] { installedPackage } );

							foreach ( var prefabFile in prefabFiles ) {

								Command.execute ( "ExtractPrefabFileToPrefabFolder", new object[] { prefabFile, prefabCollectionsFolder } );
							}

							foundPackage = true;
						}
					}

					// Once any installed result exists, the method returns here, and the bundled
					// and older-format lookups below are not tried.
					return foundPackage;
				}

				//if none of the above succeeded, try matching against local bundles 
				if ( !foundPackage ) {

					//it could still be a previous version and not found in the repo
					//check bundled packageids against prefabs found
					var bundledPackages = new PackageFinder ()
						.WithPackageFilter ( (package) => PackageMan.BundledPackages.Any ( (_bundled) => _bundled.PackageName == package.PackageName
						&& _bundled.Version == package.Version ) ).Filter ( results ).ToList ();

					// - if we match the packages / versions then search the package files contained for matching prefabs to install
					foreach ( var result in bundledPackages )
					{
						var installedPackage = result.Package as InstalledPackage;

						if ( installedPackage != null ) {

							//extract any prefab files we find into the prefab folder
							var prefabFiles = (IReadOnlyList<string>) Command.execute ( "FindPrefabFilesInPackage", new object[] { installedPackage } );

							foreach ( var prefabFile in prefabFiles ) {

								Command.execute ( "ExtractPrefabFileToPrefabFolder", new object[] { prefabFile, prefabCollectionsFolder } );
							}

							foundPackage = true;
						}
					}
				}

				//still no solution - maybe we can find a bundled version of the package in the older format?
				if ( !foundPackage ) {

					//find anywhere containing this prefab name
					var ideBundledPrefabPath = (IReadOnlyList<string>) Command.execute ( "GetBundledIDEPrefabs", new object[] { "gm-ide-prefabs" } );

					// The first bundled path ending in the hint is used; a null or blank entry
					// means nothing is extracted.
					var prefab = ideBundledPrefabPath.FirstOrDefault ( (_x) => _x.EndsWith ( packageFilesHint ) );

					if ( !string.IsNullOrWhiteSpace ( prefab ) ) {

						Command.execute ( "ExtractPrefabFileToPrefabFolder", new object[] { prefab, prefabCollectionsFolder } );
						foundPackage = true;
					}
				}
			}
			catch (Exception x) {
				// Errors are logged and the method still returns whether anything was found before
				// the failure.
				Log.WriteLine ( eLog.Error, x.Message );
			}

			// False means none of the three lookups produced a package or prefab file.
			return foundPackage;
		}

		/// <summary>
		/// Offer to uninstall an entire prefab project
		/// </summary>
		/// <param name="_projectPath">project path</param>
		[PluginFunction ( "OfferToDeleteProject" )]
		public static void OfferToDeleteProject ( string _projectPath, Action<bool> _onSuccess = null )
		{
            var projectName	= Path.GetFileNameWithoutExtension ( _projectPath );

            //let the user decide to uninstall it
            //after we confirm - proceed
			MessageDialog.ShowYesNoDialog ( "Prefab_Uninstall", () => 
			{ 
				Task.Run ( async () => 
				{ 
					try {
						try {
							//before we uninstall it - check if it's actually a bundled package we're trying to delete here
							var packageFilesHint = projectName + ".yymps";

							var packageFinder = new PackageFinder ();
							// The same exact-file search as the reinstall path, used here to tell
							// bundled packages from user-installed ones.
							var results = await packageFinder.WithPackageFilter ( ( package ) => package.Files != null && package.Files.Contains(packageFilesHint) ).Find ();

							//if we didn't find our package, then see if it was maybe installed locally instead
							//this logic works - the local version is actually linked via an InstalledPackage
							//whereas the bundled version is not
							var installedResults = new PackageFinder ()
								.WithPackageFilter ( (package) => package is InstalledPackage ).Filter( results ).ToList();

							if ( installedResults.Any () ) {
								//check to see if we match any bundled packages			
								foreach ( var result in installedResults )
								{
									var installedPackage = result.Package as InstalledPackage;
									if ( installedPackage != null ) {
										// Bundled packages are never uninstalled; the caller is
										// told false and an error is shown instead.
										if ( !PackageMan.BundledPackages.Contains ( result.Package as InstalledPackage ) ) {
											//uninstall it
											if ( !Uninstalling.UninstallPackageWithDialog ( result.Source, installedPackage ) ) {
												// If the uninstall dialog reports false, the task
												// ends without the success notice or the callback.
												return;
											}
										} else {
											WindowManager.DoLaterOnMainThread( () => {
 												if (_onSuccess != null) {
													_onSuccess(false);
												}
												MessageDialog.ShowError ( "Package_Is_Bundled_Error", null, new string [] { projectName } );
											});
											return;
										}
									}
								}
							}
							else {
								//it could still be a previous version and not found in the repo
								//check bundled packageids against prefabs found
								var bundledPackages = new PackageFinder ()
									.WithPackageFilter ( ( package ) => PackageMan.BundledPackages.Any ( ( _bundled ) => _bundled.PackageName == package.PackageName
									&& _bundled.Version == package.Version ) ).Filter ( results ).ToList ();

								//they did match - we actually can't do this
								if ( bundledPackages.Any () ) {

									// A name-and-version match with a bundled package blocks
									// removal in the same way as above.
									WindowManager.DoLaterOnMainThread( () => {
 										if (_onSuccess != null) {
											_onSuccess(false);
										}
										MessageDialog.ShowError ( "Package_Is_Bundled_Error", null, new string [] { projectName } );
									} );
									return;
								}

								//uninstall locally loaded package
								var path = Path.GetDirectoryName (_projectPath);

								if ( Directory.Exists ( path ) ) {

									// This deletes, recursively, the whole folder that contains
									// the project file, not just the file.
									Directory.Delete ( path, true );
								}
							}
						}
						catch ( Exception x ) {
							Log.WriteLine ( eLog.Error, x.Message);
							WindowManager.DoLaterOnMainThread ( () => {
								if (_onSuccess != null) {
									_onSuccess(false);
								}
							} );
							return;
						}

		                WindowManager.DoLaterOnMainThread ( () => {
 							if (_onSuccess != null) {
								_onSuccess(true);
							}
		                    MessageDialog.ShowSuccess ( "Prefab_Uninstalled_Title", "Prefab_Uninstalled_Success", new string [] { projectName } );
		                } );
					}
					catch ( Exception x ) {
						Log.WriteLine ( eLog.Error, x.Message);
					}
				} );
			}, () => { }, "", null, new string [] { projectName });		
        }        
        
		/// <summary>
		/// Callback for package installations to determine whether we can re-open a dialog / notify the user of install
		/// success etc
		/// </summary>
		private void OnPackageInstalled ( UpdatePackagesResult result )
		{
			var request = result.Request;

			// - we don't need this package - continue on our merry way to the next one
			if ( !queuedMissingPrefabUpdateRequests.Contains ( request ) ) {
				return;
			}

			// The request moves from queued to completed before progress is worked out, so it
			// counts as done below whether it succeeded or not.
			queuedMissingPrefabUpdateRequests.Remove ( request );
			completedMissingPrefabUpdateRequests.Add ( request );

			if ( !result.Success ) {
				var message = "Failed installing prefab package " + request.Name.ScopedName + " via package manager - " + result.InstallResult.Message;

				Log.WriteLine ( eLog.Error, message );
				PushNotificationMessage ( message );

			} else {
				//look through our dictionary of packages to prefabids to tell the system to mark it off as found
				if ( PackagesToPrefabs.TryGetValue(request.Name.ScopedName, out var prefabId ) ) {
					// Only a successful install whose package name was recorded by
					// InstallMissingPrefabs marks its prefab as found.
					PrefabsToFind[prefabId] = true;
				}
			}

			//check for progress here
			//we can offer to resolve again if we have now resolved all the issues
			//again - are there no missing prefabs?
			//if there are - we can offer to re-open the project after we are ready
			if ( 0 == queuedMissingPrefabUpdateRequests.Count )
			{
				CompleteProgressBar ();

				//add some notifications about the set being complete
				PushLocalisedNotificationMessage ( "FinishedInstalledPrefabs" );

				// Clearing the completed list here makes the next batch's progress start from
				// zero.
				completedMissingPrefabUpdateRequests.Clear ();
			}
			else {
				// With 2 completed and 3 still queued the bar shows 2 / (3 + 2) = 0.4.
				var numCompleted = completedMissingPrefabUpdateRequests.Count;
				var max = queuedMissingPrefabUpdateRequests.Count + numCompleted;

				UpdateProgressBar ( (float)numCompleted / (float)max );
			}
		}

		/// <summary>
		/// Find the latest package info object given a prefab string
		/// </summary>
		[PluginFunction ( "FindPrefabPackageInfoFromPrefabId" )]
		public PackageFinder.Result FindPrefabPackageInfoFromPrefabId ( string prefabId )
		{
			//find us a package with this key
			//then find the package with our prefab as well
			var resultsTask = new PackageFinder ()
				.WithPackageFilter ( ( package ) => {

					return (package.Keywords != null && package.Keywords.Contains ( prefabId )) ||
						   (package.Files != null && package.Files.Any ( (x) => x.Contains(prefabId) ) );
				} ).Find ();

			// This blocks the calling thread until the package search finishes.
			resultsTask.Wait ();

			// Null when no package has the id as a keyword or in any file name.
			return resultsTask.Result.FirstOrDefault();
		}

		/// <summary>
		/// Install our missing packages
		/// </summary>
		private async Task InstallMissingPrefabs (IReadOnlyList<string> prefabIds)
		{
			//let the user know we're getting to work installing their prefabs - notification
			PushLocalisedNotificationMessage ("BeginInstallingMissingPrefabs", new [] { prefabIds.Count.ToString () } );

			UpdateProgressBar ( 0.0f );

			var failedPrefabs = new List<string>();

			//first, do a round of searching / installing
			foreach (var prefabId in prefabIds)
			{
				// The last '-' splits the id: "abc-def-12" gives search tag "abc-def" and version
				// text "12". Ids with no '-' fail at once.
				var index = prefabId.LastIndexOf('-');

				//make sure they're the right format - pkg - id
				if ( -1 == index)
				{
					failedPrefabs.Add(prefabId);

					continue;
				}

				var searchTag = prefabId.Remove(index).Trim();

				var version	= prefabId.Substring(index + 1).Trim();

				var prefabFile = prefabId + ".yymps";

				//find us a package with this key
				//the assumption here is that we aren't going to collide with another package and the guid is holding up for both prefab and package name
				var packageFinder = new PackageFinder ()
					.WithPackageFilter ((package) =>
					{
						// Matching is by substring on file names, so the tag can match more than
						// one package; the keyword check further down narrows this.
						return package.Keywords != null && package.Keywords.Contains(searchTag) ||
							   package.Files != null && package.Files.Any(( x ) => x.Contains (searchTag));
					});

				var foundPackages = await packageFinder.Find();

				//prefer to get the latest stable version - otherwise fall back to the
				//matching prefab package?
				packageFinder = packageFinder.WithVersionFilter((version ) =>
				{ 
					return !version.IsPrerelease;
				} );

				//filter out unstable versions
				foundPackages = packageFinder.Filter ( foundPackages ).ToList ();
				// Sorting by semantic-version precedence, newest first, makes the first keyword
				// match below the highest stable release.
				foundPackages = foundPackages.OrderByDescending((result)=> result.Version, SemVersion.PrecedenceComparer ).ToList ();			

				PackageFinder.Result highestVersion = null;
				PackageFinder.Result matchingVersion = null;

				//does the package include this prefab name? if not, you can't continue
				foreach ( var request in foundPackages ) {
					//search for a matching prefab
					var packageInfo = await PackageMan.PackageHandler.GetPackageInfo (
            			            request.Source.URL,
						            request.Package.PackageName.ScopedName,
                                    request.Version.ToString (),
						            request.Source.Username,
						            request.Source.Password );

					// Each candidate needs a package info lookup; only packages listing the tag as
					// a keyword are considered.
					if ( null != packageInfo && packageInfo.Keywords != null && packageInfo.Keywords.Contains ( searchTag ) ) {

						if ( highestVersion == null )
							highestVersion = request;

						if ( packageInfo.Files != null ) {
							// The first, and therefore newest, version that holds the exact prefab
							// file wins and stops the search.
							if ( packageInfo.Files.Any( ( x ) => x.Contains(prefabFile)) ) {
								matchingVersion = request;
							break;
							}
						}
					}
				}

				//extra guard against incorrect caller inputs
				if ( highestVersion == null ) {
					var message = "Failed installing prefab " + prefabId + " via package manager - could not find a valid version of this prefab.";

					Log.WriteLine ( eLog.Error, message );
					PushNotificationMessage ( message );

					failedPrefabs.Add ( prefabId );
                    continue;
                }

				//grab the one with the prefabFile in it if one could be found - otherwise get the highest available release version
				var bestFoundPackage = matchingVersion ?? highestVersion;

				var request2 = new PackageUpdateRequest(
					bestFoundPackage.Source,
					bestFoundPackage.Package.PackageName,
					bestFoundPackage.Version);

				queuedMissingPrefabUpdateRequests.Add( request2 );

				//map the package name to our prefab so we can map our install back to our list of prefabs later on (since we don't know the package names when searching for prefabs)
				PackagesToPrefabs [request2.Name.ScopedName] = prefabId;

				highestVersion = null;
				matchingVersion = null;
			}

			//if we can't resolve 'em all - that means we failed 'em all, and need to just tell the user
			if ( !queuedMissingPrefabUpdateRequests.Any () && prefabIds.Count == failedPrefabs.Count ) { 				
				UpdateProgressBar ( 1.0f );

				if (null != onMissingPrefabComplete ) {
					
					//let the user know we're ending the missing prefab process, and/or ask them if we should restart the project
					WindowManager.DoLaterOnMainThread(()=>
					{
						onMissingPrefabComplete?.Invoke ( PrefabsToFind );
						onMissingPrefabComplete = null;

						PrefabsToFind = new Dictionary<string, bool> ();
						PackagesToPrefabs = new Dictionary<string, string> ();
					} );
				}
			}

			//and then install the ones we've found 
			foreach ( var request in queuedMissingPrefabUpdateRequests )
			{
				PackageMan.QueuePackageUpdate ( request );
			}
		}

		#region Progress and Notifications

		/// <summary>
		/// Update the progress bar
		/// </summary>
		void UpdateProgressBar ( float progress )
		{
			WindowManager.DoLaterOnMainThread ( ( ) =>
			{
				Package.WindowManager.UpdateProgressBar ( "InstallingPrefabs", progress );
			} );
		}

		/// <summary>
		/// Mark the class progress bar as complete
		/// </summary>
		void CompleteProgressBar ()
		{
			WindowManager.DoLaterOnMainThread ( ( ) =>
			{
				Package.WindowManager.CompleteProgressBar ( "InstallingPrefabs" );
			} );
		}

		/// <summary>
		/// Push a notification message to the main thread
		/// </summary>
		static void PushNotificationMessage ( string message )
		{
			// The notification is built on the calling thread but only added on the main thread.
			var postLayoutNotification = NotificationManager.CreateNotification ( "PrefabsNotificationCategory", message );
			
			WindowManager.DoLaterOnMainThread ( () => {
				NotificationManager.AddNotification ( postLayoutNotification ); 		
			});
		}

		/// <summary>
		/// Push a localised notification message to the main thread
		/// </summary>
		static void PushLocalisedNotificationMessage ( string message, params string[] args )
		{
			var postLayoutNotification = NotificationManager.CreateLocalisedNotification ( "PrefabsNotificationCategory", message, args );

			WindowManager.DoLaterOnMainThread ( () => {
				NotificationManager.AddNotification ( postLayoutNotification ); 
			});
		}

		#endregion Notifications

		/// <summary>
		/// Dtor
		/// </summary>
		public void Dispose ()
		{
			// Unsubscribes the handler added in Initialise so install results stop reaching this
			// instance.
			PackageMan.OnPackageCompleteUpdate.Remove (OnPackageInstalled);
		}

        public void Initialise ( ModulePackage _ide )
        {
            Package = _ide;

            // The handler runs for every completed package update, not only the ones queued here;
            // OnPackageInstalled filters them.
            PackageMan.OnPackageCompleteUpdate.DoEveryTime ( OnPackageInstalled );
        }

        public ModulePackage Package
        {
            get;
            private set;
        }
    }    
}
