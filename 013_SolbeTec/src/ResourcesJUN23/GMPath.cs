/*
 * Describes a path resource through four serialised, inspector-editable settings: an int kind, a
 * closed flag, a precision and a list of path points. Each property reads its backing field
 * through GetValue and writes it through a ResourceBase setter rather than assigning the field
 * directly. The directory override and the owner hook connect the resource to the base class's
 * folder layout and ownership handling.
 */
using GMSCLibrary23;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

using SolbeTec.ResourcesJUN23.FastSerialisation;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    [InspectableClass]
    public class GMPath : ResourceBase
    {
        [DataMember]
        [Inspectable("PathEditor_StraightLines", Category = "Inspector_Category_Properties", Order = 100, CustomLayout = "Inspector_SplitRadio")]
        public int kind
        {
            get => GetValue(mKind);
            set =>  SetValueAndThrowChange(value, ref mKind);
        }
        private int mKind;

        [DataMember]
        [Inspectable("PathEditor_Closed", Category = "Inspector_Category_Properties", Order = 110)]
        public bool closed
        {
            get => GetValue(mClosed);
            set => SetValueAndThrowChange(value, ref mClosed);
        }
        private bool mClosed;

        [DataMember]
        [InspectableRange(LocalisedName = "PathEditor_Precision", MinRange = 1f, MaxRange = 8f, Category = "Inspector_Category_Properties", Order = 120)]
        public int precision
        {
            get => GetValue(mPrecision);
            set => SetValueAndThrowChange(value, ref mPrecision);
        }
        /// <summary>
        /// Starts at 4, inside the 1 to 8 range that the inspector attribute offers.
        /// </summary>
        private int mPrecision = 4;

        [DataMember]
        [Inspectable("", Category = "Inspector_Category_PathPoints", Order = 200, CustomLayout = "Inspector_PathPoints", AllowCoalesce = false)]
        public ResourceList<PathPoint> points
        {
            get => GetValue<ResourceList<PathPoint>>(mPoints);
            // Unlike the scalar properties, replacing the whole list goes through
            // SetValueAndAlwaysThrowChange.
            set => SetValueAndAlwaysThrowChange(value, ref mPoints);
        }
        private ResourceList<PathPoint> mPoints = new ResourceList<PathPoint>();

        /// <summary>
        /// Uses the argument first, then the resource's own name, then an empty string, so
        /// FileIO.PathCombine never receives null; for example, GetDirectory("road") combines
        /// "paths" with "road".
        /// </summary>
        public override string GetDirectory(string _name = null) => FileIO.PathCombine("paths", _name ?? name ?? String.Empty);

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
        }

        protected override void SetIChangeableOwners()
        {
            // Does nothing while points is null; otherwise it makes this path the Owner of the
            // list.
            if (points != null)
                points.Owner = this;
        }
    }
}
