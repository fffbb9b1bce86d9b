/*
 * A sub-shape stores one piece of shape geometry: fill points and triangle indices, line points
 * and line indices, per-point colours, hole bridges, anti-aliasing data, a fill matrix, style
 * numbers and a bounding box. Every list setter passes its value through Owned, which turns a
 * plain list into a ResourceList owned by this sub-shape, so changes in the list can be traced
 * back to it. CalculateBounds derives the box from the points, TranslateQuadTree shifts it, and
 * the copy constructor builds a full deep copy through the same setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
	[DataContract]
	public class GMSubShape : ResourceBase
	{
        private ResourceList<Point> mPoints = new ResourceList<Point>();
        private ResourceList<int> mLines = new ResourceList<int>();
        private ResourceList<int> mTris = new ResourceList<int>();
        private ResourceList<int> mLineTris = new ResourceList<int>();
        private ResourceList<Point> mLinePoints = new ResourceList<Point>();
        private int mFillStyle0;
        private int mFillStyle1;
        private int mLineStyle;		
        private ResourceList<uint> mPointColours = new ResourceList<uint>();
        private ResourceList<Point> mHolePointPairs = new ResourceList<Point>();
        private ResourceList<int> mAALines = new ResourceList<int>();
        private ResourceList<Point> mAAVectors = new ResourceList<Point>();
        /// <summary>
        /// Unlike the other lists, this one starts null, so fillMatrix is null until it is set.
        /// </summary>
        private ResourceList<float> mFillMatrix;
        private bool mPreTriangulated;
        private bool mClosed;
        private float mMinX;
        private float mMinY;
        private float mMaxX;
        private float mMaxY;
		
        // The lists are set from plain lists (GMShapeAdapter builds them so); each is kept as a
        // ResourceList owned by this sub-shape.
        [DataMember]
        public List<Point> points { get { return GetValue(mPoints); } set { SetValueAndThrowChange(Owned(value), ref mPoints); } }
        /// <summary>Indices into linePoints, in pairs.</summary>
        [DataMember]
        public List<int> lines { get { return GetValue(mLines); } set { SetValueAndThrowChange(Owned(value), ref mLines); } }
        [DataMember]
        public List<int> tris { get { return GetValue(mTris); } set { SetValueAndThrowChange(Owned(value), ref mTris); } }
        [DataMember]
        public List<int> lineTris { get { return GetValue(mLineTris); } set { SetValueAndThrowChange(Owned(value), ref mLineTris); } }
        [DataMember]
        public List<Point> linePoints { get { return GetValue(mLinePoints); } set { SetValueAndThrowChange(Owned(value), ref mLinePoints); } }
        /// <summary>
        /// Plain style numbers, stored as given; nothing in this class checks them against any
        /// list.
        /// </summary>
        [DataMember]
        public int fillStyle0 { get { return GetValue<int>(mFillStyle0); } set { SetValueAndThrowChange<int>(value, ref mFillStyle0); } }
        [DataMember]
        public int fillStyle1 { get { return GetValue<int>(mFillStyle1); } set { SetValueAndThrowChange<int>(value, ref mFillStyle1); } }
        [DataMember]
        public int lineStyle { get { return GetValue<int>(mLineStyle); } set { SetValueAndThrowChange<int>(value, ref mLineStyle); } }
        /// <summary>One colour per point (ABGR: red in the low byte) for gradient fills.</summary>
        [DataMember]
        public List<uint> pointColours { get { return GetValue(mPointColours); } set { SetValueAndThrowChange(Owned(value), ref mPointColours); } }
        /// <summary>The ends of the bridges that join holes into the outline, in pairs.</summary>
        [DataMember]
        public List<Point> holepointpairs { get { return GetValue(mHolePointPairs); } set { SetValueAndThrowChange(Owned(value), ref mHolePointPairs); } }
        /// <summary>The anti-aliasing outline: indices into points, in pairs.</summary>
        [DataMember]
        public List<int> AALines { get { return GetValue(mAALines); } set { SetValueAndThrowChange(Owned(value), ref mAALines); } }
        /// <summary>One anti-aliasing offset per point.</summary>
        [DataMember]
        public List<Point> AAVectors { get { return GetValue(mAAVectors); } set { SetValueAndThrowChange(Owned(value), ref mAAVectors); } }
        /// <summary>The 16 values of the matrix from shape space to fill (gradient) space.</summary>
        [DataMember]
        public List<float> fillMatrix { get { return GetValue(mFillMatrix); } set { SetValueAndThrowChange(Owned(value), ref mFillMatrix); } }
        /// <summary>True when points and tris already hold triangles (not one outline).</summary>
        [DataMember]
        public bool preTriangulated { get { return GetValue<bool>(mPreTriangulated); } set { SetValueAndThrowChange<bool>(value, ref mPreTriangulated); } }
        [DataMember]
        public bool closed { get { return GetValue<bool>(mClosed); } set { SetValueAndThrowChange<bool>(value, ref mClosed); } }
        /// <summary>
        /// This is the box that CalculateBounds fills and TranslateQuadTree shifts; it is 0 on a
        /// new sub-shape until one of them or a setter runs.
        /// </summary>
        [DataMember]
        public float minX { get { return GetValue<float>(mMinX); } set { SetValueAndThrowChange<float>(value, ref mMinX); } }
        [DataMember]
        public float minY { get { return GetValue<float>(mMinY); } set { SetValueAndThrowChange<float>(value, ref mMinY); } }
        [DataMember]
        public float maxX { get { return GetValue<float>(mMaxX); } set { SetValueAndThrowChange<float>(value, ref mMaxX); } }
        [DataMember]
        public float maxY { get { return GetValue<float>(mMaxY); } set { SetValueAndThrowChange<float>(value, ref mMaxY); } }

        public GMSubShape()
        {
        }

        /// <summary>A deep copy: every list and point is new.</summary>
        public GMSubShape(GMSubShape _other)
        {
            // Each assignment runs through its setter, so every copied list is wrapped by Owned
            // and owned by the new sub-shape. Points are rebuilt, so moving one in the copy leaves
            // the source alone. Null lists on the source stay null.
            points = _other.points?.ConvertAll(p => new Point(p.x, p.y));
            lines = _other.lines?.ToList();
            tris = _other.tris?.ToList();
            lineTris = _other.lineTris?.ToList();
            linePoints = _other.linePoints?.ConvertAll(p => new Point(p.x, p.y));
            pointColours = _other.pointColours?.ToList();
            holepointpairs = _other.holepointpairs?.ConvertAll(p => new Point(p.x, p.y));
            AALines = _other.AALines?.ToList();
            AAVectors = _other.AAVectors?.ConvertAll(p => new Point(p.x, p.y));
            fillMatrix = _other.fillMatrix?.ToList();
            fillStyle0 = _other.fillStyle0;
            fillStyle1 = _other.fillStyle1;
            lineStyle = _other.lineStyle;
            preTriangulated = _other.preTriangulated;
            closed = _other.closed;
            minX = _other.minX;
            minY = _other.minY;
            maxX = _other.maxX;
            maxY = _other.maxY;
        }

        /// <summary>
        /// A null list passes through and makes the property null. A list that is already a
        /// ResourceList is reused as the same instance, with its owner switched to this sub-shape;
        /// any other list is wrapped in a new ResourceList built from it.
        /// </summary>
        private ResourceList<T> Owned<T>(List<T> _list)
        {
            if (_list == null)
                return null;
            ResourceList<T> list = _list as ResourceList<T> ?? new ResourceList<T>(_list);
            list.Owner = this;
            return list;
        }

        /// <summary>
        /// The box around the fill and line points; all 0 when there are none.
        /// </summary>
        public void CalculateBounds()
        {
            bool first = true;
            float x0 = 0.0f, y0 = 0.0f, x1 = 0.0f, y1 = 0.0f;
            // Fill points and line points feed one box; a null list is skipped.
            foreach (List<Point> list in new[] { points, linePoints })
            {
                if (list == null)
                    continue;
                foreach (Point p in list)
                {
                    // The first point seeds all four edges so that the starting zeros do not leak
                    // into the box; with no points at all, the zeros stay. Example: points (2,3)
                    // and (5,-1) with no line points give min (2,-1) and max (5,3).
                    if (first)
                    {
                        x0 = x1 = p.x;
                        y0 = y1 = p.y;
                        first = false;
                    }
                    x0 = Math.Min(x0, p.x);
                    y0 = Math.Min(y0, p.y);
                    x1 = Math.Max(x1, p.x);
                    y1 = Math.Max(y1, p.y);
                }
            }
            minX = x0;
            minY = y0;
            maxX = x1;
            maxY = y1;
        }

        /// <summary>
        /// Moves the sub-shape's lookup bounds (the root cell of its quad tree) with its points.
        /// </summary>
        public void TranslateQuadTree(float _offsetX, float _offsetY)
        {
            // Only the bounds move; the points and every other list are left unchanged. Example:
            // bounds (2,-1)-(5,3) with offset (10,-5) become (12,-6)-(15,-2).
            minX += _offsetX;
            minY += _offsetY;
            maxX += _offsetX;
            maxY += _offsetY;
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override void PostDeserialise( GMProject _project )
        {
            base.PostDeserialise( _project );
        }

        /// <summary>
        /// Sets the owner on points, lines, tris, lineTris and linePoints only, and does not call
        /// the base version; the other lists get their owner when assigned through Owned.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            if( mPoints != null ) mPoints.Owner = this;
            if( mLines != null ) mLines.Owner = this;
            if( mTris != null ) mTris.Owner = this;
            if( mLineTris != null ) mLineTris.Owner = this;
            if( mLinePoints != null ) mLinePoints.Owner = this;
        }

        #region ResourceBase

        /// <summary>
        /// Sub-shapes have no path of their own.
        /// </summary>
        public override string GetPath( string _name = null )
        {
            return string.Empty;
        }

        #endregion        
	}
}
