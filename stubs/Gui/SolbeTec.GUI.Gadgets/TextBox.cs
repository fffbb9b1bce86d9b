// Stands in for the GUI toolkit's text box (SolbeTec.GUI.Gadgets.TextBox): its text; Type replaces
// it as the user's typing does, raising OnTextChanged, then OnInputComplete and OnDelayedTextChanged. A box bound to a
// property (BindPropertyName, set by its layout or its style's "bind_property") of the model object bound to it or to a
// gadget holding it (BindModelObject) shows that property and the user's typing sets it.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void TextChanged(string _text);

    public class TextBox : GUIBase, IInputGadget
    {
        public string Text { get; set; } = string.Empty;
        public string BindPropertyName { get; set; }
        private string m_styleRead;
        public string HintText { get; set; }
        public string FontStyleName { get; set; }
        public bool ReadOnly { get; set; }
        /// <summary>Shown only: the user can't type in it.</summary>
        public bool DisableInput { get; set; }
        /// <summary>Raised with the text once the user has typed it (after OnTextChanged).</summary>
        public WeakEvent<TextChanged> OnTextUpdated { get; } = new WeakEvent<TextChanged>();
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
        /// <summary>Where the text starts in the box (kept).</summary>
        public GUIMeasurement TextHorizontalOffset { get; set; } = GUIMeasurement.NativePixels(0);

        public TextBox()
        {
        }

        public TextBox(string _name) : base(_name)
        {
        }

        public override string DisplayText => ObscureText ? new string('*', Text?.Length ?? 0) : BoundProperty(out var model)?.GetValue(model)?.ToString() ?? Text;

        /// <summary>The property the box is bound to, and the model object holding it (null when it is bound to none).</summary>
        private System.Reflection.PropertyInfo BoundProperty(out object _model)
        {
            if (BindPropertyName == null && StyleName != null && m_styleRead != StyleName)
            {
                m_styleRead = StyleName;
                var file = SolbeTec.GUI.Layout.LayoutManager.FindSkinFile(StyleName + ".style.json");
                using var style = file == null ? null : System.Text.Json.JsonDocument.Parse(File.ReadAllText(file));
                if (style != null && style.RootElement.TryGetProperty("bind_property", out var bound))
                    BindPropertyName = bound.GetString();
            }
            return BoundModelProperty(BindPropertyName, out _model);
        }

        /// <summary>Bound: the property's value becomes the text, as a change of its text (OnTextChanged).</summary>
        internal void TakeBoundText()
        {
            var property = BoundProperty(out var model);
            if (property != null)
                OnTextChanged.Throw(Text = property.GetValue(model)?.ToString() ?? string.Empty);
        }

        public string ValueToString() => Text;

        public void ValueFromString(string _value) => Text = _value ?? string.Empty;

        public bool BlockEscapeCancel { get; set; }
        public int OverrideFlowIndex { get; set; }
        public Colour TextColour { get; set; }
        /// <summary>The selected part of the text (all of it after SelectAll).</summary>
        public int SelectionStart { get; private set; }
        public int SelectionLength { get; private set; }
        public int CursorPosition { get; private set; }

        /// <summary>Escape empties the box.</summary>
        public bool EscapeClearText { get; set; }

        /// <summary>The part of the text selected.</summary>
        public string GetSelectedText() => SelectionLength <= 0 ? string.Empty : Text.Substring(SelectionStart, Math.Min(SelectionLength, Text.Length - SelectionStart));

        public void SelectAll()
        {
            SelectionStart = 0;
            SelectionLength = Text.Length;
        }

        public void SetTextCursorToEnd() => CursorPosition = Text.Length;

        public virtual void Type(string _text)
        {
            if (ReadOnly)
                return;
            Text = InvalidChars == null ? _text : new string(_text.Where(c => !InvalidChars.Contains(c)).ToArray());
            var property = BoundProperty(out var model);
            if (property?.CanWrite == true)
                property.SetValue(model, Convert.ChangeType(Text, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
            OnTextChanged.Throw(Text);
            OnTextUpdated.Throw(Text);
            OnInputComplete.Throw(Text);
            OnDelayedTextChanged.Throw(Text);
        }

        /// <summary>Raised when a code completion the user picked was put in.</summary>
        public WeakEvent<Action> OnCodeCompletionApplied { get; } = new WeakEvent<Action>();

        // The text's font (set between BeginUpdateFont and EndUpdateFont, then taken at once).
        public string FontName { get; set; }
        public float FontSize { get; set; }
        public bool FontAntiAlias { get; set; }
        public bool FontBold { get; set; }
        public bool FontItalic { get; set; }

        public void BeginUpdateFont()
        {
        }

        public void EndUpdateFont() => StyleConfig.DpiFont = new SolbeTec.Graphics.FontTTFforDPI(FontName, FontSize);

        /// <summary>The text's style: its font at the screen's scale.</summary>
        public TextStyleConfig StyleConfig { get; } = new TextStyleConfig();

        public class TextStyleConfig : ITextStyleConfig
        {
            public SolbeTec.Graphics.FontTTFforDPI DpiFont { get; set; } = new SolbeTec.Graphics.FontTTFforDPI(null, 12f);
        }

        /// <summary>The view of the text box's document in the older text editor (none headless: the text box holds its text).</summary>
        public dynamic m_docView => null;

        /// <summary>The code completion list open on the text box (none headless).</summary>
        public PopupWindow CodeCompletionWin => null;
    }
}
