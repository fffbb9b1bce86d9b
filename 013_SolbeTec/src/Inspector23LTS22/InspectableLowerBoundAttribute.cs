/*
 * Inspector attribute holding a float lower limit for a member; copies keep the limit along with
 * every base setting.
 */
namespace SolbeTec.Inspector23LTS22
{
    public class InspectableLowerBoundAttribute : InspectableAttribute
    {
        public float LowerBound { get; set; }


        /// <summary>
        /// Initialises a new instance of the InspectableLowerBoundAttribute class
        /// </summary>
        public InspectableLowerBoundAttribute()
        {
            // float.MinValue is the most negative float, so an unset bound sets no limit below.
            LowerBound = float.MinValue;
        }

        public InspectableLowerBoundAttribute(InspectableLowerBoundAttribute _attrib) : base(_attrib)
        {
            LowerBound = _attrib.LowerBound;
        }

        public override InspectableAttribute Copy()
        {
            return new InspectableLowerBoundAttribute(this);
        }

    }
}
