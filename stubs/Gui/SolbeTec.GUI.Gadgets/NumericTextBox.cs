// Stands in for the GUI toolkit's number box (SolbeTec.GUI.Gadgets.NumericTextBox): a text box holding a number;
// typing raises OnUpdate after the text box's own events.
namespace SolbeTec.GUI.Gadgets
{
    public class NumericTextBox : TextBox
    {
        /// <summary>The number in the box (0 when its text is none); setting it writes the text.</summary>
        public double Value
        {
            get => double.TryParse(Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0;
            set => Text = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public bool AlwaysSelectOnFocus { get; set; }

        /// <summary>The text box part (the gadget itself).</summary>
        public TextBox TextBox => this;

        /// <summary>Raised with the text when the number typed changes (as OnTextChanged).</summary>
        public SolbeTec.Core.Utils.WeakEvent<TextChanged> OnValueChanged => OnTextChanged;

        /// <summary>Raised when the user has typed a number.</summary>
        public SolbeTec.Core.Utils.WeakEvent<EmptyCallback> OnUpdate { get; } = new SolbeTec.Core.Utils.WeakEvent<EmptyCallback>();

        public override void Type(string _text)
        {
            base.Type(_text);
            OnUpdate.Throw();
        }

        public NumericTextBox()
        {
        }

        public NumericTextBox(string _name) : base(_name)
        {
        }
    }
}
