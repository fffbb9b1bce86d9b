/*
 * Tracks which resource owns each project folder and turns file-system events into per-resource
 * change lists that Tick hands over to those resources. The FileWatcher events put modified or
 * deleted paths into UpdatedRefs or DeletedRefs, keyed by the resource found in ResourceFolders.
 * Tick then merges each list into that resource's modifiedFiles and flags it. Resources added
 * while a project is loading wait in PendingResources until ProcessPendingResources registers
 * them. A resource can be ignored for a while: its events are dropped until a timer started by
 * UnignoreResource runs out.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Timers;

namespace SolbeTec.ResourcesJUN23;

public class ProjectFileWatcher
{
	/// <summary>
	/// Maps a resource folder key to its owning resource, with keys compared case-insensitively.
	/// When locks nest, ResourceFolders is taken first, then UpdatedRefs or DeletedRefs, then
	/// IgnoredResources.
	/// </summary>
	private readonly Dictionary<String, ResourceBase> ResourceFolders = new Dictionary<string, ResourceBase>(StringComparer.OrdinalIgnoreCase);
	private readonly List<ResourceBase> PendingResources = new List<ResourceBase>();
	/// <summary>
	/// Paths collected per resource between ticks; Tick empties both dictionaries.
	/// </summary>
	private readonly Dictionary<ResourceBase, List<string>> UpdatedRefs = new Dictionary<ResourceBase, List<string>>();
	private readonly Dictionary<ResourceBase, List<string>> DeletedRefs = new Dictionary<ResourceBase, List<string>>();
	private readonly List<ResourceBase> IgnoredResources = new List<ResourceBase>();
	private readonly FileWatcher watcher = new FileWatcher();
	private readonly Dictionary<ResourceBase, Timer> PendingUnignore = new Dictionary<ResourceBase, Timer>();

	/// <summary>
	/// Delay, in milliseconds, between UnignoreResource and the resource being taken off the ignore
	/// list.
	/// </summary>
	public int IgnoreToleranceMs = 2000;

	private string ProjectPath;
	private GMProject Project;

	private readonly bool ExtraDebug = false;

	static ILostFilesHandler lostFilesHandler;

	public List<String> GetWatchedPaths()
	{
		lock (ResourceFolders)
		{
			return ResourceFolders.Keys.ToList();
		}
	}

	public List<ResourceBase> GetIgnoredResources()
	{
		lock (IgnoredResources)
		{
			return IgnoredResources;
		}
	}

	private bool m_bEnabled = false;
	public bool Enabled
	{
		get { return m_bEnabled; }
		set {
			// When the project is first enabled, Project is still null, so nothing starts here;
			// LoadProject sets Enabled and then calls StartWatching itself.
			if (value != m_bEnabled)
			{
				m_bEnabled = value;

				if (m_bEnabled)
				{
					if (Project!=null)
					{
						string folder = FileIO.FolderName(ProjectInfo.GetProjectPath(Project));
						StartWatching(Project, folder);
						ProcessPendingResources();
					}
				}
				else
					StopWatching();
			}
		}
	}

	public static void Initialise(ILostFilesHandler _lostFilesHandler)
	{
		lostFilesHandler = _lostFilesHandler;
	}

	public void StartWatching(GMProject _project, string _path )
	{
		// A second call while already watching does nothing until StopWatching clears ProjectPath.
		if (ProjectPath != null)
			return;
		if (!Enabled)
			return;

		Console.WriteLine("ProjectFileWatcher:StartWatching:"+_path);

		ProjectPath = _path;
		Project = _project;

		lock (ResourceFolders)
			ResourceFolders.Clear();
		lock (UpdatedRefs)
			UpdatedRefs.Clear();
		lock (DeletedRefs)
			DeletedRefs.Clear();
		
		// The project object is registered first, so it keeps its key if a later resource maps to
		// the same folder.
		AddResource(Project);

		foreach (var res in _project.GetProjectResources(ContainerSorting.None, false))
		{
			AddResource(res);
		}
		foreach( var opt in _project.Options )
		{
			AddResource(opt);
		}

		watcher.OnFileModified += ResourceFileUpdated;
		watcher.OnFileDeleted += ResourceFileDeleted;
		watcher.OnFileError += OnDataFileError;
		watcher.Start(_path);
	}
	public void StopWatching()
	{
		Console.WriteLine("ProjectFileWatcher:StopWatching:" + ProjectPath);

		watcher.OnFileModified -= ResourceFileUpdated;
		watcher.OnFileDeleted -= ResourceFileDeleted;
		watcher.OnFileError -= OnDataFileError;
		watcher.Stop();
		ProjectPath = null;

		lock (ResourceFolders)
			ResourceFolders.Clear();
		lock (UpdatedRefs)
			UpdatedRefs.Clear();
		lock (DeletedRefs)
			DeletedRefs.Clear();
	}

	public void DeleteResource(ResourceBase _res)
	{
		// Find existing resource at target location
		string key = FileIO.ResourceReferencePath(_res.GetDirectory());

		ResourceBase val = null;
		lock (ResourceFolders)
		{
			// Nothing is removed when the key is now owned by a different instance.
			if (ResourceFolders.TryGetValue(key, out val))
			{
				// Only Remove if it's still the same resource - may have been replaced in the meantime
				if (_res == val)
					ResourceFolders.Remove(key);
			}
		}
	}

	public void AddResource( ResourceBase _res )
	{
		// During a project load, registration waits for ProcessPendingResources, and null
		// resources are skipped.
		if (ProjectInfo.IsLoading)
		{
			lock (PendingResources)
			{
				if (_res != null)
					PendingResources.Add(_res);
			}
		}
		else
		{
			string key = FileIO.ResourceReferencePath(_res.GetDirectory());
			lock (ResourceFolders)
			{
				// The first resource for a key keeps it; a later one with the same folder is not
				// added.
				if (!ResourceFolders.ContainsKey(key))
				{
					ResourceFolders.Add(key, _res);
				}
			}
		}
	}

	// Ignore a resource that we know is being modified by the IDE
	// Ignored resources won't have filesystem changes directly added to their updated lists
	// But their Refresh() function will still check all files for updates
	// This will prevent yyz's being added to modifiedFiles lists
	public void IgnoreResource( ResourceBase _res )
	{
		lock( IgnoredResources )
		{
			if (!IgnoredResources.Contains(_res))
			{
				if (ExtraDebug)
					MessageIO.ShowDebugInfo("FileWatcher: Ignoring Resource '" + _res.name + "'");
				IgnoredResources.Add(_res);
			}
		}
		// Reset the existing unignore timeout
		lock( PendingUnignore )
		{
			if (PendingUnignore.ContainsKey(_res))
			{
				// Setting Interval on a running System.Timers.Timer restarts its countdown, so the
				// ignore lasts another IgnoreToleranceMs from this call.
				PendingUnignore[_res].Interval = IgnoreToleranceMs;
			}
		}
	}

	public void UnignoreResource( ResourceBase _res )
	{
		// add unignore timeout if one doesn't already exist
		lock( PendingUnignore )
		{
			if (!PendingUnignore.ContainsKey(_res))
			{
				// A one-off timer: the handler stops and disposes it after the first tick. With
				// the default 2000, the resource stays ignored for about two seconds after the
				// last call.
				Timer t = new System.Timers.Timer(IgnoreToleranceMs);
				t.Elapsed += delegate (Object _sender, ElapsedEventArgs _e)
				{
					Timer sendertimer = _sender as Timer;
					RemovePendingUnignore(_res);
					sendertimer.Stop();
					sendertimer.Dispose();
				};
				t.Start();
				PendingUnignore.Add(_res, t);
			}
			else // if timer already exists, just reset it
			{
				PendingUnignore[_res].Interval = IgnoreToleranceMs;
			}
		}
	}

	public void ClearAllIgnoredResources()
	{
		lock (PendingUnignore)
			PendingUnignore.Clear();
		lock (IgnoredResources)
			IgnoredResources.Clear();
	}

	// normal unignore (shouldn't be used when resource is ignored indefinitely)
	private void RemovePendingUnignore(ResourceBase _res)
	{
		lock (PendingUnignore)
		{
			PendingUnignore.Remove(_res);
		}
	
		// unignore resource
		if (ExtraDebug)
			MessageIO.ShowDebugInfo("FileWatcher: Unignoring Resource '" + _res.name + "'");
		lock (IgnoredResources)
		{
			IgnoredResources.Remove(_res);
		}
	}

	public void ResourceFileUpdated(string _file)
	{
		if (!Enabled)
			return;
		if (Project?.isSaving == true)
			return;
		// Events for files that no longer exist are dropped; deletions arrive through
		// ResourceFileDeleted.
		if (!FileIO.CheckFileExists(_file))
			return;

		// The project path is removed before backslashes become slashes, so it only matches when
		// it uses the same separators as the event path.
		_file = _file.Replace(ProjectPath, "");
		_file = _file.Replace('\\', '/');
		_file = _file.Trim('/');

		var parts = _file.Split('/');

		var key = FileIO.ResourceReferencePath(FileIO.FolderName(_file));

		// The key is taken from the first two path parts. With ProjectPath "C:/proj", the file
		// "C:/proj/objects/obj_a/Create_0.gml" becomes "objects/obj_a/Create_0.gml", giving the
		// key ResourceReferencePath of "objects/obj_a". A file at the root uses its own folder
		// name.
		if (2 <= parts.Length)
			key = FileIO.ResourceReferencePath(FileIO.PathCombine(parts[0], parts[1]));

		ResourceBase res = null;
		lock (ResourceFolders)
		{
			if (ResourceFolders.TryGetValue(key, out res))
			{
				lock (UpdatedRefs)
				{
					if (!UpdatedRefs.TryGetValue(res, out var paths))
					{
						paths = new List<string>();
					}
					// Check ignored resource list
					lock (IgnoredResources)
					{
						// Proceed with adding string to updated resources
						if (!IgnoredResources.Contains(res))
						{
							MessageIO.ShowDebugInfo("FileWatcher: Modified '" + _file + "' as part of Resource '" + res.name + "'");
							paths.Add(_file);
						}
					}
					// The list is stored only when it is non-empty, so an ignored resource with no
					// earlier entry gets none.
					if (0 < paths.Count)
						UpdatedRefs[res] = paths;
				}
			}
		}
	}
	public void ResourceFileDeleted(string _file)
	{
		if (!Enabled)
			return;
		if (Project?.isSaving == true)
			return;

		_file = _file.Replace(ProjectPath, "");
		_file = _file.Replace('\\', '/');
		_file = _file.Trim('/');

		var parts = _file.Split('/');

		var key = FileIO.ResourceReferencePath(FileIO.FolderName(_file));

		if (2 <= parts.Length)
			key = FileIO.ResourceReferencePath(FileIO.PathCombine(parts[0], parts[1]));

		ResourceBase res = null;
		lock (ResourceFolders)
		{
			if (ResourceFolders.TryGetValue(key, out res))
			{
				lock (DeletedRefs)
				{
					if (!DeletedRefs.TryGetValue(res, out var paths))
					{
						paths = new List<string>();
					}
					// Check ignored resource list
					lock (IgnoredResources)
					{
						// Proceed with adding string to updated resources
						if (!IgnoredResources.Contains(res))
						{
							MessageIO.ShowDebugInfo("FileWatcher: Deleted '" + _file + "' as part of Resource '" + res.name + "'");
							paths.Add(_file);
						}
					}
					if (0 < paths.Count)
						DeletedRefs[res] = paths;
				}
			}
		}
	}

	private void OnDataFileError(String _message)
	{
		// The message is not used; the handler only receives the project path.
		lostFilesHandler?.OnDataFileError(ProjectPath);
	}

	public void ProcessPendingResources()
	{
		foreach (var item in PendingResources)
		{
			string key = FileIO.ResourceReferencePath(item.GetDirectory());
			lock (ResourceFolders)
			{
				if (!ResourceFolders.ContainsKey(key))
				{
					ResourceFolders.Add(key, item);
				}
			}
		}
		PendingResources.Clear();
	}

	public void Tick()
	{
		watcher.Tick();

		if (!Enabled)
			return;
		if (Project?.isSaving == true)
			return;

		// Special case to ensure the Project Object always updates,
		// because its modifiedFiles list is shared across all ResourceBase
		lock (UpdatedRefs)
		{
			// When the project object has updates, every other pending update and deletion is
			// dropped and only the project's list is kept.
			if (UpdatedRefs.ContainsKey(ProjectInfo.Current))
			{
				List<string> paths = UpdatedRefs[ProjectInfo.Current];
				UpdatedRefs.Clear();
				UpdatedRefs.Add(ProjectInfo.Current, paths);

				lock(DeletedRefs)
				{
					DeletedRefs.Clear();
				}
			}
		}

		// Send updated paths to resources
		lock ( UpdatedRefs )
		{
			if (0 < UpdatedRefs.Count)
			{
				foreach (var item in UpdatedRefs.ToList())
				{
					// Union followed by Distinct merges the new paths into the existing list
					// without duplicates, keeping their first-seen order.
					item.Key.modifiedFiles = item.Key.modifiedFiles.Union(item.Value).Distinct().ToList();
					item.Key.needsRefresh = true;
				}
				UpdatedRefs.Clear();
			}
		}
		// Send deleted paths to resources
		lock( DeletedRefs )
		{
			if (0 < DeletedRefs.Count)
			{
				foreach (var item in DeletedRefs.ToList())
				{
					item.Key.modifiedFiles = item.Key.modifiedFiles.Union(item.Value).Distinct().ToList();
					// Deleted paths also go into modifiedFiles, and the resource is marked as gone
					// from disk rather than as needing a refresh.
					item.Key.hasDisappearedFromDisk = true;
				}
				DeletedRefs.Clear();
			}
		}
	}
}
