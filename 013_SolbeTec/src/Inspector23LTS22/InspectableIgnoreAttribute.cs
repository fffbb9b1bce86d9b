namespace SolbeTec.Inspector23LTS22
{
    /// <summary>
    /// Marks a particular property so that it won't appear
    /// in the Inspector (for method calls)
    /// </summary>
    public class InspectableIgnoreAttribute : InspectableAttribute
    {
        /// <summary>
        /// Sets Ignore after the base constructor, so this attribute always hides the member.
        /// </summary>
        public InspectableIgnoreAttribute() : base()
        {
            Ignore = true;
        }

        /// <summary>
        /// Even when copying an attribute whose Ignore is false, the copy ends up ignored.
        /// </summary>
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
