/*
 * Models a project-tree folder that holds other resources as references and records its location
 * as a string path instead of owning a directory. The path is built by walking parent links up to
 * the project, joining the names, adding ".yy" and putting it under "folders". Renaming or
 * re-parenting an active folder rebuilds that path, walks nested folders to rebuild theirs, marks
 * every child dirty and requests a project save. After loading, the folder rebuilds its place in
 * the tree from the stored path, creating intermediate folders that cannot be found. The container
 * methods add, remove and look up children, with fewer checks while a project is loading.
 */
using GMSCLibrary23;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SolbeTec.Copying23;
using SolbeTec.Inspector23;
using SolbeTec.Resources.Skins;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMFolder : ResourceBase, IResourceContainer
    {
        /// <summary>
        /// Cached path: GetPath returns it, and MakeFolderPath overwrites it except while
        /// deserialising or while the folder has no name.
        /// </summary>
        [DataMember] public string folderPath;
        /// <summary>
        /// Copied into sortOrder at the end of PostDeserialise.
        /// </summary>
        public int order { get; set; }

        public bool ContainsChildren()
        {
            return true;
        }

        public bool ContainsSubResources()
        {
            return false;
        }

        public override bool NameMustBeUnique()
        {
            return false;
        }

        public override bool ShouldSerializeparent()
        {
            return false;
        }

        /// <summary>
        /// _name is ignored; the cached path is returned, or built and cached on first use.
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
        /// Validation runs only for an active folder that already has a name, so the first naming
        /// and loading skip the validator.
        /// </summary>
        protected override bool Rename(string _newName)
        {
            var oldName = mName;
            if (IsActive && mName != null)
            {
                var validator = (SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData)?.nameValidator;
                if (validator?.Invoke(this, _newName, true) == false)
                {
                    return false;
                }
            }
            // Name change...
            if (ResourceState.Deserialising != State)
            {
                // While deserialising the name is not swapped, and MakeFolderPath then returns the
                // stored folderPath unchanged.
                mName = _newName;
            }
            folderPath = MakeFolderPath();
            // Rename children
            if (IsActive)
            {
                // Nested folders rebuild their paths from the parent chain, so this must run while
                // the new name is still in mName, before it is restored below.
                UpdateChildPaths();
                FileIO.RequestProjectSave();
            }
            // The old name is put back; the new name is in mName only long enough for the path
            // rebuilds above.
            mName = oldName;
            return true;
        }

        /// <summary>
        /// Visits the subtree depth-first: every direct reference is marked dirty, and each
        /// subfolder recomputes its own path and then recurses. Non-folder children are only marked
        /// dirty.
        /// </summary>
        private void UpdateChildPaths()
        {
            foreach (var res in references)
            {
                res.isDirty = true;
                if (res is GMFolder folder)
                {
                    folder.folderPath = folder.MakeFolderPath();
                    folder.UpdateChildPaths();
                }
            }
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // The parent is resolved from the raw stored path, before it is normalised on the next
            // line.
            parent = FindMyParent();
            folderPath = FileIO.ResourceReferencePath(folderPath);
            sortOrder = order;
        }

        /// <summary>
        /// Walks the stored path from the project downward, looking up each segment before the last
        /// in the current container by name and accumulated path. For "folders/A/B.yy", the
        /// segments "folders" and "A" are resolved or created, and the container reached for
        /// "folders/A" is returned when the last segment completes the path. A path of two or fewer
        /// segments returns the project.
        /// </summary>
        private ResourceBase FindMyParent()
        {
            ResourceBase foundParent = project;
            if (folderPath == null)
            {
                return foundParent;
            }
            var namePieces = folderPath.Split('/');
            string sOFar = "";
            if (namePieces.Length > 2)
            {
                foreach (string dirPiece in namePieces)
                {
                    // sOFar gets '/' after each segment, so it equals folderPath exactly when the
                    // last segment is appended.
                    sOFar += dirPiece;
                    if (sOFar == folderPath)
                    {
                        return foundParent;
                    }
                    if (foundParent != null)
                    {
                        ResourceBase nextResource = null;
                        (foundParent as IResourceContainer)?.GetResource(dirPiece, sOFar, false, out nextResource);
                        if (nextResource != null)
                        {
                            foundParent = nextResource;
                        }
                        else
                        {
                            // No child matched this segment, so a folder named after it is created
                            // and added under the current container.
                            var newFolder = new GMFolder();
                            newFolder.SetName(dirPiece);
                            // If storage refuses the new folder, it falls back to an existing
                            // folder with the path so far. That lookup may return null, in
                            // which case later segments only log a debug message.
                            if (project.AddResourceToStorage(newFolder, true))
                            {
                                (foundParent as IResourceContainer)?.AddResource(newFolder);
                                foundParent = newFolder;
                            }
                            else
                            {
                                // the folder may already exist
                                foundParent = project.Folders.Find(x => x.folderPath == sOFar + ".yy");
                            }
                        }
                    }
                    else
                    {
                        MessageIO.ShowDebugInfo("GMFolder:FindMyParent has fallen through: " + sOFar);
                    }
                    sOFar += '/';
                }
            }
            // Reached only for paths of two or fewer segments, or a null path, because joining all
            // pieces with '/' always reproduces folderPath on the last one.
            return foundParent;
        }

        protected override void UpdateParent(ResourceBase _oldParent)
        {
            // Worked out before base.UpdateParent runs: the subtree update and save happen only on
            // a real parent change of an active folder outside project loading.
            bool updateAfter = parent != _oldParent && State == ResourceState.Active && !ProjectInfo.IsLoading;
            base.UpdateParent(_oldParent);
            // The path is rebuilt even when the parent did not change.
            folderPath = MakeFolderPath();
            if (updateAfter)
            {
                UpdateChildPaths();
                FileIO.RequestProjectSave();
            }
        }

        /// <summary>
        /// Builds and caches the path from the parent chain. For folder "B" under folder "A" under
        /// the project, subString becomes "B.yy", then "A/B.yy", and the result is "folders/A/B.yy"
        /// after normalising. With no parent it returns an empty string without caching it.
        /// </summary>
        internal string MakeFolderPath()
        {
            if (ResourceState.Deserialising == State)
            {
                return folderPath;
            }
            if (name == null)
            {
                return folderPath;
            }
            if (parent == null)
            {
                return string.Empty;
            }
            var subString = name + ".yy";
            var tempParent = parent;
            // Stops at the project or a missing parent, so the project's own name never appears in
            // the path.
            while (tempParent != null && !(tempParent is GMProject))
            {
                subString = tempParent.name + "/" + subString;
                tempParent = tempParent.parent;
            }
            folderPath = FileIO.ResourceReferencePath(FileIO.PathCombine("folders", subString));
            return folderPath;
        }

        #region IResourceContainer impl

        /// <summary>
        /// Direct children come first; in recursive mode each child container's descendants are
        /// appended unsorted, and _sort is applied once to the whole list.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            List<ResourceBase> things = new List<ResourceBase>(references);
            if (_recursive)
            {
                foreach (var r in references)
                {
                    if (r is IResourceContainer)
                    {
                        things.AddRange((r as IResourceContainer)?.GetResources(ContainerSorting.None, _recursive));
                    }
                }
            }
            return _sort(things);
        }

        /// <summary>
        /// A resource cannot be added to itself or added again to its current parent.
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
            // While loading, name checks are skipped and the resource is moved straight from its
            // old parent.
            if (ProjectInfo.IsLoading)
            {
                _res.parent?.RemoveReference(_res);
                bool added = AddReference(_res);
                if (added)
                {
                    _res.parent = this;
                }
                return added;
            }
            bool namePermitted = true;
            if (_res is GMFolder)
            {
                // Folder names are checked against this container. Other types that must be unique
                // are checked project-wide by name and type; types returning false from
                // NameMustBeUnique skip the check.
                namePermitted = CoreValidation.CheckValidFolderName(this, _res.name);
            }
            else if (_res.NameMustBeUnique())
            {
                ResourceBase resFound = project?.FindResourceByName(_res.name, _res.GetType());
                namePermitted = resFound == null;
            }

            if (namePermitted)
            {
                // make sure we remove it from its old parent
                if (_res.parent != null)
                {
                    // The resource leaves its old parent before AddReference, so it is never
                    // listed under two containers.
                    _res.parent.RemoveReference(_res);
                }
                bool added = AddReference(_res);
                if (added)
                {
                    _res.parent = this;
                }
                return added;
            }
            return false;
        }

        /// <summary>
        /// The parent link is cleared only if the resource was actually a reference of this folder.
        /// </summary>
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
        /// Matches this folder first when its name matches and the path is empty or equals its
        /// hosted file path. Otherwise direct children are matched by name, with _resourcePath as a
        /// prefix of their hosted path.
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            if (_resourceName == name)
            {
                if (string.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == GetHostedFilePath())
                {
                    _res = this;
                    return true;
                }
            }
            var query = string.IsNullOrWhiteSpace(_resourcePath)
                ? from c in references where c.name == _resourceName select c
                : from c in references where c.name == _resourceName && c.GetHostedFilePath().StartsWith(_resourcePath) select c;
            if (!query.Any())
            {
                // Descends only when no direct child matched; the first child container that finds
                // a match wins.
                if (_recursive)
                {
                    foreach (var r in references)
                    {
                        if (r is IResourceContainer container && container.GetResource(_resourceName, _resourcePath, _recursive, out _res))
                        {
                            return true;
                        }
                    }
                }
                _res = null;
                return false;
            }
            // If several direct children match, the first in references order is returned.
            _res = query.First();
            return true;
        }

        #endregion
    }
}
