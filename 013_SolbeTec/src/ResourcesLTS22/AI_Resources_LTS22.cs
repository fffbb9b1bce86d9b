/*
 * Defines the serialisable data for sequence tracks, vector shapes and image layers. Each track
 * class except GMResourceTrack holds a typed keyframe store. The store is read through GetValue
 * and replaced through SetValueAndAlwaysThrowChange. After loading, each such track runs the base
 * PostDeserialise first, then each keyframe's PostDeserialise with the track passed in. Most of
 * them then append their reference patch list to their parent's. SetIChangeableOwners points each
 * store back at its track. Shapes nest as GMShape, then style groups, then sub shapes. Image
 * layers form a tree through GMImageFolderLayer, which sets parent links on load and lists, adds,
 * removes and finds layers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.Numerics;
using System.Linq;


namespace SolbeTec.ResourcesLTS22
{
    #region GMParameterTrack

    #region string
    /// <summary>
    /// Derives from GMParameterTrack rather than GMResourceTrack, and unlike the resource tracks
    /// below its PostDeserialise does not forward m_refPatchList to a parent.
    /// </summary>
    [DataContract]
    public class GMStringTrack : GMParameterTrack
    {
        public GMStringTrack()
        {
            name = "variable";
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // GetKeyframes can yield null, in which case the loop is skipped. Passing this gives
            // every keyframe a reference to the track that owns it.
            var keys = keyframes.GetKeyframes();
            if (keys != null)
                foreach (var key in keys)
                    key.PostDeserialise(_project, this);
        }

        /// <summary>
        /// Starts as an empty store, so a freshly constructed track has keyframes to enumerate even
        /// before anything is loaded into it.
        /// </summary>
        private KeyframeStore<StringKeyframe> mKeyframes = new KeyframeStore<StringKeyframe>();
        [DataMember]
        public KeyframeStore<StringKeyframe> keyframes 
        { 
            get { return GetValue(mKeyframes); } 
            // Keyframe stores are replaced with the Always variant of the change call, while
            // scalar properties elsewhere in this file use SetValueAndThrowChange.
            set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); } 
        }

        /// <summary>
        /// The base owners are set first, then the store's Owner is pointed at this track. The null
        /// check covers a store that was set to null through the property.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null)
                keyframes.Owner = this;
        }
    }
    #endregion


    #region Audio
    [DataContract]
    public class GMAudioTrack : GMResourceTrack
    {
        public GMAudioTrack()
        {
            name = "variable";
            // The version given here is what loadedVersion is compared against in PostDeserialise,
            // to decide whether older data needs upgrading.
            version = new SerialiseVersion(1, 1);
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            var keys = keyframes.GetKeyframes();
            if (keys != null)
                foreach (var key in keys)
                    key.PostDeserialise(_project, this);

            // Data saved before version 1.1 may hold Falloff child tracks, and those are stripped
            // here. For example, a loaded 1.0 track whose tracks list holds one Falloff track and
            // two others ends with just the two others. A list with no Falloff entry is left
            // untouched.
            if (loadedVersion < "1.1")
            {
                if (tracks != null && tracks.Count > 0)
                {
                    // Has a falloff track, remove it
                    if (tracks.Any(t => t.builtinName == eBuiltinTrack.Falloff))
                    {
                        // The filtered copy is assigned back through the tracks property instead
                        // of removing in place, so the replacement goes through that property's
                        // setter.
                        var x = new ResourceList<GMBaseTrack>(tracks);
                        x.RemoveAll(t => t.builtinName == eBuiltinTrack.Falloff);
                        tracks = x;
                    }
                }
            }

            // Runs after the keyframe loop, so the patch entries present at that point are handed
            // on. A track with no parent skips the append.
            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        private KeyframeStore<AudioKeyframe> mKeyframes = new KeyframeStore<AudioKeyframe>();
        [DataMember]
        public KeyframeStore<AudioKeyframe> keyframes 
        { 
            get { return GetValue(mKeyframes); } 
            set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); } 
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null)
                keyframes.Owner = this;
        }
    }
    #endregion

    #region Document
    [DataContract]
    public class GMCodeTrack : GMResourceTrack
    {
        public GMCodeTrack()
        {
            name = "variable";
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            var keys = keyframes.GetKeyframes();
            if (keys != null)
                foreach (var key in keys)
                    key.PostDeserialise(_project, this);

            // Same hand-off as the other resource tracks: patch entries go to the parent only when
            // there is one.
            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        private KeyframeStore<CodeKeyframe> mKeyframes = new KeyframeStore<CodeKeyframe>();
        [DataMember]
        public KeyframeStore<CodeKeyframe> keyframes
        {
            get { return GetValue(mKeyframes); }
            set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); }
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null)
                keyframes.Owner = this;
        }
    }
    #endregion

    #region Graphic
    [DataContract]
    public class GMGraphicTrack : GMResourceTrack
    {
        public GMGraphicTrack()
        {
            name = "variable";
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            var keys = keyframes.GetKeyframes();
            if (keys != null)
                foreach (var key in keys)
                    key.PostDeserialise(_project, this);

            // Appends this track's patch list to the parent's, after the keyframes have been
            // processed.
            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        private KeyframeStore<AssetSpriteKeyframe> mKeyframes = new KeyframeStore<AssetSpriteKeyframe>();
        [DataMember]
        public KeyframeStore<AssetSpriteKeyframe> keyframes 
        { 
            get { return GetValue(mKeyframes); } 
            set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); } 
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null)
                keyframes.Owner = this;
        }
    }
    #endregion


    #region Instance
    [DataContract]
    public class GMInstanceTrack : GMResourceTrack
    {
        public GMInstanceTrack()
        {
            name = "variable";
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            var keys = keyframes.GetKeyframes();
            if (keys != null)
                foreach (var key in keys)
                    key.PostDeserialise(_project, this);

            // As in the other resource tracks, a null parent means the patch list stays only on
            // this track.
            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        private KeyframeStore<AssetInstanceKeyframe> mKeyframes = new KeyframeStore<AssetInstanceKeyframe>();
        [DataMember]
        public KeyframeStore<AssetInstanceKeyframe> keyframes 
        { 
            get { return GetValue(mKeyframes); } 
            set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); } 
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null)
                keyframes.Owner = this;
        }
    }
    #endregion


    #region Particle
    [DataContract]
    public class GMParticleTrack : GMResourceTrack
    {
        public GMParticleTrack()
        {
            name = "variable";
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            var keys = keyframes.GetKeyframes();
            if (keys != null)
                foreach (var key in keys)
                    key.PostDeserialise(_project, this);

            // The parent collects this track's reference patches so they can be handled together
            // at the parent level.
            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        private KeyframeStore<AssetParticleSystemKeyframe> mKeyframes = new KeyframeStore<AssetParticleSystemKeyframe>();
        [DataMember]
        public KeyframeStore<AssetParticleSystemKeyframe> keyframes 
        { 
            get { return GetValue(mKeyframes); } 
            set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); } 
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null)
                keyframes.Owner = this;
        }
    }
    #endregion

    #region Resource
    /// <summary>
    /// Base for all the asset-keyed tracks in this file; it adds nothing beyond the default name.
    /// </summary>
    [DataContract]
    public class GMResourceTrack : GMBaseTrack
    {
        public GMResourceTrack()
        {
            name = "variable";
        }
    }
    #endregion

    #region Sequence
    [DataContract]
    public class GMSequenceTrack : GMResourceTrack
    {
        public GMSequenceTrack()
        {
            name = "variable";
            // Sequence tracks carry ChildrenShouldIgnoreOrigin from construction.
            traits = eTrackTraits.ChildrenShouldIgnoreOrigin;
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // The traits are re-applied after the base step, so whatever value came from the file
            // or from the base pass is overwritten. Every loaded GMSequenceTrack therefore ends
            // with ChildrenShouldIgnoreOrigin.
            traits = eTrackTraits.ChildrenShouldIgnoreOrigin;

            var keys = keyframes.GetKeyframes();
            if (keys != null)
                foreach (var key in keys)
                    key.PostDeserialise(_project, this);

            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        private KeyframeStore<AssetSequenceKeyframe> mKeyframes = new KeyframeStore<AssetSequenceKeyframe>();
        [DataMember]
        public KeyframeStore<AssetSequenceKeyframe> keyframes 
        { 
            get { return GetValue(mKeyframes); } 
            set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); } 
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null)
                keyframes.Owner = this;
        }
    }
    #endregion

    #region SpriteFrames
    [DataContract]
    public class GMSpriteFramesTrack : GMResourceTrack
    {
        private GMSprite mSpriteId;
        /// <summary>
        /// Only the getter is overridden, so reads always give "frames". The assignment in the
        /// constructor goes to the base setter and does not change what this getter returns.
        /// </summary>
        public override string name
        {
            get => "frames";
        }

        [DataMember]
        [Inspector23LTS22.InspectableIgnore]
        [JsonConverter(typeof(ResourceLinkConverter))]
        public GMSprite spriteId
        {
            get => mSpriteId;
            set
            {
                // The reference is stored through UpdateResourceReference on the backing field
                // rather than by plain assignment.
                UpdateResourceReference(value, ref mSpriteId);
            }
        }

        public GMSpriteFramesTrack()
        {
            name = "variable";
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            var keys = keyframes.GetKeyframes();
            if (keys != null)
                foreach (var key in keys)
                    key.PostDeserialise(_project, this);

            // After the keyframes are processed, the patch list is passed up to a parent if there
            // is one.
            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        private KeyframeStore<SpriteFrameKeyframe> mKeyframes = new KeyframeStore<SpriteFrameKeyframe>();
        [DataMember]
        public KeyframeStore<SpriteFrameKeyframe> keyframes 
        { 
            get { return GetValue(mKeyframes); } 
            set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); } 
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null)
                keyframes.Owner = this;
        }
    }
    #endregion

    #region Text
    [DataContract]
    public class GMTextTrack : GMResourceTrack
    {
        public GMTextTrack()
        {
            name = "variable";
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            var keys = keyframes.GetKeyframes();
            if (keys != null)
                foreach (var key in keys)
                    key.PostDeserialise(_project, this);

            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        private KeyframeStore<AssetTextKeyframe> mKeyframes = new KeyframeStore<AssetTextKeyframe>();
        [DataMember]
        public KeyframeStore<AssetTextKeyframe> keyframes 
        { 
            get { return GetValue(mKeyframes); } 
            set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); } 
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null)
                keyframes.Owner = this;
        }
    }
    #endregion
    #endregion

    #region GMResourceTrack

    #region Shape
    #region Files

    /// <summary>
    /// Holds a shape's bounds, two flags and its list of style groups. Each of these goes through
    /// GetValue and SetValueAndThrowChange like the other resources.
    /// </summary>
    [DataContract]
    public class GMShape : ResourceBase
    {
        /// <summary>
        /// All four bound fields default to 0, so a new shape has an empty box at the origin until
        /// bounds are assigned or loaded.
        /// </summary>
        private float mMinX = 0;
        [DataMember]
        public float minX 
        { 
            get { return GetValue(mMinX); } 
            set { SetValueAndThrowChange(value, ref mMinX); } 
        }

        private float mMinY = 0;
        [DataMember]
        public float minY 
        { 
            get { return GetValue(mMinY); } 
            set { SetValueAndThrowChange(value, ref mMinY); } 
        }

        private float mMaxX = 0;
        [DataMember]
        public float maxX 
        { 
            get { return GetValue(mMaxX); } 
            set { SetValueAndThrowChange(value, ref mMaxX); } 
        }

        private float mMaxY = 0;
        [DataMember]
        public float maxY 
        { 
            get { return GetValue(mMaxY); } 
            set { SetValueAndThrowChange(value, ref mMaxY); } 
        }

        private bool mTriangulated = false;
        [DataMember]
        public bool triangulated 
        { 
            get { return GetValue(mTriangulated); } 
            set { SetValueAndThrowChange(value, ref mTriangulated); } 
        }

        private bool mBaked = false;
        [DataMember]
        public bool baked 
        { 
            get { return GetValue(mBaked); } 
            set { SetValueAndThrowChange(value, ref mBaked); } 
        }

        /// <summary>
        /// There is no list until one is assigned or loaded, so readers of styleGroups must allow
        /// for null.
        /// </summary>
        private List<GMStyleGroup> mStyleGroups = null;
        [DataMember]
        public List<GMStyleGroup> styleGroups 
        { 
            get { return GetValue(mStyleGroups); } 
            set { SetValueAndThrowChange(value, ref mStyleGroups); } 
        }

        #region ResourceInterface
        public override string GetPath(string _name = null)
        {   // shape can't be put into folders
            return string.Empty;
        }
        #endregion
        public GMShape()
        {
        }
    }
    #endregion

    /// <summary>
    /// Groups sub shapes with the fill and line style lists they use. All three lists start null.
    /// </summary>
    [DataContract]
    public class GMStyleGroup : ResourceBase
    {
        private List<GMSubShape> mShapes = null;
        [DataMember]
        public List<GMSubShape> shapes 
        { 
            get { return GetValue(mShapes); } 
            set { SetValueAndThrowChange(value, ref mShapes); } 
        }

        private List<FillStyleData> mFillStyles = null;
        [DataMember]
        public List<FillStyleData> fillStyles 
        { 
            get { return GetValue(mFillStyles); }
            set { SetValueAndThrowChange(value, ref mFillStyles); } 
        }

        private List<LineStyleData> mLineStyleData = null;
        [DataMember]
        public List<LineStyleData> lineStyleData 
        { 
            get { return GetValue(mLineStyleData); } 
            set { SetValueAndThrowChange(value, ref mLineStyleData); } 
        }
        #region ResourceInterface
        /// <summary>
        /// Style groups return an empty path, the same as shapes.
        /// </summary>
        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }
        #endregion
        public GMStyleGroup()
        {
        }
    }

    /// <summary>
    /// Holds the geometry of one sub shape: point lists, index lists for triangles, and integer
    /// style selectors.
    /// </summary>
    [DataContract]
    public class GMSubShape : ResourceBase
    {
        private ResourceList<Point> mPoints = null;
        [DataMember]
        public ResourceList<Point> points 
        { 
            get { return GetValue(mPoints); } 
            set { SetValueAndThrowChange(value, ref mPoints); } 
        }

        private ResourceList<Point> mLines = null;
        [DataMember]
        public ResourceList<Point> lines 
        { 
            get { return GetValue(mLines); } 
            set { SetValueAndThrowChange(value, ref mLines); } 
        }

        /// <summary>
        /// Stores triangles as integers, unlike the Point-typed point and line lists.
        /// </summary>
        private ResourceList<int> mTris = null;
        [DataMember]
        public ResourceList<int> tris 
        { 
            get { return GetValue(mTris); } 
            set { SetValueAndThrowChange(value, ref mTris); } 
        }

        private ResourceList<int> mLineTris = null;
        [DataMember]
        public ResourceList<int> lineTris 
        { 
            get { return GetValue(mLineTris); }
            set { SetValueAndThrowChange(value, ref mLineTris); } 
        }

        private ResourceList<Point> mLinePoints = null;
        [DataMember]
        public ResourceList<Point> linePoints 
        { 
            get { return GetValue(mLinePoints); } 
            set { SetValueAndThrowChange(value, ref mLinePoints); } 
        }

        private int mFillStyle0 = 0;
        [DataMember]
        public int fillStyle0 
        { 
            get { return GetValue(mFillStyle0); } 
            set { SetValueAndThrowChange(value, ref mFillStyle0); } 
        }

        private int mFillStyle1 = 0;
        [DataMember]
        public int fillStyle1 
        { 
            get { return GetValue(mFillStyle1); }
            set { SetValueAndThrowChange(value, ref mFillStyle1); }
        }

        private int mLineStyle = 0;
        [DataMember]
        public int lineStyle 
        { 
            get { return GetValue(mLineStyle); }
            set { SetValueAndThrowChange(value, ref mLineStyle); }
        }

        /// <summary>
        /// Adds nothing beyond the base step; the geometry lists need no fix-up here.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
        }
        /// <summary>
        /// Unlike the track classes, this override does not call the base first. Each list is
        /// checked on its own because any of them may still be null, and all of them default to
        /// null.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            if (points != null)
                points.Owner = this;

            if (lines != null)
                lines.Owner = this;

            if (tris != null)
                tris.Owner = this;

            if (lineTris != null)
                lineTris.Owner = this;

            if (linePoints != null)
                linePoints.Owner = this;
        }
        #region ResourceInterface
        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }
        #endregion
        public GMSubShape()
        {
        }
    }

    #endregion
    #endregion

    #region GMImageLayer

    #region Folder
    /// <summary>
    /// A layer that holds other layers, including further folders, so layers form a tree.
    /// </summary>
    [DataContract]
    public class GMImageFolderLayer : GMImageLayer, IResourceContainer
    {
        /// <summary>
        /// Starts empty, so the enumeration in PostDeserialise and GetResources works on a new
        /// folder.
        /// </summary>
        private ResourceList<GMImageLayer> mLayers = new ResourceList<GMImageLayer>();
        [DataMember]
        [Inspector23LTS22.InspectableIgnore]
        public ResourceList<GMImageLayer> layers 
        { 
            get { return GetValue(mLayers); } 
            set { SetValueAndAlwaysThrowChange(value, ref mLayers); }
        }

        #region ResourceInterface
        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }
        #endregion
        #region IResourceInterface

        /// <summary>
        /// Each child layer is given this folder as its parent, so every layer in a nested tree
        /// points at the folder that holds it.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // The parent is assigned before the child's PostDeserialise runs, so the child already
            // sees this folder as its parent during its own pass. A nested folder then repeats the
            // process for its own children.
            foreach (var l in layers)
            {
                l.parent = this;
                l.PostDeserialise(_project);
            }

            // Runs only after every child has been processed and linked.
            RemoveBadReferences();
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (layers != null)
                layers.Owner = this;
        }
        #endregion
        #region IResourceContainer

        /// <summary>
        /// Reports no children while ContainsSubResources reports true, so the layers are presented
        /// as sub-resources rather than children.
        /// </summary>
        public bool ContainsChildren()
        {
            return false;
        }

        public bool ContainsSubResources() => true;

        /// <summary>
        /// For nested folders, the folder's contents are added before the folder itself. The result
        /// is passed through _sort, so the final order is whatever the delegate returns. Folders are
        /// descended into only when _recursive is set.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            var resources = new List<ResourceBase>();
            foreach (var l in layers)
            {
                if (_recursive && l is GMImageFolderLayer imgLayer)
                {
                    // For example, with recursion on, a folder holding folder B (which holds layer
                    // c) and then layer d builds the list c, B, d before _sort is applied.
                    resources.AddRange(imgLayer.GetResources(_sort, _recursive));
                }
                resources.Add(l);
            }

            return _sort(resources);
        }

        /// <summary>
        /// Refuses to add this folder to itself or a resource already parented here, returning
        /// false. Only folder layers are ever added: a plain GMImageLayer falls through to false.
        /// This method does not set the added folder's parent.
        /// </summary>
        public bool AddResource(ResourceBase _res)
        {
            if (((Object)_res == (Object)this))
            {
                return false;
            }

            if (((Object)_res.parent == (Object)this))
            {
                return false;
            }

            if (_res is GMImageFolderLayer folder)
            {
                // While ProjectInfo.Loading is set, the duplicate check is skipped and the folder
                // is appended even if already present. Otherwise a folder already in the list
                // returns false.
                if (ProjectInfo.Loading != null)
                {
                    layers.Add(folder);
                    return true;
                }
                else if (!layers.Contains(folder))
                {
                    layers.Add(folder);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only image layers can be removed this way. Any other resource returns false with no
        /// change.
        /// </summary>
        public bool RemoveResource(ResourceBase _res)
        {
            // Only the direct layers list is searched; a layer inside a nested folder is not found
            // here. A layer that is not in the list also returns false.
            if (_res is GMImageLayer item)
            {
                return layers.Remove(item);
            }

            return false;
        }

        /// <summary>
        /// Checks this folder's own name first, then each direct child's name in list order, so the
        /// first match wins. _resourcePath is not used in the matching.
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            if (_resourceName == name)
            {
                _res = (ResourceBase)this;
                return true;
            }

            foreach (var l in layers)
            {
                if (_resourceName == l.name)
                {
                    _res = (ResourceBase)l;
                    return true;
                }
                else if (_recursive)
                {
                    // With recursion on, a folder child whose own name does not match is searched
                    // depth-first before the next sibling is checked. A miss inside it continues
                    // the outer loop.
                    if (l is GMImageFolderLayer png)
                    {
                        if (png.GetResource(_resourceName, _resourcePath, _recursive, out _res) )
                        {
                            return true;
                        }
                    }
                }
            }

            // The out parameter has to be assigned on every path, so a failed search reports null.
            _res = null;
            return false;
        }
        #endregion
        public GMImageFolderLayer()
        {
        }
    }
    #endregion

    #region Layer
    [DataContract]
    public class GMImageLayer : ResourceBase
    {
        private bool mVisible = true;
        [DataMember]
        public bool visible
        {
            get => GetValue(mVisible);
            set => SetValueAndThrowChange(value, ref mVisible);
        }

        private bool mIsLocked = false;
        [DataMember]
        public bool isLocked 
        { 
            get { return GetValue(mIsLocked); }
            set { SetValueAndThrowChange(value , ref mIsLocked); }
        }

        /// <summary>
        /// Not initialised here, so a new layer has the enum's zero value until set or loaded.
        /// </summary>
        private eLayerBlendType mBlendMode;
        [DataMember]
        public eLayerBlendType blendMode 
        { 
            get { return GetValue(mBlendMode); }
            set { SetValueAndThrowChange(value, ref mBlendMode); } 
        }

        /// <summary>
        /// Layer opacity, 0-100
        /// </summary>
        private float mOpacity = 100;
        /// <summary>
        /// The range attribute limits the value only for the inspector; the setter stores any float
        /// as given.
        /// </summary>
        [DataMember]
        [Inspector23LTS22.InspectableRange(MinRange = 0, MaxRange = 100)]
        public float opacity 
        { 
            get { return GetValue(mOpacity); }
            set { SetValueAndThrowChange(value, ref mOpacity); }
        }

        /// <summary>
        /// Kept apart from name, which the constructor fills with a GUID, so what is shown can
        /// differ from the key that GetResource matches on.
        /// </summary>
        private string mDisplayName = string.Empty;
        [DataMember]
        public string displayName 
        { 
            get { return GetValue(mDisplayName); }
            set { SetValueAndThrowChange(value, ref mDisplayName); }
        }

        #region ResourceInterface
        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }
        #endregion
        public GMImageLayer()
        {
            // Each newly constructed layer, including each GMImageFolderLayer through this base
            // constructor, gets a distinct GUID name. This lets name-based lookups in GetResource
            // tell layers apart.
            name = System.Guid.NewGuid().ToString();
        }
    }
    #endregion
    #endregion
}
