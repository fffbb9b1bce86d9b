/*
 * A tileset resource: a source sprite cut into tiles by size, offset and separation, with output
 * border and texture group settings, plus auto-tile sets and animation frames held as
 * sub-resources. Property setters go through the base value helpers, so edits raise change
 * notices. Replacing the sprite moves a listener to the new sprite, and replacing the macro page
 * tile map moves its change handler. PostDeserialise must run after loading: it repairs the
 * texture group link, parents and finishes each sub-resource, hooks the sprite and readies the
 * animation. The container methods add, remove and look up sub-resources by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Resources.FastSerialisation;


namespace SolbeTec.Resources
{
	[DataContract]
	public class GMTileSet : ResourceBase, IResourceContainer
	{
		private GMSprite mSprite;
		/// <summary>
		/// Defaults are 16 by 16 pixel tiles, 2-pixel output borders on each axis, and an animation
		/// speed of 15.
		/// </summary>
		private int mTileWidth = 16;
		private int mTileHeight = 16;
		private int mTilexoff;
		private int mTileyoff;
		private int mTilehsep;
		private int mTilevsep;
		private int mOut_tilehborder = 2;
		private int mOut_tilevborder = 2;
		private bool mSpriteNoExport;
		private GMTextureGroup mTextureGroup;
		private int mOut_columns;
		private int mTile_count;
		
		private ResourceList<GMAutoTileSet> mAutoTileSets = new ResourceList<GMAutoTileSet>();
		private ResourceList<GMTileAnimation> mTileAnimationFrames = new ResourceList<GMTileAnimation>();
		private float mTileAnimationSpeed = 15.0f;
		private TileAnimation mTileAnimation = new TileAnimation();
		private TileMap mMacroPageTiles = new TileMap(0, 0);

		[DataMember][InspectableAssetRef(typeof(GMSprite), "Inspector_AssetRefFW", Sticky = true, Order = 2)]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
		public GMSprite spriteId
		{
			get => GetValue(mSprite, "spriteId");
			set
			{
				// The old sprite is kept so the listener can be moved from it to the new one once
				// the reference is updated.
				GMSprite previous = mSprite;
				UpdateResourceReference(value, ref mSprite, "spriteId");
				SetReferencedResourceListener(previous, mSprite, SpriteChanged);
			}
		}

		void SpriteChanged(object _sender, string _property)
		{
			// Only changes to the sprite's frames are passed on, as spriteId.frames, and they do
			// not mark the tileset dirty.
			if(_property == nameof(GMSprite.frames))
			{
				Throw_Change("spriteId." + _property, null, false);
			}
		}

		[DataMember][InspectableRange(LocalisedName = "TileSetEditor_TileSize", FieldName = "Inspector_Field_Width", MinRange = 1.0f, MaxRange = 9999, DataType = eInspectorRangeType.Integer, Category = "Inspector_Category_Properties", AutoExpand = true, Slider = false, Order = 10)]
		public int tileWidth
		{
			get { return GetValue(mTileWidth, "tileWidth"); }
			set { SetValueAndThrowChange(value, ref mTileWidth, "tileWidth"); }
		}
		
		[DataMember][InspectableRange(LocalisedName = "TileSetEditor_TileSize", FieldName = "Inspector_Field_Height", MinRange = 1.0f, MaxRange = 9999, DataType = eInspectorRangeType.Integer, Category = "Inspector_Category_Properties", Slider = false, Order = 20)]
		public int tileHeight
		{
			get { return GetValue(mTileHeight, "tileHeight"); }
			set { SetValueAndThrowChange(value, ref mTileHeight, "tileHeight"); }
		}
		
		[DataMember][InspectableRange(LocalisedName = "Inspector_TileOffset", FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999, DataType = eInspectorRangeType.Integer, Slider = false, Order = 30)]
		public int tilexoff
		{
			get { return GetValue(mTilexoff, "tilexoff"); }
			set { SetValueAndThrowChange(value, ref mTilexoff, "tilexoff"); }
		}
		
		[DataMember][InspectableRange(LocalisedName = "Inspector_TileOffset", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999, DataType = eInspectorRangeType.Integer, Slider = false, Order = 40)]
		public int tileyoff
		{
			get { return GetValue(mTileyoff, "tileyoff"); }
			set { SetValueAndThrowChange(value, ref mTileyoff, "tileyoff"); }
		}
		
		[DataMember][InspectableRange(LocalisedName = "Inspector_Separation", FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999, DataType = eInspectorRangeType.Integer, Slider = false, Order = 50)]
		public int tilehsep
		{
			get { return GetValue(mTilehsep, "tilehsep"); }
			set { SetValueAndThrowChange(value, ref mTilehsep, "tilehsep"); }
		}
		
		[DataMember][InspectableRange(LocalisedName = "Inspector_Separation", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999, DataType = eInspectorRangeType.Integer, Slider = false, Order = 60)]
		public int tilevsep
		{
			get { return GetValue(mTilevsep, "tilevsep"); }
			set { SetValueAndThrowChange(value, ref mTilevsep, "tilevsep"); }
		}

		[DataMember][InspectableRange(LocalisedName = "Inspector_OutputBorder", FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999, DataType = eInspectorRangeType.Integer, Slider = false, Order = 70)]
		public int out_tilehborder
		{
			get { return GetValue(mOut_tilehborder, "out_tilehborder"); }
			set { SetValueAndThrowChange(value, ref mOut_tilehborder, "out_tilehborder"); }
		}

		[DataMember][InspectableRange(LocalisedName = "Inspector_OutputBorder", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999, DataType = eInspectorRangeType.Integer, Slider = false, Order = 80)]
		public int out_tilevborder
		{
			get { return GetValue(mOut_tilevborder, "out_tilevborder"); }
			set { SetValueAndThrowChange(value, ref mOut_tilevborder, "out_tilevborder"); }
		}
		
		[DataMember][Inspectable("TileSetEditor_SpriteNoExport", CustomLayout = "Inspector_Boolean_FW", Category = "Inspector_Category_Properties", Order = 90)]
		public bool spriteNoExport
		{
			get { return GetValue(mSpriteNoExport, "spriteNoExport"); }
			set { SetValueAndThrowChange(value, ref mSpriteNoExport, "spriteNoExport"); }
		}
		
		[DataMember][Inspectable("SpriteEditor_TextureGroup", CustomLayout = "Inspector_TexGroupGadget", Category = "Inspector_Category_Properties", Order = 85)]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(TextureGroupsSymbolicLink))]
		public GMTextureGroup textureGroupId
		{
			// Read and written through the config-aware helpers instead of the plain value helpers
			// used elsewhere.
			get { return GetConfigValue(mTextureGroup, "textureGroupId"); }
			set { UpdateConfigResourceReference(value, ref mTextureGroup, "textureGroupId"); }
		}

		[DataMember]
		public int out_columns
		{
			get { return GetValue(mOut_columns, "out_columns"); }
			set { SetValueAndThrowChange(value, ref mOut_columns, "out_columns"); }
		}
		
		[DataMember]
		public int tile_count
		{
			get { return GetValue(mTile_count, "tile_count"); }
			set { SetValueAndThrowChange(value, ref mTile_count, "tile_count"); }
		}
		
		[DataMember]
		public ResourceList<GMAutoTileSet> autoTileSets
		{
			get { return GetValue(mAutoTileSets, "autoTileSets"); }
			set { SetValueAndAlwaysThrowChange(value, ref mAutoTileSets, "autoTileSets"); }
		}
		
		[DataMember]
		public ResourceList<GMTileAnimation> tileAnimationFrames
		{
			get { return GetValue(mTileAnimationFrames, "tileAnimationFrames"); }
			set
			{
				SetValueAndAlwaysThrowChange(value, ref mTileAnimationFrames, "tileAnimationFrames");
				// Replacing the frame list rebuilds the animation data; when there is no animation
				// object the rebuild is skipped.
				tileAnimation?.RegenerateFrameData(this);
			}
		}
		
		[DataMember]
		public float tileAnimationSpeed
		{
			get { return GetValue(mTileAnimationSpeed, "tileAnimationSpeed"); }
			set { SetValueAndThrowChange(value, ref mTileAnimationSpeed, "tileAnimationSpeed"); }
		}
		
		[DataMember]
		public TileAnimation tileAnimation
		{
			get { return GetValue(mTileAnimation, "tileAnimation"); }
			set { SetValueAndAlwaysThrowChange(value, ref mTileAnimation, "tileAnimation"); }
		}
		
		[DataMember][InspectableIgnore]
		public TileMap macroPageTiles
		{
			get { return GetValue(mMacroPageTiles, "macroPageTiles"); }
			set
			{
				// The handler leaves the old map before the swap and joins the new one after it.
				// Only the current map then marks this tileset dirty, and repeated replacement
				// adds no duplicate handler.
				if (mMacroPageTiles != null)
				{
					mMacroPageTiles.OnChange -= TileMapChange;
				}
				SetValueAndAlwaysThrowChange(value, ref mMacroPageTiles, "macroPageTiles");
				if (mMacroPageTiles != null)
				{
					mMacroPageTiles.OnChange += TileMapChange;
				}
			}
		}

		/// <summary>
		/// A tile map edit only marks the tileset dirty; no change notice is raised here.
		/// </summary>
		private void TileMapChange(TileMap _sender)
		{
			SetDirty();
		}

		public override string GetDirectory(string _name=null)
		{
			// Uses _name, else this tileset's name, else an empty string, under a tilesets folder.
			return FileIO.PathCombine("tilesets", _name ?? name ?? string.Empty);
		}

		public string GetTilesetPath(string _name=null)
		{
			// Ignores _name: every tileset uses this one file name inside its own directory.
			return "output_tileset.png";
		}

		public override List<string> GetAllFilePaths()
		{
			List<string> paths = new List<string>();
			// The resource's own file comes first, then the output image under its directory.
			paths.Add(path);
			paths.Add(FileIO.PathCombine(GetDirectory(), GetTilesetPath()));
			return paths;
		}

		protected override bool Rename(string _newName)
		{
			// An inactive resource or a read-only project skips renaming and still reports
			// success.
			if (!IsActive || project?.isReadOnly == true)
			{
				return true;  // only an active resource in a writable project renames its files
			}

			string oldName = name;
			string folder = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
			// The tileset image file is renamed only after the base rename succeeds; a failure at
			// either step returns false.
			if (base.Rename(_newName))
			{
				var oldTilesetPath = GetTilesetPath(oldName);
				var newTilesetPath = GetTilesetPath(_newName);
				if (!RenameResourceFile(_newName, oldTilesetPath, newTilesetPath))
				{
					return false;
				}

				return true;
			}
			return false;
		}
		
		public override void PostDeserialise(GMProject _project)
		{
			// A missing texture group, or one from a different project, is replaced by the
			// project's first group, and the tileset is marked dirty.
			if (textureGroupId == null)
			{
				// textureGroup has been deleted, fall back to the default one
				MessageIO.ShowInfo("TextureGroup missing for TileSet - " + name + " - resetting to Default Texture Group");
				textureGroupId = _project?.TextureGroups?.FirstOrDefault();
				SetDirty();
			}
			else if (textureGroupId.project != _project)
			{
				// textureGroup belongs to another project, find our own
				textureGroupId = _project?.TextureGroups?.FirstOrDefault();
				SetDirty();
			}
			// If the project holds no texture group, the fallback leaves it null and no reference
			// is added.
			textureGroupId?.AddReference(this);

			// Each child is parented before its own PostDeserialise, so it can reach this tileset
			// while loading.
			base.PostDeserialise(_project);
			foreach (var item in autoTileSets)
			{
				item.parent = this;
				item.PostDeserialise(_project);
			}
			foreach (var aniframe in tileAnimationFrames)
			{
				aniframe.parent = this;
				aniframe.PostDeserialise(_project);
			}

			// On load there is no previous sprite to detach, so only the listener on the current
			// sprite is added.
			SetReferencedResourceListener(null, mSprite, SpriteChanged);

			// The animation is set up only after the frame resources above have been parented and
			// loaded.
			tileAnimation.OnDeserialised(this);

			if (macroPageTiles != null)
			{
				macroPageTiles.Owner = this;
			}

			// Reference clean-up runs last, after every link above has been restored.
			RemoveBadReferences();
		}
		
		public override void PostImport(GMProject _project)
		{
			base.PostImport(_project);

			// This is also true when no group is set, since null differs from the project.
			// _project is used here without a null check, so it must be given.
			if (textureGroupId?.project != _project)
			{
				textureGroupId = _project.TextureGroups.FirstOrDefault();
				textureGroupId?.AddReference(this);
				SetDirty();
			}
		}

		/// <summary>
		/// The tileset has no child resources in the folder sense, but it does hold sub-resources.
		/// </summary>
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
			List<ResourceBase> list = new List<ResourceBase>();
			foreach (GMAutoTileSet item in autoTileSets)
			{
				list.Add(item);
			}
			foreach (var animFrame in tileAnimationFrames)
			{
				list.Add(animFrame);
			}
			// Auto-tile sets come before animation frames in the list handed to _sort, which
			// decides the final order.
			return _sort(list);
		}

		public bool AddResource(ResourceBase _res)
		{
			// Rejects the tileset itself and anything already parented here; this method does not
			// set the parent.
			if (_res == this || _res.parent == this)
			{
				return false;
			}

			if (_res is GMAutoTileSet set)
			{
				// While the project is loading the duplicate check is skipped, so the same set can
				// be added twice.
				if (ProjectInfo.IsLoading || !autoTileSets.Contains(set))
				{
					autoTileSets.Add(set);
					return true;
				}
			}
			else if (_res is GMTileAnimation animFrame)
			{
				if (ProjectInfo.IsLoading || !tileAnimationFrames.Contains(animFrame))
				{
					tileAnimationFrames.Add(animFrame);
					return true;
				}
			}
			// Any other resource type, or a duplicate outside loading, is refused.
			return false;
		}

		public bool RemoveResource(ResourceBase _res)
		{
			if (_res is GMAutoTileSet autoTileSet)
			{
				return autoTileSets.Remove(autoTileSet);
			}
			if (_res is GMTileAnimation animFrame)
			{
				return tileAnimationFrames.Remove(animFrame);
			}
			return false;
		}

		/// <summary>
		/// The hosted file path is refused. Otherwise the tileset's own name, then the auto-tile
		/// sets, then the animation frames are checked in that order, and the first name match
		/// wins.
		/// </summary>
		public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
		{
			// The file path is off-limits as it refers to the host resource.
			if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath == GetHostedFilePath())
			{
				_res = null;
				return false;
			}

			// The tileset itself must match 
			if (_resourceName == name)
			{
				_res = this;
				return true;
			}

			// Find one in our local lists
			var autoTile = autoTileSets.Find(x => x.name == _resourceName);
			if (autoTile != null)
			{
				_res = autoTile;
				return true;
			}
			var animFrame = tileAnimationFrames.Find(x => x.name == _resourceName);
			if (animFrame != null)
			{
				_res = animFrame;
				return true;
			}

			_res = null;
			return false;
		}
	}
}
