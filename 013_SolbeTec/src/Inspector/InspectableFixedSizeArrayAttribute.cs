/*
 * Adds only a reorder flag to the base attribute and carries it through the copy constructor that
 * Copy uses; unlike InspectableArrayAttribute, it has no add or remove delegates.
 */
namespace SolbeTec.Inspector
{
    /// <summary>
    /// An array shown without add or remove; only reordering can be turned off.
    /// </summary>
    public class InspectableFixedSizeArrayAttribute : InspectableAttribute
    {
        public bool AllowReorder { get; set; } = true;
        public InspectableFixedSizeArrayAttribute() { }
        public InspectableFixedSizeArrayAttribute(InspectableFixedSizeArrayAttribute _attrib) : base(_attrib)
        {
            AllowReorder = _attrib.AllowReorder;
        }
        /// <summary>
        /// Order defaults to the caller's line number, so fields sort in the order they are
        /// written.
        /// </summary>
        public InspectableFixedSizeArrayAttribute(string _localisedname, string _localiseddescription, bool _allowReorder, [System.Runtime.CompilerServices.CallerLineNumber] int _order = 0) : base(_localisedname, _localiseddescription, _order)
        {
            AllowReorder = _allowReorder;
        }

        public override InspectableAttribute Copy()
        {
            var iarr = new InspectableFixedSizeArrayAttribute(this);
            return iarr;
        }
    }
}
