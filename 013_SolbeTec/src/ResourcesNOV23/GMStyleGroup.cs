/*
 * Holds a list of GMSubShape entries alongside lists of fill style and line style data. All three
 * lists start null, and the group's path is always empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesNOV23
{
	[DataContract]
	public class GMStyleGroup : ResourceBase
	{
		#region DATA_MEMBERS
		[DataMember]
		public List<GMSubShape> shapes
		{
			get => GetValue(ref mShapes);
			set => SetValueAndThrowChange(value, ref mShapes);
		}
		/// <summary>
		/// Null until assigned, so code reading a style group must handle a missing list, for
		/// shapes and for both style lists.
		/// </summary>
		List<GMSubShape> mShapes = null;

		[DataMember]
		public List<FillStyleData> fillStyles
		{
			get => GetValue(ref mFillStyles);
			set => SetValueAndThrowChange(value, ref mFillStyles);
		}
		List<FillStyleData> mFillStyles = null;

		[DataMember]
		public List<LineStyleData> lineStyleData
		{
			get => GetValue(ref mLineStyleData);
			set => SetValueAndThrowChange(value, ref mLineStyleData);
		}
		List<LineStyleData> mLineStyleData = null;
		#endregion
		public override string GetPath(string _name = null)
		{
			return string.Empty;
		}
	}
}
