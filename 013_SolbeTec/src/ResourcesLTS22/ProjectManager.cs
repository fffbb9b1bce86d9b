using System.Linq;
using System.Collections.Generic;
using System;
using System.IO;

namespace SolbeTec.ResourcesLTS22
{
	public class ProjectManager
	{
		public static bool AddResourceToProject(GMProject _project, ResourceBase _res, IResourceContainer _parent, bool _isNewResource = true)
		{
			bool success = true;
			// The storage check comes before the folder add, so that a resource already in storage
			// is never placed in a folder.
			if (_project.StorageContains(_res)) //New resource ID must be unique before its added to a group!
			{
				return false;
			}

			// Add resource to folder
			if (_parent != null && !_parent.AddResource(_res))
			{
				return false;
			}

			success = _project.AddResourceToStorage(_res, _isNewResource);

			return _res != null && success;
		}

		public static void RemoveResourceFromProject(ResourceBase _res)
		{
			// Throws if _res is null. The project and the container are captured before the
			// resource is deleted.
			ResourceBase item = _res as ResourceBase;
			var proj = item.project;
			var resourceContainer = item.parent as IResourceContainer;

			proj?.RemoveResourceFromStorage(_res);

			proj?.RemoveResource(_res);
			resourceContainer?.RemoveResource(_res);
			item.Delete();
		}

		public static void AddDefaultFoldersToProject(GMProject _project)
		{
			var primaryResources = GetPrimaryResourceTypes();
			foreach (var sMeta in primaryResources)
			{
				// Folder names drop every "GM" and are matched by their path "folders/<name>.yy".
				// Existing folders are left untouched.
				var folderName = sMeta.name.Replace("GM", "");
				var folder = _project.Folders.Find(x => x.path == "folders/" + folderName + ".yy");
				if (folder == null)
				{
					folder = new GMFolder();
					folder.name = folderName;
					ProjectManager.AddResourceToProject(_project, folder, _project, true);
				}
			}
		}

		public static void CloseProject()
		{
			if (ProjectInfo.Current != null)
			{
				ProjectInfo.Current.Watcher.StopWatching();
				ProjectInfo.CloseProject(ProjectInfo.Current);
				// Delete is still called through Current, so Current is cleared only after it has
				// been closed and deleted.
				ProjectInfo.Current.Delete();
				ProjectInfo.Current = null;
			}
		}

		public static void OpenNewProjectFromPackage(string _packageProjectFilepath, string _destProjectFilepath, Action<GMProject> _onComplete, bool _bSendProjectOpenAnalytic = true)
		{
			var source = FileIO.FolderName(_packageProjectFilepath);
			var packageName = Path.GetFileNameWithoutExtension(_packageProjectFilepath);
			var destFolder = FileIO.FolderName(_destProjectFilepath);
			var destinationRoot = destFolder;

			if (!FileIO.CheckFileExists(_packageProjectFilepath))
			{
				Log.WriteLine(eLog.Default, "Error: source project not found: {0}", _packageProjectFilepath);
				_onComplete?.Invoke(null);
				return;
			}

			// The whole package folder is copied, and then its .yyp file is renamed to match the
			// destination file name.
			if (FileIO.CopyFolder(source, destFolder))
			{
				var newProjectName = Path.GetFileNameWithoutExtension(_destProjectFilepath);
				var yypFrom = Path.Combine(destFolder, packageName + ".yyp");
				var yypTo = Path.Combine(destFolder, newProjectName + ".yyp");
				var destProjectFilepath = Path.Combine(destinationRoot, newProjectName + ".yyp");
				// If the rename fails, the project is not opened and _onComplete is invoked with null.
				if (FileIO.MoveFile(yypFrom, yypTo))
				{
					// The setup is registered before OpenProject, so that it runs once when the
					// project has finished loading.
					IDE.OnProjectLoaded.DoOnce(() =>
					{
						var project = ProjectInfo.Current;
						project.name = newProjectName;
						ProjectManager.AddDefaultFoldersToProject(project);

						//Clean up the project file now we don't need any of the fields that are only used for the launcher
						//Tutorial Version is a special case, as we want to keep track of it
						ResourceDictionary<string, string> metaData = project.MetaData;
						// Package metadata is removed and then assigned back, so that the project
						// sees the change.
						metaData.Remove("PackageType");
						metaData.Remove("PackageName");
						metaData.Remove("PackageID");
						metaData.Remove("PackageVersion");
						metaData.Remove("PackagePublisher");
						project.MetaData = metaData;

						//Clean up any fields only valid for tutorials
						if (project.MetaData.ContainsKey("TutorialProject"))
						{
							//The datafiles are part of the project but the IDE currently doesn't know about them
							//ie they're in the root directory of the project, so move them to the datafiles dir of the project
							yypFrom = Path.Combine(destFolder, "TutorialResources");
							yypTo = Path.Combine(destFolder, "datafiles", "TutorialResources");
							FileIO.MoveFolder(yypFrom, yypTo);

							yypFrom = Path.Combine(destFolder, "TutorialContent");
							yypTo = Path.Combine(destFolder, "datafiles", "TutorialContent");
							FileIO.MoveFolder(yypFrom, yypTo);


							//Delete the metadata and manifest as they're not relevant to a saved project
							FileIO.DeleteFile(Path.Combine(destFolder, "TutorialVersion.json"));
							FileIO.DeleteFile(Path.Combine(destFolder, "metadata.json"));
							FileIO.DeleteFile(Path.Combine(destFolder, "yymanifest.xml"));
						}

						_onComplete?.Invoke(project);
					});

					IDE.OpenProject(destProjectFilepath, _bSendProjectOpenAnalytic);
				}
				else
				{
					Log.WriteLine(eLog.Default, "Error: project file rename failed: {0}", yypTo);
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
			// Only resource types that use the default name validator count as primary types. Each
			// of these gets a default folder.
			return SerialiseInfo.MetaData()
				.Where(_meta => _meta is ResourceMetaData res && res.nameValidator == CoreValidation.DefaultNameValidator)
				.ToList();
		}
	}
}
