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
        public string FontStyleName { get; set; }
        public bool ReadOnly { get; set; }
        /// <summary>Shown only: the user can't type in it.</summary>
        public bool DisableInput { get; set; }
        /// <summary>The characters the user's typing leaves out.</summary>
        public string InvalidChars { get; set; }
        /// <summary>Shown as dots (a password).</summary>
        public bool ObscureText { get; set; }
        /// <summary>Whether the Enter key stays in the box (else it goes on to OnKeyDown's listeners).</summary>
        public bool ConsumeEnter { get; set; } = true;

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

        public override string DisplayText => ObscureText ? new string('*', Text.Length) : Text;

        public string ValueToString() => Text;

        public bool BlockEscapeCancel { get; set; }
        public int OverrideFlowIndex { get; set; }
        public Colour TextColour { get; set; }
        /// <summary>The selected part of the text (all of it after SelectAll).</summary>
        public int SelectionStart { get; private set; }
        public int SelectionLength { get; private set; }
        public int CursorPosition { get; private set; }

        public void SelectAll()
        {
            SelectionStart = 0;
            SelectionLength = Text.Length;
        }

        public void SetTextCursorToEnd() => CursorPosition = Text.Length;

        public virtual void Type(string _text)
        {
            Text = InvalidChars == null ? _text : new string(_text.Where(c => !InvalidChars.Contains(c)).ToArray());
            OnTextChanged.Throw(Text);
            OnInputComplete.Throw(Text);
            OnDelayedTextChanged.Throw(Text);
        }
    }
}
