/*
 * Keyframe data that points at one project resource through Id. The typed subclasses for sprites,
 * objects, sequences and particle systems differ only in the type they clone as. Once
 * PostDeserialise has recorded the parent resource, Id writes go through that parent's
 * UpdateResourceReference; before that they set the field directly. The JSON methods use
 * JSONSerialiseInfo.DefaultSettings, and change and undo calls are passed on to Owner.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.Collections.Generic;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract]
    public class AssetKeyframe : IKeyframeData
    {
        /// <summary>
        /// Reported as resourceVersion, while loadedVersion is kept apart from it.
        /// </summary>
        private SerialiseVersion version = new SerialiseVersion(1, 0);
        [DataMember] [JsonProperty(Order = -10540)] public string resourceType { get { return GetType().Name; } set{} }
        [DataMember] [JsonProperty(Order = -10539)] public string resourceVersion { get { return version.ToString(); } }
        public SerialiseVersion loadedVersion { get; set; }
        /// <summary>
        /// Any ResourceBase is accepted here; the subclasses narrow the type only in Clone.
        /// </summary>
        private ResourceBase mId;
        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter)), GMSCLibrary23.GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
        public ResourceBase Id { 
            get { return mId; } 
            // With a parent, the parent updates its reference bookkeeping and the backing field by
            // ref. Without one, as right after construction, the field is assigned directly.
            set { 
                if (mParent != null) 
                    mParent.UpdateResourceReference(value, ref mId, nameof(Id));
                else
                    mId = value;
            } 
        }

        private ResourceBase mParent;
        public AssetKeyframe()
        {
        }
        /// <summary>
        /// mParent is still null here, so the id is stored without notifying any resource.
        /// </summary>
        public AssetKeyframe(ResourceBase _id)
        {
            Id = _id;
        }

        /// <inheritdoc />
        public virtual IKeyframeData Clone()
        {
            // The clone shares the same resource object and has no parent until its own
            // PostDeserialise runs.
            return new AssetKeyframe(Id);
        }

        /// <summary>
        /// Only links whose hosted file path differs from the parent's are added to the patch list
        /// and reference count. _parent must be non-null, because it is dereferenced whenever Id is
        /// set.
        /// </summary>
        public virtual void PostDeserialise(GMProject _project, ResourceBase _parent)
        {
            mParent = _parent;
            if (Id != null && _parent.GetHostedFilePath() != Id.GetHostedFilePath())
            {
                _parent.m_refPatchList.Add(new ResourceBase.SIdRefProp(Id, "Id"));
                Id.AddReference(_parent);
            }
        }

        public ResourceBase GetResource()
        {
            return Id;
        }
        #region Serialise Interface
        public virtual string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }
        /// <summary>
        /// Builds a new object and leaves this one unchanged.
        /// </summary>
        public virtual object Deserialise(string _object)
        {
            return JsonConvert.DeserializeObject(_object, JSONSerialiseInfo.DefaultSettings);
        }
        /// <summary>
        /// Exceptions are reported through MessageIO and turned into false.
        /// </summary>
        public virtual bool Populate(string _object)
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

        /// <summary>
        /// No field renames apply here. The text is only parsed into a JObject and written back
        /// with the default settings, and parsing throws if the text is not a JSON object.
        /// </summary>
        public virtual string Upgrade(string _object)
        {
            {
                var jsonObj = Newtonsoft.Json.Linq.JObject.Parse(_object);
                _object = JsonConvert.SerializeObject(jsonObj, JSONSerialiseInfo.DefaultSettings);
            }

            return _object;
        }

        /// <summary>
        /// Exact string match against a fresh Serialise, so formatting differences count as a
        /// mismatch.
        /// </summary>
        public virtual bool Verify(string _object)
        {
            string actual = Serialise();
            return _object == actual;
        }


        #endregion Serialise Interface

        #region Changeable Interface
        /// <summary>
        /// Excluded from serialisation and undo tracking. The undo hooks below forward to it when
        /// it is set.
        /// </summary>
        [InspectableIgnore, UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner { get; set; }

        bool IChangeable.EventsSuppressed { get; set; }
        void IChangeable.PreUndo() { Owner?.PreUndo(); }
        object IChangeable.Undo() { return this; }
        void IChangeable.PostUndo() { Owner?.PostUndo(); }
        void IChangeable.PreRedo() { Owner?.PreRedo(); }
        object IChangeable.Redo() { return this; }
        void IChangeable.PostRedo() { Owner?.PostRedo(); }
        void IChangeable.StoreUndoCommand(IUndoCommand _cmd) { if (_cmd != null) Owner?.StoreUndoCommand(_cmd); }

        /// <summary>
        /// Callbacks per property name, held for this instance only.
        /// </summary>
        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
        /// <summary>
        /// Notifies local watchers and then passes the change on to Owner; a null _object becomes
        /// this keyframe.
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

    [DataContract]
    public class AssetSpriteKeyframe : AssetKeyframe
    {
        public AssetSpriteKeyframe()
        {
        }
        /// <summary>
        /// The sprite is stored in the base Id.
        /// </summary>
        public AssetSpriteKeyframe(GMSprite _sprite) : base(_sprite)
        {
        }

        /// <inheritdoc />
        public override IKeyframeData Clone()
        {
            // The cast gives null when Id is not a GMSprite, so in that case the clone has no
            // resource.
            return new AssetSpriteKeyframe(Id as GMSprite);
        }
    }

    [DataContract]
    public class AssetInstanceKeyframe : AssetKeyframe
    {
        public AssetInstanceKeyframe()
        {
        }
        public AssetInstanceKeyframe(GMObject _object) : base(_object)
        {
        }

        /// <inheritdoc />
        public override IKeyframeData Clone()
        {
            // As with the sprite clone, an Id that is not a GMObject clones to a null id.
            return new AssetInstanceKeyframe(Id as GMObject);
        }
    }

    [DataContract]
    public class AssetSequenceKeyframe : AssetKeyframe
    {
        public AssetSequenceKeyframe()
        {
        }
        public AssetSequenceKeyframe(GMSequence _sequence) : base(_sequence)
        {
        }

        /// <inheritdoc />
        public override IKeyframeData Clone()
        {
            // An Id that is not a GMSequence clones to a null id.
            return new AssetSequenceKeyframe(Id as GMSequence);
        }
    }

    [DataContract]
    public class AssetParticleSystemKeyframe : AssetKeyframe
    {
        public AssetParticleSystemKeyframe()
        {
        }
        public AssetParticleSystemKeyframe(GMParticleSystem _asset) : base(_asset)
        {
        }

        /// <inheritdoc />
        public override IKeyframeData Clone()
        {
            // An Id that is not a GMParticleSystem clones to a null id.
            return new AssetParticleSystemKeyframe(Id as GMParticleSystem);
        }
    }
}
