using System;
using SolbeTec.Core.Utils;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
    public class ProjectManager
    {
		/// <summary>The project open in the IDE (null when none is).</summary>
		public static GMProject Current => ProjectInfo.Current;

		/// <summary>Whether the open project, or a resource of it, has changes not yet written.</summary>
		public static bool NeedsSave()
		{
			var project = Current;
			return project != null && (project.isDirty || project.resources.Any(_weight => _weight?.id?.isDirty == true));
		}

		/// <summary>
		/// Writes the whole project (every resource), waiting for the write; then _onComplete gets the project and
		/// whether it was written. _relocatedFrom names the folder the project was saved from when it moved.
		/// </summary>
		public static void FullSaveProject(GMProject _project, Action<GMProject, bool, Exception> _onComplete, string _relocatedFrom = "")
		{
			bool done = false, success = false;
			// A project saved to a new place takes its resources' files (code, images...) from where it was.
			if (!string.IsNullOrEmpty(_relocatedFrom) && _relocatedFrom != _project.pathToProjectFolder)
				_project.CopyResourceFilesFrom(_relocatedFrom);
			_project.FullSave(_res => { success = true; done = true; }, null, _res => { done = true; });
			while (!done)
			{
				System.Threading.Thread.Sleep(1);
			}
			_onComplete?.Invoke(_project, success, null);
		}

		/// <summary>
		/// Refuses a resource already in storage, or one the parent rejects. A rejection by the
		/// parent means storage is never touched.
		/// </summary>
		public static bool AddResourceToProject(GMProject _project, ResourceBase _res, IResourceContainer _parent, bool _isNewResource = true)
			=> AddResourceToProject(_project, _res, _parent, _isNewResource, _isNewResource);

		/// <summary>The same, _isRandom: whether the resource is given the next sort place in its list.</summary>
		public static bool AddResourceToProject(GMProject _project, ResourceBase _res, IResourceContainer _parent, bool _isNewResource, bool _isRandom)
		{
			bool AddedToStorage;
			if (_project.StorageContains(_res))
			{
				return false;
			}
			if (_parent != null && _parent.AddResource(_res) == false)
			{
				return false;
			}

			AddedToStorage = _project.AddResourceToStorage(_res, _isRandom);
			return _res != null && AddedToStorage;
		}

		/// <summary>
		/// Storage entries are removed before the parent link is cut, and Delete runs last, after
		/// every reference has gone.
		/// </summary>
		public static void RemoveResourceFromProject(ResourceBase _res)
		{
			ResourceBase resource = _res;
			GMProject project = resource.project;
			IResourceContainer parent = resource.parent as IResourceContainer;
			project?.RemoveResourceFromStorage(_res, false);
			project?.RemoveResource(_res);

			parent?.RemoveResource(_res);
			resource.Delete();
        }


		/// <summary>Gives the project a folder for each primary resource type; returns the folder of each type.</summary>
		public static Dictionary<Type, IResourceContainer> AddDefaultFoldersToProject(GMProject _project)
		{
			var folders = new Dictionary<Type, IResourceContainer>();
			var resourceTypes = GetPrimaryResourceTypes();
			foreach(var resType in resourceTypes)
			{
				// Folder names strip every "GM" in the type name. Existing folders are found by
				// their folders/{name}.yy path, so an existing folder is not duplicated.
				var folderName = resType.name.Replace("GM", "");
				var folder = _project.Folders.Find(x => x.path == $"folders/{folderName}.yy");
				if(folder != null)
				{
					folders[resType.type] = folder;
					continue;
				}
				folder = new GMFolder();
				folder.name = folderName;
				AddResourceToProject(_project, folder, _project, true);
				folders[resType.type] = folder;
			}
			return folders;
		}

		/// <summary>Moves the resource into _container (which takes it from the one it was in).</summary>
		public static void MoveResource(ResourceBase _res, IResourceContainer _container)
		{
			_container.AddResource(_res);
		}

		/// <summary>
		/// Stops the watcher before closing, so file events are not raised for a project that is
		/// closing.
		/// </summary>
		public static void CloseProject()
		{
			if (ProjectInfo.Current != null)
			{
				ProjectInfo.Current.Watcher.StopWatching();
				ProjectInfo.CloseProject(ProjectInfo.Current);
				ProjectInfo.Current.Delete();
				ProjectInfo.Current = null;
			}
		}

		/// <summary>
		/// _onComplete always receives null on a failure before the open starts. Otherwise it
		/// receives the loaded project.
		/// </summary>
		public static void OpenNewProjectFromPackage(string _packageProjectFilepath, string _destProjectFilepath, Action<GMProject> _onComplete, bool _bSendProjectOpenAnalytic=true)
		{
			var packProjectFolder = FileIO.FolderName(_packageProjectFilepath);
			var destFolder = FileIO.FolderName(_destProjectFilepath);
			var destProjectFolder = destFolder;

			// Cannot find project
			if(!FileIO.CheckFileExists(_packageProjectFilepath))
			{
				Log.WriteLine(eLog.Default, "Error: source project not found: {0}", _packageProjectFilepath);


                _onComplete?.Invoke(null);

				return;
			}

			// Start copying the files, but skip the yyp. Temporarily.
			if (FileIO.CopyFolder(packProjectFolder, destFolder) == false)
			{
				Log.WriteLine(eLog.Default, "Error: directory copy failed.");


                _onComplete?.Invoke(null);

				return;
			}

			string packageProjectName = System.IO.Path.GetFileNameWithoutExtension(_packageProjectFilepath);
			string newProjectName = System.IO.Path.GetFileNameWithoutExtension(_destProjectFilepath);

			// Rename copied yyp
			var yypFromPath = System.IO.Path.Combine(destFolder, packageProjectName + ".yyp");
			var yypToPath = System.IO.Path.Combine(destFolder, newProjectName + ".yyp");
			// destProjectFolder equals destFolder, so this is the same path as yypToPath.
			var destProjPath = System.IO.Path.Combine(destProjectFolder, newProjectName + ".yyp");

			if (FileIO.MoveFile( yypFromPath, yypToPath) == false)
			{
				Log.WriteLine(eLog.Default, "Error: project file rename failed: {0}", yypToPath);

                _onComplete?.Invoke(null);

				return;
			}

			// Shift the open call to the main thread, move any package data folders on the event and continue
			void LoadCallback(IDE.ProjectLoadedMessage _message)
			{
				var proj = ProjectInfo.Current;
				proj.name = newProjectName;

				AddDefaultFoldersToProject(proj);
				ResourceDictionary<string, string> metaData = proj.MetaData;
				// Strips package identity so the copy is treated as an ordinary project.
				metaData.Remove("PackageType");
				metaData.Remove("PackageName");
				metaData.Remove("PackageID");
				metaData.Remove("PackageVersion");
				metaData.Remove("PackagePublisher");

				proj.MetaData = metaData;

				if (proj.MetaData.ContainsKey("TutorialProject"))
				{
					string tutorialResourceSourcePath = System.IO.Path.Combine(destFolder, "TutorialResources");
					string tutorialResourceDestPath = System.IO.Path.Combine(destFolder, "datafiles", "TutorialResources");

					FileIO.MoveFolder(tutorialResourceSourcePath, tutorialResourceDestPath);

					string tutorialContentSourcePath = System.IO.Path.Combine(destFolder, "TutorialContent");
					string tutorialContentDestPath = System.IO.Path.Combine(destFolder, "datafiles", "TutorialContent");

					FileIO.MoveFolder(tutorialContentSourcePath, tutorialContentDestPath);

					// Delete tutorial artifacts
					FileIO.DeleteFile(System.IO.Path.Combine(destFolder, "TutorialVersion.json"));
					FileIO.DeleteFile(System.IO.Path.Combine(destFolder, "metadata.json"));
					FileIO.DeleteFile(System.IO.Path.Combine(destFolder, "yymanifest.xml"));
				}


				_onComplete?.Invoke(proj);
			}
				
			// The callback is registered before the open starts, so that a load event raised
			// during OpenProject is not missed.
			IDE.OnProjectLoaded.DoOnce(LoadCallback);
			IDE.OpenProject(destProjPath, _bSendProjectOpenAnalytic ? "open_project" : null);
		}

		public static List<SerialiseMetaData> GetPrimaryResourceTypes()
		{
			// Primary resource types are those whose metadata uses the default name validator.
			return SerialiseInfo.MetaData().Where((SerialiseMetaData _meta) => ((_meta as ResourceMetaData)?.nameValidator == CoreValidation.DefaultNameValidator)).ToList();
		}
	}
}
