/*
 * A style group bundles a list of sub-shapes with lists of fill and line styles; the copy
 * constructor duplicates the sub-shapes but reuses the style entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
	[DataContract]
	public class GMStyleGroup : ResourceBase
	{
        private List<GMSubShape> mShapes;
        private List<FillStyleData> mFillStyles;
        private List<LineStyleData> mLineStyleData;

		[DataMember]
        public List<GMSubShape> shapes { get { return GetValue<List<GMSubShape>>(mShapes); } set { SetValueAndThrowChange<List<GMSubShape>>(value, ref mShapes); } }
		[DataMember]
        public List<FillStyleData> fillStyles { get { return GetValue<List<FillStyleData>>(mFillStyles); } set { SetValueAndThrowChange<List<FillStyleData>>(value, ref mFillStyles); } }
		[DataMember]
        public List<LineStyleData> lineStyleData { get { return GetValue<List<LineStyleData>>(mLineStyleData); } set { SetValueAndThrowChange<List<LineStyleData>>(value, ref mLineStyleData); } }

        /// <summary>
        /// Leaves all three lists null.
        /// </summary>
        public GMStyleGroup()
        {
        }

        /// <summary>
        /// A copy whose sub-shapes are deep copies; the fill and line styles are shared, as nothing
        /// changes a style once it is made.
        /// </summary>
        public GMStyleGroup(GMStyleGroup _other)
        {
            // A null list on the source stays null here; otherwise each sub-shape goes through
            // GMSubShape's deep-copy constructor.
            shapes = _other.shapes?.ConvertAll(s => new GMSubShape(s));
            // The new lists hold the same style objects, so adding or removing entries on one
            // group does not affect the other.
            fillStyles = _other.fillStyles != null ? new List<FillStyleData>(_other.fillStyles) : null;
            lineStyleData = _other.lineStyleData != null ? new List<LineStyleData>(_other.lineStyleData) : null;
        }

        #region ResourceBase

        public override string GetPath( string _name = null )
        {
            return string.Empty;
        }

        #endregion
	}
}
