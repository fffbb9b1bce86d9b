/*
 * Defines three serialisable, change-tracked project objects: a room tile layer, a room view and
 * an audio emitter resource. On the layer and the view, most properties can inherit: the getter
 * returns the inherited source's value while inheritance is on. The setter first breaks
 * inheritance so the new value lands in the object's own field. Setters raise change notifications
 * by property name, and the view passes them, along with its undo hooks, up to its Owner. The tile
 * layer watches its tileset and tile map and re-raises their edits as its own changes; during
 * loading that wiring waits until Finalise.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMRTileLayer : GMRLayer
    {
        /// <summary>
        /// Private alias for the resolved tilesetId, so the tile size getters below follow an
        /// inherited tileset as well.
        /// </summary>
        private GMTileSet tileset { get { return tilesetId; } }

        private GMTileSet mTilesetRes;
        private int mX, mY;
        /// <summary>
        /// Starts as an empty 0 by 0 map, so tiles is never null before deserialisation replaces
        /// it.
        /// </summary>
        private TileMap mTiles = new TileMap(0, 0);
        /// <summary>
        /// Null when there is no inherited layer or it is not a tile layer, and the getters then
        /// fall back to this layer's own fields.
        /// </summary>
        private GMRTileLayer inheritedTileLayer { get { return inheritedLayer as GMRTileLayer; } }

        public GMRTileLayer()
            : base()
        {
            // Every new tile layer is stamped with serialisation version 1.1.
            version = new SerialiseVersion(1, 1);
        }

        /// <summary>
        /// Parses the stored JSON and overwrites only resourceVersion with this instance's value.
        /// It then reserialises with the default settings, so all other fields pass through
        /// unchanged.
        /// </summary>
        public override string Upgrade(string _object)
        {
            JObject parsed = JObject.Parse(_object);

            // - Updated version number
            parsed["resourceVersion"] = this.resourceVersion;

            _object = JsonConvert.SerializeObject(parsed, JSONSerialiseInfo.DefaultSettings);

            return _object;
        }

        [DataMember()]
        [CanInherit()]
        [InspectableAssetRef(typeof(GMTileSet), "Inspector_AssetRefFW", Sticky = true, Order = 2)]
        [JsonConverter(typeof(ResourceLinkConverter))]
        public GMTileSet tilesetId
        {
            // Uses the local field when inheritLayerSettings is off or no tile layer is inherited.
            // Otherwise it asks the inherited layer, which may in turn resolve through its own
            // parent.
            get => !inheritLayerSettings || inheritedTileLayer == null
                    ? GetValue(mTilesetRes, nameof(tilesetId))
                    : inheritedTileLayer.tilesetId;
            set
            {
                // Breaks inheritance before storing, so the assignment is not hidden by the getter
                // still returning the inherited value.
                if (inheritedTileLayer != null)
                    BreakInheritance(false);

                // While loading, converting or with events suppressed, no tileset watcher is
                // moved. Finalise attaches it once loading is complete; during loading the
                // reference is also updated before the value is stored.
                if (ProjectInfo.Loading != null || ProjectInfo.Converting || EventsSuppressed)
                {
                    if (ProjectInfo.Loading != null)
                        UpdateResourceReference(value, ref mTilesetRes, nameof(tilesetId));
                    SetValueAndThrowChange(value, ref mTilesetRes, nameof(tilesetId));
                    return;
                }
                // Unhooks the old tileset before the reference changes and hooks the new one after
                // it. Without this, edits to a previously used tileset would keep raising
                // tilesetView changes on this layer.
                GMTileSet res_sp = this.tilesetId;
                if (res_sp != null)
                    res_sp.StopWatchingForChange(TileSetViewChanged, null);
                UpdateResourceReference(value, ref mTilesetRes, nameof(tilesetId));
                res_sp = this.tilesetId;
                if (res_sp != null)
                    res_sp.StartWatchingForChange(TileSetViewChanged, null);
            }
        }

        [DataMember()]
        [CanInherit()]
        [Inspectable("Inspector_Offset", (string)null, 65, FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", Order = 100)]
        public int x
        {
            // Same resolution rule as tilesetId, applied to the layer's X offset.
            get => !inheritLayerSettings || inheritedTileLayer == null ? GetValue(mX, nameof(x)) : inheritedTileLayer.x;
            set
            {
                if (inheritedTileLayer != null)
                    BreakInheritance(false);
                SetValueAndThrowChange(value, ref mX, nameof(x));
            }
        }

        [DataMember()]
        [CanInherit()]
        [Inspectable("Inspector_Offset", (string)null, 74, FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", Order = 110)]
        public int y
        {
            // Same resolution rule, applied to the Y offset.
            get => !inheritLayerSettings || inheritedTileLayer == null ? GetValue(mY, nameof(y)) : inheritedTileLayer.y;
            set
            {
                if (inheritedTileLayer != null)
                    BreakInheritance(false);
                SetValueAndThrowChange(value, ref mY, nameof(y));
            }
        }

        [DataMember()]
        [InspectableIgnore()]
        [CanInherit()]
        public TileMap tiles
        {
            // Unlike the other properties, the getter does not consult the inherited layer, so the
            // tile data always comes from this layer.
            get => GetValue(mTiles, nameof(tiles));
            set
            {
                if (inheritedTileLayer != null)
                    BreakInheritance(false);
                // Detaches the handler from the current map before replacing it and attaches it to
                // the new one. Assigning the same map therefore still leaves exactly one
                // subscription.
                if (tiles != null)
                    tiles.OnChange -= TileMapChange;
                SetValueAndThrowChange(value, ref mTiles, nameof(tiles));
                if (tiles != null)
                    tiles.OnChange += TileMapChange;
            }
        }

        /// <summary>
        /// Reports any tile map edit as a "tiles.tilemap" change on this layer and marks it dirty.
        /// </summary>
        private void TileMapChange(TileMap _sender)
        {
            Throw_Change(nameof(tiles) + ".tilemap", null, true);
        }

        [InspectableIgnore()]
        public int prevTileWidth
        {
            // Reports 0 when no tileset is resolved, so callers get a size without a null check.
            get { return this.tileset == null ? 0 : this.tileset.tileWidth; }
        }
        [InspectableIgnore()]
        public int prevTileHeight
        {
            get { return this.tileset == null ? 0 : this.tileset.tileHeight; }
        }

        /// <summary>
        /// Prefixes the tileset's property name, so a tileWidth change on the tileset is raised
        /// here as "tilesetView.tileWidth".
        /// </summary>
        private void TileSetViewChanged(object _sender, string _property)
        {
            Throw_Change("tilesetView." + _property, null, true);
        }

        /// <summary>
        /// Runs in this order: base setup, resolving inheritance, handing this layer's pending
        /// reference patches to the parent, claiming ownership of the tile map, then dropping bad
        /// references.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            UpdateInheritance();
            parent?.m_refPatchList.AddRange(m_refPatchList);
            mTiles.Owner = this;
            RemoveBadReferences();
        }

        /// <summary>
        /// Attaches the tileset watcher and the tile map handler that the setters skip while
        /// loading.
        /// </summary>
        public override void Finalise()
        {
            base.Finalise();
            GMTileSet res_sp = this.tilesetId;
            if (res_sp != null)
                res_sp.StartWatchingForChange(TileSetViewChanged, null);
            if (tiles != null)
                tiles.OnChange += TileMapChange;
        }
    }

    /// <summary>
    /// The definition of a GameMaker Studio room "view"
    /// </summary>
    [DataContract]
    public class GMRView : IChangeable
    {
        /// <summary>
        /// When true and inheritedSettings is set, every CanInherit getter reads from
        /// inheritedSettings instead of the local fields.
        /// </summary>
        private bool mInherit;
        public GMRView inheritedSettings;
        private bool mVisible;
        private int mXView;
        private int mYView;
        private int mWView;
        private int mHView;
        private int mXPort;
        private int mYPort;
        private int mWPort;
        private int mHPort;

        [DataMember()]
        public bool inherit
        {
            get => mInherit;
            set
            {
                // Only changes the flag and raises a change; no values are copied here, unlike
                // BreakInheritance.
                mInherit = value;
                Throw_Change(nameof(inherit));
            }
        }

        /// <summary>
        /// Returns the parent of the owning room, or null when Owner is not a GMRoom.
        /// </summary>
        public GMRoom parentRoom { get => (Owner as GMRoom)?.parentRoom; }

        [DataMember()]
        [CanInherit()]
        public bool visible
        {
            // Each view property follows this rule: with inherit on and a source present it
            // returns the source's value, otherwise the local field. Its setter breaks inheritance
            // first whenever a source exists, even if inherit is already off.
            get => inherit && inheritedSettings != null ? inheritedSettings.visible : mVisible;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();
                Changeable.SetValueAndThrowChangeIn(value, ref mVisible, this, nameof(visible));
            }
        }
        [DataMember()]
        [CanInherit()]
        [Inspectable(Category = "Inspector_Category_View")]
        public int xview
        {
            get => inherit && inheritedSettings != null ? inheritedSettings.xview : mXView;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();
                // Example: inherit is on and the source has xview 100 and yview 20. Setting xview
                // to 5 switches inherit off and copies 100 and 20 into the local fields, then
                // stores 5, leaving yview at 20.
                Changeable.SetValueAndThrowChangeIn(value, ref mXView, this, nameof(xview));
            }
        }
        [DataMember()]
        [CanInherit()]
        [Inspectable(Category = "Inspector_Category_View")]
        public int yview
        {
            get => inherit && inheritedSettings != null ? inheritedSettings.yview : mYView;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();
                Changeable.SetValueAndThrowChangeIn(value, ref mYView, this, nameof(yview));
            }
        }
        [DataMember()]
        [CanInherit()]
        [InspectableLowerBound(LowerBound = 0, Category = "Inspector_Category_View")]
        public int wview
        {
            get => inherit && inheritedSettings != null ? inheritedSettings.wview : mWView;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();
                Changeable.SetValueAndThrowChangeIn(value, ref mWView, this, nameof(wview));
            }
        }
        [DataMember()]
        [CanInherit()]
        [InspectableLowerBound(LowerBound = 0, Category = "Inspector_Category_View")]
        public int hview
        {
            get => inherit && inheritedSettings != null ? inheritedSettings.hview : mHView;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();
                Changeable.SetValueAndThrowChangeIn(value, ref mHView, this, nameof(hview));
            }
        }
        [DataMember()]
        [CanInherit()]
        [Inspectable(Category = "Inspector_Category_Viewport")]
        public int xport
        {
            get => inherit && inheritedSettings != null ? inheritedSettings.xport : mXPort;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();
                Changeable.SetValueAndThrowChangeIn(value, ref mXPort, this, nameof(xport));
            }
        }
        [DataMember()]
        [CanInherit()]
        [Inspectable(Category = "Inspector_Category_Viewport")]
        public int yport
        {
            get => inherit && inheritedSettings != null ? inheritedSettings.yport : mYPort;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();
                Changeable.SetValueAndThrowChangeIn(value, ref mYPort, this, nameof(yport));
            }
        }
        [DataMember()]
        [CanInherit()]
        [InspectableLowerBound(LowerBound = 0, Category = "Inspector_Category_Viewport")]
        public int wport
        {
            get => inherit && inheritedSettings != null ? inheritedSettings.wport : mWPort;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();
                Changeable.SetValueAndThrowChangeIn(value, ref mWPort, this, nameof(wport));
            }
        }
        [DataMember()]
        [CanInherit()]
        [InspectableLowerBound(LowerBound = 0, Category = "Inspector_Category_Viewport")]
        public int hport
        {
            get => inherit && inheritedSettings != null ? inheritedSettings.hport : mHPort;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();
                Changeable.SetValueAndThrowChangeIn(value, ref mHPort, this, nameof(hport));
            }
        }
        /// <summary>
        /// Defaults to 32 through mHBorder below, since the backing fields are initialised after
        /// the properties.
        /// </summary>
        [DataMember()]
        [CanInherit()]
        [InspectableLowerBound(LowerBound = 0)]
        public int hborder
        {
            get => inherit && inheritedSettings != null ? inheritedSettings.hborder : mHBorder;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();
                Changeable.SetValueAndThrowChangeIn(value, ref mHBorder, this, nameof(hborder));
            }
        }
        [DataMember()]
        [CanInherit()]
        [InspectableLowerBound(LowerBound = 0)]
        public int vborder
        {
            get => inherit && inheritedSettings != null ? inheritedSettings.vborder : mVBorder;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();
                Changeable.SetValueAndThrowChangeIn(value, ref mVBorder, this, nameof(vborder));
            }
        }
        [DataMember()]
        [CanInherit()]
        public int hspeed
        {
            // Defaults to -1 through mHSpeed.
            get => inherit && inheritedSettings != null ? inheritedSettings.hspeed : mHSpeed;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();
                Changeable.SetValueAndThrowChangeIn(value, ref mHSpeed, this, nameof(hspeed));
            }
        }
        [DataMember()]
        [CanInherit()]
        public int vspeed
        {
            get => inherit && inheritedSettings != null ? inheritedSettings.vspeed : mVSpeed;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();
                Changeable.SetValueAndThrowChangeIn(value, ref mVSpeed, this, nameof(vspeed));
            }
        }
        [DataMember()]
        [CanInherit()]
        [JsonConverter(typeof(ResourceLinkConverter))]
        public GMObject objectId
        {
            get => inherit && inheritedSettings != null ? inheritedSettings.objectId : mObjectRes;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();
                // Registers OnObjectUpdate with the object resource, then stores the value, which
                // raises the objectId change to watchers and the owner.
                Changeable.SetResource(ref mObjectRes, value, OnObjectUpdate);
                Changeable.SetValueAndThrowChangeIn(value, ref mObjectRes, this, nameof(objectId));
                Throw_Change(nameof(objectId));
            }
        }

        /// <summary>
        /// Defaults used when no saved value overrides them: 32-pixel borders and -1 speeds.
        /// </summary>
        private int mVBorder = 32;
        private int mHBorder = 32;
        private int mHSpeed = -1;
        private int mVSpeed = -1;

        private GMObject mObjectRes;

        /// <summary>
        /// Only name or path changes on the referenced object mark the owning room dirty; other
        /// property changes and non-room owners are ignored.
        /// </summary>
        private void OnObjectUpdate(object _sender, string _property)
        {
            if (nameof(GMObject.name) == _property || nameof(GMObject.path) == _property)
                (Owner as GMRoom)?.SetDirty();
        }

        /// <summary>
        /// Switches inherit off first, so the setters that UpdateInheritance calls see inherit
        /// false and do not copy again. The copy runs only when inheritance was actually on.
        /// </summary>
        internal void BreakInheritance()
        {
            bool tempInherit = inherit;
            inherit = false;
            if (tempInherit)
                UpdateInheritance();
        }

        /// <summary>
        /// Copies every public property marked CanInherit from the source by calling its setter.
        /// This freezes the inherited values locally. A change to inherit is raised even when there
        /// is no source.
        /// </summary>
        private void UpdateInheritance()
        {
            if (inheritedSettings is not null)
            {
                foreach (var prop in GetType().GetProperties())
                {
                    if (prop.IsDefined(typeof(CanInheritAttribute)))
                        prop.SetValue(this, prop.GetValue(inheritedSettings));
                }
            }
            Throw_Change(nameof(inherit));
        }

        /// <summary>
        /// Parent in the change chain; it is excluded from serialisation, undo and the inspector.
        /// </summary>
        [InspectableIgnore, UndoDisable, IgnoreDataMember]
        public IChangeable Owner { get; set; }

        bool IChangeable.EventsSuppressed { get; set; }

        /// <summary>
        /// Undo and redo are handled by the owner. This object only forwards the pre and post hooks
        /// and returns itself as the result.
        /// </summary>
        void IChangeable.PreUndo()
        {
            Owner?.PreUndo();
        }

        object IChangeable.Undo()
        {
            return this;
        }

        void IChangeable.PostUndo()
        {
            Owner?.PostUndo();
        }

        void IChangeable.PreRedo()
        {
            Owner?.PreRedo();
        }

        object IChangeable.Redo()
        {
            return this;
        }

        void IChangeable.PostRedo()
        {
            Owner?.PostRedo();
        }

        void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
        {
            // A null command is dropped, and so is any command when there is no owner to store it.
            if (_cmd == null)
                return;
            Owner?.StoreUndoCommand(_cmd);
        }

        /// <summary>
        /// Raises a change with this view as the default object to local watchers first, then
        /// forwards the same property and object to the owner.
        /// </summary>
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            if (_object == null)
                _object = this;
            Changeable.ThrowChangeIn(watchedProperties, _property, _object);
            Owner?.Throw_Change(_property, _object, _setDirty);
        }

        /// <summary>
        /// Maps a property name to the callbacks watching it, and is filled through the start and
        /// stop methods below.
        /// </summary>
        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new();

        void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
        }
    }


    /*************************************************************************/
    /// <summary>
    /// Represents an audio emitter resource
    /// </summary>
    /*************************************************************************/
    [DataContract()]
    public class GMAudioEmitter : ResourceBase
    {
        public GMAudioEmitter()
            : base()
        {
        }

        /// <summary>
        /// Starts as an empty list, so sounds is never null for a new emitter.
        /// </summary>
        private List<GMSound> mSounds = new();

        [DataMember()]
        [JsonConverter(typeof(ResourceLinkListConverter<GMSound>))]
        public List<GMSound> sounds
        {
            get => GetValue(mSounds, nameof(sounds));
            set => SetValueAndThrowChange(value, ref mSounds, nameof(sounds));
        }

        public override string GetPath(string _name = null)
        {
            // Uses the given name over the resource name. For example, "em1" gives "em1.yy"; with
            // both null the result is just ".yy".
            return (_name ?? name ?? string.Empty) + ".yy";
        }

        public override string GetDirectory(string _name = null)
        {
            // Puts each emitter in its own folder under "audioemitters", named the same way as the
            // file path.
            return FileIO.PathCombine("audioemitters", _name ?? name ?? string.Empty);
        }
    }
}
