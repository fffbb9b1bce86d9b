/*
 * Registers a plugin that adds no commands, and supplies a text-editor gutter module that sizes
 * and draws line numbers. GetWidth works out the gutter width from the document's digit count and
 * the width of a "0" glyph. Setup stores the line-number and read-only colours and fonts from the
 * file's style config in static fields. RenderLine calls Setup again whenever it gets a different
 * file, then draws the number. The margin that GetWidth writes is the one RenderLine later uses as
 * its right inset, so the two calls share that value.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.TextEditor;
using SolbeTec;
using SolbeTec.Paths;
using SolbeTec.Core.Utils;
using SolbeTec.Logging;
using SolbeTec.Resources;
using SolbeTec.Core;
using SolbeTec.Core.Platform;
using SolbeTec.Core.IDE;
using SolbeTec.Project;
using SolbeTec.Integrations.ProgressBar;
using SolbeTec.Integrations;
using SolbeTec.Prompts;
using SolbeTec.Jobs;
using SolbeTec.IDE;
using SolbeTec.Widgets;
using SolbeTec.Widgets.StatusBar;
using SolbeTec.Editors.Images;
using SolbeTec.Main;
using SolbeTec.Main.Menuing;
using FendaRen;
using FendaRen.Models;
using FendaRen.Commands;
using FendaRen.Config;

using SolbeTec.Graphics;

namespace SolbeTec.Plugins.LineNumberManager
{
    //This is the class used to define how your plugin behaves.
    public sealed class EntryPoint : IPlugin
    {
        public string Name => "LineNumberManager";
        public string FeatureFlag => "";

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            // The list is left empty, so the host gets no commands from this plugin.
            pluginCommands = new List<PluginFunction>();
        }

        public void Unload()
        {
        }
    }



    [Module("Line Numbers", "Displays line numbers in the text editor")]
    class LineNumberManagerModule : SolbeTec.TextEditor.IGutterPlugin
    {
        /// <summary>
        /// These fields are static, so every module instance shares one cached style, and it
        /// belongs to whichever file last went through Setup.
        /// </summary>
        static SolbeTec.Graphics.FontTTFforDPI ms_lineNumFont;
        static SolbeTec.Graphics.FontTTFforDPI ms_readOnlyFont;
        static SolbeTec.Core.Utils.Colour ms_lineNumColour;
        static SolbeTec.Core.Utils.Colour ms_readOnlyColour;

        /// <summary>
        /// RenderLine checks this reference to tell whether the cached fonts and colours came from
        /// another file's style.
        /// </summary>
        static FendaRen.DocumentView ms_currentFile;

        /// <summary>
        /// GetWidth sets this value and RenderLine reads it, so the drawing inset follows the most
        /// recent width calculation.
        /// </summary>
        static float m_margin;
        static float m_left;


        public int Priority
        {
            get { return 100; }
        }

        public eGutterPluginType PluginType
        {
            get { return eGutterPluginType.ePluginType_LineNumbers; }
        }

        public int GetWidth(DocumentView _file, float dpiPixelToScreenConversion)
        {
            int width = 0;
            if (_file != null)
            {
                FendaRen.Document doc = _file.GetDocument();
                if (doc.Options.ShowLineNumbers)
                {
                    int lines = doc.GetLineCount();
                    // Only show up to three digits minimum
                    int digits = Math.Max(lines.ToString().Length, 3);
                    // Use the zero character as minimum for calculating with, then this number will change depending on the TTF used for the file (and thus the size)
                    float zeroWidth = ms_lineNumFont != null ? ms_lineNumFont.GetWidth(@"0", 0f) : 0f;

                    m_margin = 8f * dpiPixelToScreenConversion;
                    // With a zero glyph 7 wide at conversion 1.5, three digits give 21 + 12 = 33,
                    // and the cast drops any fraction.
                    width = (int)((zeroWidth * digits) + m_margin);
                }
            }

            return width;
        }

        public void Setup(DocumentView _file, ResourceBase res, float _left)
        {
            ms_currentFile = _file;

            FendaRen.ITextStyleConfig styl = _file.GetDocument().Settings.StyleConfig;
            styl.GetColourAndFont(eColourType.eCT_LineNumColour, ref ms_lineNumColour, ref ms_lineNumFont);
            styl.GetColourAndFont(eColourType.eCT_LineNumReadOnlyColour, ref ms_readOnlyColour, ref ms_readOnlyFont);

            m_left = _left;
        }

        public bool RequiresRender(DocumentView _file, ResourceBase res)
        {
            return false;
        }

        public void RenderLine(DocumentView _file, int _lineNumber, rect _pluginArea, rect _fullLineArea, bool _readOnly, int _foldedLines, float dpiPixelToScreenConversion)
        {
            // The check compares references only, and Setup runs again with a null resource and
            // keeps the stored left edge.
            if (_file != ms_currentFile)
            {
                Setup(_file, null, m_left);
            }

            var colour = _readOnly ? ms_readOnlyColour : ms_lineNumColour;
            var font = _readOnly ? ms_readOnlyFont : ms_lineNumFont;
            var doc = _file.GetDocument();
            if (doc != null && doc.Options.ShowLineNumbers)
            {
                // Line indices start at zero, so the number shown is one higher, right-aligned
                // against the margin inset and aligned to the bottom of the area.
                TextRenderer.DrawNumber(_lineNumber + 1, _pluginArea.right - m_margin, _pluginArea.bottom, font, eFontAlign.eFontAlign_Right, eFontAlign.eFontAlign_Bottom, colour);
            }
        }

    }
}
