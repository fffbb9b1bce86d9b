/*
 * Attribute that names a method, stored only as a string in Method, for the inspector to show
 * through a button layout by default.
 */
using System.Runtime.ConstrainedExecution;

namespace SolbeTec.Inspector23LTS22
{
    public class InspectableExtMethodAttribute : InspectableAttribute
    {
        public string Method { get; set; }
        public InspectableExtMethodAttribute() { }

        /// <summary>
        /// Order is fixed at 19 instead of coming from the caller's line, and the description is
        /// always null.
        /// </summary>
        public InspectableExtMethodAttribute(string _localisedname, string _methodName, string _customLayout = "Inspector_ExtButton")
        : base(_localisedname, null, 19)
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
