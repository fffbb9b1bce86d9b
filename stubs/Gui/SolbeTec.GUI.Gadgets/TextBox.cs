// Stands in for the GUI toolkit's text box (SolbeTec.GUI.Gadgets.TextBox): its text; Type replaces
// it as the user's typing does, raising OnTextChanged and then OnInputComplete.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void TextChanged(string _text);

    public class TextBox : GUIBase
    {
        public string Text { get; set; } = string.Empty;
        public string HintText { get; set; }
        /// <summary>Shows the text as dots (a password).</summary>
        public bool ObscureText { get; set; }

        public WeakEvent<TextChanged> OnTextChanged { get; } = new WeakEvent<TextChanged>();
        public WeakEvent<TextChanged> OnInputComplete { get; } = new WeakEvent<TextChanged>();

        public TextBox()
        {
        }

        public TextBox(string _name) : base(_name)
        {
        }

        public override string DisplayText => ObscureText ? new string('*', Text.Length) : Text;

        public string ValueToString() => Text;

        public void Type(string _text)
        {
            Text = _text;
            OnTextChanged.Throw(Text);
            OnInputComplete.Throw(Text);
        }
    }
}
