/*
 * Inspector attribute for an array whose length is not edited; it carries only whether its
 * elements may be reordered.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace SolbeTec.Inspector23LTS22
{
    public class InspectableFixedSizeArrayAttribute : InspectableAttribute
    {
        public bool AllowReorder { get; set; } = true;

        public InspectableFixedSizeArrayAttribute() : base() { }
        public InspectableFixedSizeArrayAttribute(InspectableFixedSizeArrayAttribute _attrib) : base(_attrib)
        {
            AllowReorder = _attrib.AllowReorder;
        }

        /// <summary>
        /// [CallerLineNumber] fills _order with the line where the attribute is used, so members
        /// sort in declaration order; the parameterless constructor leaves Order at int.MaxValue
        /// instead.
        /// </summary>
        public InspectableFixedSizeArrayAttribute(string _localisedname, string _localiseddescription, bool _allowReorder, [CallerLineNumber] int _order = 0) :
                base(_localisedname,
                    _localiseddescription,
                    _order)
        {
            AllowReorder = _allowReorder;
        }

        public override InspectableAttribute Copy()
        {
            return new InspectableFixedSizeArrayAttribute(this);
        }
    }
}
