/*
 * Holds a keyframe value that links to one project resource through Id. The four subclasses differ
 * only in the type their Clone casts Id to. While a parent resource is attached, writes to Id are
 * handed to the parent's UpdateResourceReference. PostDeserialise attaches that parent after
 * loading and registers the link only when the parent and the resource report different hosted
 * file paths. JSON and IChangeable handling match the curve keyframe: Newtonsoft with shared
 * default settings, and notices passed up the Owner chain.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SolbeTec.ResourcesJUN23.FastSerialisation;
using GMSCLibrary;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using GMSCLibrary23;
using System.Runtime.CompilerServices;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class AssetKeyframe : IKeyframeData, IJSONSerialise, ISerialise, IChangeable
    {
        /// <summary>
        /// Reports the runtime type name, so AssetSpriteKeyframe and its siblings write their own
        /// names. The setter discards input so deserialisation does not fail on it.
        /// </summary>
        [DataMember]
        [JsonProperty(Order = -10540)]
        public string resourceType { get => GetType().Name; set { } }

        [DataMember]
        [JsonProperty(Order = -10539)]
        public string resourceVersion => version.ToString();

        public SerialiseVersion loadedVersion { get; set; }

        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public ResourceBase Id
        {
            // With a parent, the write goes through UpdateResourceReference with the backing field
            // by ref and the name "Id". Otherwise it is a plain store.
            get => mId; set
            {
                if (mParent != null)
                    mParent.UpdateResourceReference(value, ref mId, "Id");
                else
                    mId = value;
            }
        }
        
        private ResourceBase mId;
        
        /// <summary>
        /// Set only by PostDeserialise. Keyframes built by the constructors or by Clone have none,
        /// so their Id writes are plain stores.
        /// </summary>
        private ResourceBase mParent;

        private SerialiseVersion version = new SerialiseVersion(1, 0);

        public AssetKeyframe() { }

        public AssetKeyframe(ResourceBase _id)
        {
            Id = _id;
        }

        /// <summary>
        /// The copy points at the same resource object and has no parent.
        /// </summary>
        public virtual IKeyframeData Clone()
        {
            return new AssetKeyframe(Id);

        }

        /// <summary>
        /// When both report the same hosted file path, nothing is registered. Otherwise the link is
        /// queued in m_refPatchList under "Id" and the parent becomes a referrer. _parent must be
        /// non-null whenever Id is set, because GetHostedFilePath is called on it.
        /// </summary>
        public virtual void PostDeserialise(GMProject _project, ResourceBase _parent)
        {
            this.mParent = _parent;

            if ((Id != null) && (_parent.GetHostedFilePath() != Id.GetHostedFilePath()))
            {
                _parent.m_refPatchList.Add(new ResourceBase.SIdRefProp(Id, "Id"));
                Id.AddReference(_parent);
            }
        }

        /// <summary>
        /// Returns the linked resource, or null when there is none.
        /// </summary>
        public ResourceBase GetResource()
        {
            return Id;
        }

        public virtual string Serialise() => JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);

        public virtual object Deserialise(string _object) => JsonConvert.DeserializeObject(_object, JSONSerialiseInfo.DefaultSettings);

        /// <summary>
        /// Any exception shows its message through MessageIO and returns false. Members populated
        /// before the failure keep their new values.
        /// </summary>
        public virtual bool Populate(string _object)
        {
            try
            {
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;
            }
            catch (Exception ex)
            {
                MessageIO.ShowError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Makes no field changes. The input is parsed and reserialised, which normalises
        /// formatting, and JObject.Parse throws on text that is not a JSON object.
        /// </summary>
        public virtual string Upgrade(string _object)
        {
            return JsonConvert.SerializeObject(Newtonsoft.Json.Linq.JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// A fresh serialisation must match the given string character for character.
        /// </summary>
        public virtual bool Verify(string _object)
        {
            string str = Serialise();

            return _object == str;
        }

        #region IChangeable



        /// <summary>
        /// Next link in the change chain. It is left out of the data contract, the inspector and
        /// undo tracking, and the forwarding members below do nothing when it is null.
        /// </summary>
        [Inspector23.InspectableIgnore]
        [UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner { get; set; }

        bool IChangeable.EventsSuppressed { get; set; }

        void IChangeable.PreUndo() {
            Owner?.PreUndo();
        }

        object IChangeable.Undo() {
            return this;
        }

        void IChangeable.PostUndo() {
            Owner?.PostUndo();
        }

        void IChangeable.PreRedo() {
            Owner?.PreRedo();
        }

        object IChangeable.Redo() {
            return this;
        }

        void IChangeable.PostRedo() {
            Owner?.PostRedo();
        }

        /// <summary>
        /// Null commands are dropped; others pass to the owner, so without an owner nothing is
        /// kept.
        /// </summary>
        void IChangeable.StoreUndoCommand(IUndoCommand _cmd) {
            if (_cmd == null)
                return;



            Owner?.StoreUndoCommand(_cmd);
        }


        /// <summary>
        /// Callbacks registered per property name through StartWatchingForChange.
        /// </summary>
        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties =
            new Dictionary<string, List<ChangedEventCallback>>();

        /// <summary>
        /// Local watchers are notified first; then the same property and source object go to the
        /// owner. When _property is omitted, CallerMemberName supplies it.
        /// </summary>
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null,
            bool _setDirty = true) {
            if (_object == null)
                _object = this;

            Changeable.ThrowChangeIn(watchedProperties, _property, _object);

            Owner?.Throw_Change(_property, _object, _setDirty);
        }

        void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property) {
            Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property) {
            Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        #endregion
    }

    /// <summary>
    /// Clone casts Id with as, so an Id that is not a GMSprite gives a clone with a null Id.
    /// </summary>
    [DataContract]
    public class AssetSpriteKeyframe : AssetKeyframe
    {
        public AssetSpriteKeyframe() { }
        public AssetSpriteKeyframe(GMSprite _sprite) : base(_sprite) { }

        public override IKeyframeData Clone()
        {
            return new AssetSpriteKeyframe(Id as GMSprite);
        }
    }

    /// <summary>
    /// An Id that is not a GMObject gives a clone with a null Id.
    /// </summary>
    [DataContract]
    public class AssetInstanceKeyframe : AssetKeyframe
    {
        public AssetInstanceKeyframe() { }
        public AssetInstanceKeyframe(GMObject _object) : base(_object) { }
        public override IKeyframeData Clone()
        {
            return new AssetInstanceKeyframe(Id as GMObject);
        }
    }

    /// <summary>
    /// An Id that is not a GMSequence gives a clone with a null Id.
    /// </summary>
    [DataContract]
    public class AssetSequenceKeyframe : AssetKeyframe
    {
        public AssetSequenceKeyframe() { }
        public AssetSequenceKeyframe(GMSequence _sequence) : base(_sequence) { }
        public override IKeyframeData Clone()
        {
            return new AssetSequenceKeyframe(Id as GMSequence);
        }
    }

    /// <summary>
    /// An Id that is not a GMParticleSystem gives a clone with a null Id.
    /// </summary>
    [DataContract]
    public class AssetParticleSystemKeyframe : AssetKeyframe
    {
        public AssetParticleSystemKeyframe() { }
        public AssetParticleSystemKeyframe(GMParticleSystem _asset) : base(_asset) { }
        public override IKeyframeData Clone()
        {
            return new AssetParticleSystemKeyframe(Id as GMParticleSystem);
        }
    }

}
