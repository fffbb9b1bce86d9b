using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SolbeTec.ResourcesJUN23;

public static class ProjectInfo
{
	private static List<GMProject> Projects = new List<GMProject>();

	/// <summary>
	/// external systems use Current to get 'current' project
	/// </summary>
	public static GMProject Current = null;

	private static GMProject mLoading = null;

	/// <summary>
	/// external systems use Loading to get 'the project being loaded'.  normally only set once, during the ResourceBase.Load()
	/// but it is set more frequently when using the GMSCLibrary load deserilaise/assign
	/// </summary>
	public static GMProject Loading 
	{
		get { return mLoading; }
		set 
		{ 
			mLoading = value;
			// IsLoading follows Loading, but it can also be set on its own.
			IsLoading = value != null;
		}
	}

	//<summary>
	/// Indicates the current project has a project load is in progress,
	/// and nested resources have not been assigned to the new root project object
	/// </summary>
	public static bool IsLoading { get; set; }

	/// <summary>
	/// Indicates whether the project currently loading is using the new or 
	/// old serialisation
	/// </summary>
	public static bool UsingGMSCSerialiser = false;

	/// <summary>
	/// Indicates whether the project is being converted from one GMS 1.4.x 
	/// serialisation format to another GMS 1.4.x serialisation format
	/// </summary>
	public static bool Converting = false;

	/// <summary>
	/// Indicates whether the project is being exported
	/// use to exclude certain things from exports
	/// </summary>
	public static bool Exporting = false;

	/// <summary>
	/// Indicates whether the project is being, loaded with intention of import
	/// use to discover information about the project being imported.  eg as part of a 2022_1_beta > 2022_1
	/// potential migration assisted import/load
	/// </summary>
	public static bool ImportLoad = false;

	/// <summary>
	/// Indicates whether the project is being imported
	/// </summary>
	public static bool Importing = false;

	public static SerialiseVersion ImportProjectVersion;

	public static bool EnableFileWatcher { get; set; } = true;

	private static Dictionary<GMProject, string> ProjectPaths = new Dictionary<GMProject, string>();
	public static string GetProjectPath(GMProject _project)
	{
		// A null project gives an empty string, while a project with no stored path gives null.
		string path = string.Empty;
		if (_project is null)
			return path;

		if (!ProjectPaths.TryGetValue(_project, out path))
		{
			return null;
		}
		return path;
	}

	public static void AddProjectPath(GMProject _project, string _path)
	{
		ProjectPaths[_project] = _path;
	}

	public static void RemoveProjectPath(GMProject _project)
	{
		ProjectPaths.Remove(_project);
	}

	public static void RenameProjectPath(GMProject _project, string _newName)
	{
		var projPath = ProjectInfo.GetProjectPath(_project);
		var projFilename = _newName + ".yyp";
		var projDir = FileIO.FolderName(projPath);
		var newProjPath = FileIO.PathCombine(projDir, projFilename);

		// Removed underlying path from dictionary and add updated one
		if (ProjectPaths.Remove(_project))
		{
			ProjectInfo.AddProjectPath(_project, newProjPath);
		}
	}

	public static void ChangeProjectPath(GMProject _project, string _newPath)
	{
		if (ProjectPaths.ContainsKey(_project))
		{
			ProjectPaths[_project] = _newPath;
		}
	}

	public static void AddProject(GMProject _project)
	{
		if (Projects.Contains(_project))
			return;
		Projects.Add(_project);
	}

	public static void SetProjectAsCurrent(GMProject _project)
	{
		if (Projects.Contains(_project))
		{
			Current = _project;
		}
	}

	public static Boolean CloseProject(GMProject _project)
	{
		if (Projects.Remove(_project))
		{
			ProjectPaths.Remove(_project);
			return true;
		}
		return false;
	}

