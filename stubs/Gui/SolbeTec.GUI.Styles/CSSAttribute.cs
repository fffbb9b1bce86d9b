// Stands in for the GUI toolkit's style attribute (SolbeTec.GUI.Styles.CSS): names the skin's style value a
// property takes (the stand-in reads no skin styles, so the property keeps its own value).
namespace SolbeTec.GUI.Styles
{
    public enum eCSSMode
    {
        None,
        Default,
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
    public class CSSAttribute : Attribute
    {
        public string Name { get; }
        public string Description { get; }
        public eCSSMode Mode { get; }

        public CSSAttribute(string _name, string _description = null, eCSSMode _mode = eCSSMode.Default)
        {
            Name = _name;
            Description = _description;
            Mode = _mode;
        }
    }
}
