/*
 * Models an animation curve resource made of channels of curve points; every channel reads its
 * function, such as Bezier2D, from its parent curve. A standalone curve is stored as "<name>.yy"
 * under "animcurves/<name>". A curve whose parent is a GMBaseTrack counts as embedded: it has no
 * path, rename requests succeed without renaming, and duplication re-links parents.
 * PostDeserialise pads and trims each channel's points, pins the end x values to 0 and 1 and links
 * channels to the curve. Upgrade rewrites older JSON as version 1.2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract, Inspector23.InspectableClass]
    public class GMAnimCurve : ResourceBase
    {
        /// <summary>
        /// False while the project is loading, whatever the parent, so paths during load are worked
        /// out as for a standalone curve.
        /// </summary>
        public bool IsEmbedded
        {
            get {
                if (ProjectInfo.IsLoading)
                    return false;
                if (parent is GMBaseTrack)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Gives null outside 0..Count-1, e.g. for -1 or for Count.
        /// </summary>
        public GMAnimCurveChannel GetChannel( int _chanIndex )
        {
            if( _chanIndex >= 0 && _chanIndex < channels.Count )
            {
                return channels[_chanIndex];
            }
            else
            {
                return null;
            }
        }

        [DataMember]
        [Inspector23.Inspectable("AnimCurve_CurveType", null, Inspector23.InspectorControl.Base.EnumDropDown, Order = 100, Category = "Inspector_Category_Properties")]
        public eAnimCurveType function
        {
            get { return Changeable.GetValue(mFunction); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mFunction, this, nameof(function), true); }
        }

        eAnimCurveType mFunction;

        [DataMember]
        [Inspector23.Inspectable("", null, Inspector23.InspectorControl.Base.AnimCurveChannels, AllowCoalesce = false, Category = "Inspector_Category_Channels", Order = 200,CustomLayout = "Inspector_AnimCurve_Channels" )]
        public ResourceList<GMAnimCurveChannel> channels
        {
            get { return Changeable.GetValue(mChannels); }
            set { Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mChannels, this, nameof(channels), true); }
        }


        /// <summary>
        /// An embedded curve has an empty path, since it is stored inside its track.
        /// </summary>
        public override string GetPath(string _name = null)
        {
            if (IsEmbedded == false)
                return (_name ?? name ?? string.Empty) + ".yy";
            else
                return string.Empty;
        }

        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine("animcurves", _name ?? name ?? string.Empty);
        }

        /// <summary>
        /// Returns true without renaming when the curve is inactive, the project is read-only, or
        /// the curve is embedded; only an active standalone curve reaches base.Rename.
        /// </summary>
        protected override bool Rename(string _newName)
        {
            if (IsActive == false || project?.isReadOnly == true)
                return true;

            if( IsEmbedded )
            {
                // names are not important here
                return true;
            }
            return base.Rename(_newName);
        }

        ResourceList<GMAnimCurveChannel> mChannels = new ResourceList<GMAnimCurveChannel>();

        public GMAnimCurve()
        {
            // Matches the version that Upgrade writes.
            version = new SerialiseVersion(1, 2);
        }

        /// <summary>
        /// Repairs each channel after load. Points after the first point with x 1 are removed if
        /// their x is not 1, their y equals the previous point's y, or, for Bezier2D, their th0 is
        /// above 0. For example, x values 0, 1, 0.7 become 0, 1. Then the first x is set to 0 and
        /// the last to 1.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            foreach (GMAnimCurveChannel chan in channels)
            {
                // Pads with (0, 0) points so First and Last below are distinct points to pin.
                while (chan.points.Count < 2)
                {
                    CurvePoint pt = new CurvePoint(0.0f, 0.0f);
                    chan.points.Add(pt);
                }

                bool first = false;
                for (int i = 1; i < chan.points.Count; i++)
                {
                    CurvePoint p1 = chan.points[i - 1];
                    CurvePoint p2 = chan.points[i];
                    // The check runs before first is updated for this p2, so the first point with
                    // x 1 itself is kept; i-- re-examines the index the next point has moved into.
                    if (first)	// second control point
                    {
                        if (p2.x != 1.0f || p2.y == p1.y || (function == eAnimCurveType.Bezier2D && p2.th0 > 0.0f))
                        {
                            chan.points.RemoveAt(i);
                            i--;
                        }
                    }
                    if (p2.x == 1.0f)
                        first = true;
                }
                CurvePoint p1f = chan.points.First();
                CurvePoint p2l = chan.points.Last();
                // These set the x values of the point objects in the list itself, pinning the
                // channel to the 0..1 range.
                if (p1f.x != 0.0f) p1f.x = 0.0f;
                if (p2l.x != 1.0f) p2l.x = 1.0f;

                // parent is set before PostDeserialise, so the channel's function resolves to this
                // curve.
                chan.parent = this;
                chan.PostDeserialise( _project );
            }

            RemoveBadReferences();
        }

        /// <summary>
        /// Makes this curve the change owner of the channel list.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            if (mChannels != null)
                mChannels.Owner = this;
        }


        /// By default will append to channel list unless otherwise specified
        public void AddChannel(GMAnimCurveChannel _channel, int _insertIndex = -1)
        {
            _channel.parent = this;

            // A negative index or one past Count appends; with 3 channels, index 3 or 5 appends
            // and index 1 inserts second.
            if (_insertIndex < 0 || _insertIndex > channels.Count)
                channels.Add(_channel);
            else
                channels.Insert(_insertIndex, _channel);

            this.Throw_Change(nameof(channels));
        }

        /// <summary>
        /// The channel is deleted and a change raised only if it was in the list.
        /// </summary>
        public bool DeleteChannel(GMAnimCurveChannel _channel)
        {
            bool found = channels.Remove(_channel);

            if (found)
            {
                _channel.Delete();
                Throw_Change(nameof(channels));
            }

            return found;
        }

        public override ResourceBase Duplicate(bool _deferPostDuplicate = false)
        {
            // Post-duplication is always deferred in the base call so the parent links can be
            // fixed first. A standalone curve runs PostDuplicate here, unless deferred, and returns.
            ResourceBase returnedDuplicate = base.Duplicate(true);

            // duplication occurring on the parent will be adequate for a full embedded curve
            if (!IsEmbedded)
            {
                if (!_deferPostDuplicate)
                {
                    returnedDuplicate.PostDuplicate(this);
                }
                return returnedDuplicate;
            }

            // The embedded copy keeps the original's parent track, and its channels are pointed at
            // the copy rather than the original.
            GMAnimCurve duplicatedCurve = returnedDuplicate as GMAnimCurve;
            duplicatedCurve.parent = parent;

            // fix up the parent information of our channels
            foreach (GMAnimCurveChannel channel in duplicatedCurve.channels)
            {
                channel.parent = duplicatedCurve;
            }

            if (!_deferPostDuplicate)
            {
                returnedDuplicate.PostDuplicate(this);
            }

            RemoveBadReferences();
            return returnedDuplicate;
        }

        public override string Upgrade(string _object)
        {
            var root = Newtonsoft.Json.Linq.JObject.Parse(_object);

            if ( loadedVersion < "1.1")
            {
                // Find channel #0 incase it has an assigned function which should be transferred to
                // the parent curve
                if (root["channels"] is Newtonsoft.Json.Linq.JArray curveChannels && curveChannels.Count > 0)
                {
                    var channelFunc = curveChannels[0]["function"];
                    if (channelFunc != null)
                    {
                        // JObject.Add throws if the root already has a "function" property.
                        root.Add("function", channelFunc);
                    }
                }
            }
            version = new SerialiseVersion(1, 2);
            root["resourceVersion"] = resourceVersion.ToString();
            return JsonConvert.SerializeObject(root, JSONSerialiseInfo.DefaultSettings);
        }
    }
    /// <summary>
    /// A channel has no file path of its own and is saved inside its parent curve.
    /// </summary>
    [DataContract]
    public class GMAnimCurveChannel : ResourceBase
    {
        uint mColour;

        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }

        public GMAnimCurve ParentCurve
        {
            get { return parent as GMAnimCurve; }
        }

        [DataMember]
        public uint colour
        {
            get { return Changeable.GetValue(mColour); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mColour, this, nameof(colour), true); }
        }

        [DataMember]
        public bool visible
        {
            get
            {
                return Changeable.GetValue(mVisible);
            }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mVisible, this, nameof(visible), true);
            }
        }

        /// <summary>
        /// Linear when there is no parent curve, e.g. before PostDeserialise or AddChannel sets
        /// parent.
        /// </summary>
        public eAnimCurveType function
        {
            get
            {
                GMAnimCurve parent = this.ParentCurve;
                if (parent == null)
                {
                    return eAnimCurveType.Linear;
                }
                else
                {
                    return parent.function;
                }
            }
        }

        [DataMember]
        public ResourceList<CurvePoint> points
        {
            get { return Changeable.GetValue(mPoints); }
            set { Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mPoints, this, nameof(points), true); }
        }

        public CurvePoint GetPoint(int _ptIndex)
        {
            if (_ptIndex >= 0 && _ptIndex < mPoints.Count)
            {
                return mPoints[_ptIndex];
            }
            else
            {
                return null;
            }
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
        }

        protected override void SetIChangeableOwners()
        {
            if (points != null)
                points.Owner = this;
        }

        /// <summary>
        /// Public backing field for visible; new channels start visible.
        /// </summary>
        public bool mVisible = true;
        private ResourceList<CurvePoint> mPoints = new ResourceList<CurvePoint>();
    }
}
