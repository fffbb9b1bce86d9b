/*
 * A vector shape resource: its bounding box, flags for whether it has been triangulated and baked,
 * the curve precision and clipping choice it was built with, and a list of style groups that hold
 * its sub-shapes and styles. Every property is serialised and change-tracked through the base
 * class. The shape has no path, so GetPath gives an empty string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
	[DataContract]
	public class GMShape : ResourceBase
	{
        /// <summary>
        /// The bounds start at 0 and are not computed in this class; they hold whatever is set.
        /// </summary>
        private float mMinX;
        private float mMinY;
        private float mMaxX;
        private float mMaxY;
        private bool mTriangulated;
        private bool mBaked;
        /// <summary>
        /// Starts null, not empty, so code reading styleGroups on a new shape must allow for null.
        /// </summary>
        private List<GMStyleGroup> mStyleGroups;
        private float mPrecision;
        private bool mHiddenGeometryClipped;

        [ DataMember]
        public float minX { get { return GetValue<float>(mMinX); } set { SetValueAndThrowChange<float>(value, ref mMinX); } }
        [ DataMember]
        public float minY { get { return GetValue<float>(mMinY); } set { SetValueAndThrowChange<float>(value, ref mMinY); } }
        [ DataMember]
        public float maxX { get { return GetValue<float>(mMaxX); } set { SetValueAndThrowChange<float>(value, ref mMaxX); } }
        [ DataMember]
        public float maxY { get { return GetValue<float>(mMaxY); } set { SetValueAndThrowChange<float>(value, ref mMaxY); } }
        [ DataMember]
        public bool triangulated { get { return GetValue<bool>(mTriangulated); } set { SetValueAndThrowChange<bool>(value, ref mTriangulated); } }
        [ DataMember]
        public bool baked { get { return GetValue<bool>(mBaked); } set { SetValueAndThrowChange<bool>(value, ref mBaked); } }
        /// <summary>
        /// Setting styleGroups replaces the list reference; edits made inside the list do not pass
        /// through this setter.
        /// </summary>
        [ DataMember]
        public List<GMStyleGroup> styleGroups { get { return GetValue<List<GMStyleGroup>>(mStyleGroups); } set { SetValueAndThrowChange<List<GMStyleGroup>>(value, ref mStyleGroups); } }
        /// <summary>The curve precision the shape was built with (GMShapeAdapter), kept to rebuild it alike.</summary>
        [ DataMember]
        public float precision { get { return GetValue<float>(mPrecision); } set { SetValueAndThrowChange<float>(value, ref mPrecision); } }
        /// <summary>Whether fill hidden under opaque shapes drawn later was cut away when it was built.</summary>
        [ DataMember]
        public bool hiddenGeometryClipped { get { return GetValue<bool>(mHiddenGeometryClipped); } set { SetValueAndThrowChange<bool>(value, ref mHiddenGeometryClipped); } }
        #region ResourceBase

        public override string GetPath( string _name = null )
        {
            return string.Empty;
        }

        #endregion
	}
}
