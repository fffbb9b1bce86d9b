/*
 * Models a tile set resource: how a source sprite is cut into tiles (size, offset, separation),
 * output border and texture group settings, and two child lists of auto-tile sets and tile
 * animations that are exposed through IResourceContainer. Property setters go through ResourceBase
 * helpers. The sprite, the animation list and the macro page tile map each hook callbacks, so
 * edits made to them reach this resource. After loading, PostDeserialise must run to repair the
 * texture group, re-parent the children, reattach the sprite listener and the tile map owner, and
 * let TileAnimation rebuild. The resource's files are its own path plus output_tileset.png in its
 * tilesets directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using GMSCLibrary23;
using NativeFileIO;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMTileSet : ResourceBase, IResourceContainer
    {
        /// <summary>
        /// Tiles start at 16 by 16. The inspector limits width and height to integers from 1 to
        /// 9999, whereas offsets, separations and output borders may go down to 0.
        /// </summary>
        private int mTileWidth = 16;
        private int mTileHeight = 16;
        private GMSprite mSprite;
        private int mTilexoff;
        private int mTileyoff;
        private int mTilehsep;
        private int mTilevsep;
        private bool mSpriteNoExport = true;
        private GMTextureGroup mTextureGroup;
        /// <summary>
        /// Output borders start at 2 on each axis. Their inspector range is 0 to 9999.
        /// </summary>
        private int mOut_tilehborder = 2;
        private int mOut_tilevborder = 2;
        private int mOut_columns;
        private int mTile_count;
        private ResourceList<GMAutoTileSet> mAutoTileSets = new ResourceList<GMAutoTileSet>();
        private ResourceList<GMTileAnimation> mTileAnimationFrames = new ResourceList<GMTileAnimation>();
        private float mTileAnimationSpeed = 15.0f;
        /// <summary>
        /// Created with the tile set because PostDeserialise calls OnDeserialised on it without a
        /// null check.
        /// </summary>
        private TileAnimation mTileAnimation = new TileAnimation();
        /// <summary>
        /// Starts as an empty 0 by 0 map. TileMapChange is subscribed only inside the
        /// macroPageTiles setter, not for this initial instance.
        /// </summary>
        private TileMap mMacroPageTiles = new TileMap(0, 0);

        [DataMember]
        [InspectableAssetRef(typeof(GMSprite), "Inspector_AssetRefFW", Sticky = true, Order=2)]
        [GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink)), JsonConverter(typeof(ResourceLinkConverter))]
        public GMSprite spriteId
        {
            get => GetValue(mSprite);
            set
            {
                // The old sprite is captured before UpdateResourceReference replaces mSprite. This
                // lets both the old and the new sprite be passed, together with SpriteChanged, to
                // SetReferencedResourceListener.
                GMSprite prev = mSprite;
                UpdateResourceReference(value, ref mSprite);
                SetReferencedResourceListener(prev, mSprite, SpriteChanged);
            }
        }

        private void SpriteChanged(object _sender, string _property)
        {
            // Only a change to the sprite's frames is forwarded. It is re-raised on this tile set
            // as "spriteId.frames", with a null object and false as the last argument. Every other
            // sprite property change is ignored.
            if(_property == "frames")
                Throw_Change("spriteId." + _property, null, false);
        }

        [DataMember]
        [InspectableRange(LocalisedName = "TileSetEditor_TileSize", FieldName = "Inspector_Field_Width",
            MinRange = 1.0f, MaxRange = 9999.0f, DataType = eInspectorRangeType.Integer,
            Category = "Inspector_Category_Properties", AutoExpand = true, Slider = false, Order = 10)]
        public int tileWidth
        {
            get => GetValue(mTileWidth);
            set => SetValueAndThrowChange(value, ref mTileWidth);
        }
        [DataMember]
        [InspectableRange(LocalisedName = "TileSetEditor_TileSize", FieldName = "Inspector_Field_Height",
            MinRange = 1.0f, MaxRange = 9999.0f, DataType = eInspectorRangeType.Integer,
            Category = "Inspector_Category_Properties", Slider = false, Order = 20)]
        public int tileHeight
        {
            get => GetValue(mTileHeight);
            set => SetValueAndThrowChange(value, ref mTileHeight);
        }
        [DataMember]
        [InspectableRange(LocalisedName = "Inspector_TileOffset", FieldName = "Inspector_Field_X",
            Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999.0f, DataType = eInspectorRangeType.Integer, 
            Slider = false, Order = 30)]
        public int tilexoff
        {
            get => GetValue(mTilexoff);
            set => SetValueAndThrowChange(value, ref mTilexoff);
        }
        [DataMember]
        [InspectableRange(LocalisedName = "Inspector_TileOffset", FieldName = "Inspector_Field_Y",
            Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999.0f, DataType = eInspectorRangeType.Integer, 
            Slider = false, Order = 40)]
        public int tileyoff
        {
            get => GetValue(mTileyoff);
            set => SetValueAndThrowChange(value, ref mTileyoff);
        }
        [DataMember]
        [InspectableRange(LocalisedName = "Inspector_Separation", FieldName = "Inspector_Field_X",
            Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999.0f, DataType = eInspectorRangeType.Integer, 
            Slider = false, Order = 50)]
        public int tilehsep
        {
            get => GetValue(mTilehsep);
            set => SetValueAndThrowChange(value, ref mTilehsep);
        }
        [DataMember]
        [InspectableRange(LocalisedName = "Inspector_Separation", FieldName = "Inspector_Field_Y",
            Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999.0f, DataType = eInspectorRangeType.Integer, 
            Slider = false, Order = 60)]
        public int tilevsep
        {
            get => GetValue(mTilevsep);
            set => SetValueAndThrowChange(value, ref mTilevsep);
        }
        [DataMember]
        [Inspectable("TileSetEditor_SpriteNoExport", Category = "Inspector_Category_Properties", Order = 90)]
        public bool spriteNoExport
        {
            get => GetValue(mSpriteNoExport);
            set => SetValueAndThrowChange(value, ref mSpriteNoExport);
        }

        [DataMember]
        [Inspectable("SpriteEditor_TextureGroup", CustomLayout = "Inspector_TexGroupGadget",
             Category = "Inspector_Category_Properties", Order = 85)]
        [GMSCSymbolicLink(typeof(FastSerialisation.TextureGroupsSymbolicLink))]
        [JsonConverter(typeof(ResourceLinkConverter))]
        public GMTextureGroup textureGroupId
        {
            // Unlike the other properties, this one goes through the config variants of the value
            // and reference helpers.
            get => GetConfigValue(mTextureGroup);
            set => UpdateConfigResourceReference(value, ref mTextureGroup);
        }

        [DataMember]
        [InspectableRange(LocalisedName = "Inspector_OutputBorder", FieldName = "Inspector_Field_X",
            Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999.0f, DataType = eInspectorRangeType.Integer, 
            Slider = false, Order = 70)]
        public int out_tilehborder
        {
            get => GetValue(mOut_tilehborder);
            set => SetValueAndThrowChange(value, ref mOut_tilehborder);
        }
        [DataMember]
            [InspectableRange(LocalisedName = "Inspector_OutputBorder", FieldName = "Inspector_Field_Y",
                Category = "Inspector_Category_Properties", MinRange = 0, MaxRange = 9999.0f,
                DataType = eInspectorRangeType.Integer, Slider = false, Order = 80)]
        public int out_tilevborder
        {
            get => GetValue(mOut_tilevborder);
            set => SetValueAndThrowChange(value, ref mOut_tilevborder);
        }
        [DataMember]
        public int out_columns
        {
            get => GetValue(mOut_columns);
            set => SetValueAndThrowChange(value, ref mOut_columns);
        }
        [DataMember]
        public int tile_count
        {
            get => GetValue(mTile_count);
            set => SetValueAndThrowChange(value, ref mTile_count);
        }
    
        [DataMember]
        public ResourceList<GMAutoTileSet> autoTileSets
        {
            get => GetValue(mAutoTileSets);
            set => SetValueAndAlwaysThrowChange(value, ref mAutoTileSets);
        }
        [DataMember]
        public ResourceList<GMTileAnimation> tileAnimationFrames
        {
            get => GetValue(mTileAnimationFrames);
            set
            {
                // Once the list is replaced, the current TileAnimation rebuilds its frame data
                // from this tile set. The null-conditional skips the rebuild while tileAnimation
                // is null.
                SetValueAndAlwaysThrowChange(value, ref mTileAnimationFrames);
                tileAnimation?.RegenerateFrameData(this);
            }
        }
        [DataMember]
        public float tileAnimationSpeed
        {
            get => GetValue(mTileAnimationSpeed);
            set => SetValueAndThrowChange(value, ref mTileAnimationSpeed);
        }
        [DataMember]
        public TileAnimation tileAnimation
        {
            get => GetValue(mTileAnimation);
            set => SetValueAndAlwaysThrowChange(value, ref mTileAnimation);
        }
        [DataMember]
        [InspectableIgnore]
        public TileMap macroPageTiles
        {
            get => GetValue(mMacroPageTiles);
            set
            {
                // The outgoing map is unsubscribed before the swap and the incoming map is
                // subscribed after it, so only the current map calls TileMapChange. Assigning the
                // same map again still leaves exactly one subscription. Either step is skipped for
                // a null map.
                if(mMacroPageTiles != null)
                    mMacroPageTiles.OnChange -= TileMapChange;
                SetValueAndAlwaysThrowChange(value, ref mMacroPageTiles);
                if(mMacroPageTiles != null)
                    mMacroPageTiles.OnChange += TileMapChange;
            }
        }

        private void TileMapChange(TileMap _sender)
        {
            // Any change inside the macro page tile map only marks this tile set dirty. The sender
            // is not inspected.
            SetDirty();
        }

        public override string GetDirectory(string _name = null)
        {
            // The name falls back from the argument to the resource's own name and then to an
            // empty string. With both null, the result is PathCombine("tilesets", "").
            return FileIO.PathCombine("tilesets", _name ?? name ?? string.Empty);
        }
        public string GetTilesetPath(string _name = null)
        {
            // Returns the same file name whatever _name is. GetAllFilePaths joins it onto
            // GetDirectory() to build the full path of the output image.
            return "output_tileset.png";
        }
        public override List<string> GetAllFilePaths()
        {
            // Lists the resource's own path first, then the generated image. For a set named
            // Forest, the second entry combines tilesets, Forest and output_tileset.png.
            List<string> paths = new List<string>();
            paths.Add(path);
            paths.Add(FileIO.PathCombine(GetDirectory(), GetTilesetPath()));
            return paths;
        }

        protected override bool Rename(string _newName)
        {
            // In an active read-only project the rename reports success without changing anything.
            if (IsActive && project?.isReadOnly == true)
                return true;

            // Captured before base.Rename runs, so the pre-rename name is still available for the
            // old tileset path.
            string oldName = name;
            FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            if (base.Rename(_newName))
            {
                string oldTilesetPath = GetTilesetPath(oldName);
                string newTilesetPath = GetTilesetPath(_newName);
                // The image file is handled only after base.Rename succeeds. If RenameResourceFile
                // fails, this returns false even though base.Rename has already run.
                if (!RenameResourceFile(_newName, oldTilesetPath, newTilesetPath))
                    return false;
                return true;
            }
            return false;
        }
        public override void PostDeserialise(GMProject _project)
        {
            // A missing texture group is replaced by the project's first group and an info message
            // is shown. A group whose project is a different object is replaced without a message.
            // Both cases mark the resource dirty. With a null project or no groups, textureGroupId
            // ends up null.
            if(textureGroupId == null)
            {
                MessageIO.ShowInfo($"TextureGroup missing for TileSet - {name} - resetting to Default Texture Group");
                textureGroupId = _project?.TextureGroups?.FirstOrDefault();
                SetDirty();
            }
            else if (!ReferenceEquals(textureGroupId.project, _project))
            {
                textureGroupId = _project?.TextureGroups?.FirstOrDefault();
                SetDirty();
            }

            // Registers this tile set with whichever group is now assigned. This is skipped when
            // none was found.
            textureGroupId?.AddReference(this);
            base.PostDeserialise(_project);

            // Auto tiles...
            foreach (var autoTile in autoTileSets)
            {
                // POST DESERIALISE
                autoTile.parent = this;
                // Runs after parent has been set on the line above, so each child's post-load work
                // can already reach this tile set through parent.
                autoTile.PostDeserialise(_project);
            }

            foreach (var framedata in this.tileAnimationFrames)
            {
                // POST DESERIALISE
                framedata.parent = this;
                framedata.PostDeserialise(_project);
            }
            // Passing null as the previous sprite means nothing is detached. The call only hooks
            // SpriteChanged onto the sprite currently held in mSprite.
            SetReferencedResourceListener(null, mSprite, SpriteChanged);
            // Runs after the animation children have been re-parented and post-deserialised, so
            // TileAnimation rebuilds from a fully wired tile set.
            this.tileAnimation.OnDeserialised(this);

            if (macroPageTiles != null)
                macroPageTiles.Owner = this;
            // Runs last, once the children, listeners and owners are in place.
            RemoveBadReferences();
        }
        public override void PostImport(GMProject _project)
        {
            base.PostImport(_project);
            // A null texture group also enters this branch when _project is not null, because
            // null?.project differs from _project. The tile set then takes the project's first
            // group and registers with it.
            if (!ReferenceEquals(textureGroupId?.project, _project))
            {
                textureGroupId = _project.TextureGroups.FirstOrDefault();
                textureGroupId?.AddReference(this);
                SetDirty();
            }
        }
        /// <summary>
        /// Reports sub-resources (the auto-tile sets and animations) rather than children.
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
            // Collects the auto-tile sets first and then the animations into one flat list, and
            // returns whatever _sort produces from it. _recursive is not used.
            List<ResourceBase> list = new List<ResourceBase>(); 
            foreach (var item in autoTileSets)
            {
                list.Add(item);
            }
            foreach (var item in tileAnimationFrames)
            {
                list.Add(item);
            }
			return _sort(list);
		}

        public bool AddResource(ResourceBase _res)
        {
            // Refuses this tile set itself and any resource already parented here. While
            // ProjectInfo.IsLoading is true, the Contains check is skipped, so a repeated instance
            // is added again. Otherwise an instance already in its list returns false. Resources
            // of other types also return false. Only the list is changed; the child's parent is
            // not set here.
            if (ReferenceEquals(_res, this))
                return false;
            if (ReferenceEquals(_res.parent, this))
                return false;
            switch(_res)
            {
                case GMAutoTileSet autoTileSet:
                    if(ProjectInfo.IsLoading || !autoTileSets.Contains(autoTileSet))
                    {
                        autoTileSets.Add(autoTileSet);
                        return true;
                    }
                    break;
                case GMTileAnimation tileAnimation:
                    if (ProjectInfo.IsLoading || !tileAnimationFrames.Contains(tileAnimation))
                    {
                        tileAnimationFrames.Add(tileAnimation);
                        return true;
                    }

                    break;
                
            }            
            return false;
        }

        public bool RemoveResource(ResourceBase _res)
        {
            // Returns the result of the list's Remove. It is false when the resource is absent or
            // of another type.
            switch (_res)
            {
                case GMAutoTileSet autoTileSet:
                    return autoTileSets.Remove(autoTileSet);
                case GMTileAnimation tileAnimation:
                    return tileAnimationFrames.Remove(tileAnimation);
            }
            return false;
        }

        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // A non-blank path equal to this tile set's hosted file path is an immediate miss,
            // checked before any name. After that, a name match is tried on this tile set, then on
            // the first auto-tile set, then on the first animation with that name. A child that
            // shares the tile set's name is therefore never returned.
            if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath == this.GetHostedFilePath())
            {
                _res = null;
                return false;
            }
            if (_resourceName == name)
            {
                _res = this;
                return true;
            }
            GMAutoTileSet autoTile = autoTileSets.Find(x => x.name == _resourceName);
            if (autoTile != null)
            {
                _res = autoTile;
                return true;
            }
            GMTileAnimation tileAnim = tileAnimationFrames.Find(x => x.name == _resourceName);
            if (tileAnim != null)
            {
                _res = tileAnim;
                return true;
            }
            _res = null;
            return false;

        }
    }
}
