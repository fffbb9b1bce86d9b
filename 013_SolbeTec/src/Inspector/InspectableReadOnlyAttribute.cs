/*
 * Replaces the base read-only check, which looks at the attached property's public setter or at a
 * readonly field.
 */
namespace SolbeTec.Inspector
{
    /// <summary>
    /// Always read-only, whatever the attached member allows.
    /// </summary>
    public class InspectableReadOnlyAttribute : InspectableAttribute
    {
        public override bool IsReadOnly()
        {
            return true;
        }


        public InspectableReadOnlyAttribute()
        {
        }

        /// <summary>
        /// Accepts any inspectable attribute, so one of another kind can be rewrapped as read-only
        /// while keeping its base settings.
        /// </summary>
        public InspectableReadOnlyAttribute(InspectableAttribute _attrib) : base(_attrib)
        {
        }
        public InspectableReadOnlyAttribute(string _localisedname, string _localiseddescription, [System.Runtime.CompilerServices.CallerLineNumber] int _order = 0) : base(_localisedname, _localiseddescription, _order)
        {
        }

        public override InspectableAttribute Copy()
        {
            return new InspectableReadOnlyAttribute(this);
        }
    }
}
