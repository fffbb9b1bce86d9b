/*
 * Makes an image layer act as a folder of other image layers. Loading sets each child's parent to
 * this folder before that child's own fix-up runs. RemoveBadReferences runs once, after every
 * child is done. The container methods find children by name, list them depth-first, and add or
 * remove entries in layers.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using GMSCLibrary23;
using SolbeTec.Inspector23;
using SolbeTec.Json;

namespace SolbeTec.ResourcesNOV23
{
	[DataContract]
	public class GMImageFolderLayer : GMImageLayer, IResourceContainer
	{
		[DataMember]
		[InspectableIgnore]
		public ResourceList<GMImageLayer> layers
		{
			get => GetValue(ref mLayers);
			set => SetValueAndAlwaysThrowChange(value, ref mLayers);
		}
		ResourceList<GMImageLayer> mLayers = new();

		public override string GetPath(string _name = null)
		{
			return string.Empty;
		}
		/// <summary>
		/// Children take this folder as their parent before their own fix-up runs.
		/// </summary>
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
			foreach(var layer in layers)
            {
				layer.parent = this;
				layer.PostDeserialise(_project);
            }
			RemoveBadReferences();
		}
		protected override void SetIChangeableOwners()
		{
			base.SetIChangeableOwners();
			if (layers != null)
			{
				layers.Owner = this;
			}
		}
		/// <summary>
		/// The folder reports its layers as sub-resources, not as children.
		/// </summary>
		public bool ContainsChildren()
		{
			return false;
		}
		public bool ContainsSubResources()
		{
			return true;
		}
		/// <summary>
		/// Results are depth-first with each subfolder's contents before the folder itself;
		/// subfolders are walked only when _recursive is set.
		/// </summary>
		public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
		{
			var results = new List<ResourceBase>();
			foreach (var layer in layers)
            {
				// Example: folder A holding subfolder B (which holds layer c) and layer d gives c,
				// B, d when recursive, and B, d when not, before _sort is applied.
				if(_recursive && layer is GMImageFolderLayer childFolder)
                {
					results.AddRange(childFolder.GetResources(_sort, _recursive));
                }
				results.Add(layer);
            }
			return _sort(results);
		}
		public bool AddResource(ResourceBase _res)
		{
			// Refuses to add the folder to itself, or to add an item whose parent is already this
			// folder.
			if (_res == this)
				return false;
			if (_res.parent == this)
				return false;
			// Only folder layers are added; any other resource gets false. While the project is
			// loading, the duplicate check is skipped.
			if (_res is GMImageFolderLayer layer)
			{
				if (ProjectInfo.IsLoading || !layers.Contains(layer))
				{
					layers.Add(layer);
					return true;
				}
			}
			return false;
		}
		public bool RemoveResource(ResourceBase _res)
		{
			if (_res is GMImageLayer layer)
				return layers.Remove(layer);
			return false;
		}
		/// <summary>
		/// Matches by name only. It checks this folder first, then each direct child in order. When
		/// _recursive is set, it searches a child folder that did not match before moving on.
		/// _resourcePath is passed down but never compared.
		/// </summary>
		public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
		{
			if (_resourceName == this.name)
			{
				_res = this; return true;
			}
			else
			{
				foreach (var res in layers)
                {
					if (_resourceName == res.name)
					{
						_res = res;
						return true;
					}
					else if(_recursive)
                    {
						if (res is GMImageFolderLayer childContainer)
						{
							if (childContainer.GetResource(_resourceName, _resourcePath, _recursive, out _res))
								return true;
						}
					}
				}
			}
			_res = null;
			return false;
		}
	}
}
