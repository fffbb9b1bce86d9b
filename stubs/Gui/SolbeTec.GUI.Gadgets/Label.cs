// Stands in for the GUI toolkit's label (SolbeTec.GUI.Gadgets.Label): a caption, given as text or as a
// localisation key (looked up in Language when shown).
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class Label : GUIBase
    {
        /// <summary>The text shown; set last, it replaces a localised caption.</summary>
        public string Caption { get => m_caption; set { m_caption = value; LocalisationCaption = null; } }
        private string m_caption;
        public string LocalisationCaption { get; set; }
        /// <summary>The property of the bound model object (BindModelObject) that the label shows.</summary>
        public string BindPropertyName { get; set; }

        public Label()
        {
            HandleMouseEvents = false;
        }

        /// <summary>A label showing the text.</summary>
        public Label(string _caption)
        {
            Caption = _caption;
            HandleMouseEvents = false;
        }

        public string[] LocalisationArguments { get; set; }
        public bool AutoSize { get; set; }
        public bool AutoEllipsis { get; set; }
        /// <summary>Whether the caption is cut short (never: nothing is drawn).</summary>
        public bool IsEllipsed => false;
        public bool WordWrap { get; set; }
        public Colour BGColour { get; set; }
        public int FontSize { get; set; }
        public string FontStyleName { get; set; }
        public SolbeTec.Graphics.eFontAlign HAlignment { get; set; }
        public SolbeTec.Graphics.eFontAlign VAlignment { get; set; }

        /// <summary>The font the caption is shown in (its name, size, smoothing and style; kept, nothing is drawn).</summary>
        public string FontName { get; private set; }
        public float FontPointSize { get; private set; }
        public SolbeTec.Graphics.eAntiAliasMode FontAntiAlias { get; private set; }
        public SolbeTec.Graphics.eFontStyleFlags FontStyleFlags { get; private set; }

        public void SetFont(string _name, float _size, SolbeTec.Graphics.eAntiAliasMode _antiAlias, SolbeTec.Graphics.eFontStyleFlags _style, object _fallback = null, bool _a = false)
        {
            FontName = _name;
            FontPointSize = _size;
            FontAntiAlias = _antiAlias;
            FontStyleFlags = _style;
        }

        public SolbeTec.Graphics.FontTTF Font { get; set; } = new SolbeTec.Graphics.FontTTF("default", 16);

        /// <summary>The text the label sizes itself to (what it shows).</summary>
        public string GetAutoSizeMeasureString() => DisplayText ?? string.Empty;

        /// <summary>The size the text would take in the label's font (headless: half the font size a character).</summary>
        public void MeasureString(string _text, out float _width, out float _height)
        {
            float size = Font?.Size ?? FontSize;
            _width = (_text?.Length ?? 0) * size / 2;
            _height = size;
        }

        /// <summary>The user may edit the caption in place (EditLabelInPlace).</summary>
        public bool AllowEditInPlace { get; set; }

        public delegate void LabelEditComplete(string _newCaption, string _oldCaption);

        /// <summary>Raised with the new and the old caption once the user has typed a caption in place.</summary>
        public WeakEvent<LabelEditComplete> OnEditComplete { get; } = new WeakEvent<LabelEditComplete>();

        /// <summary>
        /// Opens a text box (label_edit, focused) on a label that allows editing in place: the text typed in it becomes
        /// the caption, the box goes, and OnEditComplete is raised.
        /// </summary>
        public void EditLabelInPlace(bool _selectAll)
        {
            if (!AllowEditInPlace)
                return;
            var box = new TextBox("label_edit") { Text = Caption ?? string.Empty };
            box.OnInputComplete.DoOnce(_text =>
            {
                string old = Caption;
                Caption = _text;
                RemoveGadget(box);
                OnEditComplete.Throw(_text, old);
            });
            AddGadget(box);
            WindowManager.Instance.SetFocus(box);
        }

        /// <summary>A second click a while after the first: the caption is edited in place.</summary>
        public void MouseSlowLeftDoubleClick(float _x, float _y, eMouseButtons _buttons) => EditLabelInPlace(true);

        /// <summary>Shows the text.</summary>
        public void ValueFromString(string _value) => Caption = _value;

        public override string DisplayText => BindPropertyName != null && ModelObject != null
            ? ModelObject.GetType().GetProperty(BindPropertyName)?.GetValue(ModelObject)?.ToString()
            : LocalisationCaption != null ? Language.GetString(LocalisationCaption, LocalisationArguments ?? Array.Empty<object>()) : Caption;
    }
}
