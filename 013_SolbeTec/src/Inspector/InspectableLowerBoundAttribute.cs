/*
 * Holds one float lower bound, which Copy carries over through the copy constructor along with
 * every base setting.
 */
namespace SolbeTec.Inspector
{
    /// <summary>
    /// The default is float.MinValue, which leaves the value unbounded below.
    /// </summary>
    public class InspectableLowerBoundAttribute : InspectableAttribute
    {
        public float LowerBound { get; set; }

        public InspectableLowerBoundAttribute()
        {
            LowerBound = float.MinValue;
        }
        public InspectableLowerBoundAttribute(InspectableLowerBoundAttribute _attrib) : base(_attrib)
        {
            // A bound set in the attribute usage is kept here rather than reset to float.MinValue.
            LowerBound = _attrib.LowerBound;
        }
        public override InspectableAttribute Copy()
        {
            return new InspectableLowerBoundAttribute(this);
        }
    }
}
