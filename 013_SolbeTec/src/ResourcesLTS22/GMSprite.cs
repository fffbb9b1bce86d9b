/*
 * Models a sprite resource: collision, texture and size settings shown in the inspector, plus the
 * layer tree, frame list, sequence and nine-slice data it owns. After loading, PostDeserialise
 * repairs the texture group link and processes layers before frames, because each frame rebuilds
 * its images from the sprite's flattened layers. It then either resets the sprite or links up its
 * sequence. Duplicate copies the sprite with post-processing deferred, re-links frames and images
 * to the copy, then runs PostDuplicate. Composite images live in sprites/<name>, and per-layer
 * images live in layers/<frame>/<layer>.png beneath it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.Json;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using static SolbeTec.Generators22LTS22.ColourInterop;
using SolbeTec.Generators22LTS22;
using SolbeTec.GMEditor22LTS22;
using SolbeTec.Inspector23LTS22;
using SolbeTec.GMEditor22LTS22.DataModels;
using SolbeTec.GMEditor22LTS22.Scripting;
using SolbeTec.GMEditor22LTS22.Utilities;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMSprite : ResourceBase, IResourceContainer
	{
        private eBboxMode mBboxMode;
        /// <summary>
        /// Properties here read through GetValue and write through SetValueAndThrowChange; the
        /// collection and nine-slice setters use SetValueAndAlwaysThrowChange instead.
        /// </summary>
        [DataMember, Inspectable("SpriteEditor_CollisionMode", null, 85, Category = "Inspector_Category_CollisionMask", Order = 300, AutoExpand = false)] public eBboxMode bboxMode
        {
            get { return GetValue<eBboxMode>(mBboxMode); }
            set { SetValueAndThrowChange(value, ref mBboxMode); }
        }
        /// <summary>
        /// Backed by mCollisionKind, which is declared further down with a Rectangle default rather
        /// than beside this property.
        /// </summary>
        [DataMember, Inspectable("SpriteEditor_CollisionType", null, 93, Category = "Inspector_Category_CollisionMask", Order = 310, EnumOrder = new int[] { 1,5,2,3,0,4 })] public eSpriteColKind collisionKind
        {
            get { return GetValue<eSpriteColKind>(mCollisionKind); }
            set { SetValueAndThrowChange(value, ref mCollisionKind); }
        }
        private eGMSpriteType mType;
        [DataMember, InspectableIgnore] public eGMSpriteType type
        {
            get { return GetValue<eGMSpriteType>(mType); }
            set { SetValueAndThrowChange(value, ref mType); }
        }
        private eOrigin mOrigin;
        [DataMember, Inspectable("", null, 109, Category = "Inspector_Category_Properties", Order = 160)] public eOrigin origin
        {
            get { return GetValue<eOrigin>(mOrigin); }
            set { SetValueAndThrowChange(value, ref mOrigin); }
        }
        private bool mPreMultiplyAlpha;
        [DataMember, Inspectable("SpriteEditor_Premultiply", null, 117, Category = "Inspector_Category_TextureSettings", Order = 230, SameLine=true)] public bool preMultiplyAlpha
        {
            get { return GetValue<bool>(mPreMultiplyAlpha); }
            set { SetValueAndThrowChange(value, ref mPreMultiplyAlpha); }
        }
        private bool mEdgeFiltering;
        [DataMember, Inspectable("SpriteEditor_EdgeFiltering", null, 126, Category = "Inspector_Category_TextureSettings", Order=240)] public bool edgeFiltering
        {
            get { return GetValue<bool>(mEdgeFiltering); }
            set { SetValueAndThrowChange(value, ref mEdgeFiltering); }
        }
        private uint mCollisionTolerance;
        /// <summary>
        /// The inspector offers this as an integer slider from 0 to 255.
        /// </summary>
        [DataMember, InspectableRange(LocalisedName = "SpriteEditor_Tolerance", MinRange = 0, MaxRange = 255, Slider = true, DataType = eInspectorRangeType.Integer, Category = "Inspector_Category_CollisionMask", Order = 320)] public uint collisionTolerance
        {
            get { return GetValue<uint>(mCollisionTolerance); }
            set { SetValueAndThrowChange(value, ref mCollisionTolerance); }
        }
        private float mSwfPrecision = 2.525f;
        [DataMember] public float swfPrecision
        {
            get { return GetValue<float>(mSwfPrecision); }
            set { SetValueAndThrowChange(value, ref mSwfPrecision); }
        }
        private int mBbox_left;
        [DataMember, Inspectable("", null, 149, Category = "Inspector_Category_CollisionMask", FieldName = "Inspector_Field_Left", Order = 330)] public int bbox_left
        {
            get { return GetValue<int>(mBbox_left); }
            set { SetValueAndThrowChange(value, ref mBbox_left); }
        }
        /// <summary>
        /// Right and bottom default to 63, the last pixel index of the default 64-pixel width and
        /// height, while left and top default to 0.
        /// </summary>
        private int mBbox_right = 63;
        [DataMember, Inspectable("", null, 157, Category = "Inspector_Category_CollisionMask", FieldName = "Inspector_Field_Right", SameLine = true, Order = 340)] public int bbox_right
        {
            get { return GetValue<int>(mBbox_right); }
            set { SetValueAndThrowChange(value, ref mBbox_right); }
        }
        private int mBbox_top;
        [DataMember, Inspectable("", null, 165, Category = "Inspector_Category_CollisionMask", FieldName = "Inspector_Field_Top", Order = 350)] public int bbox_top
        {
            get { return GetValue<int>(mBbox_top); }
            set { SetValueAndThrowChange(value, ref mBbox_top); }
        }
        private int mBbox_bottom = 63;
        [DataMember, Inspectable("", null, 173, Category = "Inspector_Category_CollisionMask", FieldName = "Inspector_Field_Bottom", Order = 360)] public int bbox_bottom
        {
            get { return GetValue<int>(mBbox_bottom); }
            set { SetValueAndThrowChange(value, ref mBbox_bottom); }
        }
        private bool mHTile;
        [DataMember, Inspectable("SpriteEditor_TileHor", null, 181, Category = "Inspector_Category_TextureSettings", AutoExpand = false, Order = 200)] public bool HTile
        {
            get { return GetValue<bool>(mHTile); }
            set { SetValueAndThrowChange(value, ref mHTile); }
        }
        private bool mVTile;
        [DataMember, Inspectable("SpriteEditor_TileVer", null, 189, Category = "Inspector_Category_TextureSettings", Order = 210, SameLine = true )] public bool VTile
        {
            get { return GetValue<bool>(mVTile); }
            set { SetValueAndThrowChange(value, ref mVTile); }
        }
        private bool mFor3D;
        [DataMember, Inspectable("SpriteEditor_Use3D", null, 197, Category = "Inspector_Category_TextureSettings", Order = 220)] public bool For3D
        {
            get { return GetValue<bool>(mFor3D); }
            set { SetValueAndThrowChange(value, ref mFor3D); }
        }
        private bool mDynamicTexturePage;
        [DataMember, Inspectable("SpriteEditor_DynamicTexturePage", null, 205, Category = "Inspector_Category_TextureSettings", Order = 220)] public bool DynamicTexturePage
        {
            get { return GetValue<bool>(mDynamicTexturePage); }
            set { SetValueAndThrowChange(value, ref mDynamicTexturePage); }
        }
        private int mWidth = 64;
        /// <summary>
        /// Read-only in the inspector; width and height default to 64, and PostDeserialise resets
        /// both to 64 when either is zero or negative.
        /// </summary>
        [DataMember, InspectableReadOnly(LocalisedName = "Inspector_Size", CustomLayout = "Inspector_SpriteResizePanel", Category = "Inspector_Category_Properties", FieldName = "Inspector_Field_WidthC", Order = 100)] public int width
		{
            get { return GetValue<int>(mWidth); }
            set { SetValueAndThrowChange(value, ref mWidth); }
		}
        private int mHeight = 64;
        [DataMember, InspectableReadOnly(LocalisedName = "Inspector_Size", CustomLayout = "Inspector_Label", Category = "Inspector_Category_Properties", FieldName = "Inspector_Field_HeightC", Order = 110)] public int height
        {
            get { return GetValue<int>(mHeight); }
            set { SetValueAndThrowChange(value, ref mHeight); }
        }
        private GMTextureGroup mTextureGroup;
        /// <summary>
        /// Serialised as a resource link through ResourceLinkConverter and accessed through the
        /// config helpers rather than GetValue and SetValue like the other properties.
        /// </summary>
        [DataMember, Inspectable("SpriteEditor_TextureGroup", null, 230, CustomLayout = "Inspector_TexGroupGadget", Category = "Inspector_Category_TextureSettings", Order = 250)]
        [JsonConverter(typeof(ResourceLinkConverter))] public GMTextureGroup textureGroupId
        {
            get { return GetConfigValue<GMTextureGroup>(mTextureGroup); }
            set { UpdateConfigResourceReference(value, ref mTextureGroup); }
        }
        private ResourceList<uint> mSwatchColours;
        [DataMember, InspectableIgnore] public ResourceList<uint> swatchColours
        {
            get { return GetValue<ResourceList<uint>>(mSwatchColours); }
            set { SetValueAndAlwaysThrowChange(value, ref mSwatchColours); }
        }
        /// <summary>
        /// Backing field for collisionKind; a new sprite starts with Rectangle collision.
        /// </summary>
        private eSpriteColKind mCollisionKind = eSpriteColKind.Rectangle;
        private int mGridX;
        [DataMember, InspectableIgnore] public int gridX
        {
            get { return GetValue<int>(mGridX); }
            set { SetValueAndThrowChange(value, ref mGridX); }
        }

        private int mGridY;
        [DataMember, InspectableIgnore] public int gridY
        {
            get { return GetValue<int>(mGridY); }
            set { SetValueAndThrowChange(value, ref mGridY); }
        }

        /// <summary>
        /// Starts as an empty list, but PostDeserialise sets it to null during a reset, which is
        /// why several members null-check frames.
        /// </summary>
        private ResourceList<GMSpriteFrame> mFrames = new ResourceList<GMSpriteFrame>();
        [DataMember, InspectableIgnore] public ResourceList<GMSpriteFrame> frames
		{
            get { return GetValue<ResourceList<GMSpriteFrame>>(mFrames); }
            // After the list is replaced, the sprite is removed from project.Watcher and then
            // added back; no watcher calls are made while project is null.
            set { SetValueAndAlwaysThrowChange(value, ref mFrames); ; if (project != null) { project.Watcher.DeleteResource(this); project.Watcher.AddResource(this); } }
        }
        private GMSequence mSequence;
        [DataMember, InspectableIgnore] public GMSequence sequence
        {
            get { return GetValue<GMSequence>(mSequence); }
            set { SetValueAndThrowChange(value, ref mSequence); }
        }
        private bool mFrameCountIsLength = true;
        [InspectableIgnore] public bool frameCountIsLength { get { return mFrameCountIsLength; } set {} }
        private bool mUserSetLength;
        [InspectableIgnore] public bool userSetLength { get { return mUserSetLength; } set {} }
        /// <summary>
        /// Holds top-level layers only; folder layers keep their own children, which are reached
        /// through GetFlatLayers or the recursive container calls.
        /// </summary>
        private ResourceList<GMImageLayer> mLayers = new ResourceList<GMImageLayer>();
        [DataMember, InspectableIgnore] public ResourceList<GMImageLayer> layers
        {
            get { return GetValue<ResourceList<GMImageLayer>>(mLayers); }
            set { SetValueAndAlwaysThrowChange(value, ref mLayers); }
        }
        private GMNineSliceData mNineSlice;
        [DataMember] public GMNineSliceData nineSlice
        {
            get { return GetValue<GMNineSliceData>(mNineSlice); }
            set
            {
                SetValueAndAlwaysThrowChange(value, ref mNineSlice);
                // Owner is assigned after the store and read back through the getter, so assigning
                // null skips it; SetIChangeableOwners makes the same link again for the whole
                // sprite.
                if (nineSlice != null)
                {
                    nineSlice.Owner = this;
                }
            }
        }
        /// <summary>
        /// The four properties below have no backing field and are not data members. They proxy
        /// onto the sequence, return fixed defaults (FramesPerGameFrame, 1.0, 0, 0) when there is
        /// no sequence, and ignore writes in that case.
        /// </summary>
        [Inspectable("Inspector_TimeUnits", null, 333, Category = "Inspector_Category_Properties", Order = 120)] public eAnimSpeedType sequencePlaybackSpeedType
        {
            get { return sequence == null ? eAnimSpeedType.FramesPerGameFrame : sequence.playbackSpeedType; }
            // The change is raised under the sprite's own property name, and only after the
            // sequence value has been written.
            set { if (sequence != null) { sequence.playbackSpeedType = value; Throw_Change(nameof(sequencePlaybackSpeedType), null, true); } }
        }
        [InspectableRange(LocalisedName = "Sequence_Speed_Label", MinRange = 0, MaxRange = 999, Category = "Inspector_Category_Properties", Order = 130)] public float sequenceSpeed
        {
            get { return sequence == null ? 1.0f : sequence.playbackSpeed; }
            set { if (sequence != null) { sequence.playbackSpeed = value; Throw_Change(nameof(sequenceSpeed), null, true); } }
        }
        [Inspectable("Inspector_Origin", null, 360, Category = "Inspector_Category_Properties", FieldName = "Inspector_Field_X", Order = 140)] public int xorigin
        {
            get { return sequence == null ? 0 : sequence.xorigin; }
            set { if (sequence != null) { sequence.xorigin = value; Throw_Change(nameof(xorigin), null, true); } }
        }
        [Inspectable("Inspector_Origin", null, 374, Category = "Inspector_Category_Properties", FieldName = "Inspector_Field_Y", Order = 150)] public int yorigin
        {
            get { return sequence == null ? 0 : sequence.yorigin; }
            set { if (sequence != null) { sequence.yorigin = value; Throw_Change(nameof(yorigin), null, true); } }
        }

        public override string GetDirectory(string _name = null)
		{
			// _name overrides the sprite's name, and an empty string is the last fallback; for a
			// sprite named spr_a this combines sprites with spr_a.
			return FileIO.PathCombine("sprites", _name ?? name ?? string.Empty);
		}
        public List<string> GetCompositePaths(string _name = null)
        {
            List<string> paths = new List<string>();
            // Adds one path per frame, in frame order, formed from the composite's frame name plus
            // .png inside the sprite directory.
            foreach (var frame in frames)
            {
                paths.Add(FileIO.PathCombine(GetDirectory(_name), frame.compositeImage?.FrameId?.name + ".png"));
            }
            return paths;
        }

        public string GetFramePath(int layer, int frame)
		{
			// The result is relative to the sprite directory: frame abc on a layer named base
			// gives layers/abc/base.png. Both indices go straight into the top-level lists, so
			// they must be in range.
			return FileIO.PathCombine("layers", frames[frame]?.name, layers[layer]?.name + ".png");
		}
        
        public void DeleteFrameData(GMSpriteFrame _frame)
        {
            // A frame that is not in the list returns before any watcher or file work, so nothing
            // is ignored or deleted.
            int frame = frames.IndexOf(_frame);
            if (-1 == frame) return;
            // The watcher ignores this sprite from here until UnignoreResource, which brackets
            // every deletion below.
            project.Watcher.IgnoreResource(this);
            string projDir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            for (int l = 0; l < layers.Count; l++)
            {
                // FolderName strips the <layer>.png part, so this deletes the whole layers/<frame
                // name> folder under the sprite directory, including every layer image of that
                // frame.
                FileIO.DeleteFolder(FileIO.FolderName(FileIO.PathCombine(projDir, GetDirectory(), GetFramePath(l, frame))));
            }
			// The composite image sits directly in the sprite directory as <frame name>.png.
			FileIO.DeleteFile(FileIO.PathCombine(projDir, GetDirectory(), _frame.name + ".png"));
			project.Watcher.UnignoreResource(this);
        }

        public override List<string> GetAllFilePaths()
        {
            // The resource's own path always comes first; a sprite with no frames adds nothing
            // else, even if it has layers.
            var all_files = new List<string>() { path };
            int layerCount = layers.Count;
            int frameCount = frames.Count;

            if (frames.Count == 0)
            {
                return all_files;
            }

            all_files.AddRange(GetCompositePaths());
            // Composites come first, then per-layer images grouped by layer; with 2 top-level
            // layers and 3 frames the list holds 1 + 3 + 6 = 10 paths. Only top-level layers are
            // counted here, not layers inside folders.
            for (int l = 0; l < layerCount; l++)
            {
                for (int f = 0; f < frameCount; f++)
                {
                    all_files.Add(FileIO.PathCombine(GetDirectory(), GetFramePath(l, f)));
                }
            }

            return all_files;
        }

        public override void PostDeserialise(GMProject _project)
        {
            bool fixup = false;
            // A missing texture group is replaced with the project's first group, which is null if
            // the project has none, and the sprite is marked dirty.
            if (textureGroupId == null)
            {
                MessageIO.ShowInfo("TextureGroup missing for Sprite - " + name + " - resetting to Default Texture Group");
                textureGroupId = _project.TextureGroups.FirstOrDefault();
                this.SetDirty();
            }
            else if (textureGroupId.project != _project)
            {
                // A group that belongs to a different project is swapped for this project's first
                // group without showing a message.
                textureGroupId = _project.TextureGroups.FirstOrDefault();
                this.SetDirty();
            }
            // Whichever group ends up assigned records this sprite as a reference; this is skipped
            // when the group is null.
            textureGroupId?.AddReference(this);

            // Layers must be parented and post-processed before frames, because each frame's
            // PostDeserialise calls the parent's GetFlatLayers to build one image per layer.
            if (layers != null)
            {
                // Set layer parents 
                foreach (var l in layers)
                {
                    l.parent = this;
                    l.PostDeserialise(_project);
                }
            }
            else
            {
                MessageIO.ShowInfo("Sprite - " + name + " - has missing layers; resetting to default Sprite.");
                // A missing list is not rebuilt here; it only sets fixup for the reset further
                // down.
                fixup = true;
            }

            if (frames != null)
            {
                // Set frames parent 
                foreach (var f in frames)
                {
                    // parent must be set first, because GMSpriteFrame.PostDeserialise casts parent
                    // to GMSprite.
                    f.parent = this;
                    f.PostDeserialise(_project);
                }
            }
            else
            {
                MessageIO.ShowInfo("Sprite - " + name + " - has missing frames; resetting to default Sprite.");
                fixup = true;
            }
            
            // Check width/height zero
            if (width <= 0 || height <= 0)
            {
                MessageIO.ShowInfo("Sprite - " + name + " - has zero width/height; resetting to default Sprite.");
                // Both dimensions are reset together even if only one was bad, so 0 x 32 becomes
                // 64 x 64.
                width = height = 64;
                fixup = true;
            }
            
            // Reset whole sprite if necessary
            if (fixup)
            {
                // These lines write the backing fields directly and bypass the property setters,
                // so the frames setter's watcher calls do not run before AddedToProject.
                mLayers = null;
                mFrames = null;
                mSequence = null;
                AddedToProject(_project);
            }
            else if (sequence != null)
            {
                // Only reached when no reset happened; the sequence is linked back to this sprite
                // before its own PostDeserialise runs.
                sequence.parent = this;
                sequence.spriteId = this;
                sequence.PostDeserialise(_project);
                // Any non-looping playback is forced to Loop, and the sequence is marked dirty
                // only when it actually changed.
                if (sequence.playback != eSequencePlayback.Loop)
                {
                    sequence.playback = eSequencePlayback.Loop;
                    sequence.SetDirty();
                }
            }

            // Base processing and RemoveBadReferences run last, after every layer, frame and
            // sequence has been linked.
            base.PostDeserialise(_project);
            RemoveBadReferences();
        }

        protected override void SetIChangeableOwners()
        {
            // Gives each owned collection and the nine-slice data this sprite as Owner, skipping
            // nulls; the sequence is not included.
            if (swatchColours != null)
            {
                swatchColours.Owner = this;
            }
            if (frames != null)
            {
                frames.Owner = this;
            }
            if (layers != null)
            {
                layers.Owner = this;
            }
            if (nineSlice != null)
            {
                nineSlice.Owner = this;
            }
        }

        private void FixFrameLayerIds()
        {
            // Flattened without folders, which is the same set of layers that frames build their
            // images for.
            var flatLayers = GetFlatLayers(false);
            foreach (var f in frames)
            {
                f.parent = this;
                f.compositeImage.FrameId = f;
                foreach (var sprImage in f.images)
                {
                    sprImage.parent = this;
                    sprImage.FrameId = f;
                    // LayerId is resolved again by name against this sprite's own layers, so the
                    // link follows the layer name rather than the object held before.
                    GMImageLayer found_layer = flatLayers.Find(_layer => _layer.name == sprImage.LayerId?.name);
                    sprImage.LayerId = found_layer;
                }
            }
            if (sequence != null)
            {
                sequence.spriteId = this;
            }
        }

        public override ResourceBase Duplicate(bool _deferPostDuplicate = false)
        {
            // The base copy runs with post-duplicate deferred, so frame and layer links are fixed
            // on the copy before PostDuplicate runs.
            var ret = base.Duplicate(true);
            (ret as GMSprite).FixFrameLayerIds();
            // A caller that passes true must call PostDuplicate on the copy itself.
            if (!_deferPostDuplicate)
            {
                ret.PostDuplicate(this);
            }
            return ret;
        }

        public override void PostDuplicate(ResourceBase _from)
        {
            // Uses the same parenting pass as PostDeserialise but with a null project, so the
            // frames again rebuild their images from the copy's layers.
            if (layers != null)
            {
                // Set layer parents 
                foreach (var l in layers)
                {
                    l.parent = this;
                    l.PostDeserialise(null);
                }
            }
            if (frames != null)
            {
                // Set frames parent 
                foreach (var f in frames)
                {
                    f.parent = this;
                    f.PostDeserialise(null);
                }
            }
            base.PostDuplicate(_from);
            // Runs after base.PostDuplicate; the copy takes the source's texture group, or the
            // project's first group when the source has none or is not a sprite.
            this.textureGroupId = (_from as GMSprite)?.textureGroupId ?? project.TextureGroups.FirstOrDefault();
        }

        public ResourceList<GMImageLayer> GetFlatLayers(bool _includeFolders)
		{
			// Walks depth-first in list order: for [A, folder F holding B and C, D], false gives
			// A, B, C, D and true gives A, F, B, C, D.
			return RetrieveSubLayers(layers, _includeFolders);
		}

		// Given a list of layers, adds any passed to it. Then returns anyone who's a folder or not.
		private ResourceList<GMImageLayer> RetrieveSubLayers(ResourceList<GMImageLayer> _layers, bool _includeFolders)
		{
			ResourceList<GMImageLayer> ret = new ResourceList<GMImageLayer>();

			// A null list, such as a folder without children, yields an empty result.
			if (_layers != null)
			{
				foreach (GMImageLayer il in _layers)
				{
					if (!(il is GMImageFolderLayer) || _includeFolders)
						ret.Add(il);
					// A folder's contents are always descended into, whether or not the folder
					// itself was added.
					if (il is GMImageFolderLayer)
						ret.AddRange(RetrieveSubLayers(((GMImageFolderLayer)il).layers, _includeFolders));
				}
			}

			return ret;
		}


        #region IResourceContainer
        /// <summary>
        /// The sprite reports sub-resources (layers and frames) but never child resources.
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
            List<ResourceBase> _res = new List<ResourceBase>();
            if (layers != null)
            {
                foreach (GMImageLayer layer in layers)
                {
                    _res.Add(layer);
                }
            }
            if (frames != null)
            {
                foreach (GMSpriteFrame frame in frames)
                {
                    _res.Add(frame);
                }
            }
            // Recursion appends folder contents unsorted, and the whole list is then sorted once
            // with _sort.
            if (_recursive)
            {
                foreach (GMImageLayer folder in layers)
                {
                    if (folder is GMImageFolderLayer folderLayer)
                    {
                        _res.AddRange(folderLayer.GetResources(ContainerSorting.None, _recursive));
                    }
                }
            }
            return _sort(_res);
        }

        public bool AddResource(ResourceBase _res)
        {
            // Rejects the sprite itself and any item already parented here; this method does not
            // set parent on what it adds.
            if (_res == this)
            {
                return false;
            }
            if (_res.parent == this)
            {
                return false;
            }
            // While a project is loading, the containment check is skipped and the item is
            // appended even if it is already present; otherwise a duplicate returns false.
            if (_res is GMImageLayer layer && (ProjectInfo.Loading != null || !layers.Contains(layer)))
            {
                layers.Add(layer);
                return true;
            }
            if (_res is GMSpriteFrame frame && (ProjectInfo.Loading != null || !frames.Contains(frame)))
            {
                frames.Add(frame);
                return true;
            }
            return false;
        }

        public bool RemoveResource(ResourceBase _res)
        {
            // Removal goes through the top-level layer and frame lists; any other resource type
            // returns false.
            if (_res is GMImageLayer layer)
            {
                return layers.Remove(layer);
            }
            if (_res is GMSpriteFrame frame)
            {
                return frames.Remove(frame);
            }
            return false;
        }

        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // A non-blank path that differs from this sprite's hosted file path fails at once; a
            // blank path skips the check.
            if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath())
            {
                _res = null;
                return false;
            }
            // Names are matched in this order: the sprite's own name, then top-level layers, then
            // frames, then folder contents. A layer and a frame both named x resolve to the layer.
            if (_resourceName == name)
            {
                _res = this;
                return true;
            }
            if (layers != null)
            {
                foreach (GMImageLayer layer in layers)
                {
                    if (_resourceName == layer.name)
                    {
                        _res = layer;
                        return true;
                    }
                }
            }
            if (frames != null)
            {
                foreach (GMSpriteFrame frame in frames)
                {
                    if (_resourceName == frame.name)
                    {
                        _res = frame;
                        return true;
                    }
                }
            }
            if (_recursive && layers != null)
            {
                foreach (GMImageLayer layer in layers)
                {
                    // The first folder layer that finds the name wins.
                    if (layer is GMImageFolderLayer folderLayer && folderLayer.GetResource(_resourceName, _resourcePath, _recursive, out _res))
                    {
                        return true;
                    }
                }
            }
            _res = null;
            return false;
        }
        #endregion
    }
}
