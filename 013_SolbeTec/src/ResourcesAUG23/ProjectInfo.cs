using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SolbeTec.ResourcesAUG23 {
	/// <summary>
	/// This class handles information about all projects that are currently open. It extends the idea of a singular
	/// current project from the main program and so can be used to get information from the associated GMProject structures
	/// which are also kept in this class.
	/// </summary>
	public static class ProjectInfo {
		/// <summary>
		/// A copy of the set of projects open in this instance of GameMaker
		/// </summary>
		private static List<GMProject> Projects = new List<GMProject>();
		
		/// <summary>
		/// The current active project, if any
		/// </summary>
		public static GMProject Current = null;
		
		/// <summary>
		/// The project actively being loaded, if any
		/// </summary>
		static GMProject mLoading = null;
		/// <summary>
		/// Get or set the project actively being loaded, if any
		/// </summary>
		public static GMProject Loading {
			get => mLoading;
			set {
				// Keeping IsLoading in step here means any assignment to Loading, including
				// clearing it to null, also clears the flag.
				mLoading = value;
				IsLoading = value != null;
			}
		}

		/// <summary>
		/// A bit of a whopper to explain. You can't guarantee that the <see cref="Loading"/> property will be valid during the many asynchronous, 
		/// multi-threaded calls at the end of the project load procedure, which caused numerous and complex interactions with the GUI. This property
		/// is not affected by how far along the loading stages the load is, and so remains usable as a test state flag.
		/// </summary>
		public static bool IsLoading {
			get; set;
		}
		
		/// <summary>
		/// Enable/disable the file watcher for the time being
		/// </summary>
		public static bool EnableFileWatcher {
			get; set;
		} = true;
		
		/// <summary>
		/// Project file names, keyed by project
		/// </summary>
		private static Dictionary<GMProject, string> ProjectPaths = new Dictionary<GMProject, string>();

		/// <summary>
		/// Return the filename for the specified project. Can return null if the project does not exit, or
		/// an empty string if <paramref name="_project"/> is null
		/// </summary>
		/// <param name="_project">The project to check / use</param>
		/// <returns>A string, see main description</returns>
		public static string GetProjectPath(GMProject _project) {
			// A null project gets the empty string, while a project with no entry gets null, so
			// callers can tell the two cases apart.
			string result = string.Empty;
			if (_project is null) {
				return result;
			}

			if (!ProjectPaths.TryGetValue(_project, out result)) {
				return null;
			}
			
			return result;
		}
		
		/// <summary>
		/// Adds a project to the path list, replacing any existing entry for the specified project.
		/// </summary>
		/// <param name="_project">The project we are checking</param>
		/// <param name="_path">Its new path</param>
		/// <returns>No return value</returns>
		public static void AddProjectPath(GMProject _project, string _path) {
			ProjectPaths[_project] = _path;
		}
		
		/// <summary>
		/// Remove a project from the path list. Can be performed whether or not the project has
		/// a path entry.
		/// </summary>
		/// <param name="_project">The project we are checking</param>
		/// <returns>No return value</returns>
		public static void RemoveProjectPath(GMProject _project) {
			ProjectPaths.Remove(_project);
		}

		/// <summary>
		/// Renames a project item's path, if it exists.
		/// </summary>
		/// <param name="_project">The project we are renaming for</param>
		/// <param name="_newName">The new name for the project</param>
		/// <returns>No return value</returns>
		public static void RenameProjectPath(GMProject _project, string _newName) {
			// GetProjectPath returns null for a project with no entry; that path is still computed
			// before the Remove check below decides whether it is used.
			string projectFolder = FileIO.FolderName(GetProjectPath(_project)); // Relative to the project so _newName should not be relative
			string newPath = FileIO.PathCombine(projectFolder, _newName + ".yyp");
			
			// The new path is only stored when an entry already existed, so renaming an unknown
			// project adds nothing.
			if (ProjectPaths.Remove(_project)) {
				AddProjectPath(_project, newPath);
			}
		}
		
		/// <summary>
		/// Change the project's path, if it has an entry in the table
		/// </summary>
		/// <param name="_project">The project to look for</param>
		/// <param name="_newPath">It's new path</param>
		public static void ChangeProjectPath(GMProject _project, string _newPath) {
			// Unlike AddProjectPath, this never creates an entry for a project that has none.
			if (ProjectPaths.ContainsKey(_project)) {
				ProjectPaths[_project] = _newPath;
			}
		}

		/// <summary>
		/// Adds a project to the project list
		/// </summary>
		/// <param name="_project">Project</param>
		/// <returns>No return value</returns>
		public static void AddProject(GMProject _project) {
			// The list is kept free of duplicates, so adding the same project twice has no effect.
			if (Projects.Contains(_project)) {
				return;
			}
			Projects.Add(_project);
		}

		/// <summary>
		/// Set the project as the current one.
		/// </summary>
		/// <param name="_project">Project</param>
		/// <returns>No return value</returns>
		public static void SetProjectAsCurrent(GMProject _project) {
			// Only a project in the project list can become the current one
			if (Projects.Contains(_project)) {
				Current = _project;
			}
		}

		/// <summary>
		/// Close the specified project
		/// </summary>
		/// <param name="_project">The project to close</param>
		/// <returns>If it was found, returns true. Else, false.</returns>
		public static bool CloseProject(GMProject _project) {
			// The path entry is only dropped when the project was in the list; a path recorded for
			// an unlisted project stays behind.
			if (Projects.Remove(_project)) {
				ProjectPaths.Remove(_project);
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Pause or unpause the FileWatcher for the current project, if there is one
		/// </summary>
		/// <param name="_paused">True to pause the file watcher, false to resume</param>
		public static void PauseFileWatcher(bool _paused)
		{
			// Both checks are needed because Current may be null and a project may have no watcher
			// yet.
			if (Current != null && Current.Watcher != null)
			{
				Current.Watcher.Enabled = !_paused;
			}
		}

		/// <summary>
		/// Project loads waiting for the active load to finish
		/// </summary>
		private static Stack<QueuedProject> LoadingQueue = new Stack<QueuedProject>();
		private class QueuedProject {
			public ProjectLoadMethod loadMethod;
			public string path;
			public bool setActive;
			public ResourceBase.OnLoadSaveSuccess onSuccess;
			public ResourceBase.OnLoadSaveUpdate onUpdate;
			public ResourceBase.OnLoadSaveFailed onFailed;

			public QueuedProject(ProjectLoadMethod _loadMethod, string _path, bool _setActive, ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate, ResourceBase.OnLoadSaveFailed _onFailed) {
				loadMethod = _loadMethod;
				path = _path;
				setActive = _setActive;
				onSuccess = _onSuccess;
				onUpdate = _onUpdate;
				onFailed = _onFailed;
			}
		}
		
		public enum ProjectLoadMethod {
			UseNewLoaderWithFallbackToOriginal,
			UseOriginalLoaderOnly,
			UseNewLoaderOnly,
		}
		
		/// <summary>
		/// Load a project. May return before the project is fully loaded (which might take a while). If anything else
		/// tries to open a project while this is locked, the second will wait.
		/// </summary>
		/// <param name="_path">Project's file path</param>
		/// <param name="_setActive">True if you wish to set the project as the active project upon success</param>
		/// <param name="_onSuccess">Success delegate/lambda function</param>
		/// <param name="_onUpdate">Progress-update delegate/lambda function</param>
		/// <param name="_onFailed">Failed delegate/lambda function</param>
		/// <returns>True if load was successfully started or queued. Otherwise, false</returns>
		public static bool LoadProject(string _path, bool _setActive, ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate, ResourceBase.OnLoadSaveFailed _onFailed) {
			// The single-method overload always asks for the new loader with fallback; only the
			// shown load path below is run, whatever method is passed.
			var loadMethod = ProjectLoadMethod.UseNewLoaderWithFallbackToOriginal;

			return LoadProject(loadMethod, _path, _setActive, _onSuccess, _onUpdate, _onFailed);
		}
		
		/// <summary>
		/// Load a project. May return before the project is fully loaded (which might take a while). If anything else
		/// tries to open a project while this is locked, the second will wait.
		/// </summary>
		/// <param name="loadMethod">Indicates the project loader method to use.</param>
		/// <param name="_path">Project's file path</param>
		/// <param name="_setActive">True if you want to set the project as the active project upon success</param>
		/// <param name="_onSuccess">Success delegate/lambda function</param>
		/// <param name="_onUpdate">Progress-update delegate/lambda function</param>
		/// <param name="_onFailed">Failed delegate/lambda function</param>
		/// <returns>True if load was successfully started or queued. Otherwise, false</returns>
		public static bool LoadProject(ProjectLoadMethod loadMethod, string _path, bool _setActive, ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate, ResourceBase.OnLoadSaveFailed _onFailed) {
			// If another load is in progress, queue this one
			if (Loading != null) {
				// The queue is locked because onLoadSuccess pops from it on a worker thread while
				// callers may push here.
				lock (LoadingQueue) {
					LoadingQueue.Push(new QueuedProject(loadMethod, _path, _setActive, _onSuccess, _onUpdate, _onFailed));
				}
				// A queued load reports true at once; its callbacks only fire once an earlier load
				// has finished and dequeued it.
				return true;
			}
			
			// startTime is assigned by activateProject before any path reads it, which endTimer
			// relies on.
			DateTime startTime;
			GMProject contextualProject = null;
			
			void activateProject() {
				startTime = DateTime.Now;
			}
			
			void endTimer(string messageTitle) {
				DateTime stop = DateTime.Now;
				TimeSpan time = stop.Subtract(startTime);
				LogMessage($"+++ {messageTitle}: {time.TotalMilliseconds}ms");
			}
			
			void prepareForLoad(GMProject project) {
				// Track this as the project we are loading
				contextualProject = project;
				// Setting Loading here also sets IsLoading, and makes FindResource and the
				// reference helpers resolve against this project instead of Current.
				ProjectInfo.Loading = project;

				// Add it to the project list
				ProjectInfo.Projects.Add(project);
				
				// Add path info.
				ProjectInfo.AddProjectPath(project, _path);
			}
				
			void onLoadSuccess(GMProject project) {
				// Set this project as the new current one
                if (_setActive)
				{
					// The project becomes current before the success callback runs, so the
					// callback already sees it as Current.
					ProjectInfo.Current = project;
                }

				// Now, we are okay to call the success callback
				_onSuccess?.Invoke(project);

                // Setup and run the project watcher for this project
                if (_setActive)
				{
					// Request save
					FileIO.RequestProjectSave(
						delegate(bool _success) {
							// Run FileWatcher
							ProjectInfo.Current.Watcher.Enabled = ProjectInfo.EnableFileWatcher;
							// Starting the watcher waits for the requested save to complete, so
							// the watcher starts only after that save.
							project.Watcher.StartWatching(project, FileIO.FolderName(_path));

							project.Watcher.ProcessPendingResources();
						});
				}
				
				// Loading is cleared before the queue is checked, otherwise the recursive
				// LoadProject call below would see a load in progress and push the item back.
				ProjectInfo.Loading = null;
				
				loadNextQueued();
			}

			void loadNextQueued() {
				// If we have a queued project, setup that load too.
				QueuedProject nextProject = null;
				lock (LoadingQueue) {
						// An empty queue leaves nextProject null and the chain of loads stops.
						if (LoadingQueue.Count > 0) {
							nextProject = LoadingQueue.Pop();
						}
					}

				if (nextProject != null) {
					// The next load starts on the thread that finished this one; its own result
					// value is not checked.
					ProjectInfo.LoadProject(
							nextProject.loadMethod,
							nextProject.path,
							nextProject.setActive,
							nextProject.onSuccess,
							nextProject.onUpdate,
							nextProject.onFailed
						);
				}
			}

			// Try original deserialisation method
			activateProject();
			GMProject current = ResourceBase.Deserialise<GMProject>(_path);
			// A failed deserialise returns false without adding the project or its path, and
			// without touching any queued loads.
			if (current == null) {
				ProjectInfo.Loading = null;
				return false;
			} else {
				prepareForLoad(current);
				// Load runs on a thread-pool thread, so every callback, including onLoadSuccess,
				// runs off the calling thread.
				Task.Run(
						() => current.Load(
								_path,
								delegate(ResourceBase _project) {
									endTimer("ORIGINAL SERIALISATION SUCCESSFUL LOAD AND LINK TIME");
									// Set everything as dirty
									contextualProject.SetDirtyOnEverything();

									// Okay, we are done
									onLoadSuccess(current);

									// Always autosave after the load
									FileIO.RequestProjectSave(null);
								},
								_onUpdate,
								delegate(ResourceBase _resource) {
									// Aborting clears Loading and forgets the project and its path
									// before the caller's failure callback runs; the next queued
									// load, if any, is then started.
									ProjectInfo.AbortLoading(contextualProject);
									_onFailed?.Invoke(_resource);
									loadNextQueued();
								}
							)
					);
				return true;
			}
		}

		/// <summary>
		/// Looks for a resource with the given name in the current project, with an optional matching path
		/// If <paramref name="_path"/> is the empty string, this call is equivalent to:
		/// 		GMProject.FindResourceName(_name)
		/// </summary>
		/// <param name="_name">The resource's name</param>
		/// <param name="_path">The resource's path. This is typically a library-relative path at first</param>
		/// <returns></returns>
		public static ResourceBase FindResource(string _name, string _path) {
			// During a load the project being loaded takes priority, so lookups made while
			// deserialising find resources in that project rather than in Current.
			GMProject project = (Loading ?? Current);
			if (project == null) {
				return null;
			}

			return project.FindResource(_name, _path);
		}

		internal static void AddIdReferenceLink(ResourceLocator _source, string _name, string _path) {
			GMProject project = (Loading ?? Current);
			if (project == null) {
				return;
			}

			project.AddIdReferenceLink(_source, _name, _path);
		}
		
		/// <summary>
		/// Some resources - particularly Folders - have generated a virtual random ID that can't be reliably replicated later on.
		/// This is particularly a problem with JSON .yyp project files, because all the Node and Folder entries are arranged within a single
		/// object and have a numeric identifier as their object name.
		///
		/// This redirect allows us to look for old record ID objects, find our references to them, and redirect them to their new location.
		/// </summary>
		/// <param name="_oldKey">The old key mapping we want to reroute.</param>
		/// <param name="_newKey">The mapping to copy to the old key</param>
		internal static void AddIdReferenceRedirect(string _oldKey, string _newKey) {
			GMProject project = (Loading ?? Current);
			if (project == null) {
				return;
			}
			
			project.AddIdReferenceRedirect(_oldKey, _newKey);
		}
		
		/// <summary>
		/// Check the serialisation format of a project file
		/// </summary>
		/// <param name="_path">Project's file path</param>
		/// <returns>2 if the file holds a resourceVersion entry, otherwise 1</returns>
		public static int CheckProjectFormat(string _path) {
			var loaded = ResourceBase.DeserialiseToDictionary(_path);
			if (loaded != null) {
				// Only the presence of the key matters; a file that cannot be read also reports
				// format 1.
				if (loaded.ContainsKey("resourceVersion")) {
					return 2;
				}
			}
			return 1;
		}
		
		/// <summary>
		/// Set/get the default new script type
		/// </summary>
		private static eDefaultScriptType mNewScriptType = eDefaultScriptType.GML;
		/// <summary>
		/// The default new script type, taken from the current project if it sets one
		/// </summary>
		public static eDefaultScriptType NewScriptType { 
			get {
				// A project setting other than Unset overrides the stored default.
				if (Current != null && Current.defaultScriptType != eDefaultScriptType.Unset) {
					return Current.defaultScriptType;
				}
				return mNewScriptType;
			} 
			set { 
				// Unset is ignored, so the stored default is always a concrete type.
				if (value != eDefaultScriptType.Unset) { 
					mNewScriptType = (value); 
				} 
			} 
		}

		/// <summary>
		/// Query for whether the default new script type is visual
		/// </summary>
		public static bool isDnD { 
			get {
				return NewScriptType == eDefaultScriptType.GMLVisual;
			}
		}
		
		//////////////////////////////////////////////////////////////////
		/// Load information
		/// 
		/// 
		
		/// <summary>
		/// Indicates if the GMSC serialiser is in use
		/// </summary>
		public static bool UsingGMSCSerialiser = false;
		/// <summary>
		/// Indicates that the project is currently being converted from a version 1 project
		/// </summary>
		public static bool Converting = false;
		/// <summary>
		/// Indicates that the project is currently being exported to a yyz zip file
		/// </summary>
		public static bool Exporting = false;

		/// <summary>
		/// Indicates if we are actively loading a completely new project off a .yyp
		/// </summary>
		public static bool ImportLoad = false;
		/// <summary>
		/// Indicates whether we are actively importing a resource or a Project item as such
		/// </summary>
		public static bool Importing = false;
		/// <summary>
		/// The version of the project file serialisation we are importing from, if we are importing
		/// </summary>
		public static SerialiseVersion ImportProjectVersion;

		/// <summary>
		/// Write a message to the console
		/// </summary>
		internal static void LogMessage(string message) {
			Console.WriteLine(message);
		}
		
		/// <summary>
		/// Stop loading and forget the given project
		/// </summary>
		internal static void AbortLoading(GMProject _project) {
			// Clearing Loading here also clears IsLoading through the setter.
			Loading = null;
            if (_project != null) {
                Projects.Remove(_project);
                RemoveProjectPath(_project);
            }
		}
	}
}
