/*
 * Static helpers that attach a resource to a GMProject or detach it, add default top-level
 * folders, close the current project and build a new project from a package. AddResourceToProject
 * is the shared entry point: it links a resource to its parent container first and to project
 * storage second, and AddDefaultFoldersToProject calls it once for each missing folder.
 * OpenNewProjectFromPackage copies a package directory and renames its .yyp. It then registers a
 * one-shot OnProjectLoaded handler before calling IDE.OpenProject, and that handler finishes setup
 * and reports the result through the callback.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;

namespace SolbeTec.ResourcesNOV23
{
	public class ProjectManager
	{
		/// <summary>
		/// Adds a specified resource into a project, linked to a specified parent
		/// AND places it in it's serializable position in the project.json
		/// Note: Will return false if the resource is already attached to a project
		/// </summary>
		public static bool AddResourceToProject(GMProject _project, ResourceBase _res, IResourceContainer _parent, bool _isNewResource = true)
		{
            // A resource already in project storage is rejected before anything changes, so adding
            // the same resource a second time returns false and leaves it where it is.
            bool success = true;
            if (_project.StorageContains(_res))
                return false;

            //NOTE// Nullable parent allowed
            // This allows for the project root to be a nullable parent
            if (_parent is { } parent && !parent.AddResource(_res))
                return false;

            // Storage is updated only after the parent has accepted the resource. A null parent
            // skips that step, so the resource is linked to the project alone.
            success = _project.AddResourceToStorage(_res, _isNewResource);

            return _res is not null && success;
		}

        /// <summary>
        /// Detaches a resource from its project's storage and lists and from its parent, then
        /// deletes it. A null project, or a parent that is not an IResourceContainer, just skips
        /// the matching removal.
        /// </summary>
        public static void RemoveResourceFromProject(ResourceBase _res)
        {
            ResourceBase res = _res;
            GMProject project = res.project;
            IResourceContainer container = res.parent as IResourceContainer;


            //remove from project, container and misc lists
            project?.RemoveResourceFromStorage(_res);
            project?.RemoveResource(_res);
            container?.RemoveResource(_res);

            // Project and container are read into locals before any removal, and Delete is called
            // last.
            res.Delete();
        }

		public static void AddDefaultFoldersToProject(GMProject _project)
		{
            var folderList = GetPrimaryResourceTypes();
            foreach (var _meta in folderList)
            {
                // The folder name is the metadata name with every "GM" removed: "GMSprite" gives
                // "Sprite" and the path "folders/Sprite.yy". A folder already at that path is
                // kept, so repeated calls add nothing new.
                var folderName = _meta.name.Replace("GM", "");
                var folderPath = "folders/" + folderName + ".yy";

                var folder = _project.Folders.Find(x => x.path == folderPath);
                if (folder is not null) 
                    continue;

                folder = new GMFolder();
                folder.name = folderName;
                // The project itself is passed as the parent container, so the project becomes the
                // parent of each new folder.
                ProjectManager.AddResourceToProject(_project, folder, _project);
            }
        }

        public static void CloseProject()
        {
            // Does nothing when no project is current. Otherwise it stops the file watcher before
            // closing and deleting the project, and clears Current last so the calls above still
            // reach it.
            if (ProjectInfo.Current != null)
            {
                ProjectInfo.Current.Watcher.StopWatching();
                ProjectInfo.CloseProject(ProjectInfo.Current);
                ProjectInfo.Current.Delete();
                ProjectInfo.Current = null;
            }
        }

        public static void OpenNewProjectFromPackage(string _packageProjectFilepath, string _destProjectFilepath, Action<GMProject> _onComplete, bool _bSendProjectOpenAnalytic = true)
        {
            //this function copies the entire contents of a package project from one directory to another, re-names the .yyp file,
            //adds default resource folders to the new .yyp project for the new assets to be added to
            //then finally opens the new project within the IDE. 
            #region
            string moveFrom;
            string moveTo;

            var srcFolder = FileIO.FolderName(_packageProjectFilepath);
            var destFolder = FileIO.FolderName(_destProjectFilepath);
            // destParentFolder is the same as destFolder, so the path opened below equals the
            // renamed .yyp path.
            var destParentFolder = destFolder;


            // Each early failure below logs a message and invokes _onComplete with null before
            // returning.
            if (FileIO.CheckFileExists(_packageProjectFilepath) == false)
            {
                Log.WriteLine(eLog.Default, "Error: source project not found: {0}", new object[] { _packageProjectFilepath });
                _onComplete?.Invoke(null);
                return;
            }

            if (FileIO.CopyFolder(srcFolder, destFolder))
            {
                var packageProjectName = Path.GetFileNameWithoutExtension(_packageProjectFilepath);
                var filteredProjectName = Path.GetFileNameWithoutExtension(_destProjectFilepath);

                // The copied .yyp still carries the package's name. For example, a package
                // "Pkg.yyp" with destination "MyGame.yyp" renames destFolder/Pkg.yyp to
                // destFolder/MyGame.yyp.
                moveFrom = Path.Combine(destFolder, $"{packageProjectName}.yyp");
                moveTo = Path.Combine(destFolder, $"{filteredProjectName}.yyp");
                var moveAndOpenFilePath = Path.Combine(destParentFolder, $"{filteredProjectName}.yyp");


                if (FileIO.MoveFile(moveFrom, moveTo))
                {
                    // Setup is deferred to a one-shot handler that is registered before the open
                    // call. It takes the project from ProjectInfo.Current, renames it and adds the
                    // default folders.
                    IDE.OnProjectLoaded.DoOnce(() =>
                    {
                        GMProject project = ProjectInfo.Current;

                        project.name = filteredProjectName;

                        AddDefaultFoldersToProject(project);

                        // MetaData is read into a local, the package keys are removed from it, and
                        // the result is assigned back through the setter.
                        var metaData = project.MetaData;
                        metaData.Remove("PackageType");
                        metaData.Remove("PackageName");
                        metaData.Remove("PackageID");
                        metaData.Remove("PackageVersion");
                        metaData.Remove("PackagePublisher");
                        project.MetaData = metaData;

                        // Tutorial projects move TutorialResources and TutorialContent under
                        // datafiles and delete three package files. This step reuses moveFrom and
                        // moveTo, overwriting the captured locals.
                        if (project.MetaData.ContainsKey("TutorialProject"))
                        {
                            moveFrom = Path.Combine(destFolder, "TutorialResources");
                            moveTo = Path.Combine(destFolder, "datafiles", "TutorialResources");
                            FileIO.MoveFolder(moveFrom, moveTo);

                            moveFrom = Path.Combine(destFolder, "TutorialContent");
                            moveTo = Path.Combine(destFolder, "datafiles", "TutorialContent");
                            FileIO.MoveFolder(moveFrom, moveTo);

                            FileIO.DeleteFile(Path.Combine(destFolder, "TutorialVersion.json"));
                            FileIO.DeleteFile(Path.Combine(destFolder, "metadata.json"));
                            FileIO.DeleteFile(Path.Combine(destFolder, "yymanifest.xml"));
                        }

                        // On success the callback is invoked only from inside the load handler,
                        // after all of the setup above.
                        _onComplete?.Invoke(project);
                    });

                    IDE.OpenProject(moveAndOpenFilePath, _bSendProjectOpenAnalytic);
                    return;
                }

                Log.WriteLine(eLog.Default, "Error: project file rename failed: {0}", new object[] { moveTo });
                _onComplete?.Invoke(null);
            }
            else
            {
                Log.WriteLine(eLog.Default, "Error: directory copy failed.");
                _onComplete?.Invoke(null);
            }
            #endregion
        }


        /// <summary>
        /// Returns a list of the primary asset types, used for default resources folder creation etc. 
        /// </summary>
        public static List<SerialiseMetaData> GetPrimaryResourceTypes()
        {
            // Keeps only metadata entries whose nameValidator is
            // CoreValidation.DefaultNameValidator; through ?. an entry that is not
            // ResourceMetaData compares as null.
            return SerialiseInfo.MetaData().Where((_meta) => (_meta as ResourceMetaData)?.nameValidator == CoreValidation.DefaultNameValidator)
                .ToList();
        }
    }
}
