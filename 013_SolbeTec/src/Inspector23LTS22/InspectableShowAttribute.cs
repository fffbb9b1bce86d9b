namespace SolbeTec.Inspector23LTS22
{
    /// <summary>
    /// Marks a particular property so that it will only appear
    /// in the Inspector (for debug properties)
    /// </summary>
    public class InspectableShowAttribute : InspectableAttribute
    {
        /// <summary>
        /// Despite its summary, every constructor here sets Ignore to true, the same as
        /// InspectableIgnoreAttribute.
        /// </summary>
        public InspectableShowAttribute() : base()
        {
            Ignore = true;
        }

        /// <summary>
        /// Ignore is forced true even if the source attribute had it false.
        /// </summary>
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
