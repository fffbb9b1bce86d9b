using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
	/// <summary>
	/// One piece of a shape: point, line and triangle index lists, plus the integer fill and line
	/// style values it uses.
	/// </summary>
	[DataContract]
	public class GMSubShape : ResourceBase
	{
        private ResourceList<Point> mPoints;
        private ResourceList<Point> mLines;
        private ResourceList<int> mTris;
        private ResourceList<int> mLineTris;
        private ResourceList<Point> mLinePoints;
        private int mFillStyle0;
        private int mFillStyle1;
        private int mLineStyle;		
		
        [DataMember]
        public ResourceList<Point> points { get { return GetValue<ResourceList<Point>>(mPoints); } set { SetValueAndThrowChange<ResourceList<Point>>(value, ref mPoints); } }
        [DataMember]
        public ResourceList<Point> lines { get { return GetValue<ResourceList<Point>>(mLines); } set { SetValueAndThrowChange<ResourceList<Point>>(value, ref mLines); } }
        [DataMember]
        public ResourceList<int> tris { get { return GetValue<ResourceList<int>>(mTris); } set { SetValueAndThrowChange<ResourceList<int>>(value, ref mTris); } }
        [DataMember]
        public ResourceList<int> lineTris { get { return GetValue<ResourceList<int>>(mLineTris); } set { SetValueAndThrowChange<ResourceList<int>>(value, ref mLineTris); } }
        [DataMember]
        public ResourceList<Point> linePoints { get { return GetValue<ResourceList<Point>>(mLinePoints); } set { SetValueAndThrowChange<ResourceList<Point>>(value, ref mLinePoints); } }
        [DataMember]
        public int fillStyle0 { get { return GetValue<int>(mFillStyle0); } set { SetValueAndThrowChange<int>(value, ref mFillStyle0); } }
        [DataMember]
        public int fillStyle1 { get { return GetValue<int>(mFillStyle1); } set { SetValueAndThrowChange<int>(value, ref mFillStyle1); } }
        [DataMember]
        public int lineStyle { get { return GetValue<int>(mLineStyle); } set { SetValueAndThrowChange<int>(value, ref mLineStyle); } }

        /// <summary>
        /// Only the base step runs here; the point and index lists need no further fix-up after
        /// loading.
        /// </summary>
        public override void PostDeserialise( GMProject _project )
        {
            base.PostDeserialise( _project );
        }

        /// <summary>
        /// Each non-null list gets this sub-shape as owner so that changes inside the list are
        /// reported through it. Lists that are still null are skipped and stay unowned.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            if( points != null ) points.Owner = this;
            if( lines != null ) lines.Owner = this;
            if( tris != null ) tris.Owner = this;
            if( lineTris != null ) lineTris.Owner = this;
            if( linePoints != null ) linePoints.Owner = this;
        }

        #region ResourceBase

        /// <summary>
        /// No path of its own; always returns an empty string.
        /// </summary>
        public override string GetPath( string _name = null )
        {
            return string.Empty;
        }

        #endregion        
	}
}
