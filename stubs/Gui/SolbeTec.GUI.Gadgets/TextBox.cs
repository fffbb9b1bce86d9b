// Stands in for the GUI toolkit's text box (SolbeTec.GUI.Gadgets.TextBox): its text; Type replaces
// it as the user's typing does, raising OnTextChanged and then OnInputComplete.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void TextChanged(string _text);

    /// <summary>A key pressed in the gadget; a listener returns true when it has dealt with it.</summary>
    public delegate bool KeyDown(global::Core.CoreOS.Input.Key _key, global::Core.CoreOS.Input.Scancode _scancode, global::Core.CoreOS.Input.KeyModifiers _modifiers, bool _repeat);

    public class TextBox : GUIBase
    {
        public string Text { get; set; } = string.Empty;
        public string HintText { get; set; }
        /// <summary>Characters the box does not take.</summary>
        public string InvalidChars { get; set; }
        /// <summary>Whether the Enter key stays in the box (else it goes on to OnKeyDown's listeners).</summary>
        public bool ConsumeEnter { get; set; } = true;
        public int CursorPosition { get; private set; }

        public WeakEvent<KeyDown> OnKeyDown { get; } = new WeakEvent<KeyDown>();

        public WeakEvent<TextChanged> OnTextChanged { get; } = new WeakEvent<TextChanged>();
        public WeakEvent<TextChanged> OnInputComplete { get; } = new WeakEvent<TextChanged>();

        public TextBox()
        {
            HandleMouseEvents = true;
        }

        public TextBox(string _name) : base(_name)
        {
            HandleMouseEvents = true;
        }

        public void SetTextCursorToEnd() => CursorPosition = Text.Length;

        public override string DisplayText => Text;

        public void Type(string _text)
        {
            Text = _text;
            OnTextChanged.Throw(Text);
            OnInputComplete.Throw(Text);
        }
    }
}
