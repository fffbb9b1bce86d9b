namespace SolbeTec.Inspector23LTS22
{
    /// <summary>
    /// Marks a particular property so that it will only appear
    /// in the Inspector (for debug properties)
    /// </summary>
    public class InspectableShowAttribute : InspectableAttribute
    {
        /// <summary>
        /// Every constructor here clears Ignore, the opposite of InspectableIgnoreAttribute, so the
        /// member is shown.
        /// </summary>
        public InspectableShowAttribute() : base()
        {
            Ignore = false;
        }

        /// <summary>
        /// Ignore is forced false even if the source attribute had it true.
        /// </summary>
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
