namespace SolbeTec.Inspector
{
    /// <summary>
    /// Clears Ignore on every construction path (the opposite of InspectableIgnoreAttribute), so the
    /// member is shown in the inspector.
    /// </summary>
    public class InspectableShowAttribute : InspectableAttribute
    {
        public InspectableShowAttribute()
        {
            Ignore = false;
        }
        public InspectableShowAttribute(InspectableAttribute _attrib) : base(_attrib)
        {
            Ignore = false;
        }
        public override InspectableAttribute Copy()
        {
            return new InspectableShowAttribute(this);
        }
    }
}
