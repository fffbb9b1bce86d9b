/*
 * Holds one float upper bound, which Copy carries over through the copy constructor along with
 * every base setting.
 */
namespace SolbeTec.Inspector
{
    /// <summary>
    /// The default is float.MaxValue, which leaves the value unbounded above.
    /// </summary>
    public class InspectableUpperBoundAttribute : InspectableAttribute
    {
        public float UpperBound { get; set; }

        public InspectableUpperBoundAttribute()
        {
            UpperBound = float.MaxValue;
        }
        public InspectableUpperBoundAttribute(InspectableUpperBoundAttribute _attrib) : base(_attrib)
        {
            // A bound set in the attribute usage is kept here rather than reset to float.MaxValue.
            UpperBound = _attrib.UpperBound;
        }
        public override InspectableAttribute Copy()
        {
            return new InspectableUpperBoundAttribute(this);
        }
    }
}
