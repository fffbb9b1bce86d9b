/*
 * Stores the data of one sub-shape: three Point lists, the integer lists tris and lineTris, and
 * three integer style fields. Each property goes through GetValue and SetValueAndThrowChange.
 * SetIChangeableOwners makes this object the owner of each non-null list, while PostDeserialise
 * only defers to the base class. GMStyleGroup.shapes holds these objects.
 */
using System.Numerics;
using System.Runtime.Serialization;
using SolbeTec.ResourcesJUN23.FastSerialisation;
using GMSCLibrary23;
using SolbeTec.Inspector23;
using SolbeTec.ProjectManagement23;
 
namespace SolbeTec.ResourcesJUN23
{
	[DataContract]
	public class GMSubShape : ResourceBase
	{
		/// <summary>
		/// None of the five lists is created here, so each one stays null until it is assigned.
		/// </summary>
		private ResourceList<Point>	mPoints;
		private ResourceList<Point>	mLines;
		private ResourceList<int>	mTris;
		private ResourceList<int> mLineTris;
		private ResourceList<Point> mLinePoints;
 
		private int mFillStyle0;
		private int mFillStyle1;
		private int mLineStyle;
 
		[DataMember]
		public ResourceList<Point> points
		{
			get { return GetValue(mPoints); }
			set { SetValueAndThrowChange(value, ref mPoints); }
		}

		[DataMember]
		public ResourceList<Point> lines
		{
			get { return GetValue(mLines); }
			set { SetValueAndThrowChange(value, ref mLines); }
		}

		[DataMember]
		public ResourceList<int> tris
		{
			get { return GetValue(mTris); }
			set { SetValueAndThrowChange(value, ref mTris); }
		}
 
		[DataMember]
		public ResourceList<int> lineTris
		{
			get { return GetValue(mLineTris); }
			set { SetValueAndThrowChange(value, ref mLineTris); }
		}
 
		[DataMember]
		public ResourceList<Point> linePoints
		{
			get { return GetValue(mLinePoints); }
			set { SetValueAndThrowChange(value, ref mLinePoints); }
		}
 
		[DataMember]
		public int fillStyle0
		{
			get { return GetValue(mFillStyle0); }
			set { SetValueAndThrowChange(value, ref mFillStyle0); }
		}
 
		[DataMember]
		public int fillStyle1
		{
			get { return GetValue(mFillStyle1); }
			set { SetValueAndThrowChange(value, ref mFillStyle1); }
		}

		[DataMember]
		public int lineStyle
		{
			get { return GetValue(mLineStyle); }
			set { SetValueAndThrowChange(value, ref mLineStyle); }
		}
		
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
		}		
		
		/// <summary>
		/// Each list is claimed separately, so a null list is skipped and the others still get this
		/// sub-shape as their owner.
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

		/// <summary>
		/// Returns an empty string, like the other shape types.
		/// </summary>
		public override string GetPath(string _name = null)
		{
			return string.Empty;
		}
	}
}
