using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Inspector23;
using System.IO;

namespace SolbeTec.ResourcesAUG23
{
	/// <summary>
	/// Provides functions for all things regarding GMProject.
	/// You should ideally use the earliest function possible named AddToProject
	/// and then call Set on the result. This allows you to handle error checking
	/// in one step, such as save to disk if the function succeeds, or log errors if fails.
	/// </summary>
	public class ProjectManager
	{
		/// <summary>
		/// Creates a new GMResource of type TResource, adding it to <see cref="GMProject"/> _project.
		/// </summary>
		/// <param name="_project">GMProject to add <see cref="GMResource"/>_ to.</param>
		/// <param name="_res">The <see cref="GMResource"/> you wish to manage.</param>
		/// <param name="_parent">
		/// The parent folder to add this resource to immediately.
		/// <remarks>Valid resource parents will be type GMIResourceContainer.</remarks>
		/// </param>
		/// <param name="_isNewResource">Whether to add this as a new resource or an existing resource.</param>
		public static bool AddResourceToProject(GMProject _project, ResourceBase _res, IResourceContainer _parent, bool _isNewResource = true)
		{
			bool didAddResourceToStorageSuccessfully = true;
			
			// A resource already in storage is rejected before the parent is touched.
			if (_project.StorageContains(_res))
				return false;

			// If the parent accepts the resource but storage then fails, the resource stays in the
			// parent while false is returned.
			if (_parent is not null)
				if (!_parent.AddResource(_res))
					return false;
				
			didAddResourceToStorageSuccessfully = _project.AddResourceToStorage(_res, _isNewResource);

			return _res is not null && didAddResourceToStorageSuccessfully;
		}
		
		/// <summary>
		/// Removes a GMResource from its project, parent container, deletes the yy and yyp file it represents.
		/// </summary>
		/// <param name="_res">
		/// The resource to clean up.
		/// <remarks>Will also dispose of its accompanying yy file.</remarks>
		/// </param>
		public static void RemoveResourceFromProject(ResourceBase _res)
		{
			var project = _res.project;
			var parent = _res.parent as IResourceContainer;

			if (project is not null)
			{
				// Removed from storage, the project and its parent before Delete, so no container
				// still lists a deleted resource.
				project.RemoveResourceFromStorage(_res, false);
				project.RemoveResource(_res);
			}

			if (parent is not null)
				parent.RemoveResource(_res);
			
			_res.Delete();
		}
		
		/// <summary>
		/// Creates a set of default folders in the asset tree based on resource category.
		/// </summary>
		public static void AddDefaultFoldersToProject(GMProject _project)
		{
			foreach (var meta in GetPrimaryResourceTypes())
			{
				// Folder name is the metadata name with every "GM" removed; existing folders are
				// matched by path so repeat calls add nothing.
				var folderName = meta.name.Replace("GM", "");
				
				var folder = _project.Folders.Find(x => x.path == $"folders/{folderName}.yy");
				if (folder == null)
				{
					folder = new GMFolder();
					folder.name = folderName;
					AddResourceToProject(_project, folder, _project);
				}
			}
		}
		
		public static void CloseProject()
		{
			if (ProjectInfo.Current != null)
			{
				ProjectInfo.Current.Watcher.StopWatching();
				// Current is deleted and cleared after closing; the watcher is stopped first so it
				// does not react to the teardown.
				ProjectInfo.CloseProject(ProjectInfo.Current);
				ProjectInfo.Current.Delete();
				ProjectInfo.Current = null;
			}
		}

