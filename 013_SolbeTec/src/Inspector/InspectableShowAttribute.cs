namespace SolbeTec.Inspector
{
    /// <summary>
    /// Sets Ignore to true just as InspectableIgnoreAttribute does.
    /// </summary>
    public class InspectableShowAttribute : InspectableAttribute
    {
        public InspectableShowAttribute()
        {
            Ignore = true;
        }
        public InspectableShowAttribute(InspectableAttribute _attrib) : base(_attrib)
        {
            Ignore = true;
        }
        public override InspectableAttribute Copy()
        {
            return new InspectableShowAttribute(this);
        }
    }
}
