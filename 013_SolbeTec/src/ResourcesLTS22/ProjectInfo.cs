/*
 * Keeps global project state: the list of open projects, each project's file path, the Current
 * project and the one still Loading. LoadProject deserialises a project file, registers it and
 * then finishes loading on a background task, reporting back through callbacks. FindResource and
 * the reference-link helpers send their calls to Loading when set, else to Current, so references
 * made during a load resolve into the project being loaded. None of this state is locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SolbeTec.ResourcesLTS22
{
	public static class ProjectInfo
	{
		private static List<GMProject> Projects = new List<GMProject>();
		public static GMProject Current = null;
		public static GMProject Loading = null;

		public static bool Converting = false;
		public static bool Exporting = false;
		public static bool ImportLoad = false;

		// Store the project path for each project
		// the path is optional, since projects can be created by newly by the user.
		private static Dictionary<GMProject, string> ProjectPaths = new Dictionary<GMProject, string>();

		public static bool EnableFileWatcher { get; set; } = true;

		/// <summary>
		/// Returns an empty string for a null project but null for a project with no stored path,
		/// so callers can tell the two cases apart.
		/// </summary>
		public static string GetProjectPath(GMProject _project)
		{
			string path = string.Empty;
			if (_project == null)
				return path;
			if (ProjectPaths.TryGetValue(_project, out path))
				return path;
			return null;
		}

		public static void AddProjectPath(GMProject _project, string _path)
		{
			ProjectPaths[_project] = _path;
		}

		/// <summary>
		/// Keeps the folder and swaps the file name: a stored "C:/p/Old.yyp" renamed to "New"
		/// becomes "C:/p/New.yyp". Nothing changes for a project with no stored path.
		/// </summary>
		public static void RenameProjectPath(GMProject _project, string _newName)
		{
			string folder = FileIO.FolderName(GetProjectPath(_project));
			string newPath = FileIO.PathCombine(folder, $"{_newName}" + ".yyp");
			if (ProjectPaths.Remove(_project))
				AddProjectPath(_project, newPath);
		}

		/// <summary>
		/// Unlike AddProjectPath, this updates an existing entry only and never adds a new one.
		/// </summary>
		public static void ChangeProjectPath(GMProject _project, string _newPath)
		{
			if (ProjectPaths.ContainsKey(_project))
				ProjectPaths[_project] = _newPath;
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
				Current = _project;
		}

		/// <summary>
		/// Returns false for a project that was never added; when it succeeds, the project's stored
		/// path is also dropped.
		/// </summary>
		public static bool CloseProject(GMProject _project)
		{
			if (Projects.Remove(_project))
			{
				ProjectPaths.Remove(_project);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Acts on the Current project only, and does nothing when it has no watcher.
		/// </summary>
		public static void PauseFileWatcher(bool _paused)
		{
			if(Current != null && Current.Watcher != null)
                Current.Watcher.Enabled = !_paused;
		}

		/// <summary>
		/// Returns false if another load is already running or the file does not deserialise. A
		/// true return means loading has started, not finished; the outcome comes later through the
		/// callbacks, on a background thread.
		/// </summary>
		public static bool LoadProject(string _path, bool _setActive, ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate, ResourceBase.OnLoadSaveFailed _onFailed)
		{
			if (Loading != null)
				return false;
			GMProject project = ResourceBase.Deserialise<GMProject>(_path);
			if (project == null)
			{
				Loading = null;
				return false;
			}
			Projects.Add(project);
			AddProjectPath(project, _path);

			Loading = project;
			// The watcher is set from EnableFileWatcher before loading starts, so the host's
			// choice applies during the load.
			project.Watcher.Enabled = EnableFileWatcher;

			Task.Run(() =>
			{
                DateTime started = DateTime.Now;
				project.Load(_path, (_project) =>
				{
					DateTime finished = DateTime.Now;
					TimeSpan diff = finished - started;
					System.Console.WriteLine($"Started: {started.ToString()}");
					System.Console.WriteLine($"Finished: {finished.ToString()}");
					System.Console.WriteLine($"Diff: {diff.ToString()}");

					// Current changes only when the caller asked for it; otherwise the loaded
					// project stays open but inactive.
					if (_setActive)
						Current = project;
					_onSuccess?.Invoke(_project as ResourceBase);
					// Loading is cleared only after _onSuccess returns, so lookups made inside
					// that callback still resolve against this project.
					Loading = null;
					FileIO.RequestProjectSave();
				}, _onUpdate, (ResourceBase _project) =>
				{
					Loading = null;
					// A failed load removes the project from the open list, but ProjectPaths is
					// left as it was.
					Projects.Remove(_project as GMProject);
					_onFailed?.Invoke(_project);
				});
			});
			return true;
		}

		public static ResourceBase FindResource(string _name, string _path)
		{
			var project = (Loading ?? Current);
			if (project == null)
				return null;
			return project.FindResource(_name, _path);
		}

		internal static void AddIdReferenceLink(ResourceLocator _source, string _name, string _path)
		{
			var project = (Loading ?? Current);
			if (project == null)
				return;
			project.AddIdReferenceLink(_source, _name, _path);
		}

		internal static void AddIdReferenceRedirect(string _oldKey, string _newKey)
		{
			var project = (Loading ?? Current);
			if (project == null)
				return;
			project.AddIdReferenceRedirect(_oldKey, _newKey);
		}

		/// <summary>
		/// Reports format 2 when the file's top-level object has the resourceVersion key, and 1
		/// otherwise, including for a file that cannot be read.
		/// </summary>
		public static int CheckProjectFormat(string _path)
		{
			Dictionary<string, object> data = ResourceBase.DeserialiseToDictionary(_path);
			if (data != null)
			{
				if (data.ContainsKey(JSONSerialiseInfo.VERSION_STAMP))
					return 2;
			}
			return 1;
		}

		static eDefaultScriptType mNewScriptType = eDefaultScriptType.GML;
		/// <summary>
		/// A project's own script type wins unless it is default_; the setter ignores default_, so
		/// the fallback is always a concrete type.
		/// </summary>
		public static eDefaultScriptType NewScriptType
		{
			get
			{
				if (Current != null && Current.defaultScriptType != eDefaultScriptType.default_)
					return Current.defaultScriptType;
				return mNewScriptType;
			}
			set
			{
				if (value != eDefaultScriptType.default_)
					mNewScriptType = value;
			}

		}
		public static bool isDnD => NewScriptType == eDefaultScriptType.GMLVisual;
	}
}
