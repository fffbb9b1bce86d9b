/*
 * Defines a path resource, stored under "paths/<name>". It holds four inspector-editable,
 * serialised settings: line kind, closed flag, precision and a list of points. Every property
 * reads and writes its private backing field through the GetValue and SetValue… helpers. After
 * deserialisation, the resource claims ownership of its point list.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23;
using SolbeTec.Json23;
using SolbeTec.Utilities;

namespace SolbeTec.ResourcesNOV23
{
	// a GM Path resource reference
	[DataContract, InspectableClass]
	public class GMPath : ResourceBase
	{
		[DataMember, Inspectable("PathEditor_StraightLines", null, 22, CustomLayout = "Inspector_SplitRadio", Category = "Inspector_Category_Properties", Order = 100)]
		public int kind { get { return this.GetValue(mKind); } set { this.SetValueAndThrowChange(value, ref mKind); } }

		[DataMember, Inspectable("PathEditor_Closed", null, 33, Category = "Inspector_Category_Properties", Order = 110)]
		public bool closed {
			get { return this.GetValue(mClosed); }
			set { this.SetValueAndThrowChange(value, ref mClosed); }}
		
		/// <summary>
		/// The inspector limits precision to 1 through 8, and a new path starts at 4 (mPrecision).
		/// </summary>
		[DataMember, InspectableRange(MinRange = 1, MaxRange = 8, LocalisedName = "PathEditor_Precision", Category = "Inspector_Category_Properties", Order = 120)]
		public int precision { get { return this.GetValue(mPrecision); } set { this.SetValueAndThrowChange(value, ref mPrecision); } }

		[DataMember, Inspectable("", null, 55, Category = "Inspector_Category_PathPoints", CustomLayout = "Inspector_PathPoints", AllowCoalesce = false, Order = 200)]
		public ResourceList<PathPoint> points { get { return this.GetValue(mPoints); } set { this.SetValueAndAlwaysThrowChange(value, ref mPoints); } }

		private int mKind;
		private bool mClosed;
		private int mPrecision = 4;
		/// <summary>
		/// The list starts empty, so a new path has points that are not null but contain no
		/// entries.
		/// </summary>
		private ResourceList<PathPoint> mPoints = new ResourceList<PathPoint>();

		public override string GetDirectory(string _name = null)
		{
			// For example, name "pth_a" gives "paths/pth_a", and with no name at all the result is
			// "paths" combined with an empty string.
			return FileIO.PathCombine("paths", _name ?? name ?? string.Empty);
		}

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
		}

		protected override void SetIChangeableOwners()
		{
			// TAKES CARE OF: points
			if (points != null) points.Owner = this;
		}
	}
}
