/*
 * Tile set resource built on a sprite, together with two kinds of sub-resource, auto tile sets and
 * tile animations, which it holds in its own serialised lists. Every property reads through
 * GetValue and writes through the SetValue or reference-update helpers from ResourceBase, which
 * raise change notifications. GMTileSet acts as the resource container for those sub-resources:
 * adding, removing, listing and finding by name all work on the two lists. After load,
 * PostDeserialise repairs the texture group link, gives each sub-resource this tile set as parent,
 * attaches the sprite listener and rebuilds the animation state. Editing the frame lists
 * regenerates that animation data through TileAnimation.RegenerateFrameData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using GMSCLibrary23;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesAUG23.FastSerialisation;

namespace SolbeTec.ResourcesAUG23
{
    /// <summary>
    /// Ordered list of tile indices forming one auto tile set; its length decides the type reported
    /// by GetAutoTileType.
    /// </summary>
    [DataContract]
    public class GMAutoTileSet : ResourceBase
    {
        [DataMember]
        public List<uint> tiles
        {
            get { return GetValue(mTiles, nameof(tiles)); }
            set { SetValueAndAlwaysThrowChange(value, ref mTiles, nameof(tiles)); }
        }

        [DataMember]
        public bool closed_edge
        {
            get { return GetValue(mClosed_edge, nameof(closed_edge)); }
            set { SetValueAndThrowChange(value, ref mClosed_edge, nameof(closed_edge)); }
        }

        bool mClosed_edge = false;

        private List<uint> mTiles = new List<uint>();


        /// <summary>
        /// The type follows the tile count alone: 16 tiles mean Transition, 47 mean Full, and any
        /// other count, such as 20 or 0, gives None.
        /// </summary>
        public eAutoTileType GetAutoTileType()
        {
            var out_type = eAutoTileType.None;

            switch(tiles.Count)
            {
                case 16:
                    {
                        out_type = eAutoTileType.Transition;
                        break;
                    }
                case 47:
                    {
                        out_type = eAutoTileType.Full;
                        break;
                    }
            }

            return out_type;
        }

        /// <summary>
        /// Returns an empty path, because instances are written out as part of the owning
        /// GMTileSet's autoTileSets member.
        /// </summary>
        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// One tile animation, whose frames list holds tile indices.
    /// </summary>
    [DataContract]
    public class GMTileAnimation : ResourceBase
    {
        [DataMember]
        public List<uint> frames
        {
            get { return GetValue(mFrames, nameof(frames)); }
            set
            {
                // After the new list is stored, a parent tile set rebuilds its animation data so
                // that it reflects these frames; without a GMTileSet parent, only the value is
                // stored.
                SetValueAndAlwaysThrowChange(value, ref mFrames, nameof(frames));
                if (parent is GMTileSet tileSet)
                {
                    tileSet.tileAnimation.RegenerateFrameData(tileSet);
                }
            }
        }

        private List<uint> mFrames = new List<uint>();

        /// <summary>
        /// Returns an empty path, because instances are written out as part of the owning
        /// GMTileSet's tileAnimationFrames member.
        /// </summary>
        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }
    }

    [DataContract]
    public class GMTileSet : ResourceBase, IResourceContainer
    {
        [DataMember]
        [InspectableAssetRef(typeof(GMSprite), nameof(Inspector_AssetRefFW), Sticky = true, Order = 2)]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMSprite spriteId
        {
            get { return GetValue(mSprite, nameof(spriteId)); }
            set
            {
                // The old sprite is captured before the update so that
                // SetReferencedResourceListener can move the SpriteChanged listener from the
                // previous sprite to the new one.
                var sprite = mSprite;
                UpdateResourceReference(value, ref mSprite, nameof(spriteId));
                SetReferencedResourceListener(sprite, mSprite, SpriteChanged);
            }
        }
        private GMSprite mSprite;

        /// <summary>
        /// Only a change to the sprite's frames is re-raised on this tile set, under the name
        /// "spriteId.frames" and with false as the last argument; other sprite changes are ignored.
        /// </summary>
        private void SpriteChanged(object _sender, string _property)
        {
            if (_property == nameof(GMSprite.frames))
            {
                Throw_Change($"{nameof(spriteId)}.{_property}", null, false);
            }
        }

        /// <summary>
        /// The 1 to 9999 range is an inspector limit; the setter does not clamp the value.
        /// </summary>
        [DataMember]
        [InspectableRange(
            LocalisedName = "TileSetEditor_TileSize", FieldName = "Inspector_Field_Width",
            MinRange = 1, MaxRange = 9999,
            DataType = eInspectorRangeType.Integer,
            Category = "Inspector_Category_Properties", AutoExpand = true, Slider = false, Order = 10)]
        public int tileWidth
        {
            get { return GetValue(mTileWidth, nameof(tileWidth)); }
            set { SetValueAndThrowChange(value, ref mTileWidth, nameof(tileWidth)); }
        }
        private int mTileWidth = 16;

        [DataMember]
        [InspectableRange(
            LocalisedName = "TileSetEditor_TileSize", FieldName = "Inspector_Field_Height",
            MinRange = 1, MaxRange = 9999,
            DataType = eInspectorRangeType.Integer,
            Category = "Inspector_Category_Properties", Slider = false, Order = 20)]
        public int tileHeight
        {
            get { return GetValue(mTileHeight, nameof(tileHeight)); }
            set { SetValueAndThrowChange(value, ref mTileHeight, nameof(tileHeight)); }
        }
        private int mTileHeight = 16;

        /// <summary>
        /// The offsets, separations and output borders below allow 0 to 9999 in the inspector,
        /// again without clamping in their setters.
        /// </summary>
        [DataMember]
        [InspectableRange(
            LocalisedName = "Inspector_TileOffset", FieldName = "Inspector_Field_X",
            Category = "Inspector_Category_Properties",
            MinRange = 0, MaxRange = 9999,
            DataType = eInspectorRangeType.Integer,
            Slider = false, Order = 30)]
        public int tilexoff
        {
            get { return GetValue(mTilexoff, nameof(tilexoff)); }
            set { SetValueAndThrowChange(value, ref mTilexoff, nameof(tilexoff)); }
        }
        private int mTilexoff;

        [DataMember]
        [InspectableRange(
            LocalisedName = "Inspector_TileOffset", FieldName = "Inspector_Field_Y",
            Category = "Inspector_Category_Properties",
            MinRange = 0, MaxRange = 9999,
            DataType = eInspectorRangeType.Integer,
            Slider = false, Order = 40)]
        public int tileyoff
        {
            get { return GetValue(mTileyoff, nameof(tileyoff)); }
            set { SetValueAndThrowChange(value, ref mTileyoff, nameof(tileyoff)); }
        }
        int mTileyoff;

        [DataMember]
        [InspectableRange(
            LocalisedName = "Inspector_Separation", FieldName = "Inspector_Field_X",
            Category = "Inspector_Category_Properties",
            MinRange = 0, MaxRange = 9999,
            DataType = eInspectorRangeType.Integer,
            Slider = false, Order = 50)]
        public int tilehsep
        {
            get { return GetValue(mTilehsep, nameof(tilehsep)); }
            set { SetValueAndThrowChange(value, ref mTilehsep, nameof(tilehsep)); }
        }
        private int mTilehsep;

        [DataMember]
        [InspectableRange(
            LocalisedName = "Inspector_Separation", FieldName = "Inspector_Field_Y",
            Category = "Inspector_Category_Properties",
            MinRange = 0, MaxRange = 9999,
            DataType = eInspectorRangeType.Integer,
            Slider = false, Order = 60)]
        public int tilevsep
        {
            get { return GetValue(mTilevsep, nameof(tilevsep)); }
            set { SetValueAndThrowChange(value, ref mTilevsep, nameof(tilevsep)); }
        }
        private int mTilevsep;

        [DataMember]
        [InspectableRange(
            LocalisedName = "Inspector_OutputBorder", FieldName = "Inspector_Field_X",
            Category = "Inspector_Category_Properties",
            MinRange = 0, MaxRange = 9999,
            DataType = eInspectorRangeType.Integer,
            Slider = false, Order = 70)]
        public int out_tilehborder
        {
            get { return GetValue(mOut_tilehborder, nameof(out_tilehborder)); }
            set { SetValueAndThrowChange(value, ref mOut_tilehborder, nameof(out_tilehborder)); }
        }
        private int mOut_tilehborder = 2;

        [DataMember]
        [InspectableRange(
            LocalisedName = "Inspector_OutputBorder", FieldName = "Inspector_Field_Y",
            Category = "Inspector_Category_Properties",
            MinRange = 0, MaxRange = 9999,
            DataType = eInspectorRangeType.Integer,
            Slider = false, Order = 80)]
        public int out_tilevborder
        {
            get { return GetValue(mOut_tilevborder, nameof(out_tilevborder)); }
            set { SetValueAndThrowChange(value, ref mOut_tilevborder, nameof(out_tilevborder)); }
        }

        private int mOut_tilevborder = 2;

        [DataMember]
        [Inspectable("TileSetEditor_SpriteNoExport", Category = "Inspector_Category_Properties", CustomLayout = "Inspector_Boolean_FW", Order = 90)]
        public bool spriteNoExport
        {
            get { return GetValue(mSpriteNoExport, nameof(spriteNoExport)); }
            set { SetValueAndThrowChange(value, ref mSpriteNoExport, nameof(spriteNoExport)); }
        }

        bool mSpriteNoExport;

        [DataMember]
        [Inspectable("SpriteEditor_TextureGroup", CustomLayout = "Inspector_TexGroupGadget", Category = "Inspector_Category_Properties", Order = 85)]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(TextureGroupsSymbolicLink))]
        public GMTextureGroup textureGroupId
        {
            get { return GetConfigValue(mTextureGroup, nameof(textureGroupId)); }
            set { UpdateConfigResourceReference(value, ref mTextureGroup, nameof(textureGroupId)); }
        }

        private GMTextureGroup mTextureGroup;


        [DataMember]
        public int out_columns
        {
            get { return GetValue(mOut_columns, nameof(out_columns)); }
            set { SetValueAndThrowChange(value, ref mOut_columns, nameof(out_columns)); }
        }
        private int mOut_columns = 0;

        [DataMember]
        public int tile_count
        {
            get { return GetValue(mTile_count, nameof(tile_count)); }
            set { SetValueAndThrowChange(value, ref mTile_count, nameof(tile_count)); }
        }
        private int mTile_count = 0;

        [DataMember]
        public ResourceList<GMAutoTileSet> autoTileSets
        {
            get { return GetValue(mAutoTileSets, nameof(autoTileSets)); }
            set { SetValueAndAlwaysThrowChange(value, ref mAutoTileSets, nameof(autoTileSets)); }
        }

        ResourceList<GMAutoTileSet> mAutoTileSets = new ResourceList<GMAutoTileSet>();

        [DataMember]
        public ResourceList<GMTileAnimation> tileAnimationFrames
        {
            get { return GetValue(mTileAnimationFrames, nameof(tileAnimationFrames)); }
            set
            {
                // Regenerates the animation data after the list is replaced, skipping this step
                // when tileAnimation is null.
                SetValueAndAlwaysThrowChange(value, ref mTileAnimationFrames, nameof(tileAnimationFrames));
                tileAnimation?.RegenerateFrameData(this);
            }
        }

        ResourceList<GMTileAnimation> mTileAnimationFrames = new ResourceList<GMTileAnimation>();

        [DataMember]
        public float tileAnimationSpeed
        {
            get { return GetValue(mTileAnimationSpeed, nameof(tileAnimationSpeed)); }
            set { SetValueAndThrowChange(value, ref mTileAnimationSpeed, nameof(tileAnimationSpeed)); }
        }

        float mTileAnimationSpeed = 15;

        [DataMember]
        public TileAnimation tileAnimation
        {
            get { return GetValue(mTileAnimation, nameof(tileAnimation)); }
            set { SetValueAndAlwaysThrowChange(value, ref mTileAnimation, nameof(tileAnimation)); }
        }

        TileAnimation mTileAnimation = new TileAnimation();

        [DataMember]
        [InspectableIgnore]
        public TileMap macroPageTiles
        {
            get { return GetValue(this.mMacroPageTiles, nameof(macroPageTiles)); }
            set
            {
                // The OnChange handler moves from the old map to the new one, so only the current
                // map marks this tile set dirty and a replaced map keeps no handler pointing here.
                if (mMacroPageTiles != null)
                {
                    mMacroPageTiles.OnChange -= TileMapChange;
                }

                SetValueAndAlwaysThrowChange(value, ref this.mMacroPageTiles, nameof(macroPageTiles));

                if (mMacroPageTiles != null)
                {
                    mMacroPageTiles.OnChange += TileMapChange;
                }
            }
        }

        /// <summary>
        /// Any change to the macro page tile map marks this tile set dirty.
        /// </summary>
        private void TileMapChange(TileMap _sender)
        {
            SetDirty();
        }

        private TileMap mMacroPageTiles = new TileMap(0, 0);

        /// <summary>
        /// With name "grass" and no argument this combines "tilesets" with "grass"; a null name and
        /// a null argument combine "tilesets" with an empty string.
        /// </summary>
        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine("tilesets", _name ?? name ?? string.Empty);
        }

        /// <summary>
        /// Returns a fixed file name whatever _name is.
        /// </summary>
        public string GetTilesetPath(string _name = null)
        {
            return "output_tileset.png";
        }

        /// <summary>
        /// Lists the resource's own path and the output image inside its directory.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            var files = new List<string>();

            files.Add(path);
            files.Add(FileIO.PathCombine(GetDirectory(), GetTilesetPath()));

            return files;
        }

        /// <summary>
        /// Renaming only happens for an active resource in a project that is not read-only, and a
        /// null project counts as writable; otherwise the method reports success without doing
        /// anything. It returns false if either the base rename or the file rename fails.
        /// </summary>
        protected override bool Rename(string _newName)
        {
            if (IsActive && project?.isReadOnly != true)
            {
                // Captured before base.Rename runs.
                var oldName = name;
                var projectPath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));

                if(base.Rename(_newName))
                {
                    var oldPath = GetTilesetPath(oldName);
                    var newPath = GetTilesetPath(_newName);

                    if(!RenameResourceFile(_newName, oldPath, newPath))
                    {
                        return false;
                    }

                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// The texture group is repaired first. A missing one is replaced with the project's first
        /// texture group after an info message, and one belonging to another project is replaced
        /// silently; both cases mark the resource dirty.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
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
            // If the fallback above found no texture group, no reference is added.
            textureGroupId?.AddReference(this);
            
            base.PostDeserialise(_project);
            // Each sub-resource gets its parent before its own PostDeserialise, so those calls
            // already see this tile set as parent.
            foreach (var autotile in autoTileSets)
            {
                autotile.parent = this;
                autotile.PostDeserialise(_project);
            }

            foreach (var tileAnimation in tileAnimationFrames)
            {
                tileAnimation.parent = this;
                tileAnimation.PostDeserialise(_project);
            }

            // Passes null as the previous sprite, so this only attaches the listener to the loaded
            // sprite.
            SetReferencedResourceListener(null, mSprite, SpriteChanged);
            
            // Runs after both sub-resource lists have been set up, so the animation state is
            // rebuilt from frame resources that already know their parent.
            tileAnimation.OnDeserialised(this);

            if (macroPageTiles != null)
            {
                macroPageTiles.Owner = this;
            }

            RemoveBadReferences();
        }

        /// <summary>
        /// An imported tile set whose texture group is null or belongs to another project gets the
        /// project's first texture group, registers itself with that group and is marked dirty.
        /// _project must not be null here.
        /// </summary>
        public override void PostImport(GMProject _project)
        {
            base.PostImport(_project);
            if (textureGroupId?.project != _project)
            {
                textureGroupId = _project.TextureGroups.FirstOrDefault();
                textureGroupId?.AddReference(this);
                SetDirty();
            }
        }

        /// <summary>
        /// Holds sub-resources only, never children: ContainsChildren is false while
        /// ContainsSubResources is true.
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
        /// Builds one flat list, auto tile sets before animations, and lets _sort decide the order
        /// that is returned.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            var resources = new List<ResourceBase>();
            foreach (var v in autoTileSets)
            {
                resources.Add(v);
            }
            foreach (var v in tileAnimationFrames)
            {
                resources.Add(v);
            }
            return _sort(resources);
        }

        /// <summary>
        /// Rejects this tile set itself and any resource already parented to it. While a project is
        /// loading, entries are appended without a duplicate check; otherwise a resource already in
        /// its list is refused. Types other than the two sub-resource kinds return false, and the
        /// parent is not assigned here.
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
            if (_res is GMAutoTileSet GMAutoTileSet)
            {
                if (ProjectInfo.IsLoading || !autoTileSets.Contains(GMAutoTileSet))
                {
                    autoTileSets.Add(GMAutoTileSet);
                    return true;
                }

            }
            if (_res is GMTileAnimation GMTileAnimation)
            {
                if (ProjectInfo.IsLoading || !tileAnimationFrames.Contains(GMTileAnimation))
                {
                    tileAnimationFrames.Add(GMTileAnimation);
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Returns whether the matching list actually held the resource; other types give false.
        /// </summary>
        public bool RemoveResource(ResourceBase _res)
        {
            if (_res is GMAutoTileSet GMAutoTileSet)
                return autoTileSets.Remove(GMAutoTileSet);

            if (_res is GMTileAnimation GMTileAnimation)
                return tileAnimationFrames.Remove(GMTileAnimation);

            return false;
        }

        /// <summary>
        /// A request naming this tile set's own hosted file is refused. Otherwise, name matching
        /// checks this tile set first, then the auto tile sets, then the animations, and takes the
        /// first match. If an auto tile set and an animation share a name, the auto tile set is
        /// returned.
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath == GetHostedFilePath())
            {
                _res = null;
                return false;
            }
            if (_resourceName == name)
            {
                _res = this;
                return true;
            }
            var GMAutoTileSet = autoTileSets.Find((x) => x.name == _resourceName);
            if (GMAutoTileSet != null)
            {
                _res = GMAutoTileSet;
                return true;

            }
            var GMTileAnimation = tileAnimationFrames.Find((x) => x.name == _resourceName);
            if (GMTileAnimation != null)
            {
                _res = GMTileAnimation;
                return true;

            }
            _res = null;
            return false;
        }
    }
}
