/*
 * Inspector attribute holding a float upper limit for a member; Copy makes a new instance with the
 * same limit and base settings.
 */
namespace SolbeTec.Inspector23LTS22
{
    public class InspectableUpperBoundAttribute : InspectableAttribute
    {   
        public float UpperBound { get; set;}

        /// <summary>
        /// Initialises a new instance of the InspectableUpperBoundAttribute class.
        /// </summary>
        public InspectableUpperBoundAttribute()
        {
            // float.MaxValue leaves no effective ceiling until UpperBound is set by name.
            UpperBound = float.MaxValue;
        }

        public InspectableUpperBoundAttribute(InspectableUpperBoundAttribute _attrib) : base(_attrib)
        {
            UpperBound = _attrib.UpperBound;
        }

        public override InspectableAttribute Copy()
        {
            return new InspectableUpperBoundAttribute(this);
        }
    }
}
