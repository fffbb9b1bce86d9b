/*
 * Keeps one project's whole resource model in memory and moves it to and from disk. Main resources
 * sit in the weighted resources list, the storage list, a by-type index and a name lookup.
 * Folders, audio groups, texture groups, included files and library emitters each live in their
 * own list. AddResourceToStorage and RemoveResourceFromStorage keep all of these in step, while
 * AddResource and RemoveResource handle parenting. Load and Save both drive the shared
 * mLoadSaveState through Begin, Resources, Patchup, End and Stopped. Save refuses to start unless
 * that state is Stopped, so only one load or save runs at a time. References read during load are
 * recorded per file and name by AddIdReferenceLink, then resolved later by PatchReferences. The
 * same patching serves ImportResources, which moves resources in from another project. The
 * room-order tree and the build-configuration tree are edited here as well.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.IO;
using System.Linq;
using SolbeTec.ResourcesAUG23.FastSerialisation;
using GMSCLibrary23;
using SolbeTec.ResourcesAUG23.Templates;



namespace SolbeTec.ResourcesAUG23
{
    /// <summary>
    /// Root resource of a project: it is itself a ResourceBase and also the IResourceContainer that
    /// top-level resources and folders are parented to.
    /// </summary>
    [DataContract]
    public class GMProject : ResourceBase, IResourceContainer
    {
        /// <summary>
        /// Weighted list of the main resources. SaveProjectFileWithoutExceptionHandling copies each
        /// resource's sortOrder into order before writing, and CopyOrderToInnerSortOrder copies it
        /// back the other way.
        /// </summary>
        [DataMember]
        [UndoDisable]
        public ResourceList<ResourceWeight> resources = new ResourceList<ResourceWeight>();

        /// <summary>
        /// Has no DataMember, so it is not part of the data contract. It is filled by
        /// AddResourceToStorage when option resources, queued by AddOptions, are loaded from their
        /// own files.
        /// </summary>
        public ResourceList<GMOptionsBase> Options = new ResourceList<GMOptionsBase>();

        [DataMember]
        public ResourceList<GMFolder> Folders { get; set; } = new ResourceList<GMFolder>();

        [DataMember]
        public ResourceList<GMAudioGroup> AudioGroups { get; set; } = new ResourceList<GMAudioGroup>();
        [DataMember]
        public ResourceList<GMTextureGroup> TextureGroups { get; set; } = new ResourceList<GMTextureGroup>();
        [DataMember]
        public ResourceList<GMIncludedFile> IncludedFiles { get; set; } = new ResourceList<GMIncludedFile>();
        /// <summary>
        /// Written through ResourceLinkListConverter, so the project file holds links to the
        /// emitters rather than their full contents.
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(ResourceLinkListConverter<GMPSEmitter>))]
        [GMSCSymbolicLink(typeof(List<ResourceSymbolicLink>))]
        public ResourceList<GMPSEmitter> LibraryEmitters { get; set; } = new ResourceList<GMPSEmitter>();

        /// <summary>
        /// Name of the folder for included files. GetResource maps it to the project itself, and
        /// SaveUpdate copies this folder from mSaveFrom.
        /// </summary>
        public const string DataFilesDir = "datafiles";
        public const string DefaultConfigName = @"Default";
        
		/// <summary>
		/// Root of the build-configuration tree. Every config lookup below starts from here through
		/// the configs property, and the root's name can be neither deleted nor renamed.
		/// </summary>
		GMProjectConfig mConfigs = new GMProjectConfig();
        bool mIsEcma;
		/// <summary>
		/// Readonly and created with the project. Save, import and resource saves wrap their own
		/// file writes in IgnoreResource and UnignoreResource calls on it.
		/// </summary>
		public readonly ProjectFileWatcher Watcher = new ProjectFileWatcher();

        /// <summary>
        /// Used by SaveAs. Any exception from writing is logged and turned into false, so callers
        /// get a plain success flag.
        /// </summary>
        private bool SaveProjectFile(string projectDir)
        {
            try
            {
                SaveProjectFileWithoutExceptionHandling(projectDir);
                return true;
            }
            catch (Exception LocalException)
            {
                MessageIO.ShowDebugInfo("SaveProjectFile Exception:" + LocalException.Message);
                return false;
            }
        }

        /// <summary>
        /// Exceptions are left to propagate because SaveUpdate calls this directly and relies on
        /// its own catch to report the failure.
        /// </summary>
        private void SaveProjectFileWithoutExceptionHandling(string projectDir)
        {
            // Sort orders are copied into the serialised order fields first, so both files below
            // reflect the current ordering.
            foreach (ResourceWeight sResourceWeight in resources)
            {
                sResourceWeight.order = sResourceWeight.id.sortOrder;
            }

            foreach (GMFolder folder in Folders)
            {
                folder.order = folder.sortOrder;
            }

            // The .yyp location is the project directory joined with this.path.
            string projectPath = FileIO.PathCombine(projectDir, this.path);
            GMResourceOrderFile resourceOrderFileInfo = this.MakeGMResourceOrderFileData();
            // Same path with the extension changed, so "Game.yyp" gives "Game.resource_order".
            string resourceOrderPath = ResourceOrderPathFromYYPPath(projectPath);
            // The project file is written before the order file. If the first write throws, the
            // order file is not attempted.
            SaveObjectToPath(projectPath, this);
            SaveObjectToPath(resourceOrderPath, resourceOrderFileInfo);
        }

        /// <summary>
        /// Copies the on-disk files that belong to one resource from one project directory to
        /// another, and returns false only when a copy call reports failure. Included files copy a
        /// single file, extensions copy their directory, and everything else copies its directory
        /// and then drops a stale .yy. _origName is the name the resource had in the source
        /// project, before any rename during import.
        /// </summary>
        public static bool CopyResourceFiles(ResourceBase _resource, string _srcProjectDir, string _destProjectDir, string _origName = null)
        {
            bool bSuccess = true;
            // The as-casts yield null for other types, which selects one of the three branches
            // below.
            GMIncludedFile includedFile = _resource as GMIncludedFile;
            GMExtension extensionResource = _resource as GMExtension;

            if (null != includedFile)
            {
                // An included file lives at filePath/name relative to the project directory, and
                // that relative path is the same in source and destination.
                string fileNameAndPath = FileIO.PathCombine(includedFile.filePath, includedFile.name);
                string srcPath = FileIO.PathCombine(_srcProjectDir, fileNameAndPath);
                string dstPath = FileIO.PathCombine(_destProjectDir, fileNameAndPath);
                string dstOdrPath = FileIO.PathCombine(_destProjectDir, includedFile.filePath);

                // A missing source file is not treated as an error: bSuccess stays true and
                // nothing is copied.
                if (FileIO.CheckFileExists(srcPath))
                {
                    // The destination subfolder is created first so CopyFile has somewhere to
                    // write.
                    if (false == FileIO.CheckFolderExists(dstOdrPath))
                    {
                        FileIO.CreateFolder(dstOdrPath);
                    }

                    bSuccess = FileIO.CopyFile(srcPath, dstPath);
                }

                return bSuccess;
            }

            if (null != extensionResource)
            {
                // Directory computed for the original name gives the source, and the one for the
                // current name gives the destination.
                string odlDir = _resource?.GetDirectory(_origName);
                string newDir = _resource?.GetDirectory();

                // An empty directory means there is nothing on disk to copy, so the call succeeds
                // without touching files. The project's own GetDirectory is empty, for example.
                if (!string.IsNullOrEmpty(odlDir))
                {
                    string srcTreePath = FileIO.PathCombine(_srcProjectDir, odlDir);
                    string dstTreePath = FileIO.PathCombine(_destProjectDir, newDir);
                    bSuccess = FileIO.CopyFolder(srcTreePath, dstTreePath, null);
                }

                return bSuccess;
            }

            else
            {
                // Same directory copy as for extensions, followed by the rename cleanup below.
                string odlDir = _resource?.GetDirectory(_origName);
                string newDir = _resource?.GetDirectory();

                if (!String.IsNullOrEmpty(odlDir))
                {
                    string srcTreePath = FileIO.PathCombine(_srcProjectDir, odlDir);
                    string dstTreePath = FileIO.PathCombine(_destProjectDir, newDir);
                    bSuccess = FileIO.CopyFolder(srcTreePath, dstTreePath, null);

                    // After a rename during import, the copied tree still holds a .yy named after
                    // the old name. For example, with origName "spr_a" and name "spr_a_1", the
                    // file "spr_a.yy" is deleted from the destination tree.
                    if (!string.IsNullOrEmpty(_origName)&&_origName != _resource.name)
                    {
                        FileIO.DeleteFile(FileIO.PathCombine(dstTreePath, _origName + ".yy"));
                    }
                }

                return bSuccess;
            }
        }

		/// <summary>
		/// Copies every resource's files into _destPath and then writes the project file there.
		/// Files are read from the directory of _sourceProj when given, otherwise from this
		/// project's own directory. Individual copy results are ignored, so the return value
		/// reflects only the project file write.
		/// </summary>
		public bool SaveAs(string _destPath, GMProject _sourceProj = null)
		{						
            // ProjectInfo maps a project to its .yyp path, and FolderName reduces that path to the
            // containing directory.
            string projectDir = FileIO.FolderName(ProjectInfo.GetProjectPath(_sourceProj ?? this));
            string destProjectDir = FileIO.PlatformSafePath(_destPath);

            foreach (ResourceWeight sResourceWeight in resources)
            {
                CopyResourceFiles(sResourceWeight.id, projectDir, destProjectDir);
            }
            
			// Options resources have their own directories, so they are copied like ordinary
			// resources.
			foreach (GMOptionsBase optionsItem in Options)
			{
                CopyResourceFiles(optionsItem, projectDir, destProjectDir);
			}

            // Included files and emitters are kept outside the resources list, so each needs its
            // own loop here.
            foreach (GMIncludedFile includedFile in IncludedFiles)
            {
                CopyResourceFiles(includedFile, projectDir, destProjectDir);
            }

            foreach (GMPSEmitter emitter in LibraryEmitters)
            {
                CopyResourceFiles(emitter, projectDir, destProjectDir);
            }

            return SaveProjectFile(_destPath);
		}

        /// <summary>
        /// Moves resources out of _sourceProject into this project. Each one is renamed if its name
        /// clashes, placed in _target or in a folder chain rebuilt from its old folder path,
        /// detached from its old project, added, and has its files copied. With _patchRefs the
        /// source's pending reference patches are then applied here. Returns only the resources
        /// that were actually added, and failed file copies are appended to _failedCopies when it
        /// is given.
        /// </summary>
        public List<ResourceBase> ImportResources(List<ResourceBase> _resList, GMProject _sourceProject, IResourceContainer _target = null,
            List<CopyInfo> _failedCopies = null, bool _patchRefs = false)
        {
            // These global flags are set for the duration of the import and reset near the end of
            // the method.
            ProjectInfo.ImportProjectVersion = _sourceProject.loadedVersion;
            ProjectInfo.Importing = true;
            // Taken before anything is added, so PatchReferences later walks only what was already
            // in this project, while imported resources are handled by RemoveBadRefProps.
            IEnumerable<ResourceBase> allResourcesAlreadyInProject = _patchRefs ? ResourcesToPatch() : null;
            // Note the folder will be automatically added before this function is called.
            List<ResourceBase> listToAdd = _resList.Where(_res => _res != null && !(_res is GMFolder)).ToList();
            string sourceProjectDir = FileIO.FolderName(ProjectInfo.GetProjectPath(_sourceProject));
            string projectDir = FileIO.FolderName(ProjectInfo.GetProjectPath(this));
            List<ResourceBase> listOfSuccessfulAdds = new List<ResourceBase>();
            foreach (ResourceBase resToAdd in listToAdd)
            {
                // Counter suffixes start at 1. If "obj_player" and "obj_player_1" are both taken,
                // the loop settles on "obj_player_2".
                int counter = 1;
                string origName = resToAdd.name;
                string newName = origName;

                if (resToAdd.NameMustBeUnique())
                {
                    // Only the case-sensitive name lookup is consulted here, so the check covers
                    // just resources whose names must be unique.
                    while (m_resourceNameLookup.ContainsKey(newName))
                    {
                        newName = origName + "_" + counter++;
                    }
                }

                if (newName != resToAdd.name)
                {
                    resToAdd.name = newName;
                }

                // use name after potential rename...
                IResourceContainer target = this;

                // With no explicit target, the folder hierarchy the resource had in the source
                // project is recreated here, creating any folder that is missing.
                if (_target == null)
                {
                    if (resToAdd.parent is GMFolder targetFolder)
                    {
                        string folderPath = targetFolder.GetPath();
                        // Folder paths end in ".yy". For "folders/Sprites/Enemies.yy", the parts
                        // become "folders", "Sprites" and "Enemies".
                        if (folderPath.EndsWith(".yy"))
                        {
                            folderPath = folderPath.Remove(folderPath.Length - 3);
                        }

                        string[] pathParts = folderPath.Split('/');
                        string target_string = string.Empty;

                        // first one would be the 'folders' parent folder.
                        for (int i = 0; i < pathParts.Length; i++)
                        {
                            string part = pathParts[i];
                            // target_string builds the cumulative path. It looks up
                            // "folders/Sprites.yy" and then "folders/Sprites/Enemies.yy", so each
                            // level is found by its full path.
                            target_string += part;

                            // The leading "folders" segment is only a path prefix and has no
                            // folder object. It is still appended to target_string, so lookups use
                            // full paths.
                            if ("folders" != part)
                            {
                                GMFolder _folder = FindFolder(target_string + ".yy");
                                if (_folder == null)
                                {
                                    // for now - the new changes to imports send wholepath of folder
                                    // ex: folders\My\Folder\For\Import.yy rather than send each folder seperate
                                    // with an explicit addfolder call. Create them on the fly!
                                    MessageIO.ShowDebugInfo("Creating folder: " + target_string);
                                    _folder = new GMFolder();
                                    _folder.name = part;
                                    bool bSuccess = false;
                                    // The new folder is parented to the previous level, or to the
                                    // project for the first level, before it is put into storage.
                                    if (target.AddResource(_folder))
                                    {
                                        bSuccess = AddResourceToStorage(_folder);
                                    }

                                    if (!bSuccess)
                                    {
                                        MessageIO.ShowDebugInfo("Failed to add folder: " + target_string);
                                    }
                                }
                                // Each level becomes the parent for the next, so after the loop
                                // target is the deepest folder. This happens even when creating a
                                // level failed.
                                target = _folder;
                            }
                            target_string += ("/");
                        }
                    }
                }
                else
                {
                    target = _target;
                }

                // now do the same as AddResource with the passed project, then swap it to the current one..
                bool bAdded = false;
                MessageIO.ShowDebugInfo("Adding resource: " + resToAdd.name + " to " + (target as ResourceBase)?.name);

                // The resource is detached from its old project in full: that project's storage
                // and indexes, its references, and the old parent container.
                GMProject oldProject = resToAdd.project;
                IResourceContainer oldParent = resToAdd.parent as IResourceContainer;

                if (oldProject != null)
                {
                    // Removing from storage first means RemoveResource below no longer finds it
                    // there, so it also drops the resource's weighted entry.
                    oldProject.RemoveResourceFromStorage(resToAdd);
                    oldProject.RemoveResource(resToAdd);
                    if (oldParent != null)
                    {
                        oldParent.RemoveResource(resToAdd);
                    }

                    resToAdd.project = null;
                }

                // A resource already in this project's storage is not added again, and is reported
                // as a failed add.
                if (!StorageContains(resToAdd))
                {
                    // AddResource refuses a resource whose parent is already the target, so that
                    // case is accepted here as well.
                    if (target.AddResource(resToAdd) || resToAdd.parent == target)
                    {
						// Sub-resources of a container carry their own project reference, and it
						// is switched to this project too.
						if (resToAdd is IResourceContainer container && container.ContainsSubResources())
						{
							foreach (var subres in container.GetResources(ContainerSorting.None, true))
							{
								subres.project = this;
							}
						}

                        // The file watcher is told to ignore the resource while its files are
                        // copied in, and is restored right after.
                        Watcher.IgnoreResource(resToAdd);
                        // A failed copy is only logged and recorded; the resource is still added
                        // to storage below.
                        if (!CopyResourceFiles(resToAdd, sourceProjectDir, projectDir, origName))
                        {
                            MessageIO.ShowDebugInfo("WARNING:failed to copy resource files for:" + origName);
                            _failedCopies?.Add(new CopyInfo(resToAdd, sourceProjectDir, projectDir, origName));
                        }

                        Watcher.UnignoreResource(resToAdd);
                        bAdded = AddResourceToStorage(resToAdd);
                    }
                }

                if (bAdded)
                {
                    listOfSuccessfulAdds.Add(resToAdd);
                }
                else
                {
                    MessageIO.ShowDebugInfo("Failed to add: " + resToAdd.name);
                }
            }

            if (_patchRefs)
            {
                // A new outer dictionary is made, but the inner dictionaries and locator lists are
                // the same objects as the source project's. The removals below therefore also
                // change the source's lists.
                PatchupReferences = new Dictionary<string, Dictionary<string, List<ResourceLocator>>>(_sourceProject.PatchupReferences);
                foreach (var sourceRes in PatchupReferences)
                {
                    foreach (var toPath in sourceRes.Value)
                    {
                        List<ResourceLocator> l = toPath.Value;
                        for (int i = 0; i < l.Count; ++i)
                        {
                            ResourceLocator resLoc = l[i];
                            string propName = resLoc.GetPropertyName();
                            ResourceBase anchor = resLoc.GetAnchor();
                            bool bRemove = false;
                            
                            // Get rid of other's parents
                            if (propName == "parent")
                            {
                                bRemove = true;
                            }
                            else if (anchor?.project != this)
                            {
                                bRemove = true;
                            }
                            
                            if (bRemove)
                            {
                                // Stepping i back after RemoveAt makes the next iteration look at
                                // the element that moved into this slot.
                                l.RemoveAt(i);
                                --i;
                            }
                        }
                    }
                }
                
                // Patching runs against the snapshot taken at the start, not against the newly
                // imported resources.
                PatchReferences(allResourcesAlreadyInProject);
                foreach (var resource in listOfSuccessfulAdds)
                {
                    // Any references on imported resources that still point into the source
                    // project are nulled, and their pending entries dropped.
                    RemoveBadRefProps(resource,  _sourceProject);
                    if (resource is IResourceContainer container && container.ContainsSubResources())
                    {
                        foreach (var subres in container.GetResources(ContainerSorting.None, true))
                        {
                            RemoveBadRefProps(subres, _sourceProject);
                        }
                    }
                }
            }

            // PostImport runs for every added resource whether or not references were patched.
            foreach (ResourceBase resource in listOfSuccessfulAdds)
            {
                resource.PostImport(this);
            }

            // Pending patches are cleared even when _patchRefs is false. Any links recorded during
            // the import are discarded at this point.
            PatchupReferences.Clear();
            ProjectInfo.Importing = false;
            Throw_Change("PostImportResources", this, false);
            return listOfSuccessfulAdds;
        }

        /// <summary>
        /// For each pending reference of _res whose target still belongs to _sourceProject, sets
        /// the same-named property on _res to null through reflection and removes the entry.
        /// Properties are collected in a first pass and cleared in a second pass. A lookup or set
        /// failure is logged to the console and skipped, so one bad entry does not stop the rest.
        /// </summary>
        private void RemoveBadRefProps(ResourceBase _res, GMProject _sourceProject)
        {
            List<ResourceBase.SIdRefProp> refPatchList = _res?.m_refPatchList;
            List<PropertyInfo> badProps = null;
            // Comparing with true covers both a null list and an empty one.
            if (refPatchList?.Any()==true)
            {
                foreach (var refWProp in refPatchList)
                {
                    if (refWProp?.resource?.project == _sourceProject)
                    {
                        
                        try
                        {
                            // A name that matches no public property gives null and is skipped.
                            // Only properties are cleared, not fields.
                            PropertyInfo pi = _res.GetType().GetProperty(refWProp.propertyName);
                            if (null != pi)
                            {
                                badProps ??= new List<PropertyInfo>();
                                badProps.Add(pi);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("ImportResources:CollectBadRefs exception: {0}", e.Message);
                        }
                    }
                }

                if (badProps != null)
                {
                    foreach (var prop in badProps)
                    {
                        try
                        {
                            prop.SetValue(_res, null);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("ImportResources: exception nulling bad ref: {0}", e.Message);
                        }
                    }
                }

                // Removal walks the list with the index stepped back after each RemoveAt, so
                // adjacent matching entries are not skipped.
                for (int listIndex = 0; listIndex < refPatchList.Count; listIndex++)
                {
                    if (refPatchList[listIndex]?.resource?.project == _sourceProject)
                    {
                        refPatchList.RemoveAt(listIndex);
                        --listIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan comparing full folder paths without regard to case. Returns the first match,
        /// or null when none matches.
        /// </summary>
        GMFolder FindFolder(string _folderPath)
        {
            foreach (GMFolder folder in Folders)
            {
                if (folder.GetPath().Equals(_folderPath, StringComparison.OrdinalIgnoreCase))
                {
                    return folder;
                }
            }

            return null;
        }

        /// <summary>
        /// Signature shared by OnResourceAdded and OnResourceRemoved.
        /// </summary>
        public delegate void ResourceCallback(ResourceBase _res);
        private delegate void SaveResourceDelegate(ResourceBase _id);
        /// <summary>
        /// Raised by AddResourceToStorage once the resource is in its list and its name is
        /// registered.
        /// </summary>
        public event ResourceCallback OnResourceAdded;
        /// <summary>
        /// Raised by RemoveResourceFromStorage on success, and by Throw_ResourceRemoved.
        /// </summary>
        public event ResourceCallback OnResourceRemoved;
        /// <summary>
        /// Raised after CreateConfig, DeleteConfig and RenameConfig change the config tree.
        /// </summary>
        public event Action OnConfigsChanged;
        /// <summary>
        /// Raised by SetConfig when the active config actually changes.
        /// </summary>
        public event ActiveConfigCallback OnActiveConfigChanged;
        /// <summary>
        /// Raised by Save just before the background save task is created. It is not raised when
        /// Save refuses or is read-only.
        /// </summary>
        public event Action OnSaveBegin;

        /// <summary>
        /// Holds options resources and all main resources. Folders, groups, included files and
        /// emitters never enter it; they live only in their own lists.
        /// </summary>
        private readonly List<ResourceBase> storage = new List<ResourceBase>();
        /// <summary>
        /// Keyed by exact name with case-sensitive default comparison. Only resources whose
        /// NameMustBeUnique returns true are entered.
        /// </summary>
        private readonly Dictionary<string, ResourceBase> m_resourceNameLookup = new Dictionary<string, ResourceBase>();
        /// <summary>
        /// Keyed by exact runtime type, so a subclass gets its own list and does not appear under
        /// its base type.
        /// </summary>
        private readonly Dictionary<Type, List<ResourceBase>> m_resourcesByType = new Dictionary<Type, List<ResourceBase>>();
        public UndoStack ProjectUndo = new UndoStack();

        /// <summary>
        /// Pairs of a path relative to the project directory and the sort order to restore after
        /// loading. AddOptions appends option files with order 0, LoadUpdate reads every entry, and
        /// the End state clears the list.
        /// </summary>
        internal List<KeyValuePair<string, int>> ResourcePathsToLoad = new List<KeyValuePair<string,int>>();

        /// <summary>
        /// Pending references, keyed first by the hosted file path of the resource that owns the
        /// target, then by the target's name. Each list holds the locators that must be set to that
        /// target once it exists.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<ResourceLocator>>> PatchupReferences = new Dictionary<string, Dictionary<string, List<ResourceLocator>>>();
        /// <summary>
        /// Old key to new key. PatchReferences applies these to
        /// ProjectInfo.Loading.PatchupReferences and then clears them.
        /// </summary>
        Dictionary<string, string> PatchupRedirects = new Dictionary<string, string>();

        /// <summary>
        /// Load walks Begin, Resources, Patchup, End and then Stopped. Save walks the same states
        /// with Patchup as a pass-through. Stopped means idle, and is what Save and isSaving test.
        /// </summary>
        private enum ProjectLoadSaveState
        {
            Begin,
            Resources,
            Patchup,
            End,
            Stopped,
        }

        /// <summary>
        /// Starts out Stopped, so the first Save is accepted.
        /// </summary>
        ProjectLoadSaveState mLoadSaveState = ProjectLoadSaveState.Stopped;
        /// <summary>
        /// MissingResources and ErroredResources are cleared at the start of each load and list the
        /// relative paths that could not be found or could not be read or parsed.
        /// </summary>
        public List<string> MissingResources = new List<string>();
        public List<string> ErroredResources = new List<string>();
        public List<string> LostResources = new List<string>();

        /// <summary>
        /// Created anew by each Save. The save and load failure paths call Cancel on it.
        /// </summary>
        CancellationTokenSource mCancelTask;
        Task mLoadSaveTask;
        /// <summary>
        /// Set by FullSave. It makes SaveUpdate write the project file and every resource
        /// regardless of their dirty flags.
        /// </summary>
        bool mForceSave = false;

        
        public bool isReadOnly { get; set; }

        /// <summary>
        /// Json.NET calls ShouldSerialize plus the member name, so isDnDProject is never written
        /// out. It can still be read, and reading it sets the script type.
        /// </summary>
        public bool ShouldSerializeisDnDProject() {return false;}

        /// <summary>
        /// Derived from defaultScriptType. The setter writes the backing field directly, without
        /// the change notification that the defaultScriptType setter raises.
        /// </summary>
        [DataMember]
        public bool isDnDProject
        {
            get { return defaultScriptType == eDefaultScriptType.GMLVisual; }
            set { mDefaultScriptType = value ? eDefaultScriptType.GMLVisual : eDefaultScriptType.GML; }
        }
        
        eDefaultScriptType mDefaultScriptType;
        
        [DataMember]
        public eDefaultScriptType defaultScriptType
        {
            get { return GetValue(mDefaultScriptType); }
            set { SetValueAndThrowChange(value, ref mDefaultScriptType); }
        }

        string mTemplateType;
        
        [DataMember]
        public string templateType
        {
            get { return GetValue(mTemplateType); }
            set { SetValueAndThrowChange(value, ref mTemplateType); }
        }


        [DataMember]
        public bool isEcma
        {
            get { return GetValue(mIsEcma); }
            set { SetValueAndThrowChange(value, ref mIsEcma); }
        }

        [DataMember]
        public GMProjectConfig configs
		{
            get { return GetValue(mConfigs); }
            set { SetValueAndThrowChange(value, ref mConfigs); }
        }

        /// <summary>
        /// New projects start at serialise version 1.7, the same version Upgrade stamps onto older
        /// files.
        /// </summary>
        public GMProject()
		{
            version = new SerialiseVersion(1, 7);
        }

		/// <summary>
		/// Builds a detached project holding only the selected resources, folders, included files,
		/// emitters and options. Audio and texture groups are copied in full whatever the
		/// selection, and metadata goes into a new dictionary. The room order is rebuilt so that it
		/// names only exported rooms.
		/// </summary>
		public GMProject MakeExportProject(HashSet<ResourceBase> _resources)
		{
			var ret = new GMProject()
			{
				resources = resources.Where(_res => _resources.Contains(_res.id)).ToResourceList(),
				Folders = Folders.Where(_folder => _resources.Contains(_folder)).ToResourceList(),
				IncludedFiles = IncludedFiles.Where(_incFile => _resources.Contains(_incFile)).ToResourceList(),
				LibraryEmitters = LibraryEmitters.Where(_emitter => _resources.Contains(_emitter)).ToResourceList(),
				mName = name,
				configs = configs,
				MetaData = new ResourceDictionary<string, string>(MetaData),
				AudioGroups = new ResourceList<GMAudioGroup>(AudioGroups),
				TextureGroups = new ResourceList<GMTextureGroup>(TextureGroups),
				Options = Options.Where(_res => _resources.Contains(_res)).ToResourceList(),
				defaultScriptType = defaultScriptType,
				isEcma = isEcma
			};

            // room order
            HashSet<GMRoom> exportRoomSet = new HashSet<GMRoom>(_resources.Where(_res => _res is GMRoom).Select(_res => _res as GMRoom));
            // With no rooms selected, the export keeps an empty room order rather than the source
            // tree.
            ResourceList<GMRoomOrderNode> exportOrderNodes = new ResourceList<GMRoomOrderNode>();
            if (exportRoomSet.Count > 0)
            {
                // Every top-level node is walked, so the rebuilt tree keeps the source ordering.
                foreach (GMRoomOrderNode node in mRoomOrderNodes)
                {
                    BuildExportRoomOrder(node, exportOrderNodes, exportRoomSet);
                }
            }

            ret.RoomOrderNodes = exportOrderNodes;

            return ret;
		}

        /// <summary>
        /// Leaf nodes are kept only when their room is exported, and the same node instance is
        /// added, so it is shared with the source tree. Group nodes are always recreated under the
        /// same name, even if they end up empty. A group "World1" holding rooms A and B, with only
        /// A exported, becomes a new "World1" containing A's node.
        /// </summary>
        void BuildExportRoomOrder(GMRoomOrderNode _node, IList<GMRoomOrderNode> _parentList, HashSet<GMRoom> _exportRooms)
        {
            if (_node.children == null)
            {
                // plain room nodes are only kept when the room is exported
                if (_exportRooms.Contains(_node.roomId))
                {
                    _parentList.Add(_node);
                }
            }
            else
            {
                GMRoomOrderNode groupNode = new GMRoomOrderNode(_node.groupName);
                _parentList.Add(groupNode);

                foreach (GMRoomOrderNode child in _node.children)
                {
                    BuildExportRoomOrder(child, groupNode.children, _exportRooms);
                }
            }
        }

        /// <summary>
        /// Static, so it is shared by all projects. Used only to pick an insertion slot when
        /// AddResourceToStorage is called with _isRandom true.
        /// </summary>
        static Random mRand = new Random();

        /// <summary>
        /// Returns the live internal list, not a copy. Returns null if no resource of exactly type
        /// T has ever been added.
        /// </summary>
        public List<ResourceBase> GetResourcesByType<T>()
        {
            List<ResourceBase> res = null;
            m_resourcesByType.TryGetValue(typeof(T), out res);
            return res;
        }

        public List<ResourceBase> GetResourcesByType(Type _resType)
        {
            m_resourcesByType.TryGetValue(_resType, out List<ResourceBase> res);
            return res;
        }

        /// <summary>
        /// Lists are created on first use and kept even when emptied, so GetKnownResourceTypes can
        /// report types that currently have no resources.
        /// </summary>
        private void AddResourceByType(ResourceBase _resource)
        {
            Type resType = _resource.GetType();
            if (!m_resourcesByType.TryGetValue(resType, out List<ResourceBase> list))
            {
                list = new List<ResourceBase>();
                m_resourcesByType[resType] = list;
            }

            list.Add(_resource);
        }

        /// <summary>
        /// A type that was never indexed is ignored.
        /// </summary>
        private void RemoveResourceByType(ResourceBase _resource)
        {
            if (m_resourcesByType.TryGetValue(_resource.GetType(), out List<ResourceBase> list))
            {
                list.Remove(_resource);
            }
        }

        public List<Type> GetKnownResourceTypes()
        {
            return m_resourcesByType.Keys.ToList();
        }

        /// <summary>
        /// Returns the live dictionary; callers that change it change the project's name lookup.
        /// </summary>
        public Dictionary<string, ResourceBase> GetNamedResources()
        {
            return m_resourceNameLookup;
        }

        /// <summary>
        /// An exact-name hit is returned whatever _resType is. Only on a miss, and only when a type
        /// is given, is that exact type's list scanned without regard to case. So "Spr_A" finds a
        /// sprite named "spr_a" only when the sprite type is passed.
        /// </summary>
        public ResourceBase FindResourceByName(string _resName, Type _resType = null)
        {
            ResourceBase ret = null;

            if (_resName != null)
            {
                m_resourceNameLookup.TryGetValue(_resName, out ret);
            }
            
            if (ret == null && _resName != null && _resType != null)
            {
                List<ResourceBase> list = GetResourcesByType(_resType);
                ret = list?.Find((_res) =>
                {
                     return _resName.Equals(_res.name, StringComparison.OrdinalIgnoreCase);
                });
            }

            return ret;
        }

        /// <summary>
        /// Moves a resource's lookup entry from its old name to its new one. If another resource
        /// already holds the new name, Add throws, the message is logged, and with the old entry
        /// already removed this resource is left out of the lookup.
        /// </summary>
        internal void UpdateResourceNameLookup(ResourceBase _resource, string _oldname, string _newname)
        {
            if (_resource.NameMustBeUnique())
            {
                if (!string.IsNullOrWhiteSpace(_oldname))
                {
                    m_resourceNameLookup.Remove(_oldname);
                }

                try
                {
                    m_resourceNameLookup.Add(_newname, _resource);
                }
                catch (Exception _e)
                {
                    MessageIO.ShowDebugInfo("UpdateResourceName duplicate name exception..." + _e.Message);
                }
            }
        }
        /// <summary>
        /// Returns true when nothing needs registering, either because the name need not be unique
        /// or because it is empty. Room items overwrite any existing entry.
        /// </summary>
        internal bool AddResourceNameLookup(ResourceBase _resource, bool _isRoomItem = false)
        {
            if(_resource.NameMustBeUnique() && !string.IsNullOrEmpty(_resource.name))
            {
				if (_isRoomItem)
				{
					m_resourceNameLookup[_resource.name] = _resource;
				}
				else
				{
					try
					{
						// Add throws on a duplicate key, which routes into the recovery rules
						// below.
						m_resourceNameLookup.Add(_resource.name, _resource);
					}
					catch (Exception _e)
					{
						MessageIO.ShowDebugInfo("AddResourceName duplicate name " + _resource.name + " ... " + _e.Message);

						// legacy bug in '08 when moving resource I did not remove the name
						// causing it to stick around: IF the resource that's still in the system
						// is a group then allow the rename leaving the group in the list.
						if (_resource is GMBaseGroup)
						{
							return true;
						}

						if (m_resourceNameLookup.TryGetValue(_resource.name, out var _inst))
						{
							// When the existing entry is a group, the incoming resource takes over
							// the name.
							if (_inst is GMBaseGroup)
							{
								m_resourceNameLookup[_resource.name] = _resource;
								return true;
							}
						}

						// Any other duplicate is a real clash. AddResourceToStorage turns this
						// false into a failed add.
						return false;
					}
				}
            }

            return true;
        }

        /// <summary>
        /// Mirrors the add rules: names that need not be unique, and empty names, were never
        /// registered.
        /// </summary>
        internal void RemoveResourceNameLookup(ResourceBase _resource)
        {
            if (_resource.NameMustBeUnique() && !string.IsNullOrEmpty(_resource.name))
			{
                m_resourceNameLookup.Remove(_resource.name);
            }
        }

        /// <summary>
        /// The project cares only when its own .yyp file name appears among the modified files,
        /// compared without regard to case.
        /// </summary>
        protected override bool isInterestedInModifications()
        {
            return modifiedFiles.Contains(GetHostedFilePath(), StringComparer.OrdinalIgnoreCase);
        }

        protected override bool isInterestedInDeletions()
        {
            return modifiedFiles.Contains(GetHostedFilePath(), StringComparer.OrdinalIgnoreCase);
        }

        public void SetPatchingDone()
        {
            m_bPatchingDone = true;
        }

        /// <summary>
        /// When true, AddIdReferenceLink drops new links. It is set by SetPatchingDone and by the
        /// load's Patchup state, and cleared by PreparePatchup and at the start of LoadUpdate.
        /// </summary>
        private bool m_bPatchingDone = false;

        /// <summary>
        /// Reverse of the copy done before saving: each resource takes its order value from its
        /// weight entry.
        /// </summary>
        public void CopyOrderToInnerSortOrder()
        {
            foreach (ResourceWeight resWeight in resources)
            {
                resWeight.id.sortOrder = resWeight.order;
            }
        }
        
        /// <summary>
        /// Marks main resources, options and the project dirty. Folders, groups, included files and
        /// emitters are not marked, so a normal save does not rewrite them because of this call.
        /// </summary>
        public void SetDirtyOnEverything()
        {
            foreach (ResourceWeight resWeight in resources)
            {
                resWeight.id.SetDirty();
            }

            foreach (GMOptionsBase opt in Options)
            {
                opt.SetDirty();
            }

            SetDirty();
        }

        /// <summary>
        /// Clears only the main resources and the project; options keep their dirty flags.
        /// </summary>
        public void ClearDirtyOnEverything() 
        {
            foreach (ResourceWeight resWeight in resources)
            {
                resWeight.id.ClearDirty();
            }

            ClearDirty();
        }

        #region Post Deserialize Patchup

        /// <summary>
        /// Runs after the project and its resources are loaded. Folders are sorted and
        /// deduplicated, the side lists are post-processed and parented to the project, storage
        /// entries are post-processed, and options are removed from references. Then the room order
        /// is repaired, files older than 1.3 are re-ordered A to Z, and finally any .resource_order
        /// file overrides the ordering.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            ProjectUndo.Owner = this;

            // Folders are sorted by path and then reduced to one per path. DistinctBy keeps the
            // first of each path after the sort, and List.Sort is not stable, so which duplicate
            // survives is not tied to file order.
            List<GMFolder> sortedFolders = Folders.ToList();
            sortedFolders.Sort(
                (a, b) => a.path.CompareTo(b.path)
            );
            Folders = new ResourceList<GMFolder>(sortedFolders.DistinctBy(f => f.path).ToList());
            
            for (int i = 0, n = Folders.Count; i < n; i++)
			{
                var resFold = Folders[i];
                resFold.PostDeserialise(_project);
            }

            // Group, included-file and emitter lists are each given the project as parent after
            // their own post-processing.
            foreach (GMAudioGroup ag in AudioGroups)
            {
                ag.PostDeserialise(_project);
                ag.parent = this;
            }

            foreach (GMTextureGroup tg in TextureGroups)
            {
                tg.PostDeserialise(_project);
                tg.parent = this;
            }

            foreach (GMIncludedFile incFile in IncludedFiles)
            {
                incFile.PostDeserialise(_project);
                incFile.parent = this;
            }

            foreach (GMPSEmitter emitter in LibraryEmitters)
            {
                emitter.PostDeserialise(_project);
                emitter.parent = this;
            }


            // Count is read on every iteration, so entries added during PostDeserialise are also
            // visited.
            for (int i = 0; i < storage.Count; ++i)
            {
                var store = storage[i];
                store.PostDeserialise(_project);
			}

            // The ToList snapshot is needed because RemoveReference changes references during the
            // loop.
            foreach(GMOptionsBase opts in references.Where(c=>c is GMOptionsBase).Select(c=> c as GMOptionsBase).ToList())
            {
                RemoveReference(opts);
            }

            RepairRoomOrderNodes();

            foreach (GMRoomOrderNode node in RoomOrderNodes)
            {
                node.PostDeserialise(null);
            }

            // Files older than 1.3 were given order 0 for every entry by Upgrade, so the order is
            // rebuilt here with folders first and then A to Z.
            if (loadedVersion != null && loadedVersion < "1.3")
            {
                BuildResourceOrder(this, ContainerSorting.AtoZFoldersFirst);
            }

            // Runs last, so a present order file wins over both the stored order and the rebuilt
            // one.
            _project.ApplyResourceOrderFileIfPresent();

        }

		/// <summary>
		/// Points every change-tracking list back at the project. The null checks cover lists that
		/// deserialisation did not fill.
		/// </summary>
		protected override void SetIChangeableOwners()
		{
            ProjectUndo.Owner = this;
            if (RoomOrderNodes != null)
            {
                RoomOrderNodes.Owner = this;
            }

            if (AudioGroups != null)
            {
                AudioGroups.Owner = this;
            }

            if (TextureGroups != null)
            {
                TextureGroups.Owner = this;
            }

            if (IncludedFiles != null)
            {
                IncludedFiles.Owner = this;
            }

            if (Options != null)
            {
                Options.Owner = this;
            }

            if (Folders != null)
            {
                Folders.Owner = this;
            }

            if (LibraryEmitters != null)
            {
                LibraryEmitters.Owner = this;
            }

        }

        /// <summary>
        /// Drops top-level leaf nodes whose room is gone. If the number of project rooms then
        /// differs from the number in the order tree, missing rooms are appended at the top level
        /// and the project is marked dirty. With 5 rooms and 4 ordered, the fifth gets a new root
        /// node.
        /// </summary>
        void RepairRoomOrderNodes()
        {
            // Only the top level is inspected; leaves with a null room inside groups are left as
            // they are.
            var emptyRoomOrderNodesList = RoomOrderNodes.Where(_id => _id.roomId == null && !_id.IsGroupNode).ToList();

            if (emptyRoomOrderNodesList.Count != 0)
            {
                // null room id nodes, room deleted but
                // still in order nodes..
                foreach (GMRoomOrderNode roid in emptyRoomOrderNodesList)
                {
                    RoomOrderNodes.Remove(roid);
                }
            }

            List<ResourceBase> rooms = GetResourcesByType<GMRoom>();
            if (rooms != null)
            {
                List<GMRoom> roomOrderList = GetFlatRoomOrderList();
                // Only a count mismatch triggers the append, so equal counts skip this step even
                // if the contents differ.
                if (rooms.Count != roomOrderList.Count)
                {
                    var roomOrderIDs = roomOrderList.Select(_id => _id);
                    var missing = rooms.Except(roomOrderIDs);
                    foreach (ResourceBase id in missing)
                    {
                        RoomOrderNodes.Add(new GMRoomOrderNode(id as GMRoom));
                    }

                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Numbers each container's children 0, 1, 2 and so on in the order the sort delegate
        /// yields, and recurses into folders. Each folder numbers its own children from 0.
        /// </summary>
        public void BuildResourceOrder(IResourceContainer _container, ContainerSortDelegate _sort)
        {
		    int i = 0;
            foreach (ResourceBase id in _container.GetResources(_sort, false))
			{
                id.sortOrder = i++;
                if (id is GMFolder folder)
                {
                    BuildResourceOrder(folder, _sort);
                }
			}
		}

        #endregion
        
        /// <summary>
        /// The project name plus ".yyp", so "MyGame" gives "MyGame.yyp". A null name yields ".yyp".
        /// </summary>
        public override string GetPath(string _name = null)
        {
            return (_name ?? name ?? string.Empty) + ".yyp";
        }

		/// <summary>
		/// Empty because the project file sits in the project root. This also makes
		/// CopyResourceFiles copy nothing for the project itself.
		/// </summary>
		public override string GetDirectory(string _name = null)
		{
			return string.Empty;
		}

		/// <summary>
		/// Matches the exact runtime type only; an options subclass is not returned for its base
		/// type.
		/// </summary>
		public T GetOptions<T>() where T : GMOptionsBase
		{
			foreach (GMOptionsBase optionsItem in Options)
			{
				if (typeof(T) == optionsItem.GetType())
				{
					return optionsItem as T;
				}
			}

			return null;
		}

        #region IResourceContainer

        /// <summary>
        /// Returns main resources, included files and emitters. When recursive it also returns the
        /// contents of container resources, plus folders, texture groups and audio groups. The
        /// project itself comes last, and the sort delegate is applied to the whole list. Options
        /// are not included.
        /// </summary>
        public IEnumerable<ResourceBase> GetProjectResources(ContainerSortDelegate _sort, bool _recursive)
		{
			List<ResourceBase> retList = new List<ResourceBase>();
            for (int i=0;i<resources.Count;i++)
			{
				retList.Add(resources[i].id);
			}

            // There are 4 non-listed blocks of resources in the project:
            //  1. Folders
            //  2. Texture Groups
            //  3. Audio Groups
            //  4. Included Files
            // These are not in the main project storage as they cannot be
            // looked up by ID.
            
            for (int i=0; i<IncludedFiles.Count; i++)
            {
                retList.Add(IncludedFiles[i]);
            }

            for (int i=0; i<LibraryEmitters.Count; i++)
            {
                retList.Add(LibraryEmitters[i]);
            }

            if (_recursive)
            {
                for (int i=0;i<resources.Count;i++)
                {
                    ResourceBase id = resources[i].id;
                    // Only main resources are expanded, so containers nested in folders are
                    // reached through those containers' own recursive GetResources.
                    if (id is IResourceContainer)
                    {
                        retList.AddRange((id as IResourceContainer).GetResources(ContainerSorting.None, _recursive));
                    }
                }

                for (int i=0; i<Folders.Count; i++)
                {
                    retList.Add(Folders[i]);
                }

                for (int i=0; i<TextureGroups.Count; i++)
                {
                    retList.Add(TextureGroups[i]);
                }

                for (int i=0; i<AudioGroups.Count; i++)
                {
                    retList.Add(AudioGroups[i]);
                }
            }

            retList.Add(this); // add ourselfs too.

            return _sort(retList);
        }
        
        /// <summary>
        /// Everything whose pending references PatchReferences may need to resolve. It starts with
        /// the project itself and ends with the main resources, and is built as a new list at call
        /// time.
        /// </summary>
        IEnumerable<ResourceBase> ResourcesToPatch()
        {
            List<ResourceBase> resList = new List<ResourceBase>{this};
			
            foreach (GMFolder folder in Folders)
			{
                resList.Add(folder);
			}

            foreach (GMTextureGroup ag in TextureGroups)
            {
                resList.Add(ag);
            }

            foreach (GMAudioGroup ag in AudioGroups)
            {
                resList.Add(ag);
            }
            
            foreach (GMIncludedFile ag in IncludedFiles)
            {
                resList.Add(ag);
            }
			
			// these don't seem to need patching but add them anyway for now
			resList.AddRange(LibraryEmitters);
			resList.AddRange(Options);
			
            foreach (ResourceWeight res in resources)
            {
                resList.Add(res.id);
            }
            
			return resList;
        }

        #endregion

        /// <summary>
        /// Only storage is checked, so files owned by folders, groups, included files or emitters
        /// are not found here.
        /// </summary>
        public bool ContainsFile(string _platformSafeFile)
        {
            foreach (ResourceBase res in storage)
            {                
                if (res.HandlesFile(_platformSafeFile))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same scan as ContainsFile, returning the first resource that claims the file, or null.
        /// </summary>
        public ResourceBase GetContainingResource(string _platformSafeFile)
        {
            foreach (ResourceBase res in storage)
            {
                if (res.HandlesFile(_platformSafeFile))
                {
                    return res;
                }
            }

            return null;
        }

        /// <summary>
        /// Dispatches on exact runtime type to the list that type lives in. Options are matched by
        /// subclass, and everything else is checked against storage.
        /// </summary>
        public bool StorageContains(ResourceBase _res)
        {
            if (_res.GetType() == typeof(GMAudioGroup))
            {
                return AudioGroups?.Find(x => x == _res) != null;
            }

            if (_res.GetType() == typeof(GMTextureGroup))
            {
                return TextureGroups?.Find(x => x == _res) != null;
            }

            if (_res.GetType() == typeof(GMIncludedFile))
            {
                return IncludedFiles?.Find(x => x == _res) != null;
            }

            if (_res.GetType() == typeof(GMPSEmitter))
            {
                return LibraryEmitters.Find(x => x == _res) != null;
            }

            if (_res.GetType().IsSubclassOf(typeof(GMOptionsBase)))
            {
                return Options?.Find(x => x == _res) != null;
            }

            if (storage == null)
            {
                return false;
            }

            return storage.Contains(_res);
        }

        #region ResourceBase

        /// <summary>
        /// File name part of path, so "MyGame.yyp" stays "MyGame.yyp". With no path it falls back
        /// to the parent's hosted file, and otherwise to empty.
        /// </summary>
        public override string GetHostedFilePath()
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                return FileIO.GetFileName(path);
            }

            if (parent != null)
            {
                return parent.GetHostedFilePath();
			}

			return string.Empty;
		}

		/// <summary>
		/// Upgrades an old GMProj to a version compatible with LTS.
		/// </summary>
		/// <param name="_object">JSON</param>
		/// <returns>Upgraded Serialised JSON</returns>
		public override string Upgrade(string _object)
		{
			// Works on the raw JSON before deserialising, applying each version step in order.
			JObject obj = JObject.Parse(_object);

			if (loadedVersion < "1.1")
			{
				// remove the configs entry so the json is valid for upgrade to 1.1
				obj.Remove("configs");
			}

			if (loadedVersion < "1.3")
			{
				// have to match the old serialise format.....
				JArray resources = obj["resources"] as JArray;
				JArray newResources = new JArray();

				int order = 0;
				// Each old entry becomes { id: entry, order: 0 }. order is never incremented, so
				// every entry gets 0 and PostDeserialise rebuilds the ordering for these versions.
				foreach (JObject resource in resources)
				{
					JObject newResource = new JObject();
					newResource["id"] = resource;
					newResource["order"] = JToken.FromObject(order);
					newResources.Add(newResource);
				}

				obj["resources"] = newResources;
			}

			if (loadedVersion < "1.4")
			{
                var oldRoomOrderList = obj["RoomOrder"] as JArray;
                var newRoomOrderList = new JArray();

                // Each old room id becomes a { roomId } leaf node under the new RoomOrderNodes
                // key. The old RoomOrder key is left in the object.
                foreach (JObject roomIdJson in oldRoomOrderList)
                {
                    JObject newRoodIdJson = new JObject();
                    newRoodIdJson["roomId"] = roomIdJson;
                    newRoomOrderList.Add(newRoodIdJson);
                }

                obj["RoomOrderNodes"] = newRoomOrderList;
			}

            // The upgraded JSON is stamped with the current version so it reads as current when it
            // is deserialised.
            version = new SerialiseVersion(1, 7);
            obj["resourceVersion"] = resourceVersion.ToString();
			return JsonConvert.SerializeObject(obj, JSONSerialiseInfo.DefaultSettings);
		}

        /// <summary>
        /// Undo commands are kept only while the project is Active and undo is not suppressed; a
        /// null command is ignored.
        /// </summary>
        public override void StoreUndoCommand(IUndoCommand _undo)
        {
            if (_undo == null)
            {
                return;
            }

            if (UndoSuppressed)
                return; // suppressing undo while we load
            
            if (ResourceState.Active == State)
            {
                ProjectUndo.StoreUndoCommand(_undo);
            }
        }

		#endregion

		#region Room Order Management

		/// <summary>
		/// Tree of room-order nodes: leaves hold a room, and group nodes hold children.
		/// </summary>
		ResourceList<GMRoomOrderNode> mRoomOrderNodes = new ResourceList<GMRoomOrderNode>();

		/// <summary>
		/// Rebuilt by a full tree walk on every access.
		/// </summary>
		public List<GMRoom> RoomOrder => GetFlatRoomOrderList(); // legacy, still referenced by a few things

		/// <summary>
		/// Adds a named group under _parent, or at the root when _parent is null. It returns the
		/// new node, or null if _parent is not a group or the name is empty. A negative index
		/// appends, and larger indexes are clamped, so index 10 in a 3-item list inserts at 3.
		/// </summary>
		public GMRoomOrderNode AddRoomOrderGroup(string _name, GMRoomOrderNode _parent = null, int _insertIndex = -1)
		{
            // only allow groups to be created in the root and groups.
            if (_parent != null && !_parent.IsGroupNode)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(_name))
            {
                GMRoomOrderNode groupNode = new GMRoomOrderNode(_name);
                var targetList = _parent == null ? mRoomOrderNodes : _parent.children;

                if (_insertIndex < 0)
                {
                    targetList.Add(groupNode);
                }
                else
                {
                    _insertIndex = Math.Min(_insertIndex, targetList.Count);
                    targetList.Insert(_insertIndex, groupNode);
                }

                groupNode.parent = _parent;

                Throw_Change("RoomOrder");

                return groupNode;
            }

            return null;
        }

		/// <summary>
		/// Removes a group from wherever it sits and moves its children to the end of the root list
		/// with no parent. Children of a nested group therefore go to the root, not to the group's
		/// parent.
		/// </summary>
		public bool RemoveRoomOrderGroup(GMRoomOrderNode _groupNode)
		{
            // only allow deleting groups
            if (_groupNode == null || !_groupNode.IsGroupNode)
            {
                return false;
            }

            GMRoomOrderNode parent = _groupNode.parent;
            // With no parent the group is looked for in the root list; if it is not found, nothing
            // changes and false is returned.
            if ((parent?.children ?? mRoomOrderNodes).Remove(_groupNode))
            {
                // kids go up a level
                foreach (var child in _groupNode.children)
                {
                    child.parent = null;
                    mRoomOrderNodes.Add(child);
                }

                _groupNode.children.Clear();
                Throw_Change("RoomOrder");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves a group's children into the group's own list, directly after the group. Returns
        /// false when the node is not a group or is not found in its parent's list.
        /// </summary>
        public bool UngroupRoomOrderGroup(GMRoomOrderNode _group)
		{
            // can only ungroup groups!
            if (!_group.IsGroupNode)
            {
                return false;
            }

            GMRoomOrderNode parent = _group.parent;
            ResourceList<GMRoomOrderNode> targetList = parent == null ? mRoomOrderNodes : parent.children;
            if (targetList != null)
            {
                // remove from parent
                int index = targetList.IndexOf(_group);
                if (index != -1)
                {
                    // Children are taken last-first and each is inserted at index + 1, so they end
                    // up in their original order. With the group at 2 and children [a, b, c], the
                    // list reads a, b, c at 3 to 5.
                    for (int i = _group.children.Count - 1; i >= 0; i--)
                    {
                        var child = _group.children[i];
                        targetList.Insert(index + 1, child);
                        child.parent = _group.parent;
                    }

                    _group.children.Clear();
                    Throw_Change("RoomOrder");
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Moves a node under _newParent, or to the root when _newParent is null, and returns its
		/// final index, or -1 when the move is refused. A negative _insertIndex appends.
		/// </summary>
		public int MoveRoomOrder(GMRoomOrderNode _node, GMRoomOrderNode _newParent = null, int _insertIndex = -1)
		{
            // only allow groups to be created in the root and groups.
            if (_newParent != null && !_newParent.IsGroupNode)
            {
                return -1;
            }

            // can't move yourself
            if (_newParent == _node)
            {
                return -1;
            }

            var srcList = _node.parent == null ? mRoomOrderNodes : _node.parent.children;
            if (srcList == null)
            {
                return -1;
            }

            int originalIndex = srcList.IndexOf(_node);
            if (originalIndex < 0)
            {
                return -1;
            }

            srcList.RemoveAt(originalIndex);

            // adjust index if src list same as dst list and we're moving forward a bit.
            var dstList = _newParent?.children ?? mRoomOrderNodes;
            // _insertIndex counts positions before the node was removed. For [A, B, C, D], moving
            // A from 0 to 3 becomes index 2 after removal, giving [B, C, A, D].
            if (dstList == srcList && _insertIndex > 0 && _insertIndex > originalIndex)
            {
                _insertIndex--;
            }

            if (_insertIndex < 0)
            {
                dstList.Add(_node);
            }
            else
            {
                _insertIndex = Math.Min(_insertIndex, dstList.Count);
                dstList.Insert(_insertIndex, _node);
            }

            _node.parent = _newParent;
            Throw_Change("RoomOrder");

            // Explicit positions are returned after clamping; appends return the last index.
            if (_insertIndex >= 0)
            {
                return _insertIndex;
            }

            return dstList.Count - 1;
        }
        
        /// <summary>
        /// Renames only group nodes, and only to a non-empty name different from the current one.
        /// </summary>
        public bool RenameRoomOrderGroup(GMRoomOrderNode _groupNode, string _newName)
		{
			if (_groupNode.IsGroupNode && !string.IsNullOrEmpty(_newName) && _newName != _groupNode.groupName)
            {
                _groupNode.groupName = _newName;
                Throw_Change("RoomOrder");
                return true;
            }

            return false;
        }

		bool RemoveFromRoomOrder(GMRoom _room)
		{
			if (_room == null)
			{
				return false;
			}

            return RemoveFromRoomOrder(_room, mRoomOrderNodes);
		}

        /// <summary>
        /// Depth-first search that removes the first node holding the room and stops there.
        /// </summary>
        bool RemoveFromRoomOrder(GMRoom _room, IList<GMRoomOrderNode> _nodes)
        {
            for (int i = 0; i < _nodes.Count; i++)
            {
                GMRoomOrderNode node = _nodes[i];
                if (node.roomId == _room)
                {
                    _nodes.RemoveAt(i);
                    return true;
                }
                else if (node.children != null)
                {
                    if (RemoveFromRoomOrder(_room, node.children))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

		/// <summary>
		/// Depth-first, in tree order, with group contents collected where the group sits.
		/// </summary>
		List<GMRoom> GetFlatRoomOrderList()
		{
			var roomList = new List<GMRoom>();
			foreach (GMRoomOrderNode node in mRoomOrderNodes)
			{
				node.CollectRoomIds(roomList);
			}
			return roomList;
		}

        /// <summary>
        /// Returns the room of the first top-level leaf, or the first room inside the first group
        /// that has any. Empty groups are skipped, and a top-level leaf with a null room returns
        /// null at once.
        /// </summary>
        GMRoom GetFirstRoom()
        {
            foreach (GMRoomOrderNode node in mRoomOrderNodes)
            {
                if (!node.IsGroupNode)
                {
                    return node.roomId;
                }

                List<GMRoom> groupRooms = new List<GMRoom>();
                node.CollectRoomIds(groupRooms);
                if (groupRooms.Any())
                {
                    return groupRooms.First();
                }
            }

            return null;
        }

        public GMRoom FirstRoom => GetFirstRoom();
        
        [DataMember]
        public ResourceList<GMRoomOrderNode> RoomOrderNodes { get => mRoomOrderNodes; set => mRoomOrderNodes = value; }
		
		#endregion

        #region Project Meta Data

		/// <summary>
		/// Free-form string key-value pairs saved with the project.
		/// </summary>
		ResourceDictionary<string,string> mMetaData = new ResourceDictionary<string,string>();

        [DataMember]
        public ResourceDictionary<string,string> MetaData
        {
            get => mMetaData;
            set {
                mMetaData = value;
                // Replacing the whole dictionary marks the project dirty directly.
                isDirty = true;
            }
        }
		
		/// <summary>
		/// Returns the stored value, or _defaultValue when the key is absent.
		/// </summary>
		public string MetaDataValue(string _key, string _defaultValue = null)
		{
			string val = _defaultValue;
			if (MetaData.TryGetValue(_key, out val))
			{
				return val;
			}
			return _defaultValue;
		}

		#endregion

		#region Active Config

		/// <summary>
		/// Returns false for a name not in the tree. Setting the config that is already active
		/// returns true and does nothing. A real change records an undo command, notifies the
		/// property change and raises OnActiveConfigChanged.
		/// </summary>
		public bool SetConfig(string _config)
        {
            if (!HasConfig(configs, _config))
            {
                return false;
            }

            if (_config != config)
            {
                StoreUndoCommand(PropertyUndoCommand<string>.Create(config, _config, this, "config"));
                config = _config;
                Throw_Change("config");
                OnActiveConfigChanged?.Invoke(config);
            }

            return true;
        }

        public bool HasConfig(string _config)
        {
            return HasConfig(configs, _config);
        }

        /// <summary>
        /// Deletes a config together with its descendants. The root and unknown names are refused.
        /// If the active config was in the removed subtree, the root becomes active. Every resource
        /// with per-config values is then told about each removed name, and a project save is
        /// requested if any of them changed files.
        /// </summary>
        public bool DeleteConfig(string _config)
		{
			if (_config == @configs.name || !HasConfig(configs, _config))
			{
				return false;
			}

			string parent = ConfigParent(configs, _config);
			GMProjectConfig parentConfig = GetConfig(configs, parent);
			GMProjectConfig item = GetConfig(configs, _config);
            // Collected before removal because the subtree is unreachable afterwards. Deleting
            // "Release" with child "Release_Steam" yields both names.
            List<string> configList = GetConfigNames(_config);
            parentConfig.children.Remove(item);

			// The active config is no longer found only if it was inside the removed subtree;
			// SetConfig then also records undo.
			if (GetConfig(configs, config) == null)
				SetConfig(configs.name);

            bool filesDirty = false;
            // Covers direct project resources, which includes the project itself, plus options and
            // both group lists. None of these lists overlap, so no resource is visited twice.
            foreach(var res in
                GetProjectResources(ContainerSorting.None, false)
                    .Concat(Options)
                    .Concat(AudioGroups.Select(_audioGroup => _audioGroup))
                    .Concat(TextureGroups.Select(_texGroup => _texGroup)))
            {
                if (res?.HasConfigValues == true)
                {
                    foreach (var c in configList)
                    {
                        filesDirty |= res.ConfigDeleted(c);
                    }
                }
            }

            if (filesDirty)
            {
                FileIO.RequestProjectSave();
            }

            OnConfigsChanged?.Invoke();
            SetDirty();
			return true;
        }

        /// <summary>
        /// Renames a non-root config. The new name must be non-empty and unused anywhere in the
        /// tree. The active config follows the rename by direct assignment, without the undo entry
        /// and event that SetConfig produces. Resources with per-config values are then updated.
        /// </summary>
        public bool RenameConfig(string _configName, string _newName)
        {
            if (_configName == configs.name)
            {
                return false;
            }

            // This local shadows the config property, so this.config is used below for the active
            // config.
            GMProjectConfig config = GetConfig(configs, _configName);

            if (config == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(_newName))
            {
                return false;
            }

            List<string> configNames = new List<string>();
            GetConfigNames(configs, configNames);
            if (configNames.Contains(_newName))
            {
                return false;
            }

            config.name = _newName;
            if (_configName == this.config)  // change active config if needed
            {
                this.config = _newName;
            }

            bool filesDirty = false;
            foreach (var res in
                GetProjectResources(ContainerSorting.None, false)
                    .Concat(Options)
                    .Concat(AudioGroups.Select(_audioGroup => _audioGroup))
                    .Concat(TextureGroups.Select(_texGroup => _texGroup)))
            {
                if (res?.HasConfigValues == true)
                {
                    filesDirty |= res.ConfigRenamed(_configName, _newName);
                }
            }

            if (filesDirty)
            {
                FileIO.RequestProjectSave();
            }

            OnConfigsChanged?.Invoke();
            SetDirty();
            return true;
        }

        public List<string> GetAvailableConfigs()
		{
            var retList = new List<string>();
            GetConfigNames(configs, retList);
			return retList;
        }

        /// <summary>
        /// Pre-order list of _rootConfig and all its descendants. An unknown root gives an empty
        /// list.
        /// </summary>
        public List<string> GetConfigNames(string _rootConfig)
        {
            List<string> list = new List<string>();
            GMProjectConfig rootConfig = GetConfig(configs, _rootConfig);
            GetConfigNames(rootConfig, list);
            return list;
        }

        private void GetConfigNames(GMProjectConfig _config, List<string> _names)
		{
            if (_config != null)
            {
                _names.Add(_config.name);

                foreach (GMProjectConfig config in _config.children)
                {
                    GetConfigNames(config, _names);
                }
            }
        }

        #endregion

        #region Configs Heirarchy

        /// <summary>
        /// Depth-first search for a name anywhere under _stack, including _stack itself.
        /// </summary>
        private bool HasConfig(GMProjectConfig _stack, string _config)
		{
			if (_stack.name == _config)
			{
				return true;
			}

			foreach (GMProjectConfig config in _stack.children)
			{
				if (HasConfig(config, _config))
				{
					return true;
				}
			}

			return false;
        }

		/// <summary>
		/// Returns the parent's name. Direct children of the root get the root name. The root
		/// itself and unknown names also get the root name, because ConfigParent returns empty for
		/// them.
		/// </summary>
		public string GetConfigParent(string _config)
		{
			string ret = ConfigParent(configs, _config);

			if (string.IsNullOrEmpty(ret))
			{
				return configs.name;
			}

			return ret;
		}

		/// <summary>
		/// Walks up to the root and includes it. With Default &gt; Release &gt; Steam, "Steam"
		/// yields ["Release", "Default"]. An unknown name yields just the root.
		/// </summary>
		public List<string> GetConfigParents(string _config)
		{
			List<string> list = new List<string>();

			string current = _config;

			while (!string.IsNullOrEmpty(current) && current != configs.name)
			{
				current = GetConfigParent(current);
				list.Add(current);
			}

			return list;
		}

		/// <summary>
		/// Checks the immediate children of _stack first, then recurses into each child. Returns
		/// empty when the name is not found below _stack.
		/// </summary>
		private string ConfigParent(GMProjectConfig _stack, string _config)
		{
			string current = "";

			foreach (GMProjectConfig config in _stack.children)
			{
				if (config.name == _config)
				{
					return _stack.name;
				}
			}

			foreach (GMProjectConfig config in _stack.children)
			{
				current = ConfigParent(config, _config);
				if (!String.IsNullOrEmpty(current))
					return current;
			}

			return current;
		}

		/// <summary>
		/// Adds _config under _parent when the parent exists. The duplicate check looks only at
		/// that parent's direct children, unlike RenameConfig, which checks the whole tree.
		/// </summary>
		public bool CreateConfig(string _config, string _parent)
		{
			GMProjectConfig parent = GetConfig(configs, _parent);

			if (parent == null)
			{
				return false;
			}

			foreach (GMProjectConfig config in parent.children)
			{
				if (config.name == _config)
				{
					return false;
				}
			}

			GMProjectConfig child = new GMProjectConfig();
			child.name = _config;
			parent.children.Add(child);

            OnConfigsChanged?.Invoke();
            SetDirty();
			return true;
		}

		/// <summary>
		/// Pre-order depth-first search returning the first node with the name, or null.
		/// </summary>
		private GMProjectConfig GetConfig(GMProjectConfig _stack, string _toFind)
		{
			GMProjectConfig ret = null;

			if (_stack.name == _toFind)
			{
				return _stack;
			}

			foreach (GMProjectConfig config in _stack.children)
			{
				ret = GetConfig(config, _toFind);

				if (ret != null)
				{
					return ret;
				}
			}
			return ret;
		}

		#endregion

		#region ResourceContainer
		
		/// <summary>
		/// Always true, so NextOrderIndex and import treat the project as a container of children.
		/// </summary>
		public bool ContainsChildren()
		{
			return true;
		}

        /// <summary>
        /// Always false, so ImportResources does not reassign sub-resources when the project itself
        /// is passed.
        /// </summary>
        public bool ContainsSubResources()
        {
            return false;
        }
        
		/// <summary>
		/// Direct children come from references. When recursive, each direct child that is a
		/// container adds its own recursive contents. Deeper levels come from those calls rather
		/// than from this loop.
		/// </summary>
		public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
		{
			List<ResourceBase> retList = new List<ResourceBase>(references);
			
			if (_recursive)
			{
                // Iterates a snapshot because AddRange grows retList during the loop.
                foreach (ResourceBase node in retList.ToList())
                {
                    if (node is IResourceContainer)
                    {
                        retList.AddRange((node as IResourceContainer).GetResources(ContainerSorting.None, _recursive));
                    }
                }
            }

            return _sort(retList);
		}
        
        /// <summary>
        /// One past the highest sortOrder among the resource's siblings. Siblings 0, 1 and 4 give
        /// 5. No parent, or a parent without children, gives 0 because ret starts at -1.
        /// </summary>
        int NextOrderIndex(ResourceBase _res)
        {
            int ret = -1;

            IResourceContainer container = _res?.parent as IResourceContainer;
            
            if (container?.ContainsChildren() == true)
            {
                foreach (ResourceBase res in container.GetResources(ContainerSorting.None, false))
                {
                    ret = Math.Max(ret, res.sortOrder);
                }
            }

            return ret+1;
        }
        
		/// <summary>
		/// Puts a resource into the list its type lives in and registers it with the project,
		/// raising OnResourceAdded and the watcher. Returns false on a duplicate folder path, a
		/// duplicate group or emitter name, or a failed name registration. _isRandom false is the
		/// load path: it skips ordering work, room-order updates and AddedToProject.
		/// </summary>
		public bool AddResourceToStorage(ResourceBase _resource, bool _isRandom = true)
		{
			if(_resource is GMFolder)
			{
				// Under the GMSC serialiser none of the side lists are filled here, but the
				// resource is still given the project and registered below.
				if (!ProjectInfo.UsingGMSCSerialiser)
				{
					GMFolder folder = _resource as GMFolder;
					if (_isRandom)
					{
						folder.sortOrder = NextOrderIndex(_resource);
					}

					// Folders are duplicates when their paths match, while the group and emitter
					// branches below compare names.
					if(Folders.Find(x => x.path == _resource.path) == null)
					{
						Folders.Add(folder);
					}
					else
					{
						return false;
					}
				}
			}
			else if(_resource is GMAudioGroup)
			{
				if (!ProjectInfo.UsingGMSCSerialiser)
				{
					if(AudioGroups.Find(x => x.name == _resource.name) == null)
					{
						AudioGroups.Add(_resource as GMAudioGroup);
					}
					else
					{
						return false;
					}
				}
			}
			else if (_resource is GMTextureGroup)
			{
				if (!ProjectInfo.UsingGMSCSerialiser)
				{
					if (TextureGroups.Find(x => x.name == _resource.name) == null)
					{
						TextureGroups.Add(_resource as GMTextureGroup);
					}
					else
					{
						return false;
					}
				}
			}
			else if(_resource is GMPSEmitter)
			{
				if (!ProjectInfo.UsingGMSCSerialiser)
				{
					if (LibraryEmitters.Find(x => x?.name == _resource.name) == null)
					{
						LibraryEmitters.Add(_resource as GMPSEmitter);
					}
					else
					{
						return false;
					}
				}
			}
			else if (_resource is GMIncludedFile)
			{
				if (!ProjectInfo.UsingGMSCSerialiser)
				{
					IncludedFiles.Add(_resource as GMIncludedFile);
					// The list is kept sorted by full file path after every add.
					IncludedFiles.Sort((a, b) => a.fullFilePath.CompareTo(b.fullFilePath));
				}
			}
            else if (_resource.GetType().IsSubclassOf(typeof(GMOptionsBase)) ||
                (_resource is DummyResource && (_resource as DummyResource).originalType.EndsWith("Options")))
            {
                storage.Add(_resource);
				if (_resource is GMOptionsBase) Options.Add(_resource as GMOptionsBase);
            }
			else
			{
				storage.Add(_resource);
				if (!ProjectInfo.UsingGMSCSerialiser)
				{
					// The resource may already be a child of its parent, for example after import.
					// Resetting to -1 keeps its old value from winning the maximum in
					// NextOrderIndex.
					_resource.sortOrder = -1; // force re-calc
					if (!_isRandom)
					{
						// On load the entry gets weight 0, and LoadUpdate then sets the real
						// sortOrder from the file list.
						ResourceWeight resWeight = new ResourceWeight(_resource, 0);
						resources.Add(resWeight);
					}
					else
					{
						int nextOrderIndex = NextOrderIndex(_resource);

						// insert into a random spot in resource list, giving new resources a decent change of being visible.
						int rndIndex = mRand.Next(resources.Count);
						var resWeight = new ResourceWeight(_resource, nextOrderIndex);
						resources.Insert(rndIndex, resWeight);
						_resource.sortOrder = nextOrderIndex;
					}
				}

				AddResourceByType(_resource);
			}

			// Undo is suppressed while the project is set and listeners run, and restored on both
			// exit paths below.
			_resource.UndoSuppressed = true;
            _resource.project = this;
			SetDirty();

			// A name clash fails the add, but by this point the resource has already been placed
			// in its list and given this project.
			if (!AddResourceNameLookup(_resource))
			{
				_resource.UndoSuppressed = false;
				return false;
			}

            OnResourceAdded?.Invoke(_resource);

			// During loading, rooms come with their stored order and must not be appended again.
			if (!ProjectInfo.IsLoading)
			{
				if (_resource is GMRoom)
				{
                    // new rooms need to be added to the order list!
                    GMRoomOrderNode roomOrderNode = new GMRoomOrderNode(_resource as GMRoom);
                    mRoomOrderNodes.Add(roomOrderNode);
                    Throw_Change("RoomOrder");
                }

                // AddedToProject runs only for interactive adds, and only when _isRandom is true.
                if (_isRandom)
                {
                    _resource.AddedToProject(this);
				}
			}

			Watcher?.AddResource(_resource);
			_resource.UndoSuppressed = false;
			return true;
		}

		/// <summary>
		/// Removes a resource from the list matching its exact type. The name lookup entry is
		/// dropped only when _removeNameLookup is set, and only for main resources. On success it
		/// raises OnResourceRemoved, tells the watcher, marks the project dirty and drops any
		/// room-order node.
		/// </summary>
		public bool RemoveResourceFromStorage(ResourceBase _res, bool _removeNameLookup = false)
		{
			if (_res == null)
			{
				return false;
			}

			bool bSuccess = false;
			if (_res.GetType() == typeof(GMFolder))
			{
                bSuccess = Folders.Remove(_res as GMFolder);
			}
			else if (_res.GetType() == typeof(GMAudioGroup))
			{
                bSuccess = AudioGroups.Remove(_res as GMAudioGroup);
			}
			else if (_res.GetType() == typeof(GMIncludedFile))
			{
				// it does seem the included file object can still be in
				// the resource array so this will still be false anyway.
                bSuccess = IncludedFiles.Remove(_res as GMIncludedFile);
			}
			else if (_res.GetType() == typeof(GMPSEmitter))
			{
				// it does seem the included file object can still be in
				// the resource array so this will still be false anyway.
				bSuccess = LibraryEmitters.Remove(_res as GMPSEmitter);
			}
			else if (_res.GetType() == typeof(GMTextureGroup))
			{
                bSuccess = TextureGroups.Remove(_res as GMTextureGroup) ;
			}
			else if (_res.GetType().IsSubclassOf(typeof(GMOptionsBase)))
			{
				// Options are removed from Options only when they were found in storage.
				bSuccess = storage.Remove(_res);
                if (bSuccess)
				{
					Options.Remove(_res as GMOptionsBase);
				}
			}
			else
			{
				bSuccess = storage.Remove(_res);
				if (bSuccess)
				{
					RemoveResourceByType(_res);

					if (_removeNameLookup)
					{	
						RemoveResourceNameLookup(_res);
					}
				}
			}

			// in theory this following line also cleans up instance refrs in rooms but
            // shit like IncludedFiles go though different sets so do manualy for now.
			if (bSuccess)
			{
				OnResourceRemoved?.Invoke(_res);
				Watcher.DeleteResource(_res);
				SetDirty();
				if (_res is GMRoom)
				{
                    // this will only remove room from the list if it's actually a room being removed..
                    if (RemoveFromRoomOrder(_res as GMRoom))
                    {
                        Throw_Change("RoomOrder");
                    }
                }
			}

			return bSuccess;
		}

		/// <summary>
		/// Makes the project the resource's parent. It refuses the project itself, a resource
		/// already parented here, and blank names. While loading or converting it simply reparents.
		/// Otherwise folder names are validated, and names that must be unique are checked against
		/// the lookup and, without regard to case, against same-type resources.
		/// </summary>
		public bool AddResource(ResourceBase _res)
		{
			if (_res == this)
			{
				return false;
			}

			if (_res.parent == this)
			{
				return false;
			}

			if (String.IsNullOrWhiteSpace(_res.name))
			{
				return false;
			}

			if (ProjectInfo.IsLoading || ProjectInfo.Converting)
			{
				if (_res.parent == this)
				{
					return true;
				}

				// The old parent drops its reference before the project claims the resource, so
				// the resource is never listed by two containers.
				if (_res.parent != null)
				{
					_res.parent.RemoveReference(_res);
				}

				_res.parent = this;
				SetDirty();
				return true;
			}

			bool ok = true;

			if (_res is GMFolder)
			{
				ok = CoreValidation.CheckValidFolderName(this, _res.name);
			}
			else if (_res.NameMustBeUnique())
			{
				ResourceBase conflict = FindResourceByName(_res.name, _res.GetType());

                ok = (conflict == null);
			}

			if (ok)
			{
				if (_res.parent != null)
				{
					_res.parent.RemoveReference(_res);
				}

				if (AddReference(_res))
				{
					_res.parent = this;
					SetDirty();
					return true;
				}

				return false;
			}

			return false;
		}

		/// <summary>
		/// Detaches a resource from the project's children. If it is no longer in storage, its
		/// weighted entry is dropped as well; ImportResources relies on this by removing from
		/// storage first. Returns true for any non-null resource.
		/// </summary>
		public bool RemoveResource(ResourceBase _res)
		{
			if (_res == null)
			{
				return false;
			}

			RemoveReference(_res);

			if (!storage.Contains(_res))
			{
				// internally managed classes don't live here - cheap object optimisation
				int foundRes = resources.FindIndex(_resWeight => _resWeight.id == _res);
				if (foundRes != -1)
				{
					resources.RemoveAt(foundRes);
				}
			}

			_res.parent = null;
			SetDirty();
			return true;
		}

		public void Throw_ResourceRemoved(ResourceBase _res)
		{
            OnResourceRemoved?.Invoke(_res);
        }

		/// <summary>
		/// Same as the full overload with the project itself allowed as a match.
		/// </summary>
		public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
		{
			return GetResource(_resourceName, _resourcePath, _recursive, out _res, true);
		}

		/// <summary>
		/// Finds a resource by name and hosted path. Special container names map to the project
		/// itself. Then come folders, texture groups, audio groups, included files, options,
		/// emitters and main resources in that order. With _recursive, referenced child projects
		/// are searched too. A blank _resourcePath matches any path, except in the folder check.
		/// </summary>
		public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res, bool _includeProject)
		{
			if (_resourceName == "folders" && _resourcePath == "folders")
			{
				_res = this;
				return true;
			}
			else if (_resourceName == "texturegroups")
			{
				_res = this;
				return true;
			}
			else if (_resourceName == "audiogroups")
			{
				_res = this;
				return true;
			}
			else if (_resourceName == DataFilesDir)
			{
				_res = this;
				return true;
			}
			else if (_resourceName == name && _includeProject != false&& (string.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == path))
			{
				_res = this;
				return true;
			}

			List<ResourceBase> links = new List<ResourceBase>();

			// Folders match by name with a hosted path that starts with _resourcePath. The check
			// below then needs the hosted path to equal _resourcePath plus ".yy".
			IEnumerable<ResourceBase> test = Folders.Where(
				c => c?.name == _resourceName && (string.IsNullOrWhiteSpace(_resourcePath) || c.GetHostedFilePath().StartsWith(_resourcePath))
			);

			if (test.Any())
			{
				var testPaths = test.Where(c => c?.GetHostedFilePath() == _resourcePath + ".yy");
				if (testPaths.Any())
				{
					_res = testPaths.First();
					return true;
				}
				else
				{

					_res = null;
					return false;
				}
			}

			test = TextureGroups.Where(c=> 
				c?.name == _resourceName && (String.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath)
			);

			if (test.Any())
			{
				_res = test.First();
				return true;
			}

			test = AudioGroups.Where(c=> 
				c?.name == _resourceName && (String.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath)
			);

			if (test.Any())
			{
				_res = test.First();
				return true;
			}

			test = IncludedFiles.Where(c => 
				c?.name == _resourceName && (String.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath)
			);

			if (test.Any())
			{
				_res = test.First();
				return true;
			}

			test = Options.Where(c => 
				c?.name == _resourceName && (String.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath)
			);

			if (test.Any())
			{
				_res = test.First();
				return true;
			}

			test = LibraryEmitters.Where(c => 
				c?.name == _resourceName && (String.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath)
			);
			
			
			if (test.Any())
			{
				_res = test.First();
				return true;
			}

			test = resources.Where(
				c => c.id?.name == _resourceName && (String.IsNullOrWhiteSpace(_resourcePath) || c.id?.GetHostedFilePath() == _resourcePath)
			).Select(c => c.id);

			if (!test.Any())
			{
				if (_recursive)
				{
					// Only references that are other GMProject instances are searched. The first
					// project that finds the resource ends the loop.
					test = references.Where( c => c.GetType() == typeof(GMProject) && c != this);
					ResourceBase linkRes = null;

					foreach (ResourceBase project in test)
					{
						if ((project as GMProject).GetResource(_resourceName, _resourcePath, _recursive, out linkRes))
						{
							break;
						}
					}

					if (linkRes != null)
					{
						_res = linkRes;
						return true;
					}

					foreach (ResourceBase group in links)
					{
						IResourceContainer container = group as IResourceContainer;
						if (container != null)
						{
							if (container.GetResource(_resourceName, _resourcePath, _recursive, out linkRes))
							{
								break;
							}
						}
					}

					if (linkRes != null)
					{
						_res = linkRes;
						return true;
					}
				}

				_res = null;
				return false;
			}
			_res = test.First();
			return true;
		}

		/// <summary>
		/// Resolves one resource's pending references. Names other than the resource's own are
		/// looked up inside it, when it is a container, under its hosted path. Its own name
		/// resolves to the resource itself. Each locator is tried as a property, then a field, then
		/// a list slot, and is set only when the found resource's type equals the declared type or
		/// derives from it.
		/// </summary>
		private void PatchInnerRefs(ResourceBase _res, Dictionary<string, List<ResourceLocator>> _resources)
		{
            IResourceContainer resource = _res as IResourceContainer;

            if (resource == null)
            {
	            // A non-container can only satisfy a single name. With more than one pending name
	            // there is nothing to look them up in, so the resource is skipped.
	            if (1 < _resources.Count)
	            {
		            MessageIO.ShowDebugInfo("Subresources found but no container? " + _res.name);
		            return;
	            }
            }

            foreach(var res in _resources)
			{
				if(res.Key != _res.name)
				{
					ResourceBase result;

					if (resource != null && resource.GetResource(res.Key, _res.GetHostedFilePath(), true, out result))
					{
						for (int i = 0; i < res.Value.Count(); i++)
						{
							// Item1 is the object that owns the property and Item2 is the property
							// to set on it.
							Tuple<object, PropertyInfo> info = res.Value[i].GetProperty();
							if (info != null)
							{
								if (result.GetType() == info.Item2?.PropertyType || result.GetType().IsSubclassOf(info.Item2?.PropertyType))
								{
									info.Item2.SetValue(info.Item1, result);
									continue;
								}
							}

							Tuple<object, FieldInfo> field = res.Value[i].GetField();
							if (field != null)
							{
								if (result.GetType() == field.Item2?.FieldType || result.GetType().IsSubclassOf(field.Item2?.FieldType))
								{
									field.Item2.SetValue(field.Item1, result);
									continue;
								}
							}

							Tuple<System.Collections.IList, int> list = res.Value[i].GetListIndex();

							if (list != null)
							{
								// The element type is read from the first generic argument of the
								// list's runtime type. A mismatched slot is left unchanged, and
								// the locator is not tried any further.
								if (result.GetType() == list.Item1?.GetType().GenericTypeArguments[0] || result.GetType().IsSubclassOf(list.Item1?.GetType().GenericTypeArguments[0]))
								{
									list.Item1[list.Item2] = result;
								}

								continue;
							}
						}
					}
					else
					{
						MessageIO.ShowDebugInfo("Subresource not found " + res.Key + " on " + _res.name);
					}
				}
				else
				{
					for (int i = 0; i < res.Value.Count(); i++)
					{
						Tuple<object, PropertyInfo> info = res.Value[i].GetProperty();
						if (info != null)
						{
							if (_res.GetType() == info.Item2?.PropertyType || _res.GetType().IsSubclassOf(info.Item2?.PropertyType))
							{
								info.Item2.SetValue(info.Item1, _res);
								continue;
							}
						}

						Tuple<object, FieldInfo> field = res.Value[i].GetField();

						if (field != null)
						{
							if (_res.GetType() == field.Item2?.FieldType || _res.GetType().IsSubclassOf(field.Item2?.FieldType))
							{
								field.Item2.SetValue(field.Item1, _res);
								continue;
							}
						}

						Tuple<System.Collections.IList, int> list = res.Value[i].GetListIndex();
						if(list != null)
						{
							if(_res.GetType() == list.Item1?.GetType().GenericTypeArguments[0] || _res.GetType().IsSubclassOf(list.Item1?.GetType().GenericTypeArguments[0]))
							{
								list.Item1[list.Item2] = _res;
							}

							continue;
						}
					}
				}
			}
		}

		/// <summary>
		/// Re-enables recording in AddIdReferenceLink before a new round of loading.
		/// </summary>
		public void PreparePatchup()
		{
			m_bPatchingDone = false;
		}
		
		/// <summary>
		/// Resolves every pending reference it can. Redirected keys are applied first, then the
		/// project's own entry, then each resource's entry keyed by its hosted path. Resolved
		/// entries are removed so a later call does not apply them again; entries with no matching
		/// resource stay pending.
		/// </summary>
		public void PatchReferences(IEnumerable<ResourceBase> _toPatch = null)
		{
            // With nothing pending it returns at once, leaving any redirects in place.
            if (PatchupReferences.Count == 0)
                return;

            IEnumerable<ResourceBase> resources = _toPatch ?? ResourcesToPatch();

			foreach (var redir in PatchupRedirects)
			{
				if (ProjectInfo.Loading.PatchupReferences.TryGetValue(redir.Key, out var _entry))
				{
					// Dictionary.Add throws if the new key already exists in the loading map.
					ProjectInfo.Loading.PatchupReferences.Add(redir.Value, _entry);
					ProjectInfo.Loading.PatchupReferences.Remove(redir.Key);
				}
			}

			// The project's own entry is keyed by its path field rather than by its hosted file
			// path.
			if (PatchupReferences.TryGetValue(path, out var entry))
			{
                PatchInnerRefs(this, entry);
				PatchupReferences.Remove(path);
			}
			
            foreach (ResourceBase g in resources)
            {
                if (g == null)
                    continue;

                // Skips any resource whose hosted path equals the project path, whose entry was
                // handled above.
                if (g.GetHostedFilePath() == path)
                    continue;
				
				if (PatchupReferences.TryGetValue(g.GetHostedFilePath(), out entry))
				{				
						PatchInnerRefs(g, entry);
						PatchupReferences.Remove(g.GetHostedFilePath());
				}
			}
			
			PatchupRedirects.Clear();
		}

		/// <summary>
		/// Tries link resolution first, then a full recursive scan for an exact name and
		/// hosted-path match. The sort delegate is used here as a filter.
		/// </summary>
		public ResourceBase FindResource(string _name, string _path)
		{
			var linkTarget = new ResourceLinkTarget()
			{
				name = _name,
				path = _path
			};
			ResourceBase ret = ResolveResourceLink(linkTarget);
			if (ret != null)
			{
				return ret;
			}

            ret = GetProjectResources(_sortIn =>
                _sortIn.Where(r => r?.name == _name && r?.GetHostedFilePath() == _path), true
            ).FirstOrDefault();

            if (ret != null)
            {
                return ret;
            }
			return null;
		}
		
		/// <summary>
		/// Records that _source must later be set to the resource named _name in file _path, under
		/// PatchupReferences[_path][_name]. Ignored once patching is done. The lock is there
		/// because several resource loads can call this while the map is being built.
		/// </summary>
		internal void AddIdReferenceLink(ResourceLocator _source, string _name, string _path)
		{
			if (m_bPatchingDone)
				return;
			lock(PatchupReferences)
			{
				Dictionary<string,List<ResourceLocator>> sources = null;
                if (!PatchupReferences.TryGetValue(_path, out sources))
				{
					sources = new Dictionary<string, List<ResourceLocator>>();
				}

				List<ResourceLocator> list = null;
				if (!sources.TryGetValue(_name, out list))
				{
					list = new List<ResourceLocator>();
				}

				list.Add(_source);

				sources[_name] = list;
                PatchupReferences[_path] = sources;
			}
		}

		/// <summary>
		/// Later calls for the same old key replace the earlier target.
		/// </summary>
		internal void AddIdReferenceRedirect(string _oldKey, string _newKey)
		{
			PatchupRedirects[_oldKey] = _newKey;
		}

		/// <summary>
		/// True during any load or save, since both move the state away from Stopped, and at all
		/// times under the GMSC serialiser.
		/// </summary>
		public bool isSaving
		{
			get
			{
				return mLoadSaveState != ProjectLoadSaveState.Stopped || ProjectInfo.UsingGMSCSerialiser;
			}
		}

        public static ILicenseModulesSource LicenseModules { get; set; }

        /// <summary>
        /// Runs the load state machine on the calling thread. A background task reads each listed
        /// file into readBag, while this loop takes the texts out, deserialises them and adds them
        /// to storage. Every path produces exactly one filesComplete entry, success or failure, and
        /// the load moves on to patching only when all paths are accounted for.
        /// </summary>
        void LoadUpdate(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
		{
			float lastProgress = 0.0f;
			string directory = ProjectInfo.GetProjectPath(this);

			// Falls back to the project's own path when ProjectInfo has no entry for it.
			if (string.IsNullOrWhiteSpace(directory))
			{
				directory = path;
			}

			directory = FileIO.FolderName(directory);

			MissingResources.Clear();
			ErroredResources.Clear();

			// The project is registered with the watcher before any of its resources.
			Watcher?.AddResource(this);

			List<KeyValuePair<bool, string>> filesComplete = new List<KeyValuePair<bool, string>>();
			m_bPatchingDone = false;

			ConcurrentBag<SResLoad> readBag = new ConcurrentBag<SResLoad>();
			bool bStartedFileLoads = false;
			bool bReadComplete = false;
			try
			{
				while (ProjectLoadSaveState.Stopped != mLoadSaveState)
				{
					switch (mLoadSaveState)
					{
						case ProjectLoadSaveState.Begin:
                            {
                                // Only the weighted list is cleared; storage and the side lists
                                // are not touched here.
                                resources.Clear();
                                mLoadSaveState = ProjectLoadSaveState.Resources;
                            }
							break;

						case ProjectLoadSaveState.Resources:
							if (!bStartedFileLoads)
							{
								// AddOptions runs first on the reader task and appends option
								// files to the very list that is read next.
								Task taskStartTasks = new Task(() =>
								{
									AddOptions(directory);

									foreach (var nextResPathToLoad in ResourcePathsToLoad)
									{
										string path = nextResPathToLoad.Key;
										string json = "";
										try
										{
											string loadPath = FileIO.PathCombine(directory, path);

											// A missing file is recorded as missing and counted as
											// a failed completion, so the load can still finish.
											if (!FileIO.CheckFileExists(loadPath))
											{
												lock (MissingResources)
												{
													MissingResources.Add(path);
												}

												lock (filesComplete)
												{
													filesComplete.Add(new KeyValuePair<bool, string>(false, path));
												}
												continue;
											}

											json = FileIO.ReadTextFile(loadPath);

											// A null read means the file could not be read. It is
											// recorded as errored rather than missing.
											if (json == null)
											{
												MessageIO.ShowDebugInfo("Could not load file: " + path);
												lock (ErroredResources)
												{
													ErroredResources.Add(path);
												}

												lock (filesComplete)
												{
													filesComplete.Add(new KeyValuePair<bool, string>(false, path));
												}
												continue;
											}

											lock (readBag)
											{
												// Each text carries its relative path and the sort
												// order from ResourcePathsToLoad into the
												// deserialising loop.
												readBag.Add(new SResLoad(json, path, nextResPathToLoad.Value));
											}
										}
										catch (Exception e)
										{
											Debugger.Break();
											MessageIO.ShowDebugInfo(string.Format("Exception reading file: {0} :{1}", path, e.Message));
											lock (ErroredResources)
											{
												ErroredResources.Add(path);
											}
											lock (filesComplete)
											{
												filesComplete.Add(new KeyValuePair<bool, string>(false, path));
											}
										}
									}
									// Signals that no more items will be added. The loop below
									// exits only once this is set and the bag is empty.
									bReadComplete = true;
								});
								taskStartTasks.Start();
								bStartedFileLoads = true;
							}
							// When the bag is momentarily empty, the loop goes round again without
							// waiting.
							do
							{
								SResLoad load = null;

								lock (readBag)
								{
									readBag.TryTake(out load);
								}

								if (load != null)
								{
									string json = load.json;
									string resPath = load.resPath;
									int sortOrder = load.sortOrder;

									try
									{
										// The settings in JSONSerialiseInfo resolve the concrete
										// resource type from the JSON, and a parse failure is
										// caught below and recorded as errored.
										ResourceBase resBase = JsonConvert.DeserializeObject<ResourceBase>(json, JSONSerialiseInfo.DefaultSettings);

										resBase.Load(resPath,
											//Success
											(_resource) =>
											{
												// lock on the storage collection..
												lock (resources)
												{
													// Added with _isRandom false, so the entry gets
													// weight 0 and AddedToProject is skipped. Even a
													// rejected duplicate is still counted as a
													// successful completion below.
													if (!this.AddResourceToStorage(resBase, false))
													{
														Debugger.Break();
														MessageIO.ShowDebugInfo("Project already has this resource: " + resBase.name);
													}

													// now locked, fix up the read resource sort order!
													resBase.sortOrder = sortOrder;
												}

												lock (filesComplete)
												{
													filesComplete.Add(new KeyValuePair<bool, string>(true, resPath));
												}
											},
											//Update
											(_resource, _progress) => {	},
											
											//Fail
											(_resource) =>
											{
												lock (filesComplete)
												{
													filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
												}
											}
										);
									}
									catch (Exception e)
									{
										Debugger.Break();
										MessageIO.ShowDebugInfo("Exception loading json: " + json + e.Message);
										lock (ErroredResources)
										{
											ErroredResources.Add(resPath);
										}
										lock (filesComplete)
										{
											filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
										}
									}


									// Reading spans 0 to 0.85 of the bar, so 40 of 100 files
									// reports 0.34. Patchup reports 0.9 and End reports 1.0. Only
									// increases are reported.
									float progress = (float)filesComplete.Count / ResourcePathsToLoad.Count * .85f;


									if (lastProgress < progress)
									{
										lastProgress = progress;
										_onUpdate?.Invoke(this, progress);
									}
								}
							} while (!(bReadComplete && readBag.IsEmpty));

							lock (filesComplete)
							{
								// When callbacks are still outstanding, the Resources case runs
								// again. The reader is not restarted, and the empty drain loop
								// exits at once, so the check repeats until the count matches.
								if (filesComplete.Count == ResourcePathsToLoad.Count)
								{
									mLoadSaveState = ProjectLoadSaveState.Patchup;
								}
							}
							break;
						case ProjectLoadSaveState.Patchup:
							Dictionary<string, Dictionary<string, List<ResourceLocator>>> patchupReferences = null; 
							// PatchReferences removes the entries it resolves. For an import load
							// the map is copied first and restored after PostDeserialise, so
							// ImportResources can still read it. The copy shares its inner
							// dictionaries, and only outer keys are removed.
							if (ProjectInfo.ImportLoad)
							{
								patchupReferences = new Dictionary<string, Dictionary<string, List<ResourceLocator>>>(PatchupReferences);
							}
							PatchReferences();
							
							m_bPatchingDone = true;
							_onUpdate?.Invoke(this, 0.9f);

							// Cleared before PostDeserialise, so only changes made during
							// post-processing, such as room-order repair, leave the project dirty.
							isDirty = false;

							PostDeserialise(this);
							if (ProjectInfo.ImportLoad)
							{
								PatchupReferences = patchupReferences;
							}

							mLoadSaveState = ProjectLoadSaveState.End;
							break;
						case ProjectLoadSaveState.End:
							ResourcePathsToLoad.Clear();

							// again this is not ideal - should only resort folders ex: rooms
							foreach (ResourceBase resource in GetProjectResources(ContainerSorting.None, false))
							{
								if (resource.parent == null && resource != this)
								{
									resource.parent = this;
									MessageIO.ShowDebugInfo("No parent for " + resource.name);
								}
							}

							_onUpdate?.Invoke(this, 1.0f);
							_onSuccess?.Invoke(this);
							mLoadSaveState = ProjectLoadSaveState.Stopped;
							break;
					}
				}
			}
			catch (Exception e)
			{
				Debugger.Break();
				MessageIO.ShowDebugInfo("Project Load Exception, " + e.Message + e.StackTrace + e.InnerException?.StackTrace);
				_onUpdate?.Invoke(this, 1.0f);
				_onFailed?.Invoke(this);
				mLoadSaveState = ProjectLoadSaveState.Stopped;
				mCancelTask?.Cancel();
			}
		}

		/// <summary>
		/// Queues the platform option files that exist in the project directory and returns their
		/// relative paths. Platforms come from the licensed modules, with the current OS added when
		/// no desktop platform is licensed. An options type is chosen when its name equals "GM"
		/// plus a module plus "Options" without regard to case, so "Windows" picks
		/// GMWindowsOptions. GMMainOptions is always included.
		/// </summary>
		public List<string> AddOptions(string projectPath)
		{
            // we already have this list in visual studio, need insight into that on this side....

            string os = RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "Linux" : RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "Windows" : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "Mac" : "Unknown";
            // what do we have..
			var licensed = LicenseModules.Modules?.ToList() ?? new List<string>();

            if (!licensed.Contains("Windows") && !licensed.Contains("Mac") && !licensed.Contains("Linux"))
            {
                licensed.Add(os);
            }

            SerialiseInfo.MetaData();

            var result =
                SerialiseInfo.MetaData()
                    .Where(_meta => licensed.Find(_x => _meta.type.Name.ToLower() == ("GM" + _x + "Options").ToLower()) != null)
                    .Select(metaData => metaData.type).ToList();

            if (!result.Contains(typeof(GMMainOptions)))
				result.Add(typeof(GMMainOptions));

            var listPathFinder = new OptionsListPathFinder();
			// Only paths whose file exists are queued, each with sort order 0.
			IList<string> optionsPaths = listPathFinder.FindOptionsPathsFor(result);
            var filteredPaths = new List<string>();
            foreach (string directory in optionsPaths)
			{
				if (FileIO.CheckFileExists(FileIO.PathCombine(projectPath, directory)))
				{
					ResourcePathsToLoad.Add(new KeyValuePair<string, int>(directory, 0));
                    filteredPaths.Add(directory);
                }
			}
            return filteredPaths;
		}

		/// <summary>
		/// Starts the load state machine and runs it to completion on the calling thread before
		/// returning. The load is driven by ResourcePathsToLoad and the project path, not by the
		/// _path argument.
		/// </summary>
		public override void Load(string _path, OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
		{
			this.mLoadSaveState = ProjectLoadSaveState.Begin;
			LoadUpdate((_project) =>
			{
				_onSuccess(_project);
			}, _onUpdate, _onFailed);

			return;
		}

		/// <summary>
		/// Runs the save state machine on the task Save starts. Begin writes the project file and
		/// the order file when dirty or forced, and copies data files and build scripts from
		/// mSaveFrom. Resources writes dirty options, emitters and resources in parallel, and
		/// extensions one after another. End clears the dirty flag only when every write succeeded,
		/// and always releases the watcher ignores.
		/// </summary>
		void SaveUpdate(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
		{
            float lastProgress = 0.0f;
            
            Newtonsoft.Json.JsonSerializer serialiser = JSONSerialiseInfo.DefaultSerialiser;
			
            string path = ProjectInfo.GetProjectPath(this);

			if (string.IsNullOrWhiteSpace(path))
			{
				path = this.path;
			}

			string projectDir = FileIO.FolderName(path);
            List<ResourceBase> toSave = null;
            List<ResourceBase> extensions = null;

            // Taken once, so the resources saved match the list as it stood when the save began.
            var resourcesCopy = resources.ToList();
            var foldersCopy = Folders.ToList();
            bool saveFailed = false;

			List<KeyValuePair<bool, string>> filesComplete = new List<KeyValuePair<bool, string>>();
			try
			{
				while (ProjectLoadSaveState.Stopped != mLoadSaveState)
				{
					switch (mLoadSaveState)
					{
						case ProjectLoadSaveState.Begin:
                        {
                            // A write failure here throws into the outer catch, which reports
                            // failure and stops the state machine.
                            if (isDirty || mForceSave)
                            {
                                SaveProjectFileWithoutExceptionHandling(projectDir);
                            }

                            // A non-empty mSaveFrom names another project directory whose files
                            // are copied into this one. It is set by SetSaveFrom and cleared in
                            // End.
                            if (!string.IsNullOrWhiteSpace(mSaveFrom))
                            {
                                // copy data files..
                                if (0 < IncludedFiles.Count)
                                {
	                                // The whole data files folder is copied, but only when the
	                                // project has included files.
	                                string destPath = FileIO.PathCombine(projectDir, DataFilesDir);
	                                FileIO.CopyFolder(FileIO.PathCombine(mSaveFrom, DataFilesDir), destPath);
                                }

                                try
                                {
                                    // copy compile scripts.. (should load up an instance of any build plugin and
                                    // copy its files..
                                    foreach (var file in Directory.GetFiles(mSaveFrom))
                                    {
                                        // Only .bat and .sh files in the top level of mSaveFrom
                                        // are copied. Errors here are logged without failing the
                                        // save.
                                        if (file.EndsWith(".bat", StringComparison.OrdinalIgnoreCase) ||
                                            file.EndsWith(".sh", StringComparison.OrdinalIgnoreCase))
                                        {
                                            var dest = FileIO.PathCombine(projectDir, FileIO.GetFileName(file));
                                            FileIO.CopyFile(file, dest);
                                        }
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    MessageIO.ShowDebugInfo("Exception copying compile scripts: " + e.Message);
                                }
                            }

                            mLoadSaveState = ProjectLoadSaveState.Resources;
                            break;
                        }
						case ProjectLoadSaveState.Resources:

							// The null check keeps the list from being built twice when the
							// Resources case runs again while waiting for completions.
							if(toSave == null)
							{
								toSave = new List<ResourceBase>();
                                extensions = new List<ResourceBase>();
								
								foreach(GMOptionsBase options in Options)
								{
									if(options?.isDirty == true || mForceSave)
									{
										toSave.Add(options);
									}
								}

								foreach(GMPSEmitter emitter in LibraryEmitters)
								{
									if(emitter?.isDirty == true || mForceSave)
									{
										toSave.Add(emitter);
									}
								}

								foreach (ResourceWeight resWeight in resourcesCopy)
                                {
                                    if(resWeight?.id?.isDirty == true || mForceSave)
                                    {
                                        // Extensions are separated out so they can be saved one at
                                        // a time below.
                                        if (typeof(GMExtension) == resWeight.id.GetType())
                                        {
                                            extensions.Add(resWeight.id);
                                        }
                                        else
                                        {
                                            toSave.Add(resWeight.id);
                                        }
                                    }
                                }

                                // Each resource about to be written is ignored by the watcher.
                                // End, or this resource's failure path, reverses it.
                                foreach (ResourceBase res in toSave)
                                {
                                    Watcher.IgnoreResource(res);
                                }

                                foreach (ResourceBase extRes in extensions)
                                {
                                    Watcher.IgnoreResource(extRes);
                                }

								// Writes one resource: it copies files from mSaveFrom if set,
								// serialises the resource to JSON, writes it under the project
								// directory, then lets the resource save its extra data.
								// Completion is recorded by the Save callbacks, or by the catch on
								// failure.
								SaveResourceDelegate saveResource = (resource) =>
								{
                                    string resPath = FileIO.PathCombine(projectDir, resource.path);

                                    if (!string.IsNullOrWhiteSpace(mSaveFrom))
                                    {
                                        // this is for the script extension where the guid
                                        // is formed early on and therefore at least one
                                        // of the GML source files has already been created
                                        GMProject.CopyResourceFiles(resource, mSaveFrom, projectDir);
                                    }

                                    // Invariant culture keeps culture-dependent formatting, such
                                    // as decimal separators, the same on every machine.
                                    StringWriter sw = new StringWriter(new StringBuilder(256), CultureInfo.InvariantCulture);
                                    string json = "";
                                    ResourceWriter writer;
                                    // Rooms get their own writer type; every other resource uses
                                    // the plain ResourceWriter.
                                    if(resource.GetType() == typeof(GMRoom))
                                        writer = new RoomResourceWriter(resource, sw);
                                    else
                                        writer = new ResourceWriter(resource, sw);
                                    try
									{
										writer.Formatting = Formatting.Indented;
										serialiser.Serialize(writer, resource);
										
                                        json = sw.ToString();
                                        sw.Close();
										sw.Dispose();
                                        FileIO.CreateFolder(FileIO.FolderName(resPath));
										// A false from the write is turned into an exception, so
										// it follows the same failure path as a serialisation
										// error.
										if (!FileIO.WriteTextFile(resPath, json)) throw new IOException("Could not write " + resPath);

										resource.Save(
											(_resource) =>
											{
												lock (filesComplete)
												{
													filesComplete.Add(new KeyValuePair<bool, string>(true, resPath));
												}
											},
											(_resource, _progress) => { 
												// Progress here adds the resource's own progress to
												// the last reported overall value without clamping.
												float progress = lastProgress + _progress;
												_onUpdate?.Invoke(this, progress); },
											(_resource) => {
												lock (filesComplete)
												{
													filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
												}
											}
										);
									}
									catch (Exception e)
									{
										Debugger.Break();
										Watcher.UnignoreResource(resource);
										MessageIO.ShowDebugInfo("Exception saving resource: " + json + e.Message);
										lock (filesComplete)
										{
											filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
										}
									}
									lock (filesComplete)
									{
										// Fraction of resources finished, so 3 of 12 reports 0.25.
										// With nothing to save this is 0/0, which is NaN in float,
										// so no update is sent.
										float progress = (float)filesComplete.Count / (toSave.Count + extensions.Count);
										if (lastProgress < progress)
										{
											lastProgress = progress;
											_onUpdate?.Invoke(this, progress);
										}
									}
								};					

								if (toSave.Any())
								{
									_onUpdate?.Invoke(this, 0.0f);
								}
								// ForEach blocks until every non-extension resource has been
								// handed to saveResource.
								Parallel.ForEach(toSave, (res, state) =>
								{
									saveResource(res);
								});
								
								foreach (ResourceBase extRes in extensions)
                                {
                                    // these have to be done linearly or it gets racey between the different project writes to the shared embedded src file.
                                    saveResource(extRes);
                                }
                            }
                            
							// Checked on every pass through Resources until the number of
							// completions equals the number of resources queued.
							lock (filesComplete)
							{
                                float progress = (float)filesComplete.Count / (toSave.Count + extensions.Count);
                                if (lastProgress < progress)
								{
                                    lastProgress = progress;
                                    _onUpdate?.Invoke(this, progress);
                                }

								// With both lists empty, 0 equals 0, so a save with nothing dirty
								// goes straight on to Patchup.
								if (filesComplete.Count == toSave.Count+extensions.Count)
								{
									bool error = false;
                                    for (int i = 0; i < filesComplete.Count; i++)
                                    {
                                        KeyValuePair<bool, string> results = filesComplete[i]; 
                                        if (!results.Key)
                                        {
                                            error = true;
                                            break;
                                        }
                                    }

                                    // Any single failed write fails the whole save. The state
                                    // jumps to End, which keeps the dirty flag but still
                                    // unignores the watched resources.
                                    saveFailed = error;
                                    if (error)
									{
										mLoadSaveState = ProjectLoadSaveState.End;
										_onFailed?.Invoke(this);
										// Cancels the token of the task that is running this loop.
										// The loop itself does not check the token, so it carries
										// on to End.
										mCancelTask.Cancel();
									}
									else
									{
										mLoadSaveState = ProjectLoadSaveState.Patchup;
									}

								}
							}
							break;
						case ProjectLoadSaveState.Patchup:
                            mLoadSaveState = ProjectLoadSaveState.End;
							break;
						// Stopped is set first so a new Save can start as soon as the callbacks
						// below run.
						case ProjectLoadSaveState.End:
							mLoadSaveState = ProjectLoadSaveState.Stopped;
							if (!saveFailed)
							{
								isDirty = false;
							}
                            // Cleared after every save, so a copy source applies to one save only.
                            mSaveFrom = string.Empty;
							needsRefresh = false;
                            
							adapter<ResourceAdapter>()?.Save(null);
							
							if (!saveFailed)
							{
								_onSuccess?.Invoke(this);
							}

							// Reverses the ignore that Save set on the project and those set on
							// each saved resource.
							Watcher.UnignoreResource(this);

							foreach (var res in toSave)
							{
								Watcher.UnignoreResource(res);
							}

							foreach (var extRes in extensions)
							{
								Watcher.UnignoreResource(extRes);
							}

							break;
					}
				}
			}
			catch (Exception e)
			{
				Debugger.Break();
				MessageIO.ShowDebugInfo("Project Save Exception, " + e.Message);
				_onFailed?.Invoke(this);
                needsRefresh = false;
                mCancelTask.Cancel();
				mLoadSaveState = ProjectLoadSaveState.Stopped;
			}

			return;
		}
		#endregion

		/// <summary>
		/// Carries one file's text, relative path and sort order from the reader task to the
		/// deserialising loop in LoadUpdate.
		/// </summary>
		private class SResLoad
		{
			public SResLoad(string _json, string _resPath, int _sortOrder)
			{
				json = _json;
				resPath = _resPath;
				sortOrder = _sortOrder;
			}

			public string json;
			public string resPath;
			public int sortOrder;
		};

		/// <summary>
		/// Holds the same four arguments as the CopyResourceFiles call that returned false during
		/// ImportResources.
		/// </summary>
		public class CopyInfo
		{
			public CopyInfo(ResourceBase _res, string _srcProjDir, string _destProjDir, string _origName)
			{
				Resource = _res;
				SrcProjectDir = _srcProjDir;
				DestProjectDir = _destProjDir;
				OrigName = _origName;

			}
			public ResourceBase Resource;
			public string SrcProjectDir;
			public string DestProjectDir;
			public string OrigName;
		}
		
		/// <summary>
		/// One entry of the resources list. id is written as a link through ResourceLinkConverter,
		/// while order has no DataMember and so is not part of the data contract.
		/// </summary>
		[DebuggerDisplay(@"{DebugBrowserSummary,nq}")]
		[DataContract]
		public class ResourceWeight
		{
	        public ResourceWeight(ResourceBase _resource, int _weight) { id = _resource; order = _weight; }
			
	        [DataMember, JsonConverter(typeof(ResourceLinkConverter))]
	        public ResourceBase id;

	        public int order;

			[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
			internal string DebugBrowserSummary => $"ResourceWeight {id?.DebugBrowserSummary} order {order}";
		}

		/// <summary>
		/// Builds the data for the .resource_order file from the sort order fields of resources and
		/// folders.
		/// </summary>
		GMResourceOrderFile MakeGMResourceOrderFileData()
		{
			return GMResourceOrderFile.FromSortOrderFieldsOf(resources, Folders);
		}

		/// <summary>
		/// Applies a loaded snapshot to the resources first and then to the folders.
		/// </summary>
		void RestoreYYPOrderStateFrom(GMResourceOrderFile snapshot)
		{
			resources.SetResourceOrderFromConfig(snapshot);
			Folders.SetFolderOrderFromConfig(snapshot);
		}
		
		/// <summary>
		/// The order file is optional. If it is absent or unreadable, the order already set from
		/// the project file, or rebuilt for old files, is kept, and read or parse errors are only
		/// logged.
		/// </summary>
		void ApplyResourceOrderFileIfPresent()
		{
			string orderFilePath = ResourceOrderPathFromYYPPath(ProjectInfo.GetProjectPath(this));

			if (FileIO.CheckFileExists(orderFilePath))
			{
				try
				{
					GMResourceOrderFile deserialised =
						JsonConvert.DeserializeObject<GMResourceOrderFile>(FileIO.ReadTextFile(orderFilePath), JSONSerialiseInfo.DefaultSettings);
					RestoreYYPOrderStateFrom(deserialised);
				}
				catch (Exception e)
				{
					MessageIO.ShowDebugInfo("Exception while trying to obtain Resource or Folder ordering from file '" + orderFilePath + "': " + e.Message);
				}
			}
		}

		/// <summary>
		/// Swaps the .yyp extension, so "Game.yyp" becomes "Game.resource_order".
		/// </summary>
		static string ResourceOrderPathFromYYPPath(string yypPathAndFileName)
		{
			return FileIO.ChangeExtension(yypPathAndFileName, "resource_order");
		}
		
		/// <summary>
		/// Serialises any object as indented JSON through the project's JSON writer and creates the
		/// target folder if needed. A failed write throws IOException.
		/// </summary>
		private static void SaveObjectToPath(string savePath, object objectToSave)
		{
			Newtonsoft.Json.JsonSerializer serializer = JSONSerialiseInfo.DefaultSerialiser;
			StringWriter textWriter = new StringWriter(new StringBuilder(256), CultureInfo.InvariantCulture);
			string json;

			using (GMFormattedJsonTextWriter jsonWriter = new GMFormattedJsonTextWriter(textWriter))
			{
				jsonWriter.Formatting = Formatting.Indented;
				serializer.Serialize(jsonWriter, objectToSave);
			}
			// Read only after the using block has disposed the JSON writer.
			json = textWriter.ToString();
			FileIO.CreateFolder(FileIO.FolderName(savePath));
			if (!FileIO.WriteTextFile(savePath, json)) throw new IOException("Could not write " + savePath);
			
		}

		/// <summary>
		/// Forces every resource to be written. The flag is reset in both wrapped callbacks, so it
		/// is also cleared when Save refuses to start or the project is read-only.
		/// </summary>
		public void FullSave(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
		{
			mForceSave = true;
			Save((_sender) =>
			{
				mForceSave = false;
				_onSuccess(_sender);
			}, _onUpdate, (_sender) =>
			{
				mForceSave = false;
				_onFailed(_sender);
			});
		}

		/// <summary>
		/// Empty means no copy source; see SetSaveFrom.
		/// </summary>
		private string mSaveFrom = "";

        public void SetSaveFrom(string _saveFrom)
        {
            mSaveFrom = _saveFrom;
        }
        
        /// <summary>
        /// Starts an asynchronous save and returns at once; the callbacks run on the save task. A
        /// load or save already running makes it fail immediately, and a read-only project reports
        /// success without writing. The state is set to Begin before the task starts, so a second
        /// call made meanwhile is refused.
        /// </summary>
        public override void Save(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
		{
			if (ProjectLoadSaveState.Stopped != mLoadSaveState)
			{
				_onFailed?.Invoke(this);
				return;
			}

			if (isReadOnly)
			{
				_onSuccess?.Invoke(this);
				return;
			}

            OnSaveBegin?.Invoke();

            mLoadSaveState = ProjectLoadSaveState.Begin;
			mCancelTask = new CancellationTokenSource();
			CancellationToken ct = mCancelTask.Token;
			mLoadSaveTask = new Task(() =>
			{
				// The project's own file is ignored by the watcher for the whole save; End
				// releases it.
				Watcher.IgnoreResource(this);
				SaveUpdate(_onSuccess, _onUpdate, _onFailed);
			}, ct);

			mLoadSaveTask.Start();
			return;
		}

		/// <summary>
		/// Project names are never entered in the name lookup, and AddResource skips the uniqueness
		/// check for them.
		/// </summary>
		public override bool NameMustBeUnique()
		{
			return false;
		}

        /// <summary>
        /// After the base delete, every subscriber list is dropped so listeners no longer receive
        /// events from this project.
        /// </summary>
        public override void Delete()
        {
            base.Delete();
            OnActiveConfigChanged = null;
            OnConfigsChanged = null;
            OnResourceAdded = null;
            OnResourceRemoved = null;
            OnSaveBegin = null;
        }

        /// <summary>
        /// Resolves a link in three steps: a folder by exact path when the path starts with
        /// "folders", then a non-recursive GetResource, then the project itself by name alone. That
        /// last step matches the project even when the path differs, which GetResource would
        /// reject.
        /// </summary>
        public ResourceBase ResolveResourceLink(ResourceLinkTarget _target)
        {
            string[] pathParts = _target.path.Split('/');

            ResourceBase ret = null;
            ResourceBase iter = this;

            if (pathParts.Length > 0 && "folders" == pathParts[0])
            {
                ret = Folders.Find(x => x.path == _target.path);
            }

            if (ret != null)
            {
                return ret;
            }

            (iter as IResourceContainer)?.GetResource(_target.name, _target.path, false, out ret);

            if (ret != null)
            {
                return ret;
            }

            if (_target.name == iter.name)
            {
                return iter;
            }

            return null;
        }

		/// <summary>
		/// A new name equal to the current one without regard to case returns true and changes
		/// nothing. In the Active and Created states, the name is checked by the type's validator,
		/// where a missing validator counts as passing. The .yyp is moved from the old name to the
		/// new one, replacing any file already there. Then the project path is renamed, every child
		/// is marked dirty and a save is requested. In any other state it returns true without
		/// doing anything.
		/// </summary>
		protected override bool Rename(string _newName)
		{
			bool ok = true;

			if (string.Equals(_newName, name, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			if (IsActive && !string.IsNullOrEmpty(name))
			{
				ok = (SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData)?.nameValidator?.Invoke(this, _newName, true) != false;
				
				if (ok)
				{
					if (name != null && !string.IsNullOrEmpty(path))
					{
						if (!isReadOnly)
						{
							// GetDirectory is empty for projects, so renaming "Game" to "Game2"
							// moves Game.yyp to Game2.yyp in the same folder. This branch resolves
							// the folder through the project field, while the Created branch below
							// uses this.
							string oldfile = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), GetDirectory(name), GetPath(name));
							string newfile = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), GetDirectory(_newName), GetPath(_newName));

							if (FileIO.CheckFileExists(oldfile))
							{
								if (FileIO.CheckFileExists(newfile))
								{
									FileIO.DeleteFile(newfile);
								}

								if(!FileIO.CheckFolderExists(FileIO.FolderName(newfile)))
								{
									FileIO.CreateFolder(FileIO.FolderName(newfile));
								}

								FileIO.MoveFile(oldfile, newfile);
							}
						}
					}
				}


				if (ok)
				{
					ProjectInfo.RenameProjectPath(this, _newName);

					if (!isReadOnly)
					{
						foreach (ResourceBase res in references)
						{
							res.SetDirty();
						}
						FileIO.RequestProjectSave();
					}
				}
			}
			else if (State == ResourceState.Created && !string.IsNullOrEmpty(name))
			{
				// Same steps as the Active branch, with the project directory taken from this
				// project's own path.
				ok = (SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData)?.nameValidator?.Invoke(this, _newName, true) != false;
				if (ok)
				{
					if (name != null && !string.IsNullOrEmpty(path))
					{
						if (!isReadOnly)
						{
							string oldfile = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(this)), GetDirectory(name), GetPath(name));
							string newfile = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(this)), GetDirectory(_newName), GetPath(_newName));

							if (FileIO.CheckFileExists(oldfile))
							{
								if (FileIO.CheckFileExists(newfile))
								{
									FileIO.DeleteFile(newfile);
								}

								if(!FileIO.CheckFolderExists(FileIO.FolderName(newfile)))
								{
									FileIO.CreateFolder(FileIO.FolderName(newfile));
								}

								FileIO.MoveFile(oldfile, newfile);
							}
						}
					}
				}


				if (ok)
				{
					ProjectInfo.RenameProjectPath(this, _newName);

					if (!isReadOnly)
					{
						foreach (ResourceBase res in references)
						{
							res.SetDirty();
						}
						FileIO.RequestProjectSave();
					}
				}
			}

			return ok;
		}
	}
}
