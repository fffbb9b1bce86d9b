/*
 * Models a project folder as a resource container whose place in the tree is held in a stored
 * folderPath string rather than in a directory of its own. MakeFolderPath builds that string from
 * the chain of ancestor names, and Rename and UpdateParent rebuild it and pass the change down to
 * nested folders through UpdateChildPaths. Loading runs the other way: PostDeserialise calls
 * FindMyParent, which walks the stored path one segment at a time, finding or creating
 * intermediate folders, to rebuild the parent link. AddResource, RemoveResource and GetResource
 * keep the references list and each child's parent field in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GMSCLibrary23;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class GMFolder : ResourceBase, IResourceContainer
    {
        /// <summary>
        /// Copied into sortOrder at the end of PostDeserialise.
        /// </summary>
        public int order
        {
            get;
            set;
        }

        /// <summary>
        /// Stored path such as "folders/A/B.yy". After loading, this string is the only source from
        /// which the parent chain is rebuilt.
        /// </summary>
        [DataMember]
        public string folderPath;

        public bool ContainsChildren()
        { return true; }

        public bool ContainsSubResources()
        { return false; }

        /// <summary>
        /// Folder names may repeat across the tree. AddResource instead checks a new child folder
        /// against its siblings through CheckValidFolderName.
        /// </summary>
        public override bool NameMustBeUnique()
        { return false; }

        /// <summary>
        /// The parent link is left out of the saved data because PostDeserialise rebuilds it from
        /// folderPath.
        /// </summary>
        public override bool ShouldSerializeparent()
        {
            return false;
        }

        public override string GetPath(string _name = null)
        {
            // When no path has been stored yet, one is built instead, and MakeFolderPath also
            // stores it if it can build one.
            return folderPath ?? MakeFolderPath();
        }

        public override bool HasOwnDirectory() { return false; }

        protected override bool Rename(string _newName)
        {
            // mName is switched to the new name only long enough for MakeFolderPath and
            // UpdateChildPaths to build paths from it, then restored before returning, so this
            // method leaves the name itself unchanged.
            string originalName = mName;
            // The metadata name validator is consulted only for an active folder that already has
            // a name; a false result cancels the rename.
            if (IsActive && mName != null)
            {
                ValidateResourceName validator = (SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData)?.nameValidator;
                if (validator?.Invoke(this, _newName, true) == false)
                    return false;
            }

            // While deserialising, the name is left alone and MakeFolderPath returns the stored
            // path unchanged.
            if (ResourceState.Deserialising != State)
            {
                mName = _newName;
            }
            folderPath = MakeFolderPath();
            if (IsActive)
            {
                UpdateChildPaths();
                FileIO.RequestProjectSave();
            }
            mName = originalName;
            return true;
        }

        /// <summary>
        /// Marks every direct child dirty and, for child folders, rebuilds their path and recurses.
        /// Renaming "A" to "C" therefore turns a grandchild's "folders/A/B/D.yy" into
        /// "folders/C/B/D.yy", because this runs before Rename restores mName.
        /// </summary>
        private void UpdateChildPaths()
        {
            foreach (ResourceBase child in references)
            {
                child.isDirty = true;
                GMFolder folder = child as GMFolder;
                if (folder != null)
                {
                    folder.folderPath = folder.MakeFolderPath();
                    folder.UpdateChildPaths();
                }
            }
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // The parent is resolved from the stored path as loaded, before that path is
            // normalised on the next line.
            parent = FindMyParent();
            folderPath = FileIO.ResourceReferencePath(folderPath);
            sortOrder = order;
        }

        /// <summary>
        /// Walks the stored path from the project downward. For "folders/A/B.yy" the segments are
        /// "folders", "A" and "B.yy". Each segment before the last is looked up by name and
        /// accumulated path ("folders", then "folders/A") in the current container, and is created
        /// and added when missing. When the accumulated path equals the whole string, the container
        /// reached so far is returned. Paths with two or fewer segments keep the project as parent.
        /// </summary>
        private ResourceBase FindMyParent()
        {
            ResourceBase newParent = project;
            if (folderPath == null)
                return newParent;
            string[] folders = folderPath.Split('/');
            string check = "";
            if (folders.Length > 2)
            {
                foreach (string folder in folders)
                {
                    check += folder;
                    if (check == folderPath)
                        return newParent;
                    if (newParent != null)
                    {
                        ResourceBase res = null;
                        (newParent as IResourceContainer)?.GetResource(folder, check, false, out res);
                            
                        if (res != null)
                            newParent = res;
                        else
                        {
                            GMFolder newChild = new GMFolder();
                            newChild.SetName(folder);
                            // If storage refuses the new folder, falls back to an existing folder
                            // whose path equals the path so far.
                            if (project.AddResourceToStorage(newChild, true))
                            {
                                (newParent as IResourceContainer)?.AddResource(newChild);

                                newParent = newChild;
                            }
                            else
                            {
                                newParent = project.Folders.Find(x => x.folderPath == check + ".yy");
                            }
                        }
                    }
                    else
                    {
                        // Reached only when the fallback lookup found no folder with a matching
                        // path; every later segment then lands here too.
                        MessageIO.ShowDebugInfo("GMFolder:FindMyParent has fallen through: " + check);
                    }
                    check += "/";
                }
            }
            return newParent;
        }

        protected override void UpdateParent(ResourceBase _oldParent)
        {
            // Evaluated before the base call so that it sees the parent and state as they were on
            // entry. The cascade and save then run only when an active folder really moves outside
            // project loading.
            bool validOldParent = _oldParent != parent && ResourceState.Active == State && !ProjectInfo.IsLoading;
            base.UpdateParent(_oldParent);
            folderPath = MakeFolderPath();
            if (validOldParent)
            {
                UpdateChildPaths();
                FileIO.RequestProjectSave();
            }
        }

        /// <summary>
        /// Returns the stored path unchanged while deserialising or while the name is null. Returns
        /// an empty string, without storing it, when there is no parent. Otherwise it prefixes
        /// every ancestor name below the project: folder "B" inside "A" gives "A/B.yy", which is
        /// joined under "folders", normalised, stored and returned.
        /// </summary>
        internal string MakeFolderPath()
        {
            if (ResourceState.Deserialising == State)
                return folderPath;

            if (name == null)
                return folderPath;

            if (parent == null)
            {
                return string.Empty;
            }
            // This local shadows the field, which is written only through this.folderPath below.
            string folderPath = name + ".yy";
            ResourceBase myParent = parent;
            while (myParent != null && !(myParent is GMProject))
            {
                folderPath = myParent.name + "/" + folderPath;
                myParent = myParent.parent;
            }

            this.folderPath = FileIO.ResourceReferencePath(
                                                            FileIO.PathCombine
                                                            (
                                                                new string[]
                                                                {
                                                                    "folders",
                                                                    folderPath
                                                                }
                                                            )
                                                          );
            
            return this.folderPath;
        }

        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            // Direct children come first. With _recursive, each container child then appends its
            // whole subtree unsorted, and the single _sort call orders the combined list.
            List<ResourceBase> retval = new List<ResourceBase>(references);

            if (_recursive)
            {
                foreach (ResourceBase resource in references)
                {
                    if (resource is IResourceContainer)
                        retval.AddRange((resource as IResourceContainer)?.GetResources(ContainerSorting.None, _recursive));
                }
            }

            return _sort(retval);
        }

        public bool AddResource(ResourceBase _res)
        {
            // Stop self reference as a parent, or a parent that is already set (Mabye a dupe?)
            if (_res == this || _res.parent == this)
                return false;

            // Validate
            bool valid = true;

            // During project loading the name checks are skipped and the child is moved here
            // directly.
            if (ProjectInfo.IsLoading)
            {
                _res.parent?.RemoveReference(_res);
                bool retval = AddReference(_res);
                if (retval)
                {
                    _res.parent = this;
                }
                return retval;
            }

            // Child folders are checked against this folder's names. Resources whose names must be
            // unique are rejected when the project already holds one with the same name and type.
            // Anything else passes.
            if (_res is GMFolder)
            {
                valid = CoreValidation.CheckValidFolderName(this, _res.name);
            }
            else if (_res.NameMustBeUnique())
            {
                ResourceBase find = project?.FindResourceByName(_res.name, _res.GetType());
                valid = find == null;
            }

            if (valid)
            {
                // Clear prior references
                if (_res.parent != null)
                    _res.parent.RemoveReference(_res);
                bool retval = AddReference(_res);

                if (retval)
                {
                    _res.parent = this;
                }
                return retval;
            }
            return false;
        }

        public bool RemoveResource(ResourceBase _res)
        {
            // The parent link is cleared only when the resource really was one of this folder's
            // references.
            if (RemoveReference(_res))
            {
                _res.parent = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// This folder matches itself when the name fits and the path is blank or equals its hosted
        /// file path. Otherwise direct children are filtered by name and, when a path is given, by
        /// a hosted file path starting with it; the first match wins. Only when no direct child
        /// matches does a recursive search go into child containers, returning the first hit in
        /// reference order.
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            if (_resourceName == name && (string.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == GetHostedFilePath()))
            {
                _res = this;
                return true;
            }

            IEnumerable<ResourceBase> tests;
            if (string.IsNullOrWhiteSpace(_resourcePath))
                tests = references.Where(c => c.name == _resourceName);
            else
                tests = references.Where(c => c.name == _resourceName && c.GetHostedFilePath().StartsWith(_resourcePath));

            if (!tests.Any())
            {
                if (_recursive)
                {
                    foreach (ResourceBase resource in references)
                    {
                        if (resource is IResourceContainer container && container.GetResource(_resourceName, _resourcePath, _recursive, out _res))
                            return true;
                    }
                }

                _res = null;
                return false;
            }

            _res = tests.First();
            return true;
        }
    }
}
