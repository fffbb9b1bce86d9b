// Stands in for the GUI toolkit's style attribute (SolbeTec.GUI.Styles.CSS): names the skin's style value a
// property takes (the stand-in reads no skin styles, so the property keeps its own value).
namespace SolbeTec.GUI.Styles
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
    public class CSSAttribute : Attribute
    {
        public string Name { get; }

        /// <summary>What the style value is for.</summary>
        public string Description { get; }
        public eCSSMode Mode { get; }

        public CSSAttribute(string _name)
        {
            Name = _name;
        }

        public CSSAttribute(string _name, string _description, eCSSMode _mode = eCSSMode.Default)
        {
            Name = _name;
            Description = _description;
            Mode = _mode;
        }
    }
}
