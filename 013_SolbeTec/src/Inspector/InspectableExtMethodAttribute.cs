/*
 * Stores a method name beside the base attribute settings; Copy runs the copy constructor, where
 * the base copies CustomLayout and this class adds only Method.
 */
namespace SolbeTec.Inspector
{
    /// <summary>
    /// A button that calls the method named by Method, listed with order 25.
    /// </summary>
    public class InspectableExtMethodAttribute : InspectableAttribute
    {
        public string Method { get; set; }

        public InspectableExtMethodAttribute()
        {
        }
        /// <summary>
        /// The fixed 25 replaces the caller line number that the base would otherwise use for
        /// ordering.
        /// </summary>
        public InspectableExtMethodAttribute(string _localisedname, string _methodName, string _customLayout = "Inspector_ExtButton") : base(_localisedname, null, 25)
        {
            Method = _methodName;
            CustomLayout = _customLayout;
        }

        public InspectableExtMethodAttribute(InspectableExtMethodAttribute _attrib) : base(_attrib)
        {
            Method = _attrib.Method;
        }

        public override InspectableAttribute Copy()
        {
            return new InspectableExtMethodAttribute(this);
        }
    }
}
