/*
 * Defines a path resource with four settings: a precision, a kind, a closed flag and a list of
 * points. Each is tagged for data-contract serialisation and for the inspector, and each reads and
 * writes its backing field through base-class helpers keyed by the property name. The path's
 * folder is "paths" plus its name. Before change handling, the resource sets itself as owner of
 * its point list.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    [InspectableClass]
    public class GMPath : ResourceBase
    {
        [DataMember, InspectableRange(LocalisedName = "PathEditor_Precision", Category = "Inspector_Category_Properties", MinRange = 1, MaxRange = 8, Order = 120)]
        public int precision { get => GetValue(mPrecision, nameof(precision)); set => SetValueAndThrowChange(value, ref mPrecision, nameof(precision)); }
        /// <summary>
        /// The default of 4 lies inside the inspector range of 1 to 8 set above.
        /// </summary>
        private int mPrecision = 4;
        
        [DataMember, Inspectable("PathEditor_StraightLines", null, InspectableType.Integer, Category = "Inspector_Category_Properties", Order = 100, CustomLayout = "Inspector_SplitRadio")]
        public int kind { get => GetValue(mKind, nameof(kind)); set => SetValueAndThrowChange(value, ref mKind, nameof(kind)); }
        private int mKind;

        [DataMember, Inspectable("PathEditor_Closed", null, InspectableType.Boolean, Category = "Inspector_Category_Properties", Order = 110)]
        public bool closed { get => GetValue(mClosed, nameof(closed)); set => SetValueAndThrowChange(value, ref mClosed, nameof(closed)); }
        private bool mClosed;

        [DataMember, Inspectable(nameof(points), null, InspectableType.PathPoints, Category = "Inspector_Category_PathPoints", Order = 200, CustomLayout = "Inspector_PathPoints", AllowCoalesce = false)]
        public ResourceList<PathPoint> points { get => GetValue(mPoints, nameof(points)); set => SetValueAndAlwaysThrowChange(value, ref mPoints, nameof(points)); }
        private ResourceList<PathPoint> mPoints = new ResourceList<PathPoint>();
        

        public override string GetDirectory(string _name = null)
        {
            // The folder name is the argument if given, then the resource's own name, then an
            // empty string; GetDirectory("p") combines "paths" and "p".
            return FileIO.PathCombine("paths", _name ?? name ?? string.Empty);
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

        }

        protected override void SetIChangeableOwners()
        {
            // The null check covers a point list that is replaced with null through the setter.
            if (points != null)
                points.Owner = this;
        }
    }
}
