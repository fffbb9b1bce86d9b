/*
 * Describes a tileset: a source sprite, tile geometry (size, offset, separation, output borders),
 * a texture group, output counts, and owned auto-tile sets and tile animations. Property setters
 * raise change notifications. The spriteId and macroPageTiles setters also move listeners, so
 * sprite frame changes are re-raised here and tile-map edits mark the tileset dirty. After
 * loading, PostDeserialise repairs the texture group, reparents and post-deserialises the
 * sub-resources, reattaches the sprite listener and initialises the tile animation. As an
 * IResourceContainer, it exposes its auto-tile sets and animations as sub-resources that can be
 * found by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using System.Numerics;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract]
    public class GMTileSet : ResourceBase, IResourceContainer
    {
        private GMSprite mSprite;
        /// <summary>
        /// Tiles default to 16 by 16 pixels, with no offset or separation.
        /// </summary>
        private int mTileWidth = 16;
        private int mTileHeight = 16;
        private int mTilexoff = 0;
        private int mTileyoff = 0;
        private int mTilehsep = 0;
        private int mTilevsep = 0;
        private bool mSpriteNoExport;
        private GMTextureGroup mTextureGroup;
        private int mOut_columns;
        private int mTile_count;
        /// <summary>
        /// Output borders default to 2 on each axis.
        /// </summary>
        private int mOut_tilehborder = 2;
        private int mOut_tilevborder = 2;
        private ResourceList<GMAutoTileSet> mAutoTileSets = new ResourceList<GMAutoTileSet>();
        private ResourceList<GMTileAnimation> mTileAnimationFrames = new ResourceList<GMTileAnimation>();
        private float mTileAnimationSpeed = 15;
        private TileAnimation mTileAnimation = new TileAnimation();
        /// <summary>
        /// Starts as an empty zero-sized map; the macroPageTiles setter is what attaches the change
        /// handler.
        /// </summary>
        private TileMap mMacroPageTiles = new TileMap(0, 0);

        #region Accessors

        [DataMember]
        [InspectableAssetRef(typeof(GMSprite), "Inspector_AssetRefFW", Sticky = true, Order = 2)]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCLibrary23.GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
        public GMSprite spriteId
        {
            get { return GetValue(mSprite, "spriteId"); }
            set
            {
                // The previous sprite is captured first so the listener can be moved from it to
                // the new sprite once the reference is updated.
                GMSprite oldValue = mSprite;
                UpdateResourceReference(value, ref mSprite, "spriteId");
                SetReferencedResourceListener(oldValue, mSprite, SpriteChanged);
            }
        }

        /// <summary>
        /// Only a change to the sprite's frames is re-raised, under the name spriteId.frames, so
        /// watchers of this tileset see it; other sprite property changes are dropped.
        /// </summary>
        void SpriteChanged(object _sender, string _property)
        {
            // Update spriteId content when the frames within change
            if (_property == "frames")
            {
                Throw_Change("spriteId." + _property, null, false);
            }
        }


        [DataMember]
        [InspectableRange(Category = "Inspector_Category_Properties",
                        LocalisedName = "TileSetEditor_TileSize", FieldName = "Inspector_Field_Width", Slider = false, MinRange = 1, MaxRange = 9999, DataType = eInspectorRangeType.Integer, AutoExpand = true,
                        Order = 10)]
        public int tileWidth
        {
            // The 1 to 9999 range comes from the inspector attribute; the setter itself passes the
            // value straight to SetValueAndThrowChange without checking it.
            get { return GetValue(mTileWidth, "tileWidth"); }
            set { SetValueAndThrowChange(value, ref mTileWidth, "tileWidth"); }
        }

        [DataMember]
        [InspectableRange(Category = "Inspector_Category_Properties",
                        LocalisedName = "TileSetEditor_TileSize", FieldName = "Inspector_Field_Height", Slider = false, MinRange = 1, MaxRange = 9999, DataType = eInspectorRangeType.Integer,
                        Order = 20)]
        public int tileHeight
        {
            get { return GetValue(mTileHeight, "tileHeight"); }
            set { SetValueAndThrowChange(value, ref mTileHeight, "tileHeight"); }
        }

        [DataMember]
        [InspectableRange(Category = "Inspector_Category_Properties",
                        LocalisedName = "Inspector_TileOffset", FieldName = "Inspector_Field_X", Slider = false, MinRange = 0, MaxRange = 9999, DataType = eInspectorRangeType.Integer,
                        Order = 30)]
        public int tilexoff
        {
            get { return GetValue(mTilexoff, "tilexoff"); }
            set { SetValueAndThrowChange(value, ref mTilexoff, "tilexoff"); }
        }

        [DataMember]
        [InspectableRange(Category = "Inspector_Category_Properties",
                        LocalisedName = "Inspector_TileOffset", FieldName = "Inspector_Field_Y", Slider = false, MinRange = 0, MaxRange = 9999, DataType = eInspectorRangeType.Integer,
                        Order = 40)]
        public int tileyoff
        {
            get { return GetValue(mTileyoff, "tileyoff"); }
            set { SetValueAndThrowChange(value, ref mTileyoff, "tileyoff"); }
        }

        [DataMember]
        [InspectableRange(Category = "Inspector_Category_Properties",
                        LocalisedName = "Inspector_Separation", FieldName = "Inspector_Field_X", Slider = false, MinRange = 0, MaxRange = 9999, DataType = eInspectorRangeType.Integer,
                        Order = 50)]
        public int tilehsep
        {
            get { return GetValue(mTilehsep, "tilehsep"); }
            set { SetValueAndThrowChange(value, ref mTilehsep, "tilehsep"); }
        }

        [DataMember]
        [InspectableRange(Category = "Inspector_Category_Properties",
                        LocalisedName = "Inspector_Separation", FieldName = "Inspector_Field_Y", Slider = false, MinRange = 0, MaxRange = 9999, DataType = eInspectorRangeType.Integer,
                        Order = 60)]
        public int tilevsep
        {
            get { return GetValue(mTilevsep, "tilevsep"); }
            set { SetValueAndThrowChange(value, ref mTilevsep, "tilevsep"); }
        }

        [DataMember]
        [Inspectable("TileSetEditor_SpriteNoExport", CustomLayout = "Inspector_Boolean_FW", Category = "Inspector_Category_Properties",
                     Order = 90)]
        public bool spriteNoExport
        {
            get { return GetValue(mSpriteNoExport, "spriteNoExport"); }
            set { SetValueAndThrowChange(value, ref mSpriteNoExport, "spriteNoExport"); }
        }

        [DataMember]
        [Inspectable("SpriteEditor_TextureGroup", CustomLayout = "Inspector_TexGroupGadget", Category = "Inspector_Category_Properties",
                     Order = 85)]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCLibrary23.GMSCSymbolicLink(typeof(FastSerialisation.TextureGroupsSymbolicLink))]
        public GMTextureGroup textureGroupId
        {
            // Read and written through the config variants of the getter and reference update,
            // unlike the plain properties of this class.
            get { return GetConfigValue(mTextureGroup, "textureGroupId"); }
            set { UpdateConfigResourceReference(value, ref mTextureGroup, "textureGroupId"); }
        }

        [DataMember]
        [InspectableRange(Category = "Inspector_Category_Properties",
                        LocalisedName = "Inspector_OutputBorder", FieldName = "Inspector_Field_X", Slider = false, MinRange = 0, MaxRange = 9999, DataType = eInspectorRangeType.Integer,
                        Order = 70)]
        public int out_tilehborder
        {
            get { return GetValue(mOut_tilehborder, "out_tilehborder"); }
            set { SetValueAndThrowChange(value, ref mOut_tilehborder, "out_tilehborder"); }
        }

        [DataMember]
        [InspectableRange(Category = "Inspector_Category_Properties",
                        LocalisedName = "Inspector_OutputBorder", FieldName = "Inspector_Field_Y", Slider = false, MinRange = 0, MaxRange = 9999, DataType = eInspectorRangeType.Integer,
                        Order = 80)]
        public int out_tilevborder
        {
            get { return GetValue(mOut_tilevborder, "out_tilevborder"); }
            set { SetValueAndThrowChange(value, ref mOut_tilevborder, "out_tilevborder"); }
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
                // The new list is stored before RegenerateFrameData runs, so the regeneration
                // reads the replacement frames from this tileset.
                SetValueAndAlwaysThrowChange(value, ref mTileAnimationFrames, "tileAnimationFrames");
                if (tileAnimation != null)
                {
                    tileAnimation.RegenerateFrameData(this);
                }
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

        [DataMember, InspectableIgnore]
        public TileMap macroPageTiles
        {
            get { return GetValue(mMacroPageTiles, "macroPageTiles"); }
            set
            {
                // Unsubscribes from the outgoing map before the swap; otherwise that map's later
                // edits would still mark this tileset dirty. Null maps are skipped on both sides.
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
        /// Any edit reported by the macro page tile map only marks the tileset dirty and raises no
        /// named property change.
        /// </summary>
        void TileMapChange(TileMap _sender)
        {
            SetDirty();
        }
        #endregion

        /// <summary>
        /// Example: a tileset named Forest gives tilesets combined with Forest; when both _name and
        /// name are null, the empty string is combined instead.
        /// </summary>
        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine("tilesets", _name ?? name ?? string.Empty);
        }

        /// <summary>
        /// Returns the same fixed file name whatever _name is passed.
        /// </summary>
        public string GetTilesetPath(string _name = null)
        {
            return "output_tileset.png";
        }

        /// <summary>
        /// Returns two entries: the resource's own path, then the output image inside the tileset
        /// directory.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            List<string> dependencies = new List<string>();
            dependencies.Add(path);
            dependencies.Add(FileIO.PathCombine(GetDirectory(), GetTilesetPath()));
            return dependencies;
        }

        /// <summary>
        /// Returns true without renaming when the resource is inactive or the project is read-only.
        /// </summary>
        protected override bool Rename(string _newName)
        {
            if (!IsActive || (project?.isReadOnly == true))
            {
                return true;
            }

            string oldName = name;
            FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            // The base rename runs first; the image file is renamed only if it succeeds, and a
            // failure at either step returns false.
            if (base.Rename(_newName))
            {
                string oldPath = GetTilesetPath(oldName);
                string newPath = GetTilesetPath(_newName);
                if (!RenameResourceFile(_newName, oldPath, newPath))
                {
                    return false;
                }

                return true;
            }
            return false;
        }

        public override void PostDeserialise(GMProject _project)
        {
            // A missing group, or one from another project, falls back to the project's first
            // texture group; if none exists, no reference is added.
            if (textureGroupId == null)
            {
                MessageIO.ShowInfo("TextureGroup missing for TileSet - " + name + " - resetting to Default Texture Group");
                textureGroupId = _project?.TextureGroups?.FirstOrDefault();
                SetDirty();
            }
            else if (textureGroupId.project != _project)
            {
                textureGroupId = _project?.TextureGroups?.FirstOrDefault();
                SetDirty();
            }
            // Registers this tileset with whichever group it ends up with, whether it was kept or
            // replaced.
            textureGroupId?.AddReference(this);

            base.PostDeserialise(_project);

            // Each sub-resource gets its parent before its own PostDeserialise, so code that walks
            // back to the tileset, such as the animation frames setter, can find it.
            foreach (var autotile in autoTileSets)
            {
                autotile.parent = this;
                autotile.PostDeserialise(_project);
            }

            foreach (var tileanimation in tileAnimationFrames)
            {
                tileanimation.parent = this;
                tileanimation.PostDeserialise(_project);
            }

            // Passing null as the old value only subscribes SpriteChanged to the loaded sprite and
            // detaches nothing.
            SetReferencedResourceListener(null, mSprite, SpriteChanged);


            // Runs after the animation sub-resources have been reparented and post-deserialised.
            tileAnimation.OnDeserialised(this);

            if(macroPageTiles != null)
            {
                macroPageTiles.Owner = this;
            }

            // Runs last, after every reference above has been restored or replaced.
            RemoveBadReferences();
        }


        public override void PostImport(GMProject _project)
        {
            base.PostImport(_project);

            // A null group also takes this branch, because its project then reads as null and
            // differs from the importing project; either way, the group becomes that project's
            // first texture group.
            if (textureGroupId?.project != _project)
            {
                textureGroupId = _project.TextureGroups.FirstOrDefault();
                textureGroupId?.AddReference(this);
                SetDirty();
            }
        }

        #region IResourceContainer

        public bool ContainsChildren()
        {
            return false;
        }

        public bool ContainsSubResources()
        {
            return true;
        }

        /// <summary>
        /// Puts the auto-tile sets first and the animation frames after them, then returns whatever
        /// _sort makes of that list.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            List<ResourceBase> resList = new List<ResourceBase>();
            foreach (GMAutoTileSet autotile in autoTileSets)
            {
                resList.Add(autotile);
            }

            foreach (GMTileAnimation tileanimation in tileAnimationFrames)
            {
                resList.Add(tileanimation);
            }
            return _sort(resList);
        }

        public bool AddResource(ResourceBase _res)
        {
            // Rejects the tileset itself and any resource already parented here.
            if (_res == this)
            {
                return false;
            }
            if (_res.parent == this)
            {
                return false;
            }

            if (_res is GMAutoTileSet autotile)
            {
                // During project loading the duplicate check is skipped; otherwise an already
                // listed set is refused and the method falls through to false.
                if (ProjectInfo.IsLoading || !autoTileSets.Contains(autotile))
                {
                    autoTileSets.Add(autotile);
                    return true;
                }
            }

            if (_res is GMTileAnimation tileanimation)
            {
                if (ProjectInfo.IsLoading || !tileAnimationFrames.Contains(tileanimation))
                {
                    tileAnimationFrames.Add(tileanimation);
                    return true;
                }
            }

            // Resources of any other type are not accepted.
            return false;
        }

        /// <summary>
        /// Returns the list's Remove result: false when the item is not held or is of another type.
        /// </summary>
        public bool RemoveResource(ResourceBase _res)
        {
            {
                if (_res is GMAutoTileSet autotile)
                {
                    return autoTileSets.Remove(autotile);
                }
            }

            {
                if (_res is GMTileAnimation tileanimation)
                {
                    return tileAnimationFrames.Remove(tileanimation);
                }
            }

            return false;
        }

        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // A request for this tileset's own hosted file path reports not found, even when the
            // name would match.
            if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath == GetHostedFilePath())
            {
                _res = null;
                return false;
            }

            // The tileset's own name is checked first, then auto-tile sets, then animations; the
            // first name match wins.
            if (_resourceName == name)
            {
                _res = this;
                return true;
            }

            GMAutoTileSet autotile = autoTileSets.Find(x => x.name == _resourceName);
            if (autotile != null)
            {
                _res = autotile;
                return true;
            }

            GMTileAnimation animation = tileAnimationFrames.Find(x => x.name == _resourceName);
            if (animation != null)
            {
                _res = animation;
                return true;
            }

            _res = null;
            return false;
        }

        #endregion
    }
}
