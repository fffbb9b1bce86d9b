using System;
using System.Runtime.Serialization;
using SolbeTec.ProjectManagement23;
using SolbeTec.Inspector23;
 
namespace SolbeTec.ResourcesJUN23
{
	/// <summary>
	/// Layer that holds child layers and exposes them through the resource container interface.
	/// </summary>
	[DataContract]
	public class GMImageFolderLayer : GMImageLayer, IResourceContainer
	{
		private ResourceList<GMImageLayer> mLayers = new ResourceList<GMImageLayer>();

		[DataMember]
		[InspectableIgnore]
		public ResourceList<GMImageLayer> layers
		{
			get { return GetValue(mLayers); }
			set { SetValueAndAlwaysThrowChange(value, ref mLayers); }
		}

		public override string GetPath(string _name = null)
		{
			// Folder layers currently have no usable paths
			return string.Empty;
		}

		/// <summary>
		/// Children get this folder as their parent before their own fix-up; bad references are
		/// removed after all children load.
		/// </summary>
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);

			foreach (GMImageLayer layer in layers)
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
		/// Reports no children, only sub-resources.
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
		/// Nested folder contents come before the folder itself, so the sort delegate receives a
		/// flattened list; nested contents are added only when _recursive is set.
		/// </summary>
		public System.Collections.Generic.IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
		{
			var resources = new System.Collections.Generic.List<ResourceBase>();
			foreach (var layer in layers)
			{
				if (_recursive && layer is GMImageFolderLayer folder)
				{
					resources.AddRange(folder.GetResources(_sort, _recursive));
				}
				resources.Add(layer);
			}
			return _sort(resources);
		}

		/// <summary>
		/// Only folder layers are accepted; any other layer type returns false.
		/// </summary>
		public bool AddResource(ResourceBase _res)
		{
			// don't add self
			if (_res == this)
				return false;

			// Ignore if adding to ourselves
			if (_res.parent == this)
				return false;

			var layer = _res as GMImageFolderLayer;
			if (layer != null)
			{
				// Duplicates are allowed during project load; otherwise a layer already present is
				// not added again.
				if (ProjectInfo.IsLoading || !layers.Contains(layer))
				{
					layers.Add(layer);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Resources that are not image layers are never removed and return false.
		/// </summary>
		public bool RemoveResource(ResourceBase _res)
		{
			var layer = _res as GMImageLayer;
			return layer != null && layers.Remove(layer);
		}
		
		/// <summary>
		/// Matches by name only; _resourcePath is passed down but not compared. The folder's own
		/// name wins before its children.
		/// </summary>
		public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
		{
			if (_resourceName == this.name)
			{
				_res = this;
				return true;
			}

			foreach (var res in this.layers)
			{
				if (_resourceName == res.name)
				{
					_res = res;
					return true;
				}
				else if (_recursive && res is GMImageFolderLayer layer && layer.GetResource(_resourceName, _resourcePath, _recursive, out _res))
				{
					return true;
				}
			}

			_res = null;
			return false;
		}
	}
}
