/*
 * Stores a shape: a bounding box from minX,minY to maxX,maxY, flags for triangulated and baked,
 * and a list of GMStyleGroup entries. It has no load-time logic of its own, and its path is empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesNOV23
{
	[DataContract]
	public class GMShape : ResourceBase
	{
		#region DATA_MEMBERS
		[DataMember] 
		public float minX
		{
			get => GetValue(ref mMinX);
			set => SetValueAndThrowChange(value, ref mMinX);
		}
		/// <summary>
		/// All four bounds default to 0, so a new shape is a zero-size box at the origin.
		/// </summary>
		float mMinX = 0.0F;

		[DataMember] 
		public float minY
		{
			get => GetValue(ref mMinY);
			set => SetValueAndThrowChange(value, ref mMinY);
		}
		float mMinY = 0.0F;

		[DataMember] 
		public float maxX
		{
			get => GetValue(ref mMaxX);
			set => SetValueAndThrowChange(value, ref mMaxX);
		}
		float mMaxX = 0.0F;

		[DataMember] 
		public float maxY
		{
			get => GetValue(ref mMaxY);
			set => SetValueAndThrowChange(value, ref mMaxY);
		}
		float mMaxY = 0.0F;

		[DataMember] 
		public bool triangulated
		{
			get => GetValue(ref mTriangulated);
			set => SetValueAndThrowChange(value, ref mTriangulated);
		}
		bool mTriangulated = false;

		[DataMember] 
		public bool baked
		{
			get => GetValue(ref mBaked);
			set => SetValueAndThrowChange(value, ref mBaked);
		}
		bool mBaked = false;

		[DataMember] 
		public List<GMStyleGroup> styleGroups
		{
			get => GetValue(ref mStyleGroups);
			set => SetValueAndThrowChange(value, ref mStyleGroups);
		}
		/// <summary>
		/// Starts null rather than empty, so readers must handle a shape that has no style group
		/// list.
		/// </summary>
		List<GMStyleGroup> mStyleGroups = null;
		#endregion
		public override string GetPath(string _name = null)
		{
			return string.Empty;
		}
	}
}
