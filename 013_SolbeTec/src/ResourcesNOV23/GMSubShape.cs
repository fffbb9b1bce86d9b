/*
 * Holds one piece of a shape: lists of points, lines and line points, integer triangle lists, and
 * three integer style numbers. Its load step only defers to the base. Owner setup makes this
 * object the Owner of each list that is not null and leaves null lists untouched.
 */
using System.Runtime.Serialization;
using GMSCLibrary23;

namespace SolbeTec.ResourcesNOV23
{
	[DataContract]
	public class GMSubShape : ResourceBase
	{
		#region DATA_MEMBERS
		[DataMember]
		public ResourceList<Point> points
		{
			get => GetValue(ref mPoints);
			set => SetValueAndThrowChange(value, ref mPoints);
		}
		/// <summary>
		/// All five lists start null and stay null until assigned, and the owner setup below allows
		/// for that.
		/// </summary>
		ResourceList<Point> mPoints = null;

		[DataMember]
		public ResourceList<Point> lines
		{
			get => GetValue(ref mLines);
			set => SetValueAndThrowChange(value, ref mLines);
		}
		ResourceList<Point> mLines = null;

		[DataMember]
		public ResourceList<int> tris
		{
			get => GetValue(ref mTris);
			set => SetValueAndThrowChange(value, ref mTris);
		}
		ResourceList<int> mTris = null;

		[DataMember]
		public ResourceList<int> lineTris
		{
			get => GetValue(ref mLineTris);
			set => SetValueAndThrowChange(value, ref mLineTris);
		}
		ResourceList<int> mLineTris = null;

		[DataMember]
		public ResourceList<Point> linePoints
		{
			get => GetValue(ref mLinePoints);
			set => SetValueAndThrowChange(value, ref mLinePoints);
		}
		ResourceList<Point> mLinePoints = null;

		/// <summary>
		/// The three style numbers default to 0; nothing here checks them against a style group's
		/// lists.
		/// </summary>
		[DataMember]
		public int fillStyle0
		{
			get => GetValue(ref mFillStyle0);
			set => SetValueAndThrowChange(value, ref mFillStyle0);
		}
		int mFillStyle0 = 0;

		[DataMember]
		public int fillStyle1
		{
			get => GetValue(ref mFillStyle1);
			set => SetValueAndThrowChange(value, ref mFillStyle1);
		}
		int mFillStyle1 = 0;

		[DataMember]
		public int lineStyle
		{
			get => GetValue(ref mLineStyle);
			set => SetValueAndThrowChange(value, ref mLineStyle);
		}
		int mLineStyle = 0;
		#endregion
		#region POST_DESERIALISE
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
		}
		#endregion
		/// <summary>
		/// This override does not call the base version, so only the five lists here get their
		/// Owner set.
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
		public override string GetPath(string _name = null)
		{
			return string.Empty;
		}
	}
}
