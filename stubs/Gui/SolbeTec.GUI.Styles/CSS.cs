// Stands in for the GUI toolkit's style sheet binding (SolbeTec.GUI.Styles.CSS): a gadget's property named after the
// style sheet property that sets it. Nothing reads style sheets headless.
namespace SolbeTec.GUI.Styles
{
    /// <summary>How a style value applies (kept).</summary>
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
        public eCSSMode Mode { get; } = eCSSMode.Default;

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
