/*
 * Registers the plugin named "StartScreen" with an empty feature flag. Initialise gives the plugin
 * host one command, "open_start_page", bound to "ide_loaded" with "create" and the
 * StartScreenModule type, and then calls StartScreenModule.PluginInitialised. Unload does nothing.
 * The file also defines SSBlankTemplateButton, a toggle button for one eTemplateType that shows a
 * font glyph icon above a localised label; SetPressed sets its pressed state and recolours both
 * children together.
 */
using System.Collections.Generic;
using System.Runtime.Remoting;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins.RecentFiles;

namespace SolbeTec.Plugins.StartScreen
{
    public sealed class EntryPoint : IPlugin
    {
        public string Name
        {
            get { return "StartScreen"; }
        }

        public string FeatureFlag
        {
            get { return ""; }
        }

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new List<PluginFunction>
            {
                new PluginFunction(
                    "open_start_page", 
                    "ide_loaded", 
                    "Open the start page", 
                    "create", 
                    typeof (StartScreenModule)
            )};

            // Runs after the command list is assigned to the out parameter.
            StartScreenModule.PluginInitialised();
        }

        public void Unload()
        {
        }
    }

    class SSBlankTemplateButton : ToggleButton
    {
        public eTemplateType TemplateType { get; private set; }
        /// <summary>
        /// Both colours default to white, so SetPressed shows no colour change until a caller sets
        /// them.
        /// </summary>
        public Colour NewButtonUpColour = Colour.White;
        public Colour NewButtonDownColour = Colour.White;

        private Image m_icon = null;
        private Label m_buttonLabel = null;

        public SSBlankTemplateButton(string _icon, string _label, eTemplateType _templateType)
        {
            StyleName = "ss_template_button";

            TemplateType = _templateType;

            m_icon = new Image();
            m_icon.StyleName = "ss_blanktemplate_icon_large";
            // The icon string names a glyph in the "start_screen_icon_font" icon font.
            m_icon.FontIcon = new global::Graphics.IconTTF("start_screen_icon_font", _icon);
            AddChildGadget(m_icon);

            m_buttonLabel = new Label();
            m_buttonLabel.StyleName = "ss_label_blanktemplate";
            m_buttonLabel.LocalisationCaption = _label;
            AddChildGadget(m_buttonLabel);
        }

        public void SetPressed(bool _pressed)
        {
            this.Pressed = _pressed;

            // Icon and label always share one colour, chosen from the pressed state passed in.
            m_icon.ContentColour = m_buttonLabel.ContentColour = _pressed ? NewButtonDownColour : NewButtonUpColour;
        }
    }
}
