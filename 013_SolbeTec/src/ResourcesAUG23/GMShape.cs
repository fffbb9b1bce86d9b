/*
 * Serialisable shape record holding a bounding box (minX, minY, maxX, maxY), triangulated and
 * baked flags, and a list of style groups. Every property reads and writes through the base value
 * helpers, keyed by its own name. GetPath is overridden to return an empty string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesAUG23
{
	[DataContract]
	public class GMShape : ResourceBase
	{
		#region Constructor
		/// <summary>
		/// Empty constructor: every value comes from deserialisation or later setters.
		/// </summary>
		public GMShape()
		{
			
		}
		#endregion
		
		#region Serialised Properties
		
		[DataMember]
		public float minX
		{
			get
			{
				return GetValue(mMinX, "minX");
			}
			set
			{
				SetValueAndThrowChange(value, ref mMinX, "minX");
			}
		}
		/// <summary>
		/// Numeric bounds default to 0 and flags to false until set or loaded.
		/// </summary>
		private float mMinX;
		
		[DataMember]
		public float minY
		{
		get
		{
			return GetValue(mMinY, "minY");
		}
		set
		{
			SetValueAndThrowChange(value, ref mMinY, "minY");
		}
		}
		private float mMinY;
		
		[DataMember]
		public float maxX
		{
		get
		{
			return GetValue(mMaxX, "maxX");
		}
		set
		{
			SetValueAndThrowChange(value, ref mMaxX, "maxX");
		}
		}
		private float mMaxX;
		
		[DataMember]
		public float maxY
		{
		get
		{
			return GetValue(mMaxY, "maxY");
		}
		set
		{
			SetValueAndThrowChange(value, ref mMaxY, "maxY");
		}
		}
		private float mMaxY;
		
		[DataMember]
		public bool triangulated
		{
		get
		{
			return GetValue(mTriangulated, "triangulated");
		}
		set
		{
			SetValueAndThrowChange(value, ref mTriangulated, "triangulated");
		}
		}
		private bool mTriangulated;
		
		[DataMember]
		public bool baked
		{
			get
			{
				return GetValue(mBaked, "baked");
			}
			set
			{
				SetValueAndThrowChange(value, ref mBaked, "baked");
			}
		}
		private bool mBaked;
		
		[DataMember]
		public List<GMStyleGroup> styleGroups
		{
		get
		{
			return GetValue(mStyleGroups, "styleGroups");
		}
		set
		{
			SetValueAndThrowChange(value, ref mStyleGroups, "styleGroups");
		}
		}
		/// <summary>
		/// A plain List rather than a ResourceList, and null until it is assigned or deserialised.
		/// </summary>
		private List<GMStyleGroup> mStyleGroups;
		#endregion
		//Overriden just to make sure we don't add unnecessary stuff to it
		public override string GetPath(string _name = null)
		{
			return string.Empty;
		}
	}
}
