using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.DnD.Arguments
{
    /// <summary>
    /// The input of a GML expression (no file declares it; written from its callers: the visual editor's argument
    /// fields and apply-to explorer, the extension editor's option names): a text box whose text is the value.
    /// </summary>
    public class DnDExpressionInput : DnDGadget<string>
    {
        public TextBox TextBox { get; } = new TextBox { LayoutID = new LayoutID("expression") };

        /// <summary>Whether an empty text is a value (otherwise it is left as it was).</summary>
        public bool AcceptEmpty { get; set; }

        /// <summary>Whether the text must name a variable (an identifier).</summary>
        public bool RequireVariable { get; set; }

        public DnDExpressionInput()
        {
            DefaultValue = string.Empty;
            InputValue = string.Empty;
            AddChildGadget(TextBox);
            TextBox.OnTextChanged.DoEveryTime(TextChanged);
            // Laid out bound to a property (BindPropertyName), its text box shows and sets that property.
            OnLayoutCreated.DoOnce(() => TextBox.BindPropertyName = BindPropertyName);
        }

        private void TextChanged(string _text)
        {
            if (!IsValid(_text))
                return;
            InputValue = _text;
        }

        private bool IsValid(string _text)
        {
            if (string.IsNullOrEmpty(_text))
                return AcceptEmpty;
            return !RequireVariable || System.Text.RegularExpressions.Regex.IsMatch(_text.Trim(), "^[A-Za-z_][A-Za-z0-9_.]*$");
        }

        public override string Name => "DnD_ExpressionInput";
        public override string LocalisedGadgetName => "GMLVisual_Gadget_ExpressionInput";

        public override FendaRen.Document GetDocument() => null;
        public override FendaRen.DocumentView GetDocumentView() => null;
        public override string GetCodeString() => InputValue ?? string.Empty;

        public override void LoadFromCodeString(string _codeString)
        {
            TextBox.Text = _codeString ?? string.Empty;
            InputValue = _codeString ?? string.Empty;
        }
    }
}
