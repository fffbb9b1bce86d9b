/*
 * A sprite frame resource holding one composite bitmap and one image per layer. Each new frame
 * gets a GUID name. On PostDeserialise it throws away any loaded images and builds one fresh
 * bitmap for each non-folder layer of its parent sprite, so parent must already be a GMSprite with
 * its layers in place. The container methods expose those images as sub-resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesJUN23.FastSerialisation;

namespace SolbeTec.ResourcesJUN23
{
	[DataContract]
	public class GMSpriteFrame : ResourceBase, IResourceContainer
	{
		private GMSpriteBitmap mCompositeImage = new GMSpriteBitmap();
		[InspectableIgnore]
		public GMSpriteBitmap compositeImage { get { return GetValue(mCompositeImage); } set { SetValueAndThrowChange(value, ref mCompositeImage); } }
		
		private ResourceList<GMSpriteImage> mImages = new ResourceList<GMSpriteImage>();
		[InspectableIgnore]
		public ResourceList<GMSpriteImage> images { get { return GetValue(mImages); } set { SetValueAndThrowChange(value, ref mImages); } }

		/// <summary>
		/// The GUID name keeps frame names unique; GMSprite uses it in composite and per-layer
		/// image file paths.
		/// </summary>
		public GMSpriteFrame() : base() {name = Guid.NewGuid().ToString(); version = new SerialiseVersion( 1, 1 );}

		public override string GetPath(string _name = null) { return string.Empty; }

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);

			// The parent has to be a GMSprite at this point.
			var layerList = (parent as GMSprite).GetFlatLayers(false);

			// Loaded images are replaced, not merged: three non-folder layers give three bitmaps,
			// in layer order, each linked to this frame and to its layer.
			images.Clear();
			for (int i = 0; i < layerList.Count; i++)
			{
				GMSpriteBitmap bitmap = new GMSpriteBitmap();
				bitmap.loadedVersion = new SerialiseVersion( 1, 0 );
				bitmap.parent = this;
				bitmap.FrameId = this;
				bitmap.LayerId = layerList[i];
				bitmap.PostDeserialise(_project);
				images.Add(bitmap);
			}

			if (0 < images.Count)
			{
				// The composite belongs to this frame, since every rebuilt image points here, and
				// has no layer; with no layers its FrameId is null.
				compositeImage.FrameId = images[0].FrameId;
			}
			else
			{
				compositeImage.FrameId = null;
			}
			compositeImage.LayerId = null;
			compositeImage.parent = this;
			compositeImage.loadedVersion = new SerialiseVersion( 1, 0 );
			compositeImage.PostDeserialise(_project);

			// Reference patches collected here are passed up to the parent sprite.
			parent?.m_refPatchList.AddRange(m_refPatchList);

			RemoveBadReferences();
		}

		protected override void SetIChangeableOwners()
		{
			if (mImages != null)
			{
				mImages.Owner = this;
			}
		}

		//
		// IResourceContainer
		//
		#region IResourceContainer
		public bool ContainsChildren()
		{
			return false;
		}

		public bool ContainsSubResources()
		{
			return true;
		}

		public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
		{
			List<ResourceBase> subresources = new List<ResourceBase>();
			foreach (GMSpriteImage img in images)
			{
				subresources.Add(img);
			}

			return _sort(subresources);
		}

		/// <summary>
		/// Same rules as the sprite: no self, nothing already parented here, no duplicates unless a
		/// project is loading.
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

			if (_res is GMSpriteImage image)
			{
				if (ProjectInfo.IsLoading || !images.Contains(image))
				{
					images.Add(image);
					return true;
				}
			}

			return false;
		}

		public bool RemoveResource(ResourceBase _res)
		{
			if (_res is GMSpriteImage image)
			{
				return images.Remove(image);
			}

			return false;
		}

		/// <summary>
		/// Matches the frame itself, then its images, by name; the path and recursion arguments are
		/// not used.
		/// </summary>
		public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
		{
			if (_resourceName == this.name)
			{
				_res = this;
				return true;
			}

			foreach (GMSpriteImage image in images)
			{
				if (_resourceName == image.name)
				{
					_res = image;
					return true;
				}
			}

			_res = null;
			return false;
		}
		#endregion
	}
}
