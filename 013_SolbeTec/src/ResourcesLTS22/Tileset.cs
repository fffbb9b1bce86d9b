/*
 * Defines a tileset resource and the animation-frame resource it holds as children. Setters pass
 * values to ResourceBase helpers, and a change to an animation's frame list, or to the tileset's
 * list of animations, rebuilds the tileset's TileAnimation frame data. After loading,
 * PostDeserialise repairs the texture group link, sets itself as parent of each child before that
 * child loads, and hooks up the sprite listener and the macro-page tile map owner. As a container,
 * the tileset offers its auto-tile sets and animation frames as sub-resources for lookup, adding
 * and removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;

using Newtonsoft.Json;

using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
	[DataContract]
	public class GMTileAnimation : ResourceBase
	{
		/// <summary>
		/// The setter rebuilds frame data only when the parent is a GMTileSet.
		/// GMTileSet.PostDeserialise assigns the parent, so frames set before that point trigger no
		/// rebuild.
		/// </summary>
		[DataMember]
		public List<uint> frames
		{
			get { return GetValue(mFrames); }
			set
			{
				SetValueAndAlwaysThrowChange(value, ref mFrames);
				if (parent is GMTileSet ts)
					ts.tileAnimation.RegenerateFrameData(ts);
			}
		}
		private List<uint> mFrames = new List<uint>();

		/// <summary>
		/// An animation has no path of its own. It is held in its tileset's tileAnimationFrames
		/// list.
		/// </summary>
		public override string GetPath(string _name = null) => string.Empty;
	}

	[DataContract]
	public class GMTileSet : ResourceBase, IResourceContainer
	{
		[DataMember]
		[InspectableAssetRef(typeof(GMSprite), "Inspector_AssetRefFW", Sticky = true, Order = 2)]
		[JsonConverter(typeof(ResourceLinkConverter))]
		public GMSprite spriteId
		{
			get { return GetValue(mSprite); }
			set
			{
				// The old sprite is captured before UpdateResourceReference overwrites mSprite, so
				// the listener call receives both the previous and the new sprite.
				var oldSprite = mSprite;
				UpdateResourceReference(value, ref mSprite);
				SetReferencedResourceListener(oldSprite, mSprite, SpriteChanged);
			}
		}
		private GMSprite mSprite;

		/// <summary>
		/// Only frame changes on the sprite are passed on. They are reported under the name
		/// "spriteId.frames", with false as the last argument.
		/// </summary>
		private void SpriteChanged(object _sender, string _property)
		{
			if (_property == nameof(GMSprite.frames))
				Throw_Change(nameof(spriteId) + "." + _property, null, false);
		}

		/// <summary>
		/// The setter does no range check. The 1–9999 bounds are inspector metadata only, and the
		/// default is 16.
		/// </summary>
		[DataMember]
		[InspectableRange(LocalisedName = "TileSetEditor_TileSize", FieldName = "Inspector_Field_Width", MinRange = 1,
			MaxRange = 9999, DataType = eInspectorRangeType.Integer, Category = "Inspector_Category_Properties", AutoExpand = true, Slider = false, Order = 10)]
		public int tileWidth
		{
			get { return GetValue(mTileWidth); }
			set { SetValueAndThrowChange(value, ref mTileWidth); }
		}
		private int mTileWidth = 16;

		[DataMember]
		[InspectableRange(LocalisedName = "TileSetEditor_TileSize", FieldName = "Inspector_Field_Height", MinRange = 1,
			MaxRange = 9999, DataType = eInspectorRangeType.Integer, Category = "Inspector_Category_Properties", Slider = false, Order = 20)]
		public int tileHeight
		{
			get { return GetValue(mTileHeight); }
			set { SetValueAndThrowChange(value, ref mTileHeight); }
		}
		private int mTileHeight = 16;

		[DataMember]
		[InspectableRange(LocalisedName = "Inspector_TileOffset", FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999,
			DataType = eInspectorRangeType.Integer, Slider = false, Order = 30)]
		public int tilexoff
		{
			get { return GetValue(mTilexoff); }
			set { SetValueAndThrowChange(value, ref mTilexoff); }
		}
		private int mTilexoff;

		[DataMember]
		[InspectableRange(LocalisedName = "Inspector_TileOffset", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999,
			DataType = eInspectorRangeType.Integer, Slider = false, Order = 40)]
		public int tileyoff
		{
			get { return GetValue(mTileyoff); }
			set { SetValueAndThrowChange(value, ref mTileyoff); }
		}
		private int mTileyoff;

		[DataMember]
		[InspectableRange(LocalisedName = "Inspector_Separation", FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999,
			DataType = eInspectorRangeType.Integer, Slider = false, Order = 50)]
		public int tilehsep
		{
			get { return GetValue(mTilehsep); }
			set { SetValueAndThrowChange(value, ref mTilehsep); }
		}
		private int mTilehsep;

		[DataMember]
		[InspectableRange(LocalisedName = "Inspector_Separation", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999,
			DataType = eInspectorRangeType.Integer, Slider = false, Order = 60)]
		public int tilevsep
		{
			get { return GetValue(mTilevsep); }
			set { SetValueAndThrowChange(value, ref mTilevsep); }
		}
		private int mTilevsep;

		/// <summary>
		/// Defaults to true.
		/// </summary>
		[DataMember]
		[Inspectable("TileSetEditor_SpriteNoExport", null, 90, Category = "Inspector_Category_Properties", Order = 90)]
		public bool spriteNoExport
		{
			get { return GetValue(mSpriteNoExport); }
			set { SetValueAndThrowChange(value, ref mSpriteNoExport); }
		}
		private bool mSpriteNoExport = true;

		/// <summary>
		/// Unlike the other properties, this one reads and writes through the config-aware helpers.
		/// PostDeserialise replaces a missing or foreign value.
		/// </summary>
		[DataMember]
		[Inspectable("SpriteEditor_TextureGroup", null, 98, CustomLayout = "Inspector_TexGroupGadget", Category = "Inspector_Category_Properties", Order = 85)]
		[JsonConverter(typeof(ResourceLinkConverter))]
		public GMTextureGroup textureGroupId
		{
			get { return GetConfigValue(mTextureGroup); }
			set { UpdateConfigResourceReference(value, ref mTextureGroup); }
		}
		private GMTextureGroup mTextureGroup;

		[DataMember]
		[InspectableRange(LocalisedName = "Inspector_OutputBorder", FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999,
			DataType = eInspectorRangeType.Integer, Slider = false, Order = 70)]
		public int out_tilehborder
		{
			get { return GetValue(mOut_tilehborder); }
			set { SetValueAndThrowChange(value, ref mOut_tilehborder); }
		}
		/// <summary>
		/// Defaults to 2, as does the vertical border below.
		/// </summary>
		private int mOut_tilehborder = 2;

		[DataMember]
		[InspectableRange(LocalisedName = "Inspector_OutputBorder", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999,
			DataType = eInspectorRangeType.Integer, Slider = false, Order = 80)]
		public int out_tilevborder
		{
			get { return GetValue(mOut_tilevborder); }
			set { SetValueAndThrowChange(value, ref mOut_tilevborder); }
		}
		private int mOut_tilevborder = 2;

		/// <summary>
		/// This field and tile_count have no inspector attributes, unlike the layout fields above.
		/// </summary>
		[DataMember]
		public int out_columns
		{
			get { return GetValue(mOut_columns); }
			set { SetValueAndThrowChange(value, ref mOut_columns); }
		}
		private int mOut_columns;

		[DataMember]
		public int tile_count
		{
			get { return GetValue(mTile_count); }
			set { SetValueAndThrowChange(value, ref mTile_count); }
		}
		private int mTile_count;

		[DataMember]
		public ResourceList<GMAutoTileSet> autoTileSets
		{
			get { return GetValue(mAutoTileSets); }
			set { SetValueAndAlwaysThrowChange(value, ref mAutoTileSets); }
		}
		private ResourceList<GMAutoTileSet> mAutoTileSets = new ResourceList<GMAutoTileSet>();

		[DataMember]
		public ResourceList<GMTileAnimation> tileAnimationFrames
		{
			get { return GetValue(mTileAnimationFrames); }
			set
			{
				// The rebuild is skipped when tileAnimation is null.
				SetValueAndAlwaysThrowChange(value, ref mTileAnimationFrames);
				tileAnimation?.RegenerateFrameData(this);
			}
		}
		private ResourceList<GMTileAnimation> mTileAnimationFrames = new ResourceList<GMTileAnimation>();

		[DataMember]
		public float tileAnimationSpeed
		{
			get { return GetValue(mTileAnimationSpeed); }
			set { SetValueAndThrowChange(value, ref mTileAnimationSpeed); }
		}
		/// <summary>
		/// Defaults to 15.
		/// </summary>
		private float mTileAnimationSpeed = 15f;

		[DataMember]
		public TileAnimation tileAnimation
		{
			get { return GetValue(mTileAnimation); }
			set { SetValueAndAlwaysThrowChange(value, ref mTileAnimation); }
		}
		private TileAnimation mTileAnimation = new TileAnimation();

		[DataMember]
		[InspectableIgnore]
		public TileMap macroPageTiles
		{
			get { return GetValue(mMacroPageTiles); }
			set
			{
				// The handler is removed from the old map before the swap and added to the new
				// one. Without this, a replaced map would still mark this tileset dirty.
				if (mMacroPageTiles != null)
					mMacroPageTiles.OnChange -= TileMapChange;
				SetValueAndAlwaysThrowChange(value, ref mMacroPageTiles);
				if (mMacroPageTiles != null)
					mMacroPageTiles.OnChange += TileMapChange;
			}
		}
		private TileMap mMacroPageTiles = new TileMap(0, 0);

		private void TileMapChange(TileMap _sender)
		{
			SetDirty();
		}

		/// <summary>
		/// For example, a name of "forest" gives "tilesets" combined with "forest". An explicit
		/// _name takes priority over the resource's own name. When both are null, an empty segment
		/// is used.
		/// </summary>
		public override string GetDirectory(string _name = null) => FileIO.PathCombine("tilesets", _name ?? name ?? string.Empty);

		/// <summary>
		/// Returns the same file name whatever _name is. Each tileset's image is told apart by the
		/// directory from GetDirectory.
		/// </summary>
		public string GetTilesetPath(string _name = null) => "output_tileset.png";

		/// <summary>
		/// Gives two entries: the resource's own path and the image inside its directory, e.g.
		/// tilesets/forest/output_tileset.png.
		/// </summary>
		public override List<string> GetAllFilePaths()
		{
			var list = new List<string>();
			list.Add(path);
			// tileset png
			list.Add(FileIO.PathCombine(GetDirectory(), GetTilesetPath()));
			return list;
		}

		protected override bool Rename(string _newName)
		{
			// An inactive tileset, or one in a read-only project, reports success without renaming
			// anything.
			if (!IsActive || project?.isReadOnly == true)
				return true;

			var oldName = name;
			FileIO.FolderName(ProjectInfo.GetProjectPath(project));

			// The image file is moved only after the base rename succeeds. A failure there makes
			// the whole rename return false.
			if (base.Rename(_newName))
			{
				var oldTexturePath = GetTilesetPath(oldName);
				var newTexturePath = GetTilesetPath(_newName);
				if (!RenameResourceFile(_newName, oldTexturePath, newTexturePath))
					return false;
				return true;
			}
			return false;
		}

		public override void PostDeserialise(GMProject _project)
		{
			// A missing group is reported to the user and replaced by the project's first texture
			// group.
			if (textureGroupId == null)
			{
				MessageIO.ShowInfo("TextureGroup missing for TileSet - " + name + " - resetting to Default Texture Group");
				textureGroupId = _project?.TextureGroups?.FirstOrDefault();
				SetDirty();
			}
			else if (textureGroupId.project != _project)
			{
				// A group from another project is replaced silently, without a message.
				textureGroupId = _project?.TextureGroups?.FirstOrDefault();
				SetDirty();
			}
			// If the project has no texture groups, the fallback leaves textureGroupId null and
			// no reference is added.
			textureGroupId?.AddReference(this);

			// The texture group is settled before the base step runs. Children are loaded only
			// after it.
			base.PostDeserialise(_project);

			// need to go right down
			foreach (var item in autoTileSets)
			{
				// The parent is set before the child loads, so a GMTileAnimation's frames setter
				// can find its tileset.
				item.parent = this;
				item.PostDeserialise(_project);
			}
			foreach (var item in tileAnimationFrames)
			{
				item.parent = this;
				item.PostDeserialise(_project);
			}
			// null is passed as the old sprite, because no listener is attached before loading.
			SetReferencedResourceListener(null, mSprite, SpriteChanged);

			// Runs after every animation frame has its parent and has loaded, so the frame data
			// can be built from them.
			tileAnimation.OnDeserialised(this);

			if (macroPageTiles != null)
				macroPageTiles.Owner = this;

			RemoveBadReferences();
		}

		/// <summary>
		/// Sub-resources are held without being folder-style children.
		/// </summary>
		public bool ContainsChildren() => false;

		public bool ContainsSubResources() => true;

		/// <summary>
		/// Returns a flat list: auto-tile sets first, then animation frames, ordered by _sort.
		/// _recursive is not read.
		/// </summary>
		public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
		{
			var res = new List<ResourceBase>();
			foreach (var resource in this.autoTileSets)
			{
				res.Add(resource);
			}
			foreach (var item in tileAnimationFrames)
			{
				res.Add(item);
			}
			return _sort(res);
		}

		/// <summary>
		/// While a project is loading, the duplicate check is skipped. Only GMAutoTileSet and
		/// GMTileAnimation are accepted.
		/// </summary>
		public bool AddResource(ResourceBase _res)
		{
			if (_res == this) return false; // can't be our own parent
			if (_res.parent == this) return false; // already a child
			if (_res is GMAutoTileSet a)
			{
				if ((ProjectInfo.Loading != null) || !autoTileSets.Contains(a))
				{
					autoTileSets.Add(a);
					return true;
				}
			}
			else if (_res is GMTileAnimation f)
			{
				if ((ProjectInfo.Loading != null) || !tileAnimationFrames.Contains(f))
				{
					tileAnimationFrames.Add(f);
					return true;
				}
			}
			return false;
		}

		public bool RemoveResource(ResourceBase _res)
		{
			// Returns false for any other resource type, or when the item is not in its list.
			if (_res is GMAutoTileSet a)
				return autoTileSets.Remove(a);
			else if (_res is GMTileAnimation f)
				return tileAnimationFrames.Remove(f);
			return false;
		}

		/// <summary>
		/// Matches in this order: this tileset's own name, then auto-tile sets, then animation
		/// frames. The first match wins. _resourcePath serves only to reject this tileset's own
		/// hosted file.
		/// </summary>
		public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
		{
			if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath == GetHostedFilePath())
			{
				// Can't refer to yourself
				_res = null;
				return false;
			}
			if (_resourceName == name)
			{
				_res = this;
				return true;
			}
			var sub = autoTileSets.Find(x => x.name == _resourceName);
			if (sub != null)
			{
				_res = sub;
				return true;
			}
			var frame = tileAnimationFrames.Find(x => x.name == _resourceName);
			if (frame != null)
			{
				_res = frame;
				return true;
			}
			_res = null;
			return false;
		}
	}
}
