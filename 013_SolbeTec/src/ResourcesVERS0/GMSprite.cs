/*
 * Holds a sprite resource's settings, its layer tree and its frame list, and keeps those children
 * wired back to the sprite. Most properties read through GetValue and write through a
 * change-raising setter. The sequence-helper properties instead forward to the attached GMSequence
 * and fall back to fixed defaults when there is none. After loading, PostDeserialise reattaches
 * parents, repairs the texture group, and resets through AddedToProject when layers, frames or
 * size are unusable. Duplicate defers post-processing so FixFrameLayerIds can repoint images at
 * the copy's own frames and layers before PostDuplicate runs. The container members expose
 * top-level layers and frames, descending into folder layers on request.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector;
using SolbeTec.Resources.FastSerialisation;
using SolbeTec.MVCFormat;

namespace SolbeTec.Resources
{
    [DataContract]
    public partial class GMSprite: ResourceBase, IResourceContainer
    {
        #region Fields

        private eBboxMode mBboxMode;
        private eSpriteColKind mCollisionKind = eSpriteColKind.Rectangle;
        private eGMSpriteType mType = eGMSpriteType.Bitmap;
        private eOrigin mOrigin = eOrigin.TopLeft;
        private bool mPreMultiplyAlpha = false;
        private bool mEdgeFiltering = false;
        private uint mCollisionTolerance = 0;
        private float mSwfPrecision = 2.525f;
        private int mBbox_left = 0;
        /// <summary>
        /// The bounding-box defaults of 0 to 63 on each axis line up with the 64 by 64 default
        /// width and height below.
        /// </summary>
        private int mBbox_right = 63;
        private int mBbox_top = 0;
        private int mBbox_bottom = 63;
        private bool mHTile = false;
        private bool mVTile = false;
        private bool mFor3D = false;
        private bool mDynamicTexturePage = false;
        private int mWidth = 64;
        private int mHeight = 64;
        private GMTextureGroup mTextureGroup;
        private ResourceList< uint > mSwatchColours;
        private int mGridX = 0;
        private int mGridY = 0;
        /// <summary>
        /// Starts as an empty list, but PostDeserialise clears the field to null when it resets a
        /// broken sprite.
        /// </summary>
        private ResourceList< GMSpriteFrame > mFrames = new ResourceList< GMSpriteFrame >();
        private GMSequence mSequence = null;
        
        // for serialising out one way or the other
        private bool mFrameCountIsLength = true;
        // for user interface 
        private bool mUserSetLength = false;
        /// <summary>
        /// Holds only the top-level layers; GetFlatLayers and RetrieveSubLayers walk folder layers
        /// to reach nested ones.
        /// </summary>
        private ResourceList< GMImageLayer > mLayers = new ResourceList< GMImageLayer >();
        private GMNineSliceData mNineSlice = null;

        #endregion

        #region Properties
        [DataMember, Inspectable("SpriteEditor_CollisionMode", Category = "Inspector_Category_CollisionMask", Order = 300, AutoExpand = false)]
        public eBboxMode bboxMode
        {
            get { return GetValue(mBboxMode); }
            set { SetValueAndThrowChange(value, ref mBboxMode); }
        }

        [DataMember, Inspectable("SpriteEditor_CollisionType", Category = "Inspector_Category_CollisionMask", CustomLayout = "Inspector_SpriteCollisionCombo", Order = 310)]
        public eSpriteColKind collisionKind
        {
            get { return GetValue(mCollisionKind); }
            set { SetValueAndThrowChange(value, ref mCollisionKind); }
        }
    
        [ DataMember]
        [InspectableIgnore]
        public eGMSpriteType type
        {
            get { return GetValue(mType); }
            set { SetValueAndThrowChange(value, ref mType); }
        }

        [DataMember, Inspectable("", Category = "Inspector_Category_Properties", Order = 160)]
        public eOrigin origin
        {
            get { return GetValue(mOrigin); }
            set { SetValueAndThrowChange(value, ref mOrigin); }
        }

        [DataMember, Inspectable("SpriteEditor_Premultiply", Category = "Inspector_Category_TextureSettings", SameLine = true, Order = 230)]
        public bool preMultiplyAlpha
        {
            get { return GetValue(mPreMultiplyAlpha); }
            set { SetValueAndThrowChange(value, ref mPreMultiplyAlpha); }
        }

        [DataMember, Inspectable("SpriteEditor_EdgeFiltering", Category = "Inspector_Category_TextureSettings", Order = 240)]
        public bool edgeFiltering
        {
            get { return GetValue(mEdgeFiltering); }
            set { SetValueAndThrowChange(value, ref mEdgeFiltering); }
        }

        /// <summary>
        /// The 0 to 255 range is applied only by the inspector slider; the setter itself stores any
        /// uint.
        /// </summary>
        [DataMember, InspectableRange(Category = "Inspector_Category_CollisionMask", LocalisedName = "SpriteEditor_Tolerance", MinRange = 0, MaxRange = 255, Slider = true, DataType=eInspectorRangeType.Integer, Order = 320)]
        public uint collisionTolerance
        {
            get { return GetValue(mCollisionTolerance); }
            set { SetValueAndThrowChange(value, ref mCollisionTolerance); }
        }

        [ DataMember]
        public float swfPrecision
        {
            get { return GetValue(mSwfPrecision); }
            set { SetValueAndThrowChange(value, ref mSwfPrecision); }
        }

        [DataMember, Inspectable("", Category = "Inspector_Category_CollisionMask", FieldName = "Inspector_Field_Left", Order = 330)]
        public int bbox_left
        {
            get { return GetValue(mBbox_left); }
            set { SetValueAndThrowChange(value, ref mBbox_left); }
        }

        [DataMember, Inspectable("", Category = "Inspector_Category_CollisionMask", FieldName = "Inspector_Field_Right", SameLine=true, Order = 340)]
        public int bbox_right
        {
            get { return GetValue(mBbox_right); }
            set { SetValueAndThrowChange(value, ref mBbox_right); }
        }

        [DataMember, Inspectable("", Category = "Inspector_Category_CollisionMask", FieldName = "Inspector_Field_Top", Order = 350)]
        public int bbox_top
        {
            get { return GetValue(mBbox_top); }
            set { SetValueAndThrowChange(value, ref mBbox_top); }
        }

        [DataMember, Inspectable("", Category = "Inspector_Category_CollisionMask", FieldName = "Inspector_Field_Bottom", Order = 360)]
        public int bbox_bottom
        {
            get { return GetValue(mBbox_bottom); }
            set { SetValueAndThrowChange(value, ref mBbox_bottom); }
        }

        [DataMember, Inspectable("SpriteEditor_TileHor", Category = "Inspector_Category_TextureSettings", AutoExpand = false, Order = 200)]
        public bool HTile
        {
            get { return GetValue(mHTile); }
            set { SetValueAndThrowChange(value, ref mHTile); }
        }

        [DataMember, Inspectable("SpriteEditor_TileVer", Category = "Inspector_Category_TextureSettings", SameLine = true, Order = 210)]
        public bool VTile
        {
            get { return GetValue(mVTile); }
            set { SetValueAndThrowChange(value, ref mVTile); }
        }

        [DataMember, Inspectable("SpriteEditor_Use3D", Category = "Inspector_Category_TextureSettings", Order = 220)]
        public bool For3D
        {
            get { return GetValue(mFor3D); }
            set { SetValueAndThrowChange(value, ref mFor3D); }
        }

        [DataMember, Inspectable("SpriteEditor_DynamicTexturePage", Category = "Inspector_Category_TextureSettings", Order = 220)]
        public bool DynamicTexturePage
        {
            get { return GetValue(mDynamicTexturePage); }
            set { SetValueAndThrowChange(value, ref mDynamicTexturePage); }
        }

        /// <summary>
        /// Read-only in the inspector, but the setter is public, and PostDeserialise writes 64 here
        /// when either dimension is zero or negative.
        /// </summary>
        [DataMember, InspectableReadOnly(Category = "Inspector_Category_Properties", LocalisedName ="Inspector_Size", CustomLayout="Inspector_SpriteResizePanel", FieldName="Inspector_Field_WidthC", Order = 100)]
        public int width
        {
            get { return GetValue(mWidth); }
            set { SetValueAndThrowChange(value, ref mWidth); }
        }

        [DataMember, InspectableReadOnly(Category = "Inspector_Category_Properties", LocalisedName ="Inspector_Size", CustomLayout="Inspector_Label", FieldName="Inspector_Field_HeightC", Order = 110)]
        public int height
        {
            get { return GetValue(mHeight); }
            set { SetValueAndThrowChange(value, ref mHeight); }
        }

        /// <summary>
        /// Unlike the other properties, this goes through GetConfigValue and
        /// UpdateConfigResourceReference, and it serialises as a resource link rather than an
        /// embedded object.
        /// </summary>
        [DataMember, Inspectable("SpriteEditor_TextureGroup", Category = "Inspector_Category_TextureSettings", CustomLayout = "Inspector_TexGroupGadget", Order = 250)]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(SolbeTec.Resources.FastSerialisation.TextureGroupsSymbolicLink))]
        public GMTextureGroup textureGroupId
        {
            get { return GetConfigValue(mTextureGroup); }
            set { UpdateConfigResourceReference(value, ref mTextureGroup); }
        }

        /// <summary>
        /// Has no initializer, so it can be null; SetIChangeableOwners checks for that before
        /// assigning an owner.
        /// </summary>
        [DataMember]
        [InspectableIgnore]
        public ResourceList<uint> swatchColours
        {
            get { return GetValue(mSwatchColours); }
            set { SetValueAndAlwaysThrowChange(value, ref mSwatchColours); }
        }

        [DataMember]
        [InspectableIgnore]
        public int gridX
        {
            get { return GetValue(mGridX); }
            set { SetValueAndThrowChange(value, ref mGridX); }
        }

        [DataMember]
        [InspectableIgnore]
        public int gridY
        {
            get { return GetValue(mGridY); }
            set { SetValueAndThrowChange(value, ref mGridY); }
        }

        [DataMember]
        [InspectableIgnore]
        public ResourceList< GMSpriteFrame > frames
        {
            get { return GetValue( mFrames ); }
            set 
        {  
            // The change is raised first, and the watcher refresh below runs only when the sprite
            // already belongs to a project.
            SetValueAndAlwaysThrowChange( value, ref mFrames );

            // about to do some housekeeping... if frames are changed, due to importing we need to ensure that any interested parties
            // like watchers - are aware, otherwise the new frames dont get added correctly as resources. 
            // this seems to be the only route that we currenlty have that can trigger that. 
            if (project != null)
            {
                project.Watcher.DeleteResource(this);
                project.Watcher.AddResource(this);
            }            

        }
        }
        
        [DataMember]
        [InspectableIgnore]
        public GMSequence sequence
        {
            get { return GetValue(mSequence); }
            set { SetValueAndThrowChange(value, ref mSequence); }
        }



        [InspectableIgnore]
        public bool frameCountIsLength
        {
            get { return mFrameCountIsLength; }
            set 
            { 
            }
        }

        // for user interface 
        [InspectableIgnore]
        public bool userSetLength
        {
            get { return mUserSetLength; }
            set 
            { 
            }
        }

        [DataMember]
        [InspectableIgnore]
        public ResourceList< GMImageLayer > layers
        {
            get { return GetValue( mLayers ); }
            set { SetValueAndAlwaysThrowChange( value, ref mLayers ); }
        }

        /// <summary>
        /// Not given an Inspectable attribute, so unlike the other inspected settings it carries
        /// only DataMember.
        /// </summary>
        [DataMember]
        public GMNineSliceData nineSlice
        {
            get { return GetValue(mNineSlice); }
            set
            {
                SetValueAndAlwaysThrowChange(value, ref mNineSlice);
                // This reads back through the getter, so the owner is set on whatever value was
                // stored; assigning null simply skips this step.
                if (nineSlice != null)
                {
                    nineSlice.Owner = this;
                }
            }
        }

        // Sequence helpers
        [Inspectable("Inspector_TimeUnits", Category = "Inspector_Category_Properties", Order = 120)]
        public eAnimSpeedType sequencePlaybackSpeedType
        {
            // With no sequence, the getter reports FramesPerGameFrame and the setter drops the
            // value without raising a change. The change is raised under this helper's own name,
            // not under "sequence".
            get { return sequence != null ? sequence.playbackSpeedType : eAnimSpeedType.FramesPerGameFrame; }
            set 
            {
                if (sequence != null)
                {
                    sequence.playbackSpeedType = value;
                    this.Throw_Change("sequencePlaybackSpeedType");
                }
            }
        }

        [InspectableRange(Category = "Inspector_Category_Properties", LocalisedName = "Sequence_Speed_Label", MinRange = 0.0f, MaxRange = 999.0f, Order = 130)]
        public float sequenceSpeed
        {
            // Falls back to 1.0 when there is no sequence. The 0 to 999 range is enforced only by
            // the inspector.
            get { return sequence != null ? sequence.playbackSpeed : 1.0f; }
            set 
            {
                if (sequence != null)
                {
                    sequence.playbackSpeed = value;
                    this.Throw_Change("sequenceSpeed");
                }
            }
        }

        [Inspectable("Inspector_Origin", Category = "Inspector_Category_Properties", FieldName = "Inspector_Field_X", Order = 140)]
        public int xorigin
        {
            // Origin values live on the sequence, so a sprite without one reports 0 and ignores
            // writes. The same holds for yorigin below.
            get { return sequence != null ? sequence.xorigin : 0; }
            set 
            {
                if (sequence != null)
                {
                    sequence.xorigin = value;
                    this.Throw_Change("xorigin");
                }
            }
        }

        [Inspectable("Inspector_Origin", Category = "Inspector_Category_Properties", FieldName = "Inspector_Field_Y", Order = 150)]
        public int yorigin
        {
            get { return sequence != null ? sequence.yorigin : 0; }
            set 
            {
                if (sequence != null)
                {
                    sequence.yorigin = value;
                    this.Throw_Change("yorigin");
                }
            }
        }

        #endregion

        #region Constructor
        #endregion 

        #region Publics 

        /// <summary>
        /// The name comes from _name if given, then the sprite's own name, then an empty string.
        /// For example, a sprite named spr_player with no argument yields "sprites" combined with
        /// "spr_player".
        /// </summary>
        public override string GetDirectory(string _name = null)
        {
            //Get the appropriate root directory for this sprite
            string name = _name ?? this.name ?? string.Empty;
            return FileIO.PathCombine("sprites", name);
        }

        /// <summary>
        /// Returns one path per frame, in frame order, relative to the project rather than
        /// absolute. A frame whose compositeImage or FrameId is null yields a bare ".png" file
        /// name, because concatenating null with ".png" gives ".png".
        /// </summary>
        public List< string > GetCompositePaths( string _name = null )
        {
            List< string > paths = new List< string >();
            foreach( GMSpriteFrame frame in frames )
            {
                paths.Add( FileIO.PathCombine( GetDirectory(_name), frame.compositeImage?.FrameId?.name + ".png" ) );
            }

            return paths;
        }

        /// <summary>
        /// The arguments are layer then frame, but the path nests frame then layer: "layers", then
        /// the frame name, then the layer name plus ".png". The result is relative to the sprite's
        /// directory.
        /// </summary>
        public string GetFramePath( int layer, int frame)
        {
            return FileIO.PathCombine( "layers", frames[ frame ]?.name, layers[ layer ]?.name + ".png" );
        }

        /// <summary>
        /// Deletes only files on disk; the frame stays in the frames list. An unknown frame returns
        /// early without touching the watcher.
        /// </summary>
        public void DeleteFrameData( GMSpriteFrame _frame )
        {
            // check this is a valid frame...
            int frameIndex = frames.IndexOf( _frame );
            if ( frameIndex == -1 )
            {
                // nothing to do
                return;
            }

            // The watcher is told to ignore this sprite while the files are removed, and
            // UnignoreResource at the end restores it.
            project.Watcher.IgnoreResource( this );

            // delete the layer folders of this frame
            string projPath = FileIO.FolderName( ProjectInfo.GetProjectPath( project ) );
            for (int layer = 0; layer < layers.Count; ++layer)
            {
                // FolderName drops the layer's file name, so each pass targets the "layers" folder
                // named after this frame.
                FileIO.DeleteFolder( FileIO.FolderName( FileIO.PathCombine( projPath, GetDirectory(), GetFramePath( layer, frameIndex ) ) ) );
            }

            // delete composite image from disk
            FileIO.DeleteFile( FileIO.PathCombine( projPath, GetDirectory(), _frame.name + ".png" ) );

            project.Watcher.UnignoreResource( this );
        }



        /// <summary>
        /// Starts with the sprite's own path and returns it alone when there are no frames.
        /// Otherwise it adds the composites, then one image per layer and frame, layer by layer.
        /// For example, 2 layers and 3 frames give 1 + 3 + 6 = 10 paths.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            List<string> allpaths = new List<string>() { path };
            
            int numLayers = layers.Count;
            int numFrames = frames.Count;
            if (frames.Count == 0)
            {
                return allpaths;
            }

            // get composite paths
            allpaths.AddRange(GetCompositePaths());

            // add on sub layers & frame paths
            for ( int layer = 0; layer < numLayers; ++layer )
            {
					for ( int frame = 0; frame < numFrames; ++frame )
					{
                        allpaths.Add(FileIO.PathCombine( GetDirectory(), GetFramePath( layer, frame ) ) );
                    }
            }
            
            return allpaths;
        }

        public override void PostDeserialise(GMProject _project)
        {
            // Set by any missing layers, missing frames or bad size, so that all three problems
            // lead to a single reset further down.
            bool resetting = false;

            //Validate  missing data
            if ( textureGroupId==null )
            {
                MessageIO.ShowInfo( "TextureGroup missing for Sprite - " + name + " - resetting to Default Texture Group" );
                // FirstOrDefault returns null for a project with no texture groups, which is why
                // AddReference below is called through ?.
                textureGroupId = _project.TextureGroups.FirstOrDefault();
                SetDirty();
            }
            // also handle when refering to some other projects texture group...
            else if (textureGroupId.project != _project)
            {
                textureGroupId = _project.TextureGroups.FirstOrDefault();
                SetDirty();
            }
            textureGroupId?.AddReference( this );

            if ( layers != null )
            {
                foreach ( GMImageLayer layer in layers )
                {
                    // The parent is set before the layer's own PostDeserialise runs, and frames
                    // below follow the same order.
                    layer.parent = this;
                    layer.PostDeserialise( _project );
                }
            }
            else
            {
                MessageIO.ShowInfo( "Sprite - " + name + " - has missing layers; resetting to default Sprite." );
                resetting = true;
            }

            //Do frames
            if ( frames != null )
            {
                foreach ( GMSpriteFrame frame in frames )
                {
                    frame.parent = this;
                    frame.PostDeserialise( _project );
                }
            }
            else
            {
                MessageIO.ShowInfo( "Sprite - " + name + " - has missing frames; resetting to default Sprite." );
                resetting = true;
            }

            // width/height sanity check
            if (width <= 0 || height <= 0)
            {
                MessageIO.ShowInfo("Sprite - " + name + " - has zero width/height; resetting to default Sprite.");
                // The chained assignment writes 64 to both width and height through their
                // change-raising setters.
                width = height = 64;
                resetting = true;
            }

            if (resetting)
            {
                //Load up these references after the above resetting 
                mLayers = null;
                mFrames = null;
                mSequence = null;
                AddedToProject(_project);
            }
            else
            {
                //Setup sequenece things
                if (sequence != null)
                {
                    // The sequence is linked to this sprite as parent and spriteId before its own
                    // PostDeserialise runs.
                    sequence.parent = this;

                    //Link up the sprite 
                    sequence.spriteId = this;

                    //Do sequences 
                    sequence.PostDeserialise( _project );

                    //Fix looping stuff
                    if (sequence.playback != eSequencePlayback.Loop)
                    {
                        // Playback is forced to Loop, and the sequence is marked dirty only when
                        // the value actually changed.
                        sequence.playback = eSequencePlayback.Loop;
                        sequence.SetDirty();
                    }
                }
            }

            // Runs after the sprite-specific repairs; RemoveBadReferences and FixCollisionKind
            // follow the base step.
            base.PostDeserialise( _project );

            // Important
            RemoveBadReferences();

            // Fix collisionKind value (@ 23rd Nov 2020)
            FixCollisionKind();
        }

        /// <summary>
        /// The base import runs first. The texture-group check also fires when textureGroupId is
        /// null, because null compared with the project counts as not equal.
        /// </summary>
        public override void PostImport( GMProject _project )
        {
            base.PostImport(_project);

            // Fix sprite between projects level stuff
            if (textureGroupId?.project != _project)
            {
                textureGroupId = _project.TextureGroups.FirstOrDefault();
                // Unlike PostDeserialise, the reference is added only here, when the group was
                // replaced.
                textureGroupId?.AddReference(this);                
                SetDirty();
            }
            
            // Fix collisionKind value (@ 23rd Nov 2020)
            FixCollisionKind();
        }

        #endregion

        #region Virtuals 
        
        /// <summary>
        /// Each non-null collection, and the nine-slice data, is given this sprite as owner. The
        /// sequence is not handled here.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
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
       
       

        /// <summary>
        /// Called on a fresh duplicate, it points frames, images and the sequence back at the copy.
        /// It expects every frame to have a compositeImage.
        /// </summary>
        private void FixFrameLayerIds()
        {
            // Passing false leaves folder layers out, so images are matched only against layers
            // that can hold pixels.
            ResourceList<GMImageLayer> flatLayerList = GetFlatLayers( false );
            foreach (GMSpriteFrame frame in frames)
            {
                frame.parent = this;
                frame.compositeImage.FrameId = frame;

                foreach (GMSpriteImage sprImage in frame.images)
                {
                    sprImage.parent = this;
                    sprImage.FrameId = frame;

                    // locate cloned layer object
                    GMImageLayer newLayer = flatLayerList.Find( _layer => _layer.name == sprImage.LayerId?.name );
                    sprImage.LayerId = newLayer;
                }
            }

            if ( sequence != null )
            {
                sequence.spriteId = this;
            }
        }

        // fix for incorrect collision kind setting on Spine Sprites
        private void FixCollisionKind()
        {
            // Only Spine sprites are changed. For example, a Spine sprite set to Precise becomes
            // SpineMesh, while Rectangle and SpineMesh are left as they are.
            if ( type == eGMSpriteType.Spine )
            {
                // spine sprites are forced to use SpineMesh
                switch ( collisionKind )
                {
                    case eSpriteColKind.NoCollision:
                    case eSpriteColKind.Ellipse:
                    case eSpriteColKind.Diamond:
                    case eSpriteColKind.Precise:
                    case eSpriteColKind.PrecisePerFrame:
                        {
                            collisionKind = eSpriteColKind.SpineMesh;
                        }
                        break;

                    // do nothing
                    case eSpriteColKind.SpineMesh:
                    default:
                        {
                            // do nothing
                        } 
                        break;
                }
            }
        }


        public override ResourceBase Duplicate(bool _deferPostDuplicate = false)
        {
            // The base copy always defers its own post-processing, so that FixFrameLayerIds runs
            // before PostDuplicate. The caller's _deferPostDuplicate flag is honoured only
            // afterwards.
            ResourceBase dup = base.Duplicate( true );

            ( dup as GMSprite ).FixFrameLayerIds();

            if ( !_deferPostDuplicate )
            {
                dup.PostDuplicate( this );
            }

            return dup;
        }
        /// <summary>
        /// Layers and frames are re-parented and post-deserialised with a null project, before the
        /// base post-duplicate step.
        /// </summary>
        public override void PostDuplicate( ResourceBase _from )
        {
            if ( layers != null )
            {
                foreach ( GMImageLayer layer in layers )
                {
                    layer.parent = this;
                    layer.PostDeserialise( null );
                }
            }

            //Do frames
            if ( frames != null )
            {
                foreach ( GMSpriteFrame frame in frames )
                {
                    frame.parent = this;
                    frame.PostDeserialise( null );
                }
            }

            // Do base post dup...
            base.PostDuplicate( _from );

            // validate texture group for sprite, setting to default if missing or dirty
            // (trap for duplicated projects etc)
            textureGroupId = ( _from as GMSprite )?.textureGroupId ?? project.TextureGroups.FirstOrDefault();
        }

        #endregion 

        #region Layers

        public ResourceList< GMImageLayer > GetFlatLayers( bool _includeFolders )
        {
            ResourceList<GMImageLayer> flatList = RetrieveSubLayers( layers, _includeFolders );
            return flatList;
        }

        /// <summary>
        /// Walks the tree depth-first, adding each folder before its children when folders are
        /// included; a null list yields an empty result. For example, [A, F{B, C}, D] gives A, B,
        /// C, D, or A, F, B, C, D with folders.
        /// </summary>
        private ResourceList< GMImageLayer > RetrieveSubLayers( ResourceList<GMImageLayer> _layers, bool _includeFolders )
        {
            ResourceList<GMImageLayer> subLayers = new ResourceList<GMImageLayer>();
            if ( _layers != null )
            {
                foreach( GMImageLayer layer in _layers )
                {
                    GMImageFolderLayer folder = layer as GMImageFolderLayer;
                    if (folder == null || _includeFolders)
                    {
                        subLayers.Add( layer );
                    }

                    if (folder != null)
                    {
                        subLayers.AddRange(RetrieveSubLayers( folder.layers, _includeFolders ) );
                    }
                }
            }
            return subLayers;
        }

        #endregion

        #region IResourceContainer
        /// <summary>
        /// Returns false; the existing comment notes that these are not managed by the library.
        /// </summary>
        public bool ContainsChildren()
        {
            // these are not managed by library
            return false;
        }

        /// <summary>
        /// Always true, because layers and frames are reported through GetResources.
        /// </summary>
        public bool ContainsSubResources()
        {
            return true;
        }

        /// <summary>
        /// Top-level layers come first, then frames, then the contents of folder layers when
        /// recursing. The whole list is sorted once at the end with _sort.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources( ContainerSortDelegate _sort, bool _recursive )
        {
            List<ResourceBase> subResources = new List<ResourceBase>();
            if ( layers != null )
            {
                foreach (GMImageLayer imgLayer in layers)
                {
                    subResources.Add( imgLayer );
                }
            }

            if ( frames != null )
            {
                foreach ( GMSpriteFrame frame in frames )
                {
                    subResources.Add( frame );
                }
            }

            if ( _recursive && layers != null )
            {
                // deep scan - get layer folders
                foreach ( GMImageLayer imgLayer in layers )
                {
                    GMImageFolderLayer folder = imgLayer as GMImageFolderLayer;
                    if ( folder != null )
                    {
                        // Folder contents are gathered unsorted so that the single sort at the end
                        // orders everything together.
                        subResources.AddRange(folder.GetResources(ContainerSorting.None, _recursive));
                    }
                }
            }

            return _sort( subResources );
        }

        /// <summary>
        /// Rejects the sprite itself and anything already parented here. Accepts only layers and
        /// frames, and returns false for any other type.
        /// </summary>
        public bool AddResource( ResourceBase _res )
        {
            if ( _res == this )
            {
                return false;
            }

            if ( _res.parent == this )
            {
                return false;
            }

            GMImageLayer imgLayer = _res as GMImageLayer;
            if (imgLayer != null)
            {
                // While a project is loading, the Contains check is skipped, so the same layer or
                // frame can be added more than once.
                if ( ProjectInfo.IsLoading || !layers.Contains( imgLayer ) )
                {
                    layers.Add( imgLayer );
                    return true;
                }                   
            }

            GMSpriteFrame frame = _res as GMSpriteFrame;
            if (frame != null)
            {
                if ( ProjectInfo.IsLoading || !frames.Contains( frame ) )
                {
                    frames.Add( frame );
                    return true;
                }                
            }

            return false;
        }

        /// <summary>
        /// Looks only at the top-level lists, so a layer held inside a folder layer is not removed
        /// here.
        /// </summary>
        public bool RemoveResource( ResourceBase _res )
        {
            GMImageLayer imgLayer = _res as GMImageLayer;
            if (imgLayer != null)
            {
                return layers.Remove( imgLayer );
            }

            GMSpriteFrame frame = _res as GMSpriteFrame;
            if ( frame != null )
            {
                return frames.Remove( frame );
            }

            return false;
        }

        /// <summary>
        /// A blank _resourcePath matches any path; a different non-blank path fails immediately.
        /// Names are then checked against the sprite, its top-level layers and its frames, and
        /// finally inside folder layers when recursing.
        /// </summary>
        public bool GetResource( string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res )
        {
            if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath() )
            {
                _res = null;
                return false;
            }

            if ( _resourceName == name )
            {
                _res = this;
                return true;
            }

            if ( layers != null )
            {
                foreach ( GMImageLayer imgLayer in layers )
                {
                    if ( _resourceName == imgLayer.name )
                    {
                        _res = imgLayer;
                        return true;
                    }
                }
            }

            if ( frames != null )
            {
                foreach ( GMSpriteFrame frame in frames )
                {
                    if ( _resourceName == frame.name )
                    {
                        _res = frame;
                        return true;
                    }
                }
            }
            
            if ( _recursive && layers != null)
            {
                foreach ( GMImageLayer imgLayer in layers )
                {
                    GMImageFolderLayer folder = imgLayer as GMImageFolderLayer;
                    if ( folder != null )
                    {	
                        if ( folder.GetResource( _resourceName, _resourcePath, _recursive, out _res ) )
                        {
                            return true;
                        }
                    }
                }
            }

            _res = null;
            return false;
        }
        #endregion

        
    }
}
