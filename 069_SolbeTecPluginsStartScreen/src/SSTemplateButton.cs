using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.StartScreen
{
    /// <summary>
    /// A template's entry in the new-project panel: its icon (the template's picture, or a font icon for a blank
    /// project) and its name; dimmed while another is chosen.
    /// </summary>
    internal class SSTemplateButton : PointerToggleButton
    {
        private readonly Image m_image = new Image { HandleMouseEvents = false };

        public ITemplateProject AssetItem { get; }
        public Colour LabelColour_Up { get; set; } = Colour.White;
        public Colour LabelColour_Down { get; set; } = Colour.White;

        public SSTemplateButton(ITemplateProject _item)
        {
            AssetItem = _item;
            StyleName = "ss_template_button";
            Label = _item.DisplayName;
            AddChildGadget(m_image);
        }

        public SSTemplateButton(string _icon, string _caption, ITemplateProject _item) : this(_item)
        {
            Label = null;
            LocalisedLabel = _caption;
            m_image.FontIcon = new global::Graphics.IconTTF("start_screen_icon_font", _icon);
        }

        public void SetImage(string _path)
        {
            m_image.ImagePath = _path;
        }

        /// <summary>Greys the button out (it takes no clicks) or brings it back.</summary>
        public void DeactivateButton(bool _dim)
        {
            Deactivated = _dim;
        }
    }
}
