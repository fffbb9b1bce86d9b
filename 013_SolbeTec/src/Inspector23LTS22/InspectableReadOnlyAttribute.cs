/*
 * Inspector attribute that forces a member to show as read-only, whatever its setter or init-only
 * state.
 */
using System.Runtime.CompilerServices;

namespace SolbeTec.Inspector23LTS22
{
    public class InspectableReadOnlyAttribute : InspectableAttribute
    {
        /// <summary>
        /// The IsReadOnly method returns true regardless of what the underlying
        /// property reports.
        /// </summary>
        /// <returns>true</returns>
        public override bool IsReadOnly()
        {
            return true;
        }

        public InspectableReadOnlyAttribute() : base()
        {
        }

        /// <summary>
        /// Takes any InspectableAttribute, so a caller can turn an existing attribute of another
        /// kind into a read-only one with the same settings.
        /// </summary>
        public InspectableReadOnlyAttribute(InspectableAttribute _attrib) : base(_attrib)
        {

        }

        public InspectableReadOnlyAttribute(string _localisedname, string _localiseddescription, [CallerLineNumber] int _order = 0)
            : base(_localisedname, _localiseddescription, _order)
        {
        }

        public override InspectableAttribute Copy()
        {
            return new InspectableReadOnlyAttribute(this);
        }
    }
}
