/*
 * Inspector attribute that forces Ignore to true on both constructors, even when copying another
 * attribute, and whose Copy returns the same subtype.
 */
namespace SolbeTec.Inspector
{
    public class InspectableIgnoreAttribute : InspectableAttribute
    {
        public InspectableIgnoreAttribute()
        {
            Ignore = true;
        }
        public InspectableIgnoreAttribute(InspectableAttribute _attrib) : base(_attrib)
        {
            Ignore = true;
        }
        public override InspectableAttribute Copy()
        {
            return new InspectableIgnoreAttribute(this);
        }
    }
}
