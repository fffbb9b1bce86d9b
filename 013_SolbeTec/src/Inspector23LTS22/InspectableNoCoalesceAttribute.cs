using System.Runtime.CompilerServices;

namespace SolbeTec.Inspector23LTS22
{
    /// <summary>
    /// An attribute for the Inspector UI system, indicating that a
    /// property list group should be uncoalesced.
    /// Use in combination with the InspectableClass class attribute
    /// in order for your class inspected properties to appear in Inspector
    /// list views.
    /// </summary>
    public class InspectableNoCoalesceAttribute : InspectableAttribute
    {
        /// <summary>
        /// Initializes a new instance of the InspectableNoCoalesceAttribute class.
        /// </summary>
        public InspectableNoCoalesceAttribute() : base()
        {
            AllowCoalesce = false;
        }

        /// <summary>
        /// The copy constructor resets AllowCoalesce after the base copy, so a copy can never
        /// re-enable coalescing.
        /// </summary>
        public InspectableNoCoalesceAttribute(InspectableNoCoalesceAttribute _attrib) : base(_attrib)
        {
            AllowCoalesce = false;
        }

        /// <summary>
        /// Initializes a new instance of the InspectableNoCoalesceAttribute class.
        /// </summary>
        /// <param name="_localisedname">A string label.</param>
        /// <param name="_localiseddescription">An extended string label</param>
        /// <param name="_order">Default inspector line order sequence number</param>
        public InspectableNoCoalesceAttribute(string _localisedname, string _localiseddescription, [CallerLineNumber] int _order = 0)
            : base(_localisedname, _localiseddescription, _order)
        {
            AllowCoalesce = false;
        }

        public override InspectableAttribute Copy()
        {
            return new InspectableNoCoalesceAttribute(this);
        }
    }
}
