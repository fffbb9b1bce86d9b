/*
 * Represents a folder node in the project tree: it holds other resources as references and caches
 * a path of the form folders/<ancestors>/<name>.yy. MakeFolderPath rebuilds that path from the
 * parent chain, and renames and moves refresh it through UpdateChildPaths before requesting a
 * project save. After deserialisation the folder finds or creates its ancestor folders from the
 * stored path. AddResource, RemoveResource and GetResource keep each child's parent in step with
 * this folder's reference list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
	/// <summary>
	/// Defines a property folder. Unlike other resources, this serves only as a container and not as a final part of
	/// the Game Maker clientside file format.
	/// </summary>
	[DataContract]
	public class GMFolder : ResourceBase, IResourceContainer
	{
		[DataMember]
		public string folderPath;

		public int order { get; set; }

		public bool ContainsChildren() => true;

		public bool ContainsSubResources() => false;

		public override bool NameMustBeUnique() => false;

		public override bool ShouldSerializeparent() => false;

		public override string GetPath(string _name = null)
		{
			return folderPath ?? MakeFolderPath();
		}

		public override bool HasOwnDirectory() => false;

		#region Renaming and Movement

		protected override bool Rename(string _newName)
		{
			var oldName = mName;

			// Validation runs only for an active folder that already has a name, and only an
			// explicit false from the registered validator rejects the rename.
			if (IsActive && mName != null)
			{
				var rma = SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData;
				var isValidName = rma?.nameValidator?.Invoke(this, _newName, true);
				if (isValidName == false)
				{
					return false;
				}
			}

			if (ResourceState.Deserialising != State)
			{
				mName = _newName;
			}

			// Paths are rebuilt while mName holds the new name, and mName is then put back to
			// oldName before the method returns true.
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
		/// Recurses through all descendants: every child is marked dirty, and every child folder
		/// recomputes its folderPath before its own children are visited.
		/// </summary>
		private void UpdateChildPaths()
		{
			foreach (ResourceBase child in references)
			{
				child.isDirty = true;
				GMFolder childFolder = child as GMFolder;
				if (null != childFolder)
				{
					childFolder.folderPath = childFolder.MakeFolderPath();
					childFolder.UpdateChildPaths();
				}
			}
		}

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);

			// Parent is set and replaced here
			parent = FindMyParent();
			folderPath = FileIO.ResourceReferencePath(folderPath);

			// now set
			sortOrder = order;
		}

		private ResourceBase FindMyParent()
		{
			ResourceBase parent = project;
			if (folderPath == null)
			{
				return parent;
			}

			// Example: "folders/A/B.yy" has three parts, so "folders" and then "folders/A" are
			// each looked up in the container found so far and created when missing. At
			// "folders/A/B.yy" the path matches and the last container is returned. A path of two
			// parts or fewer skips the loop and leaves the project as parent.
			string[] bits = folderPath.Split('/');
			string testPath = "";
			if (2 < bits.Length)
			{
				foreach (string bit in bits)
				{
					testPath += bit;
					if (testPath == folderPath)
					{
						return parent;
					}

					if (parent != null)
					{
						ResourceBase pfp = null;
						(parent as IResourceContainer)?.GetResource(bit, testPath, false, out pfp);
						if (pfp != null)
						{
							parent = pfp;
						}
						else
						{
							// Create a GMFolder and add it to the project and the parent project
							GMFolder newFolder = new GMFolder();
							newFolder.SetName(bit);
							if (project.AddResourceToStorage(newFolder, true))
							{
								(parent as IResourceContainer)?.AddResource(newFolder);
								parent = newFolder;
							}
							else
							{
								// If storage rejects the new folder, an existing folder with the
								// path so far is used instead; this can be null.
								parent = project.Folders.Find(x => x.folderPath == testPath + ".yy");
							}
						}
					}
					else
					{
						MessageIO.ShowDebugInfo("GMFolder:FindMyParent has fallen through: " + testPath);
					}

					testPath += "/";
				}
			}

			return parent;
		}

		protected override void UpdateParent(ResourceBase _oldParent)
		{
			// Computed before base.UpdateParent runs. It is true only for a real move of an active
			// folder outside project loading, which is the one case that refreshes child paths and
			// requests a save.
			var needsCheck = parent != _oldParent && ResourceState.Active == State && !ProjectInfo.IsLoading;

			base.UpdateParent(_oldParent);

			folderPath = this.MakeFolderPath();

			if (needsCheck) // we have moved the folder - to another folder
			{
				UpdateChildPaths();
				FileIO.RequestProjectSave();
			}
		}
		#endregion

		internal string MakeFolderPath()
		{
			// While deserialising or unnamed, the cached folderPath is returned as is, and a
			// folder with no parent gets an empty path.
			if (ResourceState.Deserialising == State)
			{
				return folderPath;
			}

			if (name == null)
			{
				return folderPath;
			}

			// Root Folder
			if (parent == null)
			{
				return string.Empty;
			}

			string path = name + ".yy";
			// Example: folder B inside folder A inside the project gives "B.yy", then "A/B.yy".
			// The walk stops at the GMProject, and the result, joined under folders, is cached in
			// folderPath.
			for (ResourceBase p = parent; p != null && !(p is GMProject); p = p.parent)
			{
				path = p.name + "/" + path;
			}
			folderPath = FileIO.ResourceReferencePath(FileIO.PathCombine(@"folders", path));
			return folderPath;
		}

		public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
		{
			// Direct children come first, followed by each container child's descendants gathered
			// unsorted; _sort then runs once over the whole list.
			List<ResourceBase> ret = new List<ResourceBase>(references);
			if (_recursive)
			{
				foreach (ResourceBase child in references)
				{
					if (child is IResourceContainer)
					{
						ret.AddRange((child as IResourceContainer)
									 .GetResources(ContainerSorting.None, _recursive));
					}
				}
			}

			return _sort(ret);
		}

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

			// Name checks are skipped while loading. Otherwise a child folder must pass
			// CoreValidation, and a uniquely named resource must have no same-named resource of
			// its type in the project. In both paths the resource's parent becomes this folder
			// only when AddReference succeeds.
			if (ProjectInfo.IsLoading)
			{
				if (_res.parent != null)
				{
					_res.parent.RemoveReference(_res);
				}

				var validParent = AddReference(_res);
				if (validParent)
				{
					_res.parent = this;
				}

				return validParent;
			}
			else
			{
				bool valid = true;
				if (_res is GMFolder)
				{
					valid = CoreValidation.CheckValidFolderName(this, _res.name);
				}
				else if (_res.NameMustBeUnique())
				{
					ResourceBase conflict = project?.FindResourceByName(_res.name, _res.GetType());
					valid = (null == conflict);
				}

				if (valid)
				{
					if (_res.parent != null)
					{
						_res.parent.RemoveReference(_res);
					}

					var validParent = AddReference(_res);
					if (validParent)
					{
						_res.parent = this;
					}

					return validParent;
				}

				return false;
			}
		}

		public bool RemoveResource(ResourceBase _res)
		{
			if (RemoveReference(_res))
			{
				// parent is cleared only when the reference was actually held by this folder.
				_res.parent = null;
				return true;
			}

			return false;
		}

		public bool GetResource(string _resourceName,
								string _resourcePath,
								bool _recursive,
								out ResourceBase _res)
		{
			// The folder matches itself by name when no path is given or when the path equals its
			// own hosted file path.
			if (_resourceName == name)
			{
				if (string.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == GetHostedFilePath())
				{
					_res = this;
					return true;
				}
			}

			IEnumerable<ResourceBase> found;
			if (string.IsNullOrWhiteSpace(_resourcePath))
			{
				found = references.Where(c => c.name == _resourceName);
			}
			else
			{
				found = references.Where(c => c.name == _resourceName
											  && c.GetHostedFilePath()
												  .StartsWith(_resourcePath));
			}

			if (!found.Any())
			{
				// Descendants are searched only when no direct child matched; the search is depth
				// first and the first hit wins.
				if (_recursive)
				{
					foreach (ResourceBase child in references)
					{
						if (child is IResourceContainer cont)
						{
							if (cont.GetResource(_resourceName, _resourcePath, _recursive, out _res))
							{
								return true;
							}
						}
					}
				}
				_res = null;
				return false;
			}

			_res = found.First();
			return true;
		}
	}
}
