/*
 * Keyframe data that holds an animation curve in one of two ways: embedded, as an owned curve
 * object in EmbeddedAnimCurve, or linked, as a reference to a separate curve resource in
 * AnimCurveId. When both are read through AnimCurve, the embedded one wins. Once the public
 * constructor or PostDeserialise has set a GMRealTrack parent, writes to the linked id go through
 * that track's reference bookkeeping. Serialise, Populate, Upgrade and Verify all use
 * JSONSerialiseInfo.DefaultSettings, and every change and undo call is passed on to Owner.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract]
    public class AnimCurveKeyframe : IKeyframeData
    {
        /// <summary>
        /// Written out as resourceVersion; loadedVersion is kept separate and is the value Upgrade
        /// checks.
        /// </summary>
        private SerialiseVersion version = new SerialiseVersion(1, 0);
        /// <summary>
        /// The setter discards incoming values, so the serialised type name always comes from the
        /// runtime type, and a subclass writes its own name.
        /// </summary>
        [DataMember] [JsonProperty(Order = -10540)] public string resourceType { get { return GetType().Name; } set{} }
        [DataMember] [JsonProperty(Order = -10539)] public string resourceVersion { get { return version.ToString(); } }
        /// <summary>
        /// It has no DataMember, so the serialiser does not write it. While it stays null, Upgrade
        /// treats the JSON as unversioned and renames fields.
        /// </summary>
        public SerialiseVersion loadedVersion { get; set; }

        /// <summary>
        /// True when either an embedded or a linked curve is present, since AnimCurve returns
        /// whichever of the two is set.
        /// </summary>
        public bool IsCurveKey { get { return EmbeddedAnimCurve != null || AnimCurve != null; } }

        private GMAnimCurve mAnimCurveId;
        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter)), GMSCLibrary23.GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
        public GMAnimCurve AnimCurveId { 
            get { return mAnimCurveId; } 
            // With a parent track, the assignment is handed to UpdateResourceReference along with
            // the backing field by ref and the property name, so the track can adjust its
            // references. Without a parent, as in the parameterless and protected constructors,
            // the field is written directly.
            set { 
                if (mParent != null) 
                    mParent.UpdateResourceReference(value, ref mAnimCurveId, nameof(AnimCurveId));
                else
                    mAnimCurveId = value;
            }
        }

        public bool ShouldSerializeEmbeddedAnimCurve { get { return EmbeddedAnimCurve != null; } }
        public bool ShouldSerializeAnimCurveId { get { return AnimCurveId != null; } }

        /// <summary>
        /// The owned curve is stored inline in this keyframe's JSON. PostDeserialise gives it the
        /// parent and runs its own PostDeserialise.
        /// </summary>
        [DataMember] public GMAnimCurve EmbeddedAnimCurve;

        /// <summary>
        /// Returns either AnimCurve or AnimCurveId, with embedded taking precedence, as per GM.
        /// </summary>
        public GMAnimCurve AnimCurve { 
            get { 
                if (EmbeddedAnimCurve == null)
                    return AnimCurveId; 
                else
                    return EmbeddedAnimCurve;
            } 
        }

        private GMRealTrack mParent;
        public AnimCurveKeyframe() { }
        /// <summary>
        /// mParent is set first, so the id assignment already goes through the track. With
        /// _embedded true, the given curve ends up in EmbeddedAnimCurve and AnimCurveId is cleared.
        /// Otherwise the curve is kept only as the linked id.
        /// </summary>
        public AnimCurveKeyframe(GMAnimCurve _animCurve, bool _embedded, GMRealTrack _realTrack) 
        {
            mParent = _realTrack;
            AnimCurveId = _animCurve;
            EmbeddedAnimCurve = _embedded ? new GMAnimCurve() : null;
            if (_embedded)
            {
                EmbeddedAnimCurve = _animCurve;
                AnimCurveId = null;
            }
        }

        /// <summary>
        /// Used by Clone. No parent is set, so AnimCurveId is written straight to the field without
        /// touching any track's references.
        /// </summary>
        protected AnimCurveKeyframe(GMAnimCurve _animCurve, GMAnimCurve _curve) 
        {
            AnimCurveId = _animCurve;
            EmbeddedAnimCurve = _curve;
        }

        /// <inheritdoc />
        public virtual IKeyframeData Clone()
        {
            // Keeps the same linked id but a duplicate of the embedded curve, so the clone never
            // shares the embedded curve object.
            return new AnimCurveKeyframe(AnimCurveId, CloneEmbeddedCurve());
        }

        /// <summary>
        /// Returns null when nothing is embedded. Otherwise it returns Duplicate(false) cast with
        /// as, which gives null if the duplicate is not a GMAnimCurve.
        /// </summary>
        protected GMAnimCurve CloneEmbeddedCurve()
        {
            if (EmbeddedAnimCurve == null)
                return null;

            return EmbeddedAnimCurve.Duplicate(false) as GMAnimCurve;
        }

        /// <summary>
        /// _parent must be non-null whenever either curve is set, because both branches dereference
        /// it. mParent becomes null when _parent is not a GMRealTrack, and later AnimCurveId writes
        /// then bypass any track.
        /// </summary>
        public virtual void PostDeserialise(GMProject _project, ResourceBase _parent)
        {
            mParent = _parent as GMRealTrack;
            if (EmbeddedAnimCurve != null)
            {
                EmbeddedAnimCurve.parent = _parent;
                EmbeddedAnimCurve.PostDeserialise(_project);
            }
            if (AnimCurveId != null)
            {
                // Records the link under the name "AnimCurveId" in the parent's patch list and
                // registers the parent as a user of the curve resource.
                _parent.m_refPatchList.Add(new ResourceBase.SIdRefProp(AnimCurveId, "AnimCurveId"));
                AnimCurveId.AddReference(_parent);
            }
        }

        /// <summary>
        /// Returns only the linked id, so a keyframe holding just an embedded curve gives null
        /// here.
        /// </summary>
        public ResourceBase GetResource()
        {
            return AnimCurveId;
        }

        #region Serialise Interface
        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }
        public object Deserialise(string _object)
        {
            // Builds and returns a new object; this instance is not changed.
            return JsonConvert.DeserializeObject(_object, JSONSerialiseInfo.DefaultSettings); 
        }
        /// <summary>
        /// Any exception is shown through MessageIO and turned into false instead of being
        /// rethrown.
        /// </summary>
        public bool Populate(string _object)
        {
            try
            {
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;
            }
            catch (System.Exception _error)
            {
                MessageIO.ShowError(_error.Message);
                return false;
            }
        }
        public virtual string Upgrade(string _object)
        {
            {
                var jsonObj = Newtonsoft.Json.Linq.JObject.Parse(_object);
                // For unversioned JSON, a key named "animcurve" is moved to "EmbeddedAnimCurve"
                // and the old key is dropped.
                if (null == loadedVersion)
                {
                    if (jsonObj.ContainsKey("animcurve"))
                    {
                        jsonObj["EmbeddedAnimCurve"] = jsonObj["animcurve"];
                        jsonObj.Property("animcurve").Remove();
                    }
                }
                // The text is re-serialised with the default settings even when nothing was
                // renamed.
                _object = JsonConvert.SerializeObject(jsonObj, JSONSerialiseInfo.DefaultSettings);
            }

            return _object;
        }

        /// <summary>
        /// Plain string equality, so any difference in formatting or property order returns false.
        /// </summary>
        public bool Verify(string _object)
        {
            string actual = Serialise();
            return _object == actual;
        }


        #endregion Serialise Interface

        #region Changeable Interface
        /// <summary>
        /// Not serialised and not tracked by undo. The undo hooks below forward to it when it is
        /// set.
        /// </summary>
        [InspectableIgnore, UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner { get; set; }

        bool IChangeable.EventsSuppressed { get; set; }
        void IChangeable.PreUndo() { Owner?.PreUndo(); }
        /// <summary>
        /// Undo and Redo both return this instance itself.
        /// </summary>
        object IChangeable.Undo() { return this; }
        void IChangeable.PostUndo() { Owner?.PostUndo(); }
        void IChangeable.PreRedo() { Owner?.PreRedo(); }
        object IChangeable.Redo() { return this; }
        void IChangeable.PostRedo() { Owner?.PostRedo(); }
        void IChangeable.StoreUndoCommand(IUndoCommand _cmd) { if (_cmd != null) Owner?.StoreUndoCommand(_cmd); }

        /// <summary>
        /// Callbacks for this instance only, keyed by property name and filled by
        /// StartWatchingForChange.
        /// </summary>
        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
        /// <summary>
        /// Local watchers are notified first, and then the same change goes up to Owner. _object
        /// defaults to this keyframe, and _setDirty is passed through untouched.
        /// </summary>
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            if (_object == null)
                _object = this;

            Changeable.ThrowChangeIn(watchedProperties, _property, _object);
            Owner?.Throw_Change(_property, _object, _setDirty);
        }
        void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property) { Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property); }
        void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property) { Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property); }
        #endregion Changeable Interface
    }
}
