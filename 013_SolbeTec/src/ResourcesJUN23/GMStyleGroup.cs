/*
 * Holds a list of sub-shapes alongside lists of fill style and line style data, and
 * GMShape.styleGroups keeps a list of these groups. All three lists start as null and go through
 * GetValue and SetValueAndThrowChange, and GetPath returns an empty string.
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
	public class GMStyleGroup : ResourceBase
	{
		private List<GMSubShape> mShapes = null;
		private List<FillStyleData> mFillStyles = null;
		private List<LineStyleData> mLineStyleData = null;
 
		[DataMember]
		public List<GMSubShape> shapes
		{
			get { return GetValue(mShapes); }
			set { SetValueAndThrowChange(value, ref mShapes); }
		}
 
		[DataMember]
		public List<FillStyleData> fillStyles
		{
			get { return GetValue(mFillStyles); }
			set { SetValueAndThrowChange(value, ref mFillStyles); }
		}

		[DataMember]
		public List<LineStyleData> lineStyleData
		{
			get { return GetValue(mLineStyleData); }
			set { SetValueAndThrowChange(value, ref mLineStyleData); }
		}
		
		public override string GetPath(string _name = null)
		{
			return string.Empty;
		}
	}
}
