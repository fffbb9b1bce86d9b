/*
 * Holds a path resource: a line kind, a closed flag, a precision and a list of points, all
 * serialised as data members and shown in the inspector. Each property reads its private backing
 * field through GetValue and writes it through a setter that raises a change. Files for the
 * resource are placed under paths/<name>, and SetIChangeableOwners points the point list back at
 * this path.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
	[DataContract]
	[InspectableClass]
	public class GMPath : ResourceBase
	{
		#region Fields

		[DataMember]
		[Inspectable("PathEditor_StraightLines", null, 22, CustomLayout = "Inspector_SplitRadio", Category = "Inspector_Category_Properties", Order = 100)]
		public int kind
		{
			get => GetValue<int>(mKind);
			set => SetValueAndThrowChange(value, ref mKind);
		}
		
		[DataMember]
		[Inspectable("PathEditor_Closed", null, 33, Category = "Inspector_Category_Properties", Order = 110)]
		public bool closed
		{
			get => GetValue<bool>(mClosed);
			set => SetValueAndThrowChange(value, ref mClosed);
		}
		
		[DataMember]
		[InspectableRange(LocalisedName = "PathEditor_Precision", Category = "Inspector_Category_Properties", MinRange = 1.0f, MaxRange = 8.0f, Order = 120)]
		public int precision
		{
			get => GetValue<int>(mPrecision);
			set => SetValueAndThrowChange(value, ref mPrecision);
		}
		
		[DataMember]
		[Inspectable("", null, 55, Category = "Inspector_Category_PathPoints", CustomLayout = "Inspector_PathPoints", AllowCoalesce = false, Order = 200)]
		public ResourceList<PathPoint> points
		{
			get => GetValue(mPoints);
			// Unlike the scalar properties, the point list is assigned through
			// SetValueAndAlwaysThrowChange.
			set => SetValueAndAlwaysThrowChange(value, ref mPoints);
		}

		private int	mPrecision	= 4;
		private int	mKind;
		private bool mClosed;

		private ResourceList<PathPoint> mPoints	= new();

		#endregion

		#region Public Methods

		public override string GetDirectory(string _name = null)
		{
			return FileIO.PathCombine("paths", _name ?? name ?? string.Empty);
		}
		
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
		}

		#endregion

		#region IChangeable Inherited Methods

		protected override void SetIChangeableOwners()
		{
			// The list can be assigned null, so the owner is only set when one exists.
			if (this.points != null)
			{
				this.points.Owner = this;
			}
		}

		#endregion
	}
}
