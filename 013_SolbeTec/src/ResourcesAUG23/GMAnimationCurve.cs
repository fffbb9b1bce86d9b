/*
 * Defines an animation curve resource made of channels. Each channel is a list of curve points
 * with x running from 0 to 1, and all channels share one interpolation function set on the curve.
 * A curve is either standalone, saved as its own .yy file in an animcurves folder, or embedded
 * under a GMBaseTrack. An embedded curve has no path, ignores renames and is re-parented when
 * duplicated. After loading, PostDeserialise repairs each channel's points before the channel's
 * own setup, and Upgrade lifts the function from the first channel for data older than 1.1.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    [InspectableClass]
    public class GMAnimCurve : ResourceBase
    {
        private ResourceList<GMAnimCurveChannel> mChannels = new ResourceList<GMAnimCurveChannel>();

        private eAnimCurveType mFunction;

        public GMAnimCurve()
        {
            version = new SerialiseVersion(1, 2);
        }

        public bool IsEmbedded
        {
            get
            {
                // While the project is loading, every curve counts as standalone whatever its
                // parent.
                if (ProjectInfo.IsLoading)
                {
                    return false;
                }
                return parent is GMBaseTrack;
            }
        }

        public GMAnimCurveChannel GetChannel(int _chanIndex)
        {
            // Out-of-range indices, including negatives, give null instead of throwing.
            if (_chanIndex >= 0 && _chanIndex < channels.Count)
            {
                return channels[_chanIndex];
            }
            return null;
        }

        [DataMember]
        [Inspectable("AnimCurve_CurveType", null, Inspector_Category.AnimCurveProperties, Category = "Inspector_Category_Properties", Order = 100)]
        public eAnimCurveType function
        {
            get
            {
                return Changeable.GetValue(mFunction);
            }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mFunction, this, "function", true);
            }
        }

        [DataMember]
        [Inspectable("", null, Inspector_Category.Channels, Category = "Inspector_Category_Channels", CustomLayout = "Inspector_AnimCurve_Channels", AllowCoalesce = false, Order = 200)]
        public ResourceList<GMAnimCurveChannel> channels
        {
            get
            {
                return Changeable.GetValue(mChannels);
            }
            set
            {
                Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mChannels, this, "channels", true);
            }
        }

        public override string GetPath(string _name = null)
        {
            // Embedded curves return an empty path and so get no file of their own; otherwise the
            // result is the name, or the override, plus ".yy".
            return (IsEmbedded) ? string.Empty : (_name ?? name ?? string.Empty) + ".yy";
        }

        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine("animcurves", _name ?? name ?? string.Empty);
        }

        protected override bool Rename(string _newName)
        {
            // Both early exits return true without renaming anything: one when the project is
            // read-only and the curve is active, one for an embedded curve, which has no file to
            // rename.
            if (IsActive && (project?.isReadOnly ?? false))
            {
                return true;
            }

            if (IsEmbedded)
            {
                return true;
            }

            return base.Rename(_newName);
        }


        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // validate channel data
            foreach (var chan in channels)
            {
                // Pads each channel to at least two points at (0, 0). First and Last below are
                // then distinct points even when a channel loaded with none or one.
                while (chan.points.Count < 2)
                {
                    var controlPoint = new CurvePoint(0.0f, 0.0f);
                    chan.points.Add(controlPoint);
                }

                // Once a point with x exactly 1.0 is met, every later point must also sit at x 1.0
                // and differ in y from the point before it. For Bezier2D it must also have th0 not
                // above zero. Other points are removed, and i steps back so the next point is
                // compared with the same predecessor. For example, x values 0, 1, 1 (new y), 0.5
                // keep the first three points and drop the last.
                var beyondOne = false;
                for (var i = 1; i < chan.points.Count; i++)
                {
                    var prevPoint = chan.points[i - 1];
                    var thisPoint = chan.points[i];
                    if (beyondOne)
                    {
                        if (thisPoint.x != 1.0f || thisPoint.y == prevPoint.y || (function == eAnimCurveType.Bezier2D && thisPoint.th0 > 0.0f))
                        {
                            chan.points.RemoveAt(i);
                            i--;
                        }
                    }

                    if (thisPoint.x == 1.0f)
                    {
                        beyondOne = true;
                    }
                }

                // Whatever survives, the first point is pinned to x 0 and the last to x 1, so each
                // channel spans the whole 0 to 1 range.
                CurvePoint firsPoint = chan.points.First();
                CurvePoint lastPoint = chan.points.Last();
                if (firsPoint.x != 0.0f)
                {
                    firsPoint.x = 0.0f;
                }
                if (lastPoint.x != 1.0f)
                {
                    lastPoint.x = 1.0f;
                }

                // Parent is set before the channel's own PostDeserialise so that its ParentCurve
                // and function resolve to this curve.
                chan.parent = this;
                chan.PostDeserialise(_project);
            }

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
            // An index below zero or above Count appends. With three channels, 5 and -1 both
            // append, 3 inserts at the end and 1 inserts before the second channel.
            if (_insertIndex < 0 || _insertIndex > channels.Count)
            {
                channels.Add(_channel);
            }
            else
            {
                channels.Insert(_insertIndex, _channel);
            }
            Throw_Change("channels");
        }

        public bool DeleteChannel(GMAnimCurveChannel _channel)
        {
            // The channel is deleted and the change raised only when it was actually in the list.
            var result = channels.Remove(_channel);
            if (result)
            {
                _channel.Delete();
                Throw_Change("channels");
            }
            return result;
        }

        public override ResourceBase Duplicate(bool _deferPostDuplicate = false)
        {
            // The base copy always defers its post-duplicate step, so an embedded copy can be
            // re-parented before that step runs.
            var copy = base.Duplicate(true);
            // A standalone copy runs its post-duplicate step here unless deferral was asked for.
            if (!IsEmbedded)
            {
                if (!_deferPostDuplicate)
                    copy.PostDuplicate(this);
                return copy;
            }

            var gmCopy = copy as GMAnimCurve;
            // An embedded copy shares the original's parent track, and its channels are pointed at
            // the copy rather than the original.
            gmCopy.parent = parent;
            foreach (var chan in gmCopy.channels)
            {
                chan.parent = gmCopy;
            }

            if (!_deferPostDuplicate)
            {
                copy.PostDuplicate(this);
            }
            RemoveBadReferences();
            return copy;
        }

        public override string Upgrade(string _object)
        {
            var response = JObject.Parse(_object);
            // Older data kept the function on each channel, so the first channel's value is copied
            // to the curve level. Nothing is added when there are no channels or the first one has
            // no function.
            if (loadedVersion < "1.1")
            {
                // pull function down to this level
                var channels = response["channels"] as JArray;
                if (channels != null && channels.Count > 0)
                {
                    var func = channels[0]["function"];
                    if (func != null)
                    {
                        response.Add("function", func);
                    }
                }
            }
            version = new SerialiseVersion(1, 2);
            response["resourceVersion"] = resourceVersion.ToString();
            return JsonConvert.SerializeObject(response, JSONSerialiseInfo.DefaultSettings);
        }

    }

    [DataContract]
    public class GMAnimCurveChannel : ResourceBase
    {
        private ResourceList<CurvePoint> mPoints = new ResourceList<CurvePoint>();

        private uint mColour;
        public bool mVisible = true;

        public GMAnimCurveChannel()
        {
        }

        /// <summary>
        /// A channel returns an empty path, so it gets no file of its own.
        /// </summary>
        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }


        public GMAnimCurve ParentCurve
        {
            get
            {
                return parent as GMAnimCurve;
            }
        }

        [DataMember]
        public uint colour
        {
            get
            {
                return Changeable.GetValue(mColour);
            }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mColour, this, "colour", true);
            }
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
                Changeable.SetValueAndThrowChangeIn(value, ref mVisible, this, "visible", true);
            }
        }

        public eAnimCurveType function
        {
            get
            {
                var parent = ParentCurve;
                // A channel without a parent curve falls back to Linear.
                return (parent == null) ? eAnimCurveType.Linear : parent.function;
            }
        }

        [DataMember]
        public ResourceList<CurvePoint> points
        {
            get
            {
                return Changeable.GetValue(mPoints);
            }
            set
            {
                Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mPoints, this, "points", true);
            }
        }

        public CurvePoint GetPoint(int _ptIndex)
        {
            // Reads the backing list directly rather than through points; out-of-range indices
            // give null.
            if (_ptIndex >= 0 && _ptIndex < mPoints.Count)
            {
                return mPoints[_ptIndex];
            }
            return null;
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

    }
}
