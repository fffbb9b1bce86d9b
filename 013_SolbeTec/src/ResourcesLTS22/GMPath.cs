/*
 * Path resource holding a kind, an open or closed flag, a curve precision and an ordered list of
 * points. All of these are exposed through GetValue and SetValueAndThrowChange, and the inspector
 * attributes decide how each one is edited. Files live under a "paths/<name>" directory.
 * SetIChangeableOwners makes the point list report to this path.
 */
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    [System.Runtime.Serialization.DataContract]
    [InspectableClass]
    public class GMPath : ResourceBase
    {
        private int mKind;
        private bool mClosed;

        [System.Runtime.Serialization.DataMember]
        [Inspectable("PathEditor_StraightLines", null, CustomLayout = "Inspector_SplitRadio", Category = "Inspector_Category_Properties", Order = 100)]
        public int kind
        {
            get { return GetValue(mKind); }
            set { SetValueAndThrowChange(value, ref mKind); }
        }

        [System.Runtime.Serialization.DataMember]
        [Inspectable("PathEditor_Closed", null, Category = "Inspector_Category_Properties", Order = 110)]
        public bool closed
        {
            get { return GetValue(mClosed); }
            set { SetValueAndThrowChange(value, ref mClosed); }
        }

        /// <summary>
        /// Defaults to 4. The 1 to 8 bounds are declared for the inspector only; the setter itself
        /// does not clamp.
        /// </summary>
        private int mPrecision = 4;
        [System.Runtime.Serialization.DataMember]
        [InspectableRange(LocalisedName = "PathEditor_Precision", Category = "Inspector_Category_Properties", MinRange = 1, MaxRange = 8, Order = 120)]
        public int precision
        {
            get { return GetValue(mPrecision); }
            set { SetValueAndThrowChange(value, ref mPrecision); }
        }

        ResourceList<PathPoint> mPoints = new ResourceList<PathPoint>();
        [System.Runtime.Serialization.DataMember]
        [Inspectable("", null, CustomLayout = "Inspector_PathPoints", Category = "Inspector_Category_PathPoints", AllowCoalesce = false, Order = 200)]
        public ResourceList<PathPoint> points
        {
            get { return GetValue(mPoints); }
            set { SetValueAndAlwaysThrowChange(value, ref mPoints); }
        }

        /// <summary>
        /// An explicit _name overrides the current name; a null name yields an empty last segment.
        /// </summary>
        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine(new string[] { "paths", _name != null ? _name : name ?? string.Empty });
        }

        /// <summary>
        /// Adds nothing beyond the base behaviour.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
        }

        /// <summary>
        /// Skipped when points has been set to null.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            if (points != null)
                points.Owner = this;
        }

    }

}
