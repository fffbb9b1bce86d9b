/*
 * Adds, removes and sets up project resources, and opens a new project copied from a package
 * folder. AddResourceToProject refuses a resource that is already stored or that the parent
 * declines, and only then stores it; AddDefaultFoldersToProject uses it for one folder per primary
 * resource type. OpenNewProjectFromPackage copies the folder, renames the .yyp and queues a
 * one-shot load handler that cleans up the package metadata before opening the project. Its three
 * early failures each log and pass null to the callback.
 */
using System.IO;
using System.Runtime.Serialization;

namespace SolbeTec.Resources;

public class ProjectManager
{
	public static bool AddResourceToProject(GMProject _project, ResourceBase _res, IResourceContainer _parent, bool _isNewResource = true)
	{
		bool result = true;
		if (_project.StorageContains(_res))
			return false;
		if (_parent != null)
		{
			if (!_parent.AddResource(_res))
				return false;
		}
		result = _project.AddResourceToStorage(_res, _isNewResource, true);
		return _res != null && result;
	}

	/// <summary>
	/// Project and parent may be null and are then skipped, but Delete always runs.
	/// </summary>
	public static void RemoveResourceFromProject(ResourceBase _res)
	{
		GMProject proj = _res.project;
		IResourceContainer parent = _res.parent as IResourceContainer;
		proj?.RemoveResourceFromStorage(_res, false);
		proj?.RemoveResource(_res);
		parent?.RemoveResource(_res);
		_res.Delete();
	}

	public static void AddDefaultFoldersToProject(GMProject _project)
	{
		var defaultFolders = GetPrimaryResourceTypes();
		foreach (var folder in defaultFolders)
		{
			// Example: GMSprite becomes Sprite, which is looked up as folders/Sprite.yy.
			var folderName = folder.name.Replace("GM", "");
			var defaultFolder = _project.Folders.Find(x => x.path == "folders/" + folderName + ".yy");
			if (defaultFolder == null)
			{
				defaultFolder = new GMFolder();
				defaultFolder.name = folderName;
				AddResourceToProject(_project, defaultFolder, _project);
			}
		}
	}

	public static void CloseProject()
	{
		if (ProjectInfo.Current != null)
		{
			// The order is: stop the watcher, close, delete, then clear Current.
			ProjectInfo.Current.Watcher.StopWatching();
			ProjectInfo.CloseProject(ProjectInfo.Current);
			ProjectInfo.Current.Delete();
			ProjectInfo.Current = null;
		}
	}

	public static void OpenNewProjectFromPackage(string _packageProjectFilepath, string _destProjectFilepath, Action<GMProject> _onComplete, bool _bSendProjectOpenAnalytic = true)
	{

		string origFolder = FileIO.FolderName(_packageProjectFilepath);
		string destFolder = FileIO.FolderName(_destProjectFilepath);
		// parentFolder equals destFolder, so destYYP is the same path as the rename target.
		string parentFolder = destFolder;

		if (!FileIO.CheckFileExists(_packageProjectFilepath))
		{
			Log.WriteLine(eLog.Default, "Error: source project not found: {0}", _packageProjectFilepath);
			_onComplete?.Invoke(null);
			return;
		}

		if (FileIO.CopyFolder(origFolder, destFolder, null))
		{
			string origProjName = Path.GetFileNameWithoutExtension(_packageProjectFilepath);
			string toName = Path.GetFileNameWithoutExtension(_destProjectFilepath);

			// Example: package pkg/Demo.yyp with destination work/MyGame.yyp copies pkg into work,
			// then renames work/Demo.yyp to work/MyGame.yyp.
			string from = Path.Combine(destFolder, origProjName + ".yyp");
			string to = Path.Combine(destFolder, toName + ".yyp");
			
			string destYYP = Path.Combine(parentFolder, toName + ".yyp");
			if (FileIO.MoveFile(from, to))
			{
				// The handler is registered before OpenProject, so it runs once on the next load
				// and reads the freshly opened project from ProjectInfo.Current.
				IDE.OnProjectLoaded.DoOnce(() => {
					GMProject proj = ProjectInfo.Current;
					proj.name = toName;
					AddDefaultFoldersToProject(proj);
					var md = proj.MetaData;
					md.Remove("PackageType");
					md.Remove("PackageName");
					md.Remove("PackageID");
					md.Remove("PackageVersion");
					md.Remove("PackagePublisher");
					// The edited map is assigned back through the property.
					proj.MetaData = md;

					// Tutorial projects move both folders under datafiles and delete three package
					// files.
					if (proj.MetaData.ContainsKey("TutorialProject"))
					{
						from = Path.Combine(destFolder, "TutorialResources");
						to = Path.Combine(destFolder, "datafiles", "TutorialResources");
						FileIO.MoveFolder(from, to);

						from = Path.Combine(destFolder, "TutorialContent");
						to = Path.Combine(destFolder, "datafiles", "TutorialContent");
						FileIO.MoveFolder(from, to);

						FileIO.DeleteFile(Path.Combine(destFolder, "TutorialVersion.json"));
						FileIO.DeleteFile(Path.Combine(destFolder, "metadata.json"));
						FileIO.DeleteFile(Path.Combine(destFolder, "yymanifest.xml"));
					}
					_onComplete?.Invoke(proj);
				});

				// If the .yyp rename fails, _onComplete is invoked with null.
				IDE.OpenProject(destYYP, _bSendProjectOpenAnalytic);
			}
			else
			{
				Log.WriteLine(eLog.Default, "Error: project file rename failed.");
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
		// Keeps metadata whose name validator is the default delegate; entries that are not
		// ResourceMetaData give null and drop out.
		return SerialiseInfo.MetaData()
				.Where(_meta => (_meta as ResourceMetaData)?.nameValidator == (ValidateResourceName)CoreValidation.DefaultNameValidator)
				.ToList();
	}
}

/// <summary>
/// Serialisation shape of a package's metadata.json, with the property names as keys.
/// </summary>
[DataContract]
class PackageMetaData
{
	public const string Filename = "metadata.json";
	
	[DataMember] public string package_id { get; set; }
	[DataMember] public string display_name { get; set; }
	[DataMember] public string version { get; set; }
	[DataMember] public string package_type { get; set; }
	[DataMember] public string ide_version { get; set; }
	
}
