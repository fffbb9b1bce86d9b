using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.ResourcesLTS22
{
	/// <summary>
	/// Folder resource whose project-relative path is built from the chain of parent names; it
	/// holds child resources in its references list and never sub-resources.
	/// </summary>
	[System.Runtime.Serialization.DataContract]
	public class GMFolder : ResourceBase, IResourceContainer
	{
		/// <summary>
		/// Folder names may repeat across the tree, so uniqueness is checked by
		/// CheckValidFolderName in AddResource instead.
		/// </summary>
		public bool ContainsChildren() => true;
		public bool ContainsSubResources() => false;
		public override bool NameMustBeUnique() => false;

		[System.Runtime.Serialization.DataMember] internal int order { get; set; }
		/// <summary>
		/// The parent is not written out; PostDeserialise rebuilds it from folderPath via
		/// FindMyParent.
		/// </summary>
		public override bool ShouldSerializeparent() => false;

		[System.Runtime.Serialization.DataMember] private string folderPath;

		/// <summary>
		/// A stored path wins; only when none is stored is one built from the parent chain.
		/// </summary>
		public override string GetPath(string _name=null) => folderPath != null ? folderPath : MakeFolderPath();

		public override bool HasOwnDirectory() => false;

		protected override bool Rename(string _newName)
		{
			// mName is put back at the end, so callers still see the old name when they look for
			// references to update.
			string oldName = mName;

			if (IsActive && mName != null)
			{
				// The validator is only consulted for a live, already-named folder; during load or
				// first naming any name is accepted.
				if ((SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData)?.nameValidator?.Invoke(this, _newName, true) == false)
					return false;
			}

			// While deserialising the stored name is kept; MakeFolderPath also returns the stored
			// path in that state.
			if (ResourceState.Deserialising != State)
				mName = _newName;
			folderPath = MakeFolderPath();

			if (IsActive)
			{
				// Child paths embed this folder's name, so every descendant must be rebuilt and
				// marked dirty before saving.
				UpdateChildPaths();
				FileIO.RequestProjectSave();
			}

		// Restore the original name if its needed further down the line to find which references to update
			mName = oldName;

			return true;
		}

		/// <summary>
		/// Recurses depth first; every direct child is marked dirty, and nested folders also
		/// recompute their own path from the new parent chain.
		/// </summary>
		void UpdateChildPaths()
		{
			foreach (ResourceBase res in references)
			{
				res.isDirty = true;
				if (res is GMFolder gmf)
				{
					gmf.folderPath = gmf.MakeFolderPath();
					gmf.UpdateChildPaths();
				}
			}
		}

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);

			// Parent must be found before the path is normalised, as FindMyParent splits
			// folderPath on '/'.
			parent = FindMyParent();
			folderPath = FileIO.ResourceReferencePath(folderPath);		// convert to common format

			// Old files kept ordering in "order"; it is copied into sortOrder on every load.
			sortOrder = order;						// Transfer old sorting order to the new sorting order
		}

		/// <summary>
		/// Walks folderPath one segment at a time from the project root, creating any missing
		/// folder on the way. For "folders/A/B.yy" it looks up or creates "folders" then "A", and
		/// returns "A" when the running path equals the whole path.
		/// </summary>
		ResourceBase FindMyParent()
		{
			ResourceBase currentParent = project;
			if (folderPath == null) return currentParent;

			string[] folders = folderPath.Split('/');
			string path = "";

			// Paths with two segments or fewer, such as "folders/X.yy", sit directly under the
			// project.
			if (folders.Length > 2)
			{
				foreach (string folder in folders)
				{
					path += folder;

					if (path == folderPath) 
						return currentParent;

					if (currentParent != null)
					{
						ResourceBase child = null;
						(currentParent as IResourceContainer)?.GetResource(folder, path, false, out child);
						if (child != null)
						{
							currentParent = child;
						}
						else
						{
							GMFolder newFolder = new GMFolder();
							newFolder.SetName(folder);

							// sort of bust - need to add the folder to the local system without subjecting it to the full name checking rules
							if (project.AddResourceToStorage(newFolder, true))
							{
								(currentParent as IResourceContainer)?.AddResource(newFolder);
								// Later segments are looked up inside the folder just created.
								currentParent = newFolder;
							}
							else
							{
								// get the folder we have (we should have since we just checked if this already existed)
								currentParent = project.Folders.Find(x => x.folderPath == path + ".yy");
							}
						}
					}
					else
					{
						MessageIO.ShowDebugInfo("GMFolder:FindMyParent has fallen through: " + path);
					}

					// The separator is added after the comparison so the running path matches
					// folderPath only at the last segment.
					path += "/";
				}
			}

			return currentParent;
		}

		protected override void UpdateParent(ResourceBase _oldParent)
		{
			// exception for when folders are moved around on serialise restore
			bool exception = ReferenceEquals(parent, _oldParent) == false && ResourceState.Active == State && ProjectInfo.Loading == null;

			base.UpdateParent(_oldParent);

			// Always recomputed after the parent changes, since the path is derived from the
			// parent chain.
			folderPath = MakeFolderPath();

			if (exception)
			{
				UpdateChildPaths();
				FileIO.RequestProjectSave();
			}
		}

		/// <summary>
		/// Builds "folders/&lt;ancestors&gt;/&lt;name&gt;.yy"; for "B" under "A" under the project
		/// this gives "folders/A/B.yy". An unparented folder gets an empty string, and a folder
		/// that is deserialising or unnamed keeps its stored path.
		/// </summary>
		internal string MakeFolderPath()
		{
			if (ResourceState.Deserialising == State)
				return folderPath;

			if (name == null)
				return folderPath;

			if (parent == null)
				return String.Empty;

			string fullpath = name + ".yy";

			// Stops at the project so the project's own name never appears in the path.
			for (ResourceBase par = parent; par != null && (par is GMProject) == false; par = par.parent)
			{
				fullpath = par.name + "/" + fullpath;
			}

			folderPath = FileIO.ResourceReferencePath(FileIO.PathCombine(new string[] { "folders", fullpath }));
			return folderPath;
		}

		public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
		{
			// Direct children come first; nested children are appended unsorted and the whole list
			// is sorted once at the end.
			var items = new List<ResourceBase>(references);

			if (_recursive)
			{
				foreach (ResourceBase res in references)
				{
					if (res is IResourceContainer)
					{
						items.AddRange((res as IResourceContainer)?.GetResources(ContainerSorting.None, _recursive));
					}
				}
			}

			return _sort(items);
		}

		public bool AddResource(ResourceBase _res)
		{
			// Refuses self-insertion and re-adding an existing child; both return false.
			if (_res == this)
				return false;

			if (_res.parent == this)
				return false;

			// During project load name checks are skipped, since saved names were already
			// accepted.
			if (ProjectInfo.Loading != null)
			{
				// when we move a folder in the tree structure, it appears to attempt to clean the old location and re-attach to the tree in the newserialiser mode
				if(_res.parent != null)
				{
					// A resource has one parent, so it is detached from the old container before
					// being attached here.
					_res.parent.RemoveReference(_res);
				}

				bool added = this.AddReference(_res);
				if (added)
					_res.parent = this;
				return added;
			}

			bool validName = true;

			if (_res is GMFolder)
			{
				// Folder names are validated relative to this folder; other types need a
				// project-wide unique name only when NameMustBeUnique says so.
				validName = CoreValidation.CheckValidFolderName(this, _res.name);
			}
			else if (_res.NameMustBeUnique())
			{
				ResourceBase resAlready = project?.FindResourceByName(_res.name, _res.GetType());
				validName = (resAlready == null); // return result of test to give feedback to human  
			}

			if (validName)
			{
				//bodge - have to do this otherwise we get double deleters, and I need to rejig the delete method so it deletes the folder rather than each item in the folder
				//this is just some basic checking and we may have to improve it.
				if (_res.parent != null)
				{
					_res.parent.RemoveReference(_res);
				}

				bool added = this.AddReference(_res);
				if (added)
					_res.parent = this;
				return added;
			}

			return false;
		}

		public bool RemoveResource(ResourceBase _res)
		{
			// The parent is cleared only if the child was actually in this folder.
			if (RemoveReference(_res))
			{
				_res.parent = null;
				return true;
			}
			return false;
		}

		public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
		{
			// first find out if it's ME?!?!   special case.
			if (_resourceName == name)
			{
				// An empty path matches this folder by name alone; otherwise the hosted file path
				// must match exactly.
				if (string.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == GetHostedFilePath())
				{
					_res = this;
					return true;
				}
			}

			IEnumerable<ResourceBase> res;

			if (string.IsNullOrWhiteSpace(_resourcePath))
			{
				res = references.Where(c => c.name == _resourceName);
			}
			else
			{
				// With a path, children match on name and on a hosted file path starting with that
				// path; the first match is returned.
				res = references.Where(c => ((c.name == _resourceName) && (c.GetHostedFilePath().StartsWith(_resourcePath))));
			}

			if (!res.Any())
			{
				// look recursvely into folders, drilling down to find what we need.
				if (_recursive)
				{
					// Recursion is tried only when no direct child matched, and the first
					// container that finds the resource wins.
					foreach (ResourceBase resource in references)
					{
						if (resource is IResourceContainer container)
						{
							if (container.GetResource(_resourceName, _resourcePath, _recursive, out _res))
							{
								return true;
							}
						}
					}
				}
				_res = null;
				return false;
			}

			_res = res.First();
			return true;
		}

	}
}
