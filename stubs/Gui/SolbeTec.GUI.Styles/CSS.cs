// Stands in for the GUI toolkit's style sheet binding (SolbeTec.GUI.Styles.CSS): a gadget's property named after the
// style sheet property that sets it. Nothing reads style sheets headless.
namespace SolbeTec.GUI.Styles
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class CSSAttribute : Attribute
    {
        public string Name { get; }

        public CSSAttribute(string _name)
        {
            Name = _name;
        }
    }
}
