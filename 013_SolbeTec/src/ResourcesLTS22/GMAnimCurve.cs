/*
 * Defines an animation curve resource that holds a curve type and an ordered list of channels,
 * each channel parented to the curve. A curve either stands alone under the animcurves directory
 * or is embedded in a GMBaseTrack. An embedded curve gets an empty path, skips renaming, and has
 * the parent links of its duplicate rebuilt by hand. After deserialising, every channel is
 * re-parented and post-deserialised before RemoveBadReferences runs. Upgrade rewrites JSON older
 * than 1.1 by copying the first channel's function up onto the curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    [InspectableClass]
    public class GMAnimCurve : ResourceBase
    {
        #region Variables

        private eAnimCurveType      mFunction;
        private ResourceList<GMAnimCurveChannel>  mChannels = new ResourceList<GMAnimCurveChannel>();

        #endregion

        #region IChangeable
        
        /// <summary>
        /// Since some GMAnimCurves are embedded within other resources and not displayed in
        /// the normal manner, we need to add a special exception to reloading/loading another
        /// one that shares the same old path: we don't want to fire the event handler.
        /// </summary>
        public bool IsEmbedded
        {
            get
            {
                // While a project load is in progress the curve never counts as embedded, so
                // GetPath and Rename behave as they do for a stand-alone curve during loading.
                if (ProjectInfo.Loading != null)
                    return false;
                return parent is GMBaseTrack;
            }
        }


        public GMAnimCurveChannel GetChannel(int _chanIndex)
        {
            // Indices outside 0..Count-1 return null rather than throwing; for example, with 3
            // channels both index 3 and index -1 give null.
            if (_chanIndex >= 0 & _chanIndex < channels.Count)
                return channels[_chanIndex];
            return null;
        }

        #endregion

        #region Accessors

        [DataMember]
        [Inspectable("AnimCurve_CurveType", null, 53, Category = "Inspector_Category_Properties", Order = 100)]
        public eAnimCurveType function
        {
            get { return Changeable.GetValue<eAnimCurveType>(mFunction); }
            set
            {
                Changeable.SetValueAndThrowChangeIn<eAnimCurveType>(value, ref mFunction, this, "function");
            }
        }

        [DataMember]
        [Inspectable("", null, 64, Category = "Inspector_Category_Channels", CustomLayout="Inspector_AnimCurve_Channels", AllowCoalesce = false, Order = 200)]
        public ResourceList<GMAnimCurveChannel> channels
        {
            get { return Changeable.GetValue<ResourceList<GMAnimCurveChannel>>(mChannels); }
            private set { Changeable.SetValueAndAlwaysThrowChangeIn<ResourceList<GMAnimCurveChannel>>(value, ref mChannels, this, "channels"); }
        }

        #endregion

        #region Constructor

        public GMAnimCurve()
        {
            // A new curve starts at serialise version 1.2, which matches the version that Upgrade
            // stamps.
            this.version = new SerialiseVersion(1, 2);
        }

        #endregion

        #region Operations

        /// <summary>
        /// If the file has a directory of its own, gets the path of the file without the directory.
        /// For embedded curves, this value is always string.Empty.
        /// </summary>
        public override string GetPath(string _name = null)
        {
            // For example, a stand-alone curve named curve1 gives curve1.yy, and with no _name and
            // no name the result is just .yy.
            if (IsEmbedded)
                return string.Empty;
            else
                return (_name ?? name ?? string.Empty) + ".yy";
        }

        public override string GetDirectory(string _name = null)
        {
            // No IsEmbedded check is made here, so even an embedded curve named curve1 reports
            // animcurves/curve1.
            return FileIO.PathCombine("animcurves", _name ?? name ?? string.Empty);
        }

        protected override bool Rename(string _newName)
        {
            // Inactive curves, curves in read-only projects and embedded curves all report success
            // without renaming; only a stand-alone curve reaches the base rename.
            if (!IsActive || project?.isReadOnly == true)
                return true;

            if (IsEmbedded)
                return true;

            return base.Rename(_newName);
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // Each channel is re-parented before its own PostDeserialise, so its parent, and
            // therefore ParentCurve, is already this curve while that call runs.
            foreach (GMAnimCurveChannel channel in channels)
            {
                channel.parent = this;
                channel.PostDeserialise(_project);
            }
                
            // Runs only after every channel has been fixed up.
            RemoveBadReferences();
        }

        protected override void SetIChangeableOwners()
        {
            if (mChannels != null)
                mChannels.Owner = this;
        }

        public void AddChannel(GMAnimCurveChannel _channel, int _insertIndex = -1)
        {
            _channel.parent = this;
            // An index of -1 (the default) or an index past the end appends. For example, with 2
            // channels, index 5 appends, index 2 inserts at the end, and index 0 inserts at the
            // front.
            if (_insertIndex < 0 || _insertIndex > channels.Count)
                channels.Add(_channel);
            else
                channels.Insert(_insertIndex, _channel);
            // The list is changed in place rather than through the channels setter, so the change
            // is raised explicitly here.
            Throw_Change("channels");
        }

        public bool DeleteChannel(GMAnimCurveChannel _channel)
        {
            bool result = channels.Remove(_channel);
            // The channel is deleted and the change is raised only if it was actually in this
            // curve; a channel from elsewhere returns false and is left untouched.
            if (result)
            {
                _channel.Delete();
                Throw_Change("channels");
            }
            return result;
        }

        public override ResourceBase Duplicate(bool _deferPostDuplicate = false)
        {
            // For embedded curves, post-duplicate is deferred in the base call so the parent links
            // can be fixed here first. Non-embedded curves return the base result straight away,
            // with post-duplicate handled by the base call.
            ResourceBase result = base.Duplicate(IsEmbedded || _deferPostDuplicate);
            if (!IsEmbedded)
                return result;
            // The embedded copy keeps the original's parent, and its channels are pointed at the
            // copy rather than at this curve.
            GMAnimCurve asCurve = result as GMAnimCurve;
            asCurve.parent = parent;
            foreach (GMAnimCurveChannel channel in asCurve.channels)
                channel.parent = asCurve;
            // Post-duplicate runs here only when the caller did not ask to defer it.
            if (!_deferPostDuplicate)
                result.PostDuplicate(this);
            // Called on this original curve, not on the copy.
            RemoveBadReferences();
            return result;
        }
        
        public override string Upgrade(string _object)
        {
            JObject obj = JObject.Parse(_object);
            // Older files carry the curve type on the channels, so the first channel's function
            // value is copied to a curve-level function key.
            if (loadedVersion < "1.1")
            {
                JArray channels = obj["channels"] as JArray;
                if (channels != null && channels.Count > 0)
                {
                    JToken curveType = channels[0]["function"];
                    if (curveType != null)
                        obj.Add("function", curveType);
                }

            }
            // The version is raised to 1.2 before resourceVersion is written, so the re-serialised
            // JSON records the new version.
            version = new SerialiseVersion(1, 2);
            obj["resourceVersion"] = this.resourceVersion.ToString();
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, JSONSerialiseInfo.DefaultSettings);
        }

        #endregion
    }
}