		// Take all resources in the package project and open it, removing all package specific files.
		public static void OpenNewProjectFromPackage(string _packageProjectFilepath, string _destProjectFilepath, Action<GMProject> _onComplete, bool _bSendProjectOpenAnalytic = true)
		{
			var sourceProjectDir = FileIO.FolderName(_packageProjectFilepath);
			var destFolder = FileIO.FolderName(_destProjectFilepath);
			var destProjectDir = destFolder;
	
			if (!FileIO.CheckFileExists(_packageProjectFilepath))
			{
				Log.WriteLine(eLog.Default, "Error: source project not found: {0}", _packageProjectFilepath);
				_onComplete?.Invoke(null);
				return;
			}
	
			// The whole package folder is copied to the destination before the project file is
			// renamed to the new project name.
			bool copySuccess = FileIO.CopyFolder(sourceProjectDir, destFolder, null);
			if (copySuccess)
			{
				var sourceProjectName = Path.GetFileNameWithoutExtension(_packageProjectFilepath);
				var newProjectName = Path.GetFileNameWithoutExtension(_destProjectFilepath);

				var sourceProjectFilepath = Path.Combine(destFolder, sourceProjectName + ".yyp");
				var destProjectFilepath = Path.Combine(destFolder, newProjectName + ".yyp");
				
				var projFilePath = Path.Combine(destProjectDir, newProjectName + ".yyp");
				// If the move fails it is logged and _onComplete is called with null.
				bool moveSuccess = FileIO.MoveFile(sourceProjectFilepath, destProjectFilepath);
				if (moveSuccess)
				{
					// Runs once after the project has loaded, since the metadata and folders only
					// exist on the loaded project.
					IDE.OnProjectLoaded.DoOnce(() =>
					{
						var project = ProjectInfo.Current;
						project.name = newProjectName;
		
						// Need to add in the default Resource Folders
						// otherwise, we get duplicate default folders when we call IDE.NewResourceFolder
						// which is also checking existing resources to update the model/view hierarchies
		
						ProjectManager.AddDefaultFoldersToProject(project);

						var projectMetaData = project.MetaData;
						projectMetaData.Remove("PackageType");
						projectMetaData.Remove("PackageName");
						projectMetaData.Remove("PackageID");
						projectMetaData.Remove("PackageVersion");
						projectMetaData.Remove("PackagePublisher");
						// Reassigned so the setter sees the edited metadata.
						project.MetaData = projectMetaData;

						// Fancy stuff for tutorials
						if (project.MetaData.ContainsKey("TutorialProject"))
						{
							sourceProjectFilepath = Path.Combine(destFolder, "TutorialResources");
							destProjectFilepath = Path.Combine(destFolder, "datafiles", "TutorialResources");
							FileIO.MoveFolder(sourceProjectFilepath, destProjectFilepath);
			
							sourceProjectFilepath = Path.Combine(destFolder, "TutorialContent");
							destProjectFilepath = Path.Combine(destFolder, "datafiles", "TutorialContent");
							FileIO.MoveFolder(sourceProjectFilepath, destProjectFilepath);
			
							FileIO.DeleteFile(Path.Combine(destFolder, "TutorialVersion.json"));
							FileIO.DeleteFile(Path.Combine(destFolder, "metadata.json"));
							FileIO.DeleteFile(Path.Combine(destFolder, "yymanifest.xml"));
						}
		
						_onComplete?.Invoke(project);
					});
					
					IDE.OpenProject(projFilePath, _bSendProjectOpenAnalytic);
				}
				else
				{
					Log.WriteLine(eLog.Default, "Error: project file rename failed: {0}", destProjectFilepath);
					_onComplete?.Invoke(null);
				}
			}
			else
			{
				Log.WriteLine(eLog.Default, "Error: directory copy failed.");
				_onComplete?.Invoke(null);
			}
							
		}
		
		public static List<SerialiseMetaData> GetPrimaryResourceTypes()
		{
			// Primary resource types have their name validator pointing to the core one specifically

			var metaDatas = SerialiseInfo.MetaData().Where(_meta => ((_meta as ResourceMetaData)?.nameValidator == CoreValidation.DefaultNameValidator)).ToList();
			return metaDatas;
		}
	}
}
