/*
 * Serialisable vector shape data: a bounding box given by minX, minY, maxX and maxY, two state
 * flags, and a list of style groups that each hold their own sub-shapes. Every property goes
 * through GetValue and SetValueAndThrowChange, and GetPath returns an empty string, so a shape has
 * no path of its own.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.ResourcesJUN23.FastSerialisation;
using GMSCLibrary23;
using SolbeTec.Inspector23;
using SolbeTec.ProjectManagement23;
 
namespace SolbeTec.ResourcesJUN23
{
	[DataContract]
	public class GMShape : ResourceBase
	{
		private float mMinX;
		private float mMinY;
		private float mMaxX;
		private float mMaxY;
		private bool mTriangulated = false;
		private bool mBaked = false;
		/// <summary>
		/// Starts as null rather than as an empty list, so code reading styleGroups has to handle
		/// null.
		/// </summary>
		private List<GMStyleGroup> mStyleGroups = null;
 
		[DataMember]
		public float minX
		{
			get { return GetValue(mMinX); }
			set { SetValueAndThrowChange(value, ref mMinX); }
		}
 
		[DataMember]
		public float minY
		{
			get { return GetValue(mMinY); }
			set { SetValueAndThrowChange(value, ref mMinY); }
		}
 
		[DataMember]
		public float maxX
		{
			get { return GetValue(mMaxX); }
			set { SetValueAndThrowChange(value, ref mMaxX); }
		}
 
		[DataMember]
		public float maxY
		{
			get { return GetValue(mMaxY); }
			set { SetValueAndThrowChange(value, ref mMaxY); }
		}
 
		[DataMember]
		public bool triangulated
		{
			get { return GetValue(mTriangulated); }
			set { SetValueAndThrowChange(value, ref mTriangulated); }
		}
 
		[DataMember]
		public bool baked
		{
			get { return GetValue(mBaked); }
			set { SetValueAndThrowChange(value, ref mBaked); }
		}
 
		[DataMember]
		public List<GMStyleGroup> styleGroups
		{
			get {return  GetValue(mStyleGroups); }
			set { SetValueAndThrowChange(value, ref mStyleGroups); }
		}
		
		/// <summary>
		/// Returns an empty string, the same value that image layers use.
		/// </summary>
		public override string GetPath(string _name = null)
		{
			return string.Empty;
		}
	}
}