	// Drops a project whose load has failed
	internal static void RemoveProject(GMProject _project)
	{
		Loading = null;
		if (_project != null)
		{
			Projects.Remove(_project);
			RemoveProjectPath(_project);
		}
	}

	public static void PauseFileWatcher(bool _paused)
	{
		// Check for currently open project
		if (Current is not null)
		{
			if (Current.Watcher is not null)
			{
				Current.Watcher.Enabled = !_paused;
			}
		}
	}

	public static bool LoadProject(
		string _path, bool _setActive, ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate, ResourceBase.OnLoadSaveFailed _onFailed
	)
	{
		return LoadProject(ProjectLoadMethod.UseNewLoaderWithFallbackToOriginal, _path, _setActive, _onSuccess, _onUpdate, _onFailed);
	}

	public enum ProjectLoadMethod
	{
		UseNewLoaderWithFallbackToOriginal,
		UseOriginalLoaderOnly,
		UseNewLoaderOnly
	}

	//  use to queue up project loads while one is already in progress
	private class QueuedProject
	{
		public ProjectLoadMethod loadMethod;
		public string path;
		public bool setActive;
		public ResourceBase.OnLoadSaveSuccess onSuccess;
		public ResourceBase.OnLoadSaveUpdate onUpdate;
		public ResourceBase.OnLoadSaveFailed onFailed;

		public QueuedProject(ProjectLoadMethod _loadMethod, string _path, bool _setActive, ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate, ResourceBase.OnLoadSaveFailed _onFailed)
		{
			loadMethod = _loadMethod;
			path = _path;
			setActive = _setActive;
			onSuccess = _onSuccess;
			onUpdate = _onUpdate;
			onFailed = _onFailed;
		}
	}
	
	/// <summary>
	/// A stack, so queued loads run newest first, not in the order they were asked for.
	/// </summary>
	private static Stack<QueuedProject> LoadingQueue = new Stack<QueuedProject>();
		
	public static bool LoadProject(
		ProjectLoadMethod loadMethod, string _path, bool _setActive, ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate, ResourceBase.OnLoadSaveFailed _onFailed
	)
	{
		// While a load is running, the request is queued and reported as started; its callbacks
		// run only when it is loaded later.
		if (Loading != null)
		{
			lock (LoadingQueue)
			{
				LoadingQueue.Push(new QueuedProject(loadMethod, _path, _setActive, _onSuccess, _onUpdate, _onFailed)); 
			}

			return true;
		}

		// Deserialise New Project
		DateTime startTime = default;

		void PerfPoint(string messageTitle)
		{
			DateTime finishTime = DateTime.Now;
			System.Console.WriteLine($"+++ {messageTitle}: {finishTime.Subtract(startTime).TotalMilliseconds}ms");
		}

		// adding contextualProject so that pending reslinks have a project to attach to for any special handling at the end of load
		// the deserialised result isn't known until after the serialise (which needs to know about the project) is complete.
		GMProject contextualProject = null;

		// Registers the project and its path before the background load, so lookups during the
		// load find it through Loading.
		void SetLoadingProject(GMProject project)
		{
			contextualProject = project;
			Loading = project;
			Projects.Add(project);
			AddProjectPath(project, _path);
		}

		void OnSuccess(GMProject project)
		{
			if (_setActive)
			{
				Current = project;

				// The watcher is enabled and started only after the save that follows the load, so
				// files written by that save are not seen as outside changes.
				FileIO.RequestProjectSave(
					(_success) =>
					{
						ProjectInfo.Current.Watcher.Enabled = ProjectInfo.EnableFileWatcher;
						project.Watcher.StartWatching(project, FileIO.FolderName(_path));
						project.Watcher.ProcessPendingResources();
					}
				);
			}
			// Allow loaded project to initiate user refresh
			_onSuccess?.Invoke(project);
			// Loading is cleared before the next queued load starts, otherwise that load would
			// only be queued again.
			Loading = null;

			LoadNextQueued();
		}

		void LoadNextQueued()
		{
			QueuedProject nextProject = null;

			lock (LoadingQueue)
			{
				if (LoadingQueue.Count != 0)
				{
					nextProject = LoadingQueue.Pop();
				}
			}

			if (nextProject != null)
			{
				LoadProject(nextProject.loadMethod, nextProject.path, nextProject.setActive, nextProject.onSuccess, nextProject.onUpdate, nextProject.onFailed);
			}

		}

		bool DichotomousLoadProject()
		{
			startTime = DateTime.Now;
			// On failure, Loading is cleared and false is returned, but queued loads are not
			// started.
			GMProject current = ResourceBase.Deserialise<GMProject>(_path);

			if (current is null)
			{
				// failed : clear the strange global reference
				Loading = null;
				return false;
			}
			SetLoadingProject(current);

			// Load runs on a thread-pool thread, so the callbacks, and any queued load they start,
			// run off the calling thread.
			Task.Run(
				() => {
					current.Load(
						_path, 
						/* Success */ 
						(ResourceBase _project) =>
						{
							PerfPoint("ORIGINAL SERIALISATION SUCCESSFUL LOAD AND LINK TIME");
							contextualProject.SetDirtyOnEverything();
							OnSuccess(current);
							FileIO.RequestProjectSave(null);
						},
						/* Update */ 
						_onUpdate, 
						/* Failed */ 
						(ResourceBase _project) =>
						{
							ProjectInfo.RemoveProject(contextualProject);
							_onFailed?.Invoke(_project);
							LoadNextQueued();
						}
					);
				}
			);

			return true;
		}

		return DichotomousLoadProject();
	}


