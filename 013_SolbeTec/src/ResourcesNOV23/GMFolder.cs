/*
 * Represents a folder in the project tree that holds child resources in its references list and
 * acts as their IResourceContainer. A folder is identified by folderPath, such as
 * "folders/A/B.yy", which is built from its name and its chain of parent folders. Renaming or
 * reparenting rebuilds that path, then recursively rebuilds the paths of nested folders and marks
 * every child dirty. The parent link itself is not serialised. On load, FindMyParent walks the
 * path segments, finding or creating each intermediate folder, and attaches the folder under the
 * last one.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using GMSCLibrary23;
using SolbeTec.ResourcesNOV23.FastSerialisation;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract]
    public class GMFolder : ResourceBase, IResourceContainer
    {
        /// <summary>
        /// Not a DataMember; PostDeserialise copies it into sortOrder.
        /// </summary>
        public int order
        {
            get;
            set;
        }

        [DataMember]
        public string folderPath;

        public bool ContainsChildren()
        {
            return true;
        }

        public bool ContainsSubResources()
        {
            return false;
        }

        /// <summary>
        /// Folder names are not checked project-wide. AddResource instead checks them within the
        /// receiving folder through CheckValidFolderName.
        /// </summary>
        public override bool NameMustBeUnique()
        {
            return false;
        }

        public override bool ShouldSerializeparent()
        {
            return false;
        }

        /// <summary>
        /// Falls back to building the path when none is stored; MakeFolderPath also caches the
        /// result.
        /// </summary>
        public override string GetPath(string _name = null)
        {
            return folderPath ?? MakeFolderPath();
        }

        public override bool HasOwnDirectory()
        {
            return false;
        }

        /// <summary>
        /// Validation runs only when the folder is active and already named; a missing validator
        /// counts as a pass. mName holds the new name only while folderPath and the child paths are
        /// rebuilt, then it is set back to the old value before true is returned.
        /// </summary>
        protected override bool Rename(string _newName)
        {
            string oldName = mName;
            if (IsActive && mName != null)
            {
                ValidateResourceName nameValidator = (SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData)?.nameValidator;
                if ((nameValidator?.Invoke(this, _newName, true)) == false)
                {
                    return false;
                }
            }
            // While deserialising, the name stays as it is, and MakeFolderPath returns the stored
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
            mName = oldName;

            return true;
        }

        /// <summary>
        /// Every direct child is marked dirty. Subfolders get a fresh folderPath and are then
        /// recursed into, so the paths update depth-first down the tree.
        /// </summary>
        private void UpdateChildPaths()
        {
            foreach (ResourceBase reference in references)
            {
                reference.isDirty = true;
                GMFolder folder = reference as GMFolder;
                if (folder != null)
                {
                    folder.folderPath = folder.MakeFolderPath();
                    folder.UpdateChildPaths();
                }
            }
        }

        /// <summary>
        /// The parent is rebuilt from the stored path before that path is normalised. The
        /// unserialised order then becomes the sort position.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            parent = FindMyParent();
            folderPath = FileIO.ResourceReferencePath(folderPath);
            sortOrder = order;
        }

        /// <summary>
        /// Example: "folders/A/B.yy" splits into three segments. "folders", then "folders/A", are
        /// each looked up in the current container by name and partial path, or created when
        /// missing. When the hierarchy reaches the full path, the container found for "A" is
        /// returned. A path with two or fewer segments, such as "folders/B.yy", yields the project
        /// itself.
        /// </summary>
        private ResourceBase FindMyParent()
        {
            ResourceBase myParent = project;
            if (folderPath != null)
            {
                string[] folders = folderPath.Split('/');
                string hierarchy = "";
                if (2 < folders.Length)
                {
                    // scan through folders
                    foreach (string folder in folders)
                    {
                        // build partial folder path
                        hierarchy += folder;
                        if (hierarchy == folderPath) // done all the way
                        {
                            return myParent;
                        }
                        else if (myParent != null)
                        {
                            ResourceBase res = null;
                            (myParent as IResourceContainer)?.GetResource(folder, hierarchy, false, out res);
                            if (res != null)
                            {
                                myParent = res;
                            }
                            else
                            {
                                GMFolder nf = new GMFolder();
                                nf.SetName(folder);
                                // If storage refuses the new folder, an existing folder with the
                                // partial path is used instead, which may be null.
                                if (project.AddResourceToStorage(nf))
                                {
                                    (myParent as IResourceContainer)?.AddResource(nf);
                                    myParent = nf;
                                }
                                else
                                {
                                    // Stored folder paths end in ".yy", so the partial path is
                                    // compared with that suffix added.
                                    myParent = project.Folders.Find(x => x.folderPath == hierarchy + ".yy");

                                }
                            }
                        }
                        else
                        {
                            // Reached only when an earlier step left myParent null; the remaining
                            // segments are then just reported.
                            MessageIO.ShowDebugInfo("GMFolder:FindMyParent has fallen through: " + hierarchy);
                        }
                        hierarchy += "/";
                    }
                }
            }
            return myParent;
        }

        protected override void UpdateParent(ResourceBase _oldParent)
        {
            // The condition is captured before base.UpdateParent runs. Paths are always rebuilt,
            // but child updates and a save request happen only for a real parent change on an
            // active folder outside project loading.
            bool doUpdate = this.parent != _oldParent && ResourceState.Active == this.State && !ProjectInfo.IsLoading;
            base.UpdateParent(_oldParent);
            folderPath = MakeFolderPath();
            if (doUpdate)
            {
                UpdateChildPaths();
                FileIO.RequestProjectSave();
            }
        }

        /// <summary>
        /// Example: folder "B" under folder "A" under the project gives "B.yy", then "A/B.yy", with
        /// the walk stopping at the GMProject. That becomes "folders/A/B.yy" after combining and
        /// normalising, and the result is stored in folderPath. A parentless folder returns an
        /// empty string without caching it.
        /// </summary>
        internal string MakeFolderPath()
        {
            if (ResourceState.Deserialising == State) { return folderPath; }
            if (name == null) { return folderPath; }
            if (parent == null) { return string.Empty; }

            string res = name + ".yy";
            for (ResourceBase p = parent; p != null && !(p is GMProject); p = p.parent)
            {
                res = p.name + '/' + res;
            }
            folderPath = FileIO.ResourceReferencePath(FileIO.PathCombine("folders", res));

            return folderPath;
        }


        /// <summary>
        /// Direct children come first, followed by each child container's descendants fetched
        /// unsorted. _sort is applied once, over the whole combined list.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            List<ResourceBase> resources = new List<ResourceBase>(references);
            if (_recursive)
            {
                foreach (ResourceBase reference in references)
                {
                    if (reference is IResourceContainer)
                    {
                        resources.AddRange((reference as IResourceContainer)?.GetResources(ContainerSorting.None, _recursive));
                    }
                }
            }
            return _sort(resources);
        }

        /// <summary>
        /// Adding self, or a resource already in this folder, fails. While loading, name checks are
        /// skipped. Otherwise folders must have a name that is valid within this folder, and
        /// unique-name resources must have no other resource of that name and type in the project.
        /// On success the resource leaves its old parent.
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
            if (ProjectInfo.IsLoading)
            {
                _res.parent?.RemoveReference(_res);
                if (AddReference(_res))
                {
                    _res.parent = this;
                    return true;
                }
                return false;                
            }
            bool validName = true;
            // Check that folder name is unique
            if (_res is GMFolder)
            {
                validName = CoreValidation.CheckValidFolderName(this, _res.name);

            }
            else if (_res.NameMustBeUnique())
            {
                ResourceBase existing = project?.FindResourceByName(_res.name, _res.GetType());
                validName = existing == null;
            }

            if (validName)
            {
                if (_res.parent != null)
                {
                    _res.parent.RemoveReference(_res);
                }
                if (AddReference(_res))
                {
                    _res.parent = this;
                    return true;
                }
            }
            return false;
        }

        public bool RemoveResource(ResourceBase _res)
        {
            if (RemoveReference(_res))
            {
                _res.parent = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The folder itself matches when the name is equal and the path is empty or equals its
        /// hosted file path. Next come direct children matched by name, and by hosted-path prefix
        /// when a path is given; the first match wins. Child containers are then searched
        /// depth-first, and _res is null on failure.
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            if (_resourceName == this.name && (string.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == GetHostedFilePath()))
            {
                _res = this;
                return true;
            }
            IEnumerable<ResourceBase> r = string.IsNullOrWhiteSpace(_resourcePath)?
            references.Where(c => c.name == _resourceName) :
            references.Where(c => c.name == _resourceName && c.GetHostedFilePath().StartsWith(_resourcePath));
            if (r.Any())
            {
                _res = r.First();
                return true;
            }
            if (_recursive)
            {
                foreach (ResourceBase child in references)
                {
                    if (child is IResourceContainer && (child as IResourceContainer).GetResource(_resourceName, _resourcePath, _recursive, out _res))
                    {
                        return true;
                    }
                }
            }
            _res = null;
            return false;
        }

    }
}
