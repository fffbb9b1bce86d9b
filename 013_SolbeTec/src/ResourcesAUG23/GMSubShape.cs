/*
 * Serialisable sub-shape holding point, line and triangle-index lists plus fill and line style
 * numbers. Each property goes through the base value helpers, keyed by its own name.
 * SetIChangeableOwners makes this object the owner of each list that is not null, and GetPath
 * returns an empty string.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesAUG23
{
	[DataContract]
	public class GMSubShape : ResourceBase
	{
		#region Constructor
		public GMSubShape()
		{
			
		}
		#endregion
		
		#region Serialised Properties
		[DataMember]
		public ResourceList<Point> points
		{
			get
			{
				return GetValue(mPoints, "points");
			}
			set
			{
				SetValueAndThrowChange(value, ref mPoints, "points");
			}
		}
		/// <summary>
		/// All lists start null and stay null until set or deserialised. SetIChangeableOwners skips
		/// the null ones.
		/// </summary>
		private ResourceList<Point> mPoints;
		
		[DataMember]
		public ResourceList<Point> lines
		{
		get
		{
			return GetValue(mLines, "lines");
		}
		set
		{
			SetValueAndThrowChange(value, ref mLines, "lines");
		}
		}
		private ResourceList<Point> mLines;
		
		[DataMember]
		public ResourceList<int> tris
		{
		get
		{
			return GetValue(mTris, "tris");
		}
		set
		{
			SetValueAndThrowChange(value, ref mTris, "tris");
		}
		}
		/// <summary>
		/// Holds int values, while points, lines and linePoints hold Point values.
		/// </summary>
		private ResourceList<int> mTris;
		
		[DataMember]
		public ResourceList<int> lineTris
		{
		get
		{
			return GetValue(mLineTris, "lineTris");
		}
		set
		{
			SetValueAndThrowChange(value, ref mLineTris, "lineTris");
		}
		}
		private ResourceList<int> mLineTris;
		
		[DataMember]
		public ResourceList<Point> linePoints
		{
		get
		{
			return GetValue(mLinePoints, "linePoints");
		}
		set
		{
			SetValueAndThrowChange(value, ref mLinePoints, "linePoints");
		}
		}
		private ResourceList<Point> mLinePoints;
		
		[DataMember]
		public int fillStyle0
		{
		get
		{
			return GetValue(mFillStyle0, "fillStyle0");
		}
		set
		{
			SetValueAndThrowChange(value, ref mFillStyle0, "fillStyle0");
		}
		}
		/// <summary>
		/// Style numbers default to 0.
		/// </summary>
		private int mFillStyle0;
		
		[DataMember]
		public int fillStyle1
		{
		get
		{
			return GetValue(mFillStyle1, "fillStyle1");
		}
		set
		{
			SetValueAndThrowChange(value, ref mFillStyle1, "fillStyle1");
		}
		}
		private int mFillStyle1;
		
		[DataMember]
		public int lineStyle
		{
		get
		{
			return GetValue(mLineStyle, "lineStyle");
		}
		set
		{
			SetValueAndThrowChange(value, ref mLineStyle, "lineStyle");
		}
		}
		private int mLineStyle;
		#endregion
		#region Methods

		/// <summary>
		/// Adds nothing beyond the base step.
		/// </summary>
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
		}

		/// <summary>
		/// Each list is checked on its own, so any mix of null and populated lists is handled. Only
		/// points, lines, tris, lineTris and linePoints get an owner; the style values are plain
		/// ints.
		/// </summary>
		protected override void SetIChangeableOwners()
		{
			if (points != null)
			{
				points.Owner = this;
			}
			if (lines != null)
			{
				lines.Owner = this;
			}
			if (tris != null)
			{
				tris.Owner = this;
			}
			if (lineTris != null)
			{
				lineTris.Owner = this;
			}
			if (linePoints != null)
			{
				linePoints.Owner = this;
			}
		}
		#endregion
		//Overriden just to make sure we don't add unnecessary stuff to it
		public override string GetPath(string _name = null)
		{
			return string.Empty;
		}
	}
}