	private static eDefaultScriptType mNewScriptType = eDefaultScriptType.GML;
	public static eDefaultScriptType NewScriptType
	{
		get
		{
			// The current project's own script type wins over the stored default unless it is
			// Unknown.
			if ((Current != null) && (Current.defaultScriptType != eDefaultScriptType.Unknown))
				return Current.defaultScriptType;
			return mNewScriptType;
		}
		set
		{
			if (value != eDefaultScriptType.Unknown)
				mNewScriptType = value;
		}
	}

	public static bool isDnD
	{
		get { return NewScriptType == eDefaultScriptType.GMLVisual; }
	}

	public static ResourceBase FindResource(string _name, string _path)
	{
		// Prefer GMProject being actively loaded (CASE-909543)
		var proj = Loading ?? Current;
		if (proj is null)
		{
			return null;
		}

		return proj.FindResource(_name, _path);
	}

	internal static void AddIdReferenceLink(ResourceLocator _source, string _name, string _path)
	{
		// Prefer GMProject being actively loaded (CASE-909543)
		var proj = Loading ?? Current;
		if (proj is null)
		{
			return;
		}

		proj.AddIdReferenceLink(_source, _name, _path);
	}

	// renames an existing id link, moving any existing mappings to the new name
	// used to handle CASE-939055 where events can send invalid attribute id on import
	internal static void AddIdReferenceRedirect(string _oldKey, string _newKey)
	{
		// Prefer GMProject being actively loaded (CASE-909543)
		var proj = Loading ?? Current;
		if (proj is null)
		{
			return;
		}

		proj.AddIdReferenceRedirect(_oldKey, _newKey);
	}

	public static int CheckProjectFormat(string _path)
	{
		// Returns 2 when the project dictionary has a top-level "resourceVersion" key and 1
		// otherwise, including when it fails to load.
		Dictionary<String, Object> yypDict = ResourceBase.DeserialiseToDictionary(_path);
		if (yypDict != null && yypDict.ContainsKey("resourceVersion"))
		{
			// Q: what if there's a property with this name in the project object;
			// this is grandfathered behaviour, so it shouldn't cause a problem;
			// there are lots of effects downstream that could be impacted by changing
			// this to do something else (i.e. root level section inspection)
			return 2;
		}
		return 1;
	}

}
