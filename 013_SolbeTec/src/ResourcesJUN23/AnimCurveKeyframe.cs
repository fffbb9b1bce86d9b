/*
 * Holds one animation-curve keyframe value: either a link to a curve resource in AnimCurveId or a
 * curve of its own in EmbeddedAnimCurve, and AnimCurve reads the embedded one first. While a
 * parent track is attached, writes to the link are handed to the parent's UpdateResourceReference.
 * PostDeserialise attaches that parent after loading and queues the link for patching. JSON goes
 * through Newtonsoft with shared default settings. The IChangeable members keep a per-property
 * callback table and pass undo, redo and change notices up the Owner chain.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SolbeTec.ResourcesJUN23.FastSerialisation;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using GMSCLibrary23;
using System.Runtime.CompilerServices;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class AnimCurveKeyframe : IKeyframeData, IJSONSerialise, ISerialise, IChangeable
    {
        /// <summary>
        /// The getter reports the runtime type name, so a subclass writes its own name, and the
        /// empty setter lets deserialisation assign it with no effect. The negative JsonProperty
        /// orders place this and resourceVersion ahead of members with the default order.
        /// </summary>
        [DataMember]
        [JsonProperty(Order = -10540)]
        public string resourceType { get => GetType().Name; set { } }
        
        [DataMember]
        [JsonProperty(Order = -10539)]
        public string resourceVersion => version.ToString();
        
        /// <summary>
        /// Set from outside; Upgrade applies its rename only while this is null.
        /// </summary>
        public SerialiseVersion loadedVersion { get; set; }

        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMAnimCurve AnimCurveId
        {
            // With a parent, the write is handed to the parent's UpdateResourceReference along
            // with the backing field by ref and the property name. Without one it is a plain
            // store, which is the case in the protected constructor and before PostDeserialise.
            get => mAnimCurveId; set
            {
                if (mParent != null)
                    mParent.UpdateResourceReference(value, ref mAnimCurveId, "AnimCurveId");
                else
                    mAnimCurveId = value;
            }
        }
        private GMAnimCurve mAnimCurveId;
                                
        [DataMember]
        public GMAnimCurve EmbeddedAnimCurve;

        /// <summary>
        /// True when either form of curve is present. AnimCurve gives the embedded curve priority,
        /// so when both are set, readers of AnimCurve never see the link.
        /// </summary>
        public bool IsCurveKey => EmbeddedAnimCurve != null || AnimCurve != null;

        public bool ShouldSerializeEmbeddedAnimCurve => EmbeddedAnimCurve != null;
        public bool ShouldSerializeAnimCurveId => AnimCurveId != null;

        public GMAnimCurve AnimCurve => EmbeddedAnimCurve == null ? AnimCurveId : EmbeddedAnimCurve;

        private SerialiseVersion version = new SerialiseVersion(1, 0);

        public AnimCurveKeyframe() { }

        private GMRealTrack mParent;

        /// <summary>
        /// mParent is set first, so the AnimCurveId writes below go through the track. When
        /// _embedded is true, the given curve becomes the embedded one and the link is then
        /// cleared, which leaves only one form set.
        /// </summary>
        public AnimCurveKeyframe(GMAnimCurve _animCurve, bool _embedded, GMRealTrack _realTrack)
        {
            mParent = _realTrack;
            this.AnimCurveId = _animCurve;
            EmbeddedAnimCurve = _embedded ? new GMAnimCurve() : null;

            if (_embedded)
            {
                EmbeddedAnimCurve = _animCurve;
                AnimCurveId = null;
            }
        }

        /// <summary>
        /// Used by Clone. No parent is set here, so both assignments are plain stores.
        /// </summary>
        protected AnimCurveKeyframe(GMAnimCurve _animCurve, GMAnimCurve _curve)
        {
            AnimCurveId = _animCurve;
            EmbeddedAnimCurve = _curve;
        }

        public virtual IKeyframeData Clone()
        {
            // Keeps the same link and copies the embedded curve, if any. With only a link, the
            // clone keeps only the link.
            return new AnimCurveKeyframe(AnimCurveId, CloneEmbeddedCurve());
        }

        /// <summary>
        /// Returns null when nothing is embedded. Otherwise it returns the curve's Duplicate(false)
        /// cast with as, so a duplicate that is not a GMAnimCurve comes back null.
        /// </summary>
        protected GMAnimCurve CloneEmbeddedCurve()
        {
            if (EmbeddedAnimCurve == null)
                return null;
            return EmbeddedAnimCurve.Duplicate(false) as GMAnimCurve;
        }

        /// <summary>
        /// _parent is kept only when it is a GMRealTrack; otherwise later link writes become plain
        /// stores. The embedded curve is reparented and finished, and the link is queued under
        /// "AnimCurveId" in the parent's m_refPatchList while the parent is added as a referrer.
        /// </summary>
        public virtual void PostDeserialise(GMProject _project, ResourceBase _parent) {
            mParent = _parent as GMRealTrack;

            if (EmbeddedAnimCurve != null) {
                EmbeddedAnimCurve.parent = _parent;
                EmbeddedAnimCurve.PostDeserialise(_project);
            }

            if (AnimCurveId != null) {
                _parent.m_refPatchList.Add(new ResourceBase.SIdRefProp(AnimCurveId, "AnimCurveId"));
                AnimCurveId.AddReference(_parent);
            }
        }

        /// <summary>
        /// Reports only the linked curve; an embedded curve is not returned.
        /// </summary>
        public ResourceBase GetResource()
        {
            return AnimCurveId;
        }

        public string Serialise() => JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);

        public object Deserialise(string _object) => JsonConvert.DeserializeObject(_object, JSONSerialiseInfo.DefaultSettings);
        

        /// <summary>
        /// Any exception shows its message through MessageIO and returns false. Members populated
        /// before the failure keep their new values.
        /// </summary>
        public bool Populate(string _object)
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
        /// Worked example: with loadedVersion null, {"animcurve":{...}} becomes
        /// {"EmbeddedAnimCurve":{...}}. Other input is only reformatted with the default settings.
        /// </summary>
        public virtual string Upgrade(string _object) {
            var jobj = Newtonsoft.Json.Linq.JObject.Parse(_object);

            if (loadedVersion == null && jobj.ContainsKey("animcurve")) {
                jobj["EmbeddedAnimCurve"] = jobj["animcurve"];
                jobj.Property("animcurve").Remove();
            }

            return JsonConvert.SerializeObject(jobj, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Compares the exact string against a fresh serialisation, so any difference in formatting
        /// or member order counts as a mismatch.
        /// </summary>
        public bool Verify(string _object)
        {
            string str = Serialise();

            return _object == str;
        }

        #region IChangeable



        /// <summary>
        /// Next link in the change chain. It is left out of the data contract, the inspector and
        /// undo tracking, and each forwarding member below does nothing when it is null.
        /// </summary>
        [Inspector23.InspectableIgnore]
        [UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner { get; set; }

        bool IChangeable.EventsSuppressed { get; set; }

        void IChangeable.PreUndo() {
            Owner?.PreUndo();
        }

        /// <summary>
        /// Undo and Redo hand back this object itself; the Pre and Post calls only notify the
        /// owner.
        /// </summary>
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
        /// Null commands are dropped. Others go straight to the owner, so without an owner nothing
        /// is stored.
        /// </summary>
        void IChangeable.StoreUndoCommand(IUndoCommand _cmd) {
            if (_cmd == null)
                return;



            Owner?.StoreUndoCommand(_cmd);
        }


        /// <summary>
        /// Maps each property name to the callbacks registered for it through
        /// StartWatchingForChange.
        /// </summary>
        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties =
            new Dictionary<string, List<ChangedEventCallback>>();

        /// <summary>
        /// When _property is omitted, CallerMemberName fills it with the caller's name. Local
        /// watchers hear first; then the same property and source object go to the owner, so
        /// ancestors see this keyframe, or the passed object, as the source.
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
}
