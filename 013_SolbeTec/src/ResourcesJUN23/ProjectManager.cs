/*
 * Static helpers that keep a GMProject's resource storage and its folder containers in step,
 * create the default top-level folders, close the current project and build a new project from a
 * package. Creating from a package is split in two steps. The folder copy and .yyp rename happen
 * right away. Renaming the project, metadata cleanup and tutorial file moves run in a one-shot
 * IDE.OnProjectLoaded callback registered just before IDE.OpenProject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SolbeTec.ResourcesJUN23;

namespace SolbeTec.ResourcesJUN23
{
    public class ProjectManager
    {
        /// <summary>
        /// Checks storage for a duplicate first, then asks the parent to accept the resource, then
        /// adds it to storage. A null _parent skips the container step. If the parent accepts but
        /// storage refuses, false is returned with the resource still held by the parent.
        /// </summary>
        public static bool AddResourceToProject(GMProject _project, ResourceBase _res, IResourceContainer _parent, bool _isNewResource = true)
        {
            bool resourceAdded = true;

            if (_project.StorageContains(_res))
            {
                return false;
            }

            if (_parent != null && !_parent.AddResource(_res))
            {
                return false;
            }

            resourceAdded = _project.AddResourceToStorage(_res, _isNewResource);

            return ((_res != null) && resourceAdded);
        }

        public static void RemoveResourceFromProject(ResourceBase _res)
        {
            // Project and parent may each be null and are then skipped; Delete runs on the
            // resource regardless.
            GMProject project = _res.project;
            IResourceContainer parent = _res.parent as IResourceContainer;

            project?.RemoveResourceFromStorage(_res, false);
            project?.RemoveResource(_res);
            parent?.RemoveResource(_res);
            _res.Delete();
        }

        /// <summary>
        /// Folder names come from each primary resource type name with every "GM" removed: a type
        /// named GMRoom becomes Room and is looked up as folders/Room.yy. A folder is created, with
        /// the project as its parent, only when no folder with that path exists, so repeated calls
        /// add nothing.
        /// </summary>
        public static void AddDefaultFoldersToProject(GMProject _project)
        {
            List<SerialiseMetaData> metas = GetPrimaryResourceTypes();
            for (int i = 0; i < metas.Count; i++)
            {
                string folderName = metas[i].name.Replace("GM", "");
                GMFolder folder = _project.Folders.Find(x => x.path == "folders/" + folderName + ".yy");
                if (folder == null)
                {
                    folder = new GMFolder();
                    folder.name = folderName;

                    ProjectManager.AddResourceToProject(_project, folder, _project, true);
                }
            }
        }

        /// <summary>
        /// The file watcher is stopped before the project is closed and deleted, and Current is
        /// cleared last. With no current project nothing happens.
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
        /// Copies the whole folder holding the package .yyp into the destination folder, then
        /// renames the copied .yyp to the destination name. For example, pkg/Demo/Demo.yyp and
        /// work/Game/Game.yyp copy pkg/Demo into work/Game and move work/Game/Demo.yyp to
        /// work/Game/Game.yyp. Every failure before the project is opened is logged and calls
        /// _onComplete with null.
        /// </summary>
        public static void OpenNewProjectFromPackage(string _packageProjectFilepath, string _destProjectFilepath, Action<GMProject> _onComplete, bool _bSendProjectOpenAnalytic = true)
        {
            string packageFolder = FileIO.FolderName(_packageProjectFilepath);
            string destFolder = FileIO.FolderName(_destProjectFilepath);

            string oldpath = destFolder;

            if (!FileIO.CheckFileExists(_packageProjectFilepath))
            {
                Log.WriteLine(eLog.Default, "Error: source project not found: {0}", _packageProjectFilepath);
                _onComplete?.Invoke(null);
                return;
            }

            if (FileIO.CopyFolder(packageFolder, destFolder))
            {
                string packageProjectName = Path.GetFileNameWithoutExtension(_packageProjectFilepath);
                string newProjectName = Path.GetFileNameWithoutExtension(_destProjectFilepath);

                string sourceName = Path.Combine(destFolder, packageProjectName + ".yyp");
                string destName = Path.Combine(destFolder, newProjectName + ".yyp");
                string projectFile = Path.Combine(oldpath, newProjectName + ".yyp");
                if (FileIO.MoveFile(sourceName, destName))
                {
                    // Registered before OpenProject so it is already in place when loading
                    // finishes. It works on whatever ProjectInfo.Current is at that point.
                    IDE.OnProjectLoaded.DoOnce(() =>
                    {
                        GMProject project = ProjectInfo.Current;
                        project.name = newProjectName;
                        AddDefaultFoldersToProject(project);
                        ResourceDictionary<string, string> metadata = project.MetaData;
                        // Strips the package identity keys, then assigns the dictionary back
                        // through the MetaData property.
                        metadata.Remove("PackageType");
                        metadata.Remove("PackageName");
                        metadata.Remove("PackageID");
                        metadata.Remove("PackageVersion");
                        metadata.Remove("PackagePublisher");
                        project.MetaData = metadata;

                        // Tutorial content folders move under datafiles and three top-level files
                        // are deleted. The results are ignored, so a missing item is simply
                        // skipped.
                        if (project.MetaData.ContainsKey("TutorialProject"))
                        {
                            sourceName = Path.Combine(destFolder, "TutorialResources");
                            destName = Path.Combine(destFolder, "datafiles", "TutorialResources");

                            FileIO.MoveFolder(sourceName, destName);

                            sourceName = Path.Combine(destFolder, "TutorialContent");
                            destName = Path.Combine(destFolder, "datafiles", "TutorialContent");

                            FileIO.MoveFolder(sourceName, destName);

                            FileIO.DeleteFile(Path.Combine(destFolder, "TutorialVersion.json"));
                            FileIO.DeleteFile(Path.Combine(destFolder, "metadata.json"));
                            FileIO.DeleteFile(Path.Combine(destFolder, "yymanifest.xml"));
                        }

                        _onComplete?.Invoke(project);
                    });
                    IDE.OpenProject(projectFile, _bSendProjectOpenAnalytic);
                }
                else
                {
                    Log.WriteLine(eLog.Default, "Error: project file rename failed: {0}", destName);
                    _onComplete?.Invoke(null);
                }
            }
            else
            {
                Log.WriteLine(eLog.Default, "Error: directory copy failed.");
                _onComplete?.Invoke(null);
            }
        }

        /// <summary>
        /// Keeps the serialisation entries that are ResourceMetaData and whose nameValidator equals
        /// CoreValidation.DefaultNameValidator. The list order follows SerialiseInfo.MetaData().
        /// </summary>
        public static List<SerialiseMetaData> GetPrimaryResourceTypes()
        {
            List<SerialiseMetaData> metas = SerialiseInfo.MetaData();
            List<SerialiseMetaData> resourceTypes = metas.Where(_meta =>
            {
                var casted = _meta as ResourceMetaData;
                return casted?.nameValidator == CoreValidation.DefaultNameValidator;
            }).ToList();

            return resourceTypes;
        }
    }
}
