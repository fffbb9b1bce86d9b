// Stands in for the GUI toolkit's text box (SolbeTec.GUI.Gadgets.TextBox): its text; Type replaces
// it as the user's typing does, raising OnTextChanged, then OnInputComplete and OnDelayedTextChanged.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void TextChanged(string _text);

    public class TextBox : GUIBase
    {
        public string Text { get; set; } = string.Empty;
        public string HintText { get; set; }

        public WeakEvent<TextChanged> OnTextChanged { get; } = new WeakEvent<TextChanged>();
        public WeakEvent<TextChanged> OnInputComplete { get; } = new WeakEvent<TextChanged>();
        /// <summary>Raised once the user has stopped typing.</summary>
        public WeakEvent<TextChanged> OnDelayedTextChanged { get; } = new WeakEvent<TextChanged>();

        public TextBox()
        {
        }

        public TextBox(string _name) : base(_name)
        {
        }

        public override string DisplayText => Text;

        public virtual void Type(string _text)
        {
            Text = _text;
            OnTextChanged.Throw(Text);
            OnInputComplete.Throw(Text);
            OnDelayedTextChanged.Throw(Text);
        }
    }
}
