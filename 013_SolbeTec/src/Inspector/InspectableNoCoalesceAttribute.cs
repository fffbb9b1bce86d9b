/*
 * Adds no data of its own and only changes one base flag, which Copy keeps by going through the
 * copy constructor.
 */
namespace SolbeTec.Inspector
{
    /// <summary>
    /// AllowCoalesce is forced off on every construction path, including copies.
    /// </summary>
    public class InspectableNoCoalesceAttribute : InspectableAttribute
    {
        public InspectableNoCoalesceAttribute()
        {
            AllowCoalesce = false;
        }
        public InspectableNoCoalesceAttribute(InspectableNoCoalesceAttribute _attrib) : base(_attrib)
        {
            // Runs after the base copy has already copied the source's AllowCoalesce, so a copy
            // can never turn it back on.
            AllowCoalesce = false;
        }
        public InspectableNoCoalesceAttribute(string _localisedname, string _localiseddescription, [System.Runtime.CompilerServices.CallerLineNumber] int _order = 0) : base(_localisedname, _localiseddescription, _order)
        {
            AllowCoalesce = false;
        }

        public override InspectableAttribute Copy()
        {
            return new InspectableNoCoalesceAttribute(this);
        }
    }
}
