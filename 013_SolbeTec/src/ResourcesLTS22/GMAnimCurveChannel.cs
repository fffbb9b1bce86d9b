/*
 * Holds one channel of an animation curve: a colour, a visibility flag and a list of curve points.
 * The curve type is not stored on the channel; it is read from the parent GMAnimCurve. A channel
 * has no path of its own and reaches its curve only through parent.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMAnimCurveChannel : ResourceBase
    {
        #region Variables

        private uint mColour;
        public bool         mVisible            = true;

        private ResourceList<CurvePoint> mPoints = new ResourceList<CurvePoint>();

        #endregion

        #region Accessors

        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }
        
        public GMAnimCurve ParentCurve => parent as GMAnimCurve;

        [DataMember]
        public uint colour
        {
            get { return Changeable.GetValue<uint>(mColour); }
            set
            {
                Changeable.SetValueAndThrowChangeIn<uint>(value, ref mColour, this, "colour");
            }
        }

        [DataMember]
        public bool visible
        {
            get { return Changeable.GetValue<bool>(mVisible); }
            set
            {
                Changeable.SetValueAndThrowChangeIn<bool>(value, ref mVisible, this, "visible");
            }
        }

        public eAnimCurveType function
        {
            get
            {
                GMAnimCurve parent = ParentCurve;
                // A channel with no parent, or whose parent is not a GMAnimCurve, reports Linear.
                return parent?.function ?? eAnimCurveType.Linear;
            }
        }

        [DataMember]
        public ResourceList<CurvePoint> points
        {
            get { return Changeable.GetValue<ResourceList<CurvePoint>>(mPoints); }
            set
            {
                Changeable.SetValueAndAlwaysThrowChangeIn<ResourceList<CurvePoint>>(value, ref mPoints, this, "points");
            }
        }
        #endregion

        public CurvePoint GetPoint(int _ptIndex)
        {
            // Reads the backing list directly and returns null for any index outside 0..Count-1,
            // including negative ones.
            if (_ptIndex >= 0 && _ptIndex < mPoints.Count)
                return mPoints[_ptIndex];
            return null;
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
        }

        protected override void SetIChangeableOwners()
        {
            // Makes this channel the owner of its point list, so a walk up through Owner links,
            // such as the one in ResourceLocator, reaches this channel from a point.
            if (points != null)
                points.Owner = this;
        }
    }
}
