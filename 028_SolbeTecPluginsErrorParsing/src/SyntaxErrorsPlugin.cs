/*
 * Tracks syntax errors and warnings per source file, draws them as coloured line highlights with
 * icons in a text editor gutter, and shows each line's message as a tooltip on hover. Four
 * commands registered in the constructor add an error, add a warning, clear one file or clear
 * everything. They fill per-file zero-based line sets and per-file SyntaxErrorDocument tooltip
 * maps, keyed by the file name collapsed against project_dir. Before a document is drawn, Setup
 * selects that file's line sets, empties the set of changed files and hooks the panel's mouse move
 * once per panel. RequiresRender and RenderLine then draw the highlights, and the mouse handler
 * activates the hovered line's tooltip while deactivating the others. Methods that lock both line
 * maps take the lock on m_allerrors before the one on m_allwarnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CorePlugins.Attributes;
using SolbeTec.Resources;
using FendaRen;
using SolbeTec.TextEditor;
using SolbeTec.GUI;
using SolbeTec.GUI.Styles;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.Graphics;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Utils;

namespace SolbeTec.Plugins.ErrorParsing
{
    /// <summary>
    /// Class representing a syntax error document
    /// </summary>
    class SyntaxErrorDocument
    {
        /// <summary>
        /// Panel linked to document
        /// </summary>
        public TextEditorPanel Panel;
        /// <summary>
        /// list of error tooltips
        /// </summary>
        public Dictionary<int, KeyValuePair<bool, ToolTip>> ErrorTooltips = new Dictionary<int, KeyValuePair<bool, ToolTip>>();
        /// <summary>
        /// List of warning tooltips
        /// </summary>
        public Dictionary<int, KeyValuePair<bool, ToolTip>> WarningTooltips = new Dictionary<int, KeyValuePair<bool, ToolTip>>();
    }

    /// <summary>
    /// Syntax Error Gutter Plugin
    /// </summary>
    [Module("SyntaxErrorsGutterPlugin", "display syntax errors in the gutter")]
    class SyntaxErrorsGutterPlugin : IGutterPlugin
    {
        /// <summary>
        /// The priority to render at
        /// </summary>
        public int Priority 
        {
            get { return -1000; }
        }

        /// <summary>
        /// The type of this gutter plugin
        /// </summary>
        public eGutterPluginType PluginType
        {
            get { return eGutterPluginType.Errors; }
        }

        /// <summary>
        /// The colour to highlight gutter with on error
        /// </summary>
        [CSS("error_colour", "The colour to render the gutter for a line with an error", eCSSMode.Colour)]
        public SolbeTec.Core.Utils.Colour ErrorColour { get; set; }

        /// <summary>
        /// The colour to highlight gutter with on warning
        /// </summary>
        [CSS("warning_colour", "The colour to render the gutter for a line with a warning", eCSSMode.Colour)]
        public SolbeTec.Core.Utils.Colour WarningColour { get; set; }

        /// <summary>
        /// Maps each collapsed file key to the zero-based lines that carry an error. It is also the
        /// first of the two locks whenever both maps are locked.
        /// </summary>
        private Dictionary<string, HashSet<int>> m_allerrors = new Dictionary<string, HashSet<int>>();
        /// <summary>
        /// Error lines of the document passed to the latest Setup, or null when it has none;
        /// RenderLine reads this field directly without looking the file up again.
        /// </summary>
        private HashSet<int> m_currenterrors = null;

        /// <summary>
        /// Maps each collapsed file key to the zero-based lines that carry a warning; it is locked
        /// second, after m_allerrors.
        /// </summary>
        private Dictionary<string, HashSet<int>> m_allwarnings = new Dictionary<string, HashSet<int>>();
        /// <summary>
        /// Warning lines of the document passed to the latest Setup, or null when that document has
        /// no warnings.
        /// </summary>
        private HashSet<int> m_currentwarnings = null;

        /// <summary>
        /// File keys whose lines changed since the last Setup; RequiresRender returns true for
        /// these files, and Setup empties the set.
        /// </summary>
        private HashSet<string> m_updatedfiles = new HashSet<string>();
        /// <summary>
        /// List of documents containing errors and warnings
        /// </summary>
        private Dictionary<string, SyntaxErrorDocument> m_syntaxErrorDocuments = new Dictionary<string, SyntaxErrorDocument>();

        /// <summary>
        /// Static fields, so the icons are shared by every instance; the constructor loads each one
        /// only while its field is still null.
        /// </summary>
        private static SolbeTec.Graphics.TextureRef SyntaxIcon;
        private static SolbeTec.Graphics.TextureRef SyntaxWarningIcon;
        /// <summary>
        /// Left offset from the latest Setup; the mouse handler treats x from m_left up to m_left
        /// plus the icon width as the icon column.
        /// </summary>
        private float m_left;

        public SyntaxErrorsGutterPlugin()
        {
            ErrorColour = SolbeTec.Core.Utils.Colour.White;

            if (SyntaxIcon == null)
            {
                SyntaxIcon = TextureManager.Load(SolbeTec.GUI.Styles.GUIStyle.ResolveGUIPath(FileAPIPath.Combine("icon_syntax_error.png")));
                // When the texture finishes loading, a redraw is requested so the icon appears
                // even if no error has changed since.
                SyntaxIcon.OnLoad.DoOnce(
                   delegate(ImageRef _sender)
                       {
                           m_needsRender = true;
                       });
            }

            WarningColour = SolbeTec.Core.Utils.Colour.DarkYellow;

            if (SyntaxWarningIcon == null)
            {
                SyntaxWarningIcon = TextureManager.Load(SolbeTec.GUI.Styles.GUIStyle.ResolveGUIPath(FileAPIPath.Combine("icon_syntax_warning.png")));
                SyntaxWarningIcon.OnLoad.DoOnce(
                   delegate(ImageRef _sender)
                   {
                       m_needsRender = true;
                   });
            }

            StyleManager.Set(this, "syntax_error_gutter");

            // The delegates exist only to supply a MethodInfo to Command.add, which registers each
            // method on this instance under its command names.
            AddSyntaxError errorMessage = AddSyntaxError;
            AddSyntaxError warningMessage = this.AddSyntaxWarning;
            ClearSyntaxError clearMessage = this.ClearSyntaxErrors;
            ClearAllSyntaxErrors clearAllMessage = this.ClearAllSyntaxErrors;

            Command.add(errorMessage.Method, this, "syntax_gutter_add_error", "syntax_error", "add a syntax error to the gutter plugin", "function");
            Command.add(warningMessage.Method, this, "syntax_gutter_add_warning", "syntax_warning", "add a syntax warning to the gutter plugin", "function");
            Command.add(clearMessage.Method, this, "syntax_gutter_clear_errors", "clear_syntax_errors", "clear syntax errors from the gutter plugin", "function");
            Command.add(clearAllMessage.Method, this, "syntax_gutter_clear_all_errors", "clear_all_syntax_errors", "clear all syntax errors from the gutter plugin", "function");

            // Closing a project drops all tracked state, and a renamed document moves its entries
            // to the new path.
            IDE.OnProjectClosed.DoEveryTime(OnCloseProject);

            DocumentHelper.OnDocumentPathUpdated.DoEveryTime(OnDocumentPathUpdated);
        }

        /// <summary>
        /// Clear all syntax errors for all files
        /// </summary>
        protected void ClearAllSyntaxErrors()
        {
            // Errors are locked before warnings, the same order used by every other method that
            // holds both locks.
            lock (m_allerrors)
            {
                lock (m_allwarnings)
                {
                    /*Clear errors and warnings*/
                    m_allerrors.Clear();
                    m_allwarnings.Clear();

                    /*Clear tooltips*/
                    foreach (KeyValuePair<string, SyntaxErrorDocument> _doc in m_syntaxErrorDocuments)
                    {
                        SyntaxErrorDocument _syntaxDoc = _doc.Value;
                        foreach (KeyValuePair<int, KeyValuePair<bool, ToolTip>> _list in _syntaxDoc.ErrorTooltips)
                        {
                            // Tooltips are deactivated with false here, unlike the true passed
                            // when a single file is cleared, and each one is then destroyed.
                            _list.Value.Value.DeactivateToolTip(false);
                            _list.Value.Value.Destroy();
                        }
                        // The SyntaxErrorDocument entries stay in place, so their Panel and mouse
                        // hook remain attached for later errors.
                        _syntaxDoc.ErrorTooltips.Clear();

                        foreach (KeyValuePair<int, KeyValuePair<bool, ToolTip>> _list in _syntaxDoc.WarningTooltips)
                        {
                            _list.Value.Value.DeactivateToolTip(false);
                            _list.Value.Value.Destroy();
                        }
                        _syntaxDoc.WarningTooltips.Clear();
                    }
                }
            }

            // m_updatedfiles is not touched here, so this flag is what makes RequiresRender true
            // for the next document drawn.
            m_needsRender = true;
        }

        /// <summary>
        /// Clear syntax error in the given file
        /// </summary>
        /// <param name="_filename"></param>
        protected void ClearSyntaxErrors(string _filename)
        {
            // The path is collapsed against project_dir so that it matches the keys stored by
            // AddSyntaxError and AddSyntaxWarning.
            _filename = MacroExpansion.Collapse("project_dir", _filename);
            lock (m_allerrors)
            {
                lock (m_allwarnings)
                {
                    HashSet<int> _linesWithError;
                    // Only the presence of an entry in either map matters; the line set returned
                    // through the out parameter is not used further.
                    if (m_allerrors.TryGetValue(_filename, out _linesWithError) || m_allwarnings.TryGetValue(_filename, out _linesWithError))
                    {
                        if (m_allerrors.ContainsKey(_filename))
                        {
                            m_allerrors.Remove(_filename);
                        }

                        if (m_allwarnings.ContainsKey(_filename))
                        {
                            m_allwarnings.Remove(_filename);
                        }

                        m_updatedfiles.Add(_filename); // need to remove old errors (if there are any)
                        SyntaxErrorDocument _doc;
                        // A file can have line entries without a document entry only if it was
                        // never added; when a document exists, all of its tooltips are destroyed
                        // and both maps are emptied.
                        if (m_syntaxErrorDocuments.TryGetValue(_filename, out _doc))
                        {
                            /*Clear error list and tooltips*/
                            foreach (KeyValuePair<int, KeyValuePair<bool, ToolTip>> _list in _doc.ErrorTooltips)
                            {
                                _list.Value.Value.DeactivateToolTip(true);
                                _list.Value.Value.Destroy();
                            }
                            _doc.ErrorTooltips.Clear();

                            /*Clear warning list and tooltips*/
                            foreach (KeyValuePair<int, KeyValuePair<bool, ToolTip>> _list in _doc.WarningTooltips)
                            {
                                _list.Value.Value.DeactivateToolTip(true);
                                _list.Value.Value.Destroy();
                            }
                            _doc.WarningTooltips.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add syntax error to document
        /// </summary>
        /// <param name="_filename"></param>
        /// <param name="_resname"></param>
        /// <param name="_line"></param>
        /// <param name="_column"></param>
        /// <param name="_message"></param>
        /// <param name="_args"></param>
        /// <param name="_dndHash"></param>
        /// <param name="_dndName"></param>
        protected void AddSyntaxError(string _filename, string _resname, int _line, int _column, string _message, string[] _args, string _dndHash, string _dndName)
        {
            _filename = MacroExpansion.Collapse("project_dir", _filename);
            lock (m_allerrors)
            {
                HashSet<int> _linesWithError;
                // The file's line set is created on its first error, so later errors for the same
                // file add to that set.
                if (!m_allerrors.TryGetValue(_filename, out _linesWithError))
                {
                    _linesWithError = new HashSet<int>();
                    m_allerrors[_filename] = _linesWithError;
                }

                SyntaxErrorDocument _doc;
                // A document created here has no Panel yet; Setup attaches the panel and its mouse
                // hook when this file is next drawn.
                if (!m_syntaxErrorDocuments.TryGetValue(_filename, out _doc))
                {
                    _doc = new SyntaxErrorDocument();
                }

                /*Create and initialise error tooltip*/
                ToolTip _tooltip = new ToolTip();
                _tooltip.LocalisationCaption = _message;
                _tooltip.LocalisationArguments = _args;

                KeyValuePair<bool, ToolTip> _errortooltip;
                if (_doc.ErrorTooltips.TryGetValue(_line - 1, out _errortooltip))
                {
                    _errortooltip.Value.DeactivateToolTip(true);
                    _errortooltip.Value.Destroy();
                }
                // A new tooltip starts with its flag false, meaning inactive, until the mouse
                // hovers its line.
                _doc.ErrorTooltips[_line - 1] = new KeyValuePair<bool, ToolTip>(false, _tooltip);

                // The document is written back every time, so one created above on this call is
                // kept.
                m_syntaxErrorDocuments[_filename] = _doc;

                if (_linesWithError.Add(_line - 1))
                {
                    m_updatedfiles.Add(_filename); // if in here, we've not processed this known error before, so flag that file as being updated
                }
            }
        }

        /// <summary>
        /// Add syntax warning to document
        /// </summary>
        /// <param name="_filename"></param>
        /// <param name="_resname"></param>
        /// <param name="_line"></param>
        /// <param name="_column"></param>
        /// <param name="_message"></param>
        /// <param name="_args"></param>
        /// <param name="_dndHash"></param>
        /// <param name="_dndName"></param>
        protected void AddSyntaxWarning(string _filename, string _resname, int _line, int _column, string _message, string[] _args, string _dndHash, string _dndName)
        {
            // Mirrors AddSyntaxError, but it takes only the warnings lock and fills m_allwarnings
            // and WarningTooltips.
            _filename = MacroExpansion.Collapse("project_dir", _filename);
            lock (m_allwarnings)
            {
                HashSet<int> _linesWithWarning;
                if (!m_allwarnings.TryGetValue(_filename, out _linesWithWarning))
                {
                    _linesWithWarning = new HashSet<int>();
                    m_allwarnings[_filename] = _linesWithWarning;
                }

                SyntaxErrorDocument _doc;
                if (!m_syntaxErrorDocuments.TryGetValue(_filename, out _doc))
                {
                    _doc = new SyntaxErrorDocument();
                }

                /*Create and initialise warning tooltip*/
                ToolTip _tooltip = new ToolTip();
                _tooltip.LocalisationCaption = _message;
                _tooltip.LocalisationArguments = _args;

                KeyValuePair<bool, ToolTip> _warningtooltip;
                if (_doc.WarningTooltips.TryGetValue(_line - 1, out _warningtooltip))
                {
                    _warningtooltip.Value.DeactivateToolTip(true);
                    _warningtooltip.Value.Destroy();
                }
                _doc.WarningTooltips[_line - 1] = new KeyValuePair<bool, ToolTip>(false, _tooltip);

                m_syntaxErrorDocuments[_filename] = _doc;

                if (_linesWithWarning.Add(_line - 1))
                {
                    m_updatedfiles.Add(_filename); // if in here, we've not processed this known error before, so flag that file as being updated
                }
            }
        }

        /// <summary>
        /// Triggered whenever a project is closed
        /// </summary>
        protected void OnCloseProject()
        {
            // Empties the line maps, the set of changed files and the document map, and clears the
            // current error set.
            lock (m_allerrors)
            {
                lock (m_allwarnings)
                {
                    m_allerrors.Clear();
                    m_allwarnings.Clear();
                    m_updatedfiles.Clear();
                    m_syntaxErrorDocuments.Clear();
                    m_currenterrors = null;
                }
            }
        }

        /// <summary>
        /// Triggered whenever a document's path is updated
        /// </summary>
        /// <param name="_previousFile"></param>
        /// <param name="_newFile"></param>
        protected void OnDocumentPathUpdated(string _previousFile, string _newFile)
        {
            lock (m_allerrors)
            {
                lock (m_allwarnings)
                {
                    HashSet<int> _lines;
                    // Each map moves its entry by writing it under the new key before removing the
                    // old key; an entry that already exists under the new key is overwritten.
                    if (m_allerrors.TryGetValue(_previousFile, out _lines))
                    {
                        m_allerrors[_newFile] = _lines;
                        m_allerrors.Remove(_previousFile);
                    }

                    if (m_allwarnings.TryGetValue(_previousFile, out _lines))
                    {
                        m_allwarnings[_newFile] = _lines;
                        m_allwarnings.Remove(_previousFile);
                    }

                    /*Add document to list if it exists in dictionary*/
                    SyntaxErrorDocument _doc;
                    // The document entry keeps its Panel and tooltips when it moves, so a hover on
                    // the renamed file still finds its messages.
                    if(m_syntaxErrorDocuments.TryGetValue(_previousFile, out _doc))
                    {
                        m_syntaxErrorDocuments[_newFile] = _doc;
                        m_syntaxErrorDocuments.Remove(_previousFile);
                    }
                }
            }
        }

        /// <summary>
        /// Triggered whenever a line is set up to be highlight
        /// </summary>
        /// <param name="_file"></param>
        /// <param name="_res"></param>
        /// <param name="_left"></param>
        public void Setup(DocumentView _file, ResourceBase _res, float _left)
        {
            // Setup runs before a document's lines are drawn; it selects that file's line sets and
            // keeps one document entry per source file.
            lock (m_allerrors)
            {
                lock (m_allwarnings)
                {
                    // Both sets are reset first, so a document without a source file draws no
                    // error or warning lines.
                    m_currenterrors = null;
                    m_currentwarnings = null;
                    Document _doc = _file.GetDocument();

                    /*Obtain document errors and warning lines*/
                    if ((_doc != null) && !string.IsNullOrEmpty(_doc.SourceFile))
                    {
                        // TryGetValue leaves the field null when the file has no entry, and
                        // RenderLine treats null as nothing to draw.
                        m_allerrors.TryGetValue(_doc.SourceFile, out m_currenterrors);
                        m_allwarnings.TryGetValue(_doc.SourceFile, out m_currentwarnings);
                    }

                    // Flags set by the add and clear methods are consumed by any Setup call,
                    // whichever document that call is for.
                    m_updatedfiles.Clear();

                    if ((_doc == null) || string.IsNullOrEmpty(_doc.SourceFile))
                    {
                        m_left = _left;
                        return;
                    }

                    SyntaxErrorDocument _syntaxDoc;
                    // Only reached when the document and its SourceFile are present.
                    if (!m_syntaxErrorDocuments.TryGetValue(_doc.SourceFile, out _syntaxDoc))
                    {
                        _syntaxDoc = new SyntaxErrorDocument();
                    }

                    /*Register mouse input*/
                    if(_syntaxDoc.Panel == null || _syntaxDoc.Panel != _file.Viewer)
                    {
                        // A new hook is added only when the viewer differs from the stored panel,
                        // so repeated Setup calls for the same panel do not stack mouse handlers.
                        // A viewer that is not a TextEditorPanel leaves Panel null and adds no
                        // hook.
                        _syntaxDoc.Panel = _file.Viewer as TextEditorPanel;
                        if (_syntaxDoc.Panel != null)
                        {

                            // The closure captures this SyntaxErrorDocument, so the handler reads
                            // this file's tooltip maps even after other documents are set up.
                            MouseCallback _mouseMove =
                                     delegate(float _mouseX, float _mouseY, eMouseButtons _buttons)
                                     {
                                         /*Pass mouse position to function and check if mouse is hovering anywhere over the syntax gutter area*/
                                         SyntaxError_OnMouseMove(_syntaxDoc, _mouseX, _mouseY, _buttons);
                                     };

                            _syntaxDoc.Panel.OnMouseMove.DoEveryTime(_mouseMove);

                            /*Unsubscribe from event if the panel is destroyed*/
                            _syntaxDoc.Panel.OnDestroyed.DoEveryTime(
                                delegate(GUIBase _base)
                                {
                                    // The same delegate instance that was added is removed here,
                                    // which detaches this handler from mouse moves.
                                    _syntaxDoc.Panel.OnMouseMove.Remove(_mouseMove);
                                });
                        }
                    }
                    /*Update list with new document*/
                    m_syntaxErrorDocuments[_doc.SourceFile] = _syntaxDoc;

                    m_left = _left;
                }
            }
        }

        /// <summary>
        /// Triggered to obtain the width of this gutter
        /// </summary>
        /// <param name="_file"></param>
        /// <param name="dpiPixelToScreenConversion"></param>
        /// <returns></returns>
        public int GetWidth(DocumentView _file, float dpiPixelToScreenConversion)
        {
            // The width is a fixed 21 pixels scaled by DPI and floored; at a conversion of 1.5
            // this gives floor(31.5) = 31.
            return (int)Math.Floor(21 * dpiPixelToScreenConversion);
        }

        /// <summary>
        /// Set when an icon loads and by ClearAllSyntaxErrors; RenderLine clears it once it draws
        /// an error or warning line.
        /// </summary>
        private bool m_needsRender;

        /// <summary>
        /// Check if the gutter is required to render
        /// </summary>
        /// <param name="_file"></param>
        /// <param name="_doc"></param>
        /// <returns></returns>
        public bool RequiresRender(DocumentView _file, ResourceBase _doc)
        {
            Document _realDoc = _file != null ? _file.GetDocument() : null;
            // The result is true only for a document with a source file, and then only when a
            // redraw is pending or its file was flagged since the last Setup.
            return _realDoc != null && !string.IsNullOrEmpty(_realDoc.SourceFile) && (m_needsRender || m_updatedfiles.Contains(_realDoc.SourceFile));
        }

        /// <summary>
        /// Render gutter line
        /// </summary>
        /// <param name="_file"></param>
        /// <param name="_lineNumber"></param>
        /// <param name="_pluginArea"></param>
        /// <param name="_fullLineArea"></param>
        /// <param name="_readOnly"></param>
        /// <param name="_foldedLines"></param>
        public void RenderLine(DocumentView _file, int _lineNumber, rect _pluginArea, SolbeTec.Core.Utils.rect _fullLineArea, bool _readOnly, int _foldedLines, float dpiPixelToScreenConversion)
        {
            // Both colours must be non-null, even to draw only one kind of marker.
            if (ErrorColour != null && WarningColour != null) /*Render error*/
            {
                if (m_currenterrors != null || m_currentwarnings != null)
                {
                    for (int _retline = _lineNumber; _retline <= _lineNumber + _foldedLines; _retline++)
                    {
                        /*Render line*/
                        if (m_currenterrors != null && m_currenterrors.Contains(_retline))
                        {
                            // Errors are checked before warnings on each line, so a line with both
                            // is drawn in the error colour with the error icon.
                            Scene.DrawQuad(_fullLineArea.x, _fullLineArea.y, _fullLineArea.w, _fullLineArea.h, ErrorColour);

                            /*Render icon*/
                            if (SyntaxIcon != null)
                            {
                                float _bottom = _pluginArea.bottom;
                                // The icon is bottom-aligned, but its top is clamped to the area's
                                // top. With a 16-pixel icon at conversion 2 in a 24-pixel-high
                                // area, 32 pixels exceed the height, so the top sits at the area's
                                // top.
                                float _top = Math.Max(_bottom - SyntaxIcon.height * dpiPixelToScreenConversion, _pluginArea.top);
                                // The icon is inset 5 scaled pixels from the left, and the source
                                // rectangle covers the whole texture.
                                rect _iconArea = new rect(_pluginArea.left + 5 * dpiPixelToScreenConversion, _top, _pluginArea.right, _bottom);
                                Scene.DrawTexturedQuadRegion(SyntaxIcon, _iconArea, new rect(0, 0, SyntaxIcon.width, SyntaxIcon.height));
                            }
                            m_needsRender = false;
                            break;
                        }
                        else if (m_currentwarnings != null && m_currentwarnings.Contains(_retline))
                        {
                            Scene.DrawQuad(_fullLineArea.x, _fullLineArea.y, _fullLineArea.w, _fullLineArea.h, WarningColour);

                            /*Render icon*/
                            if (SyntaxWarningIcon != null)
                            {
                                // Same placement as the error icon, using the warning texture's
                                // size.
                                float _bottom = _pluginArea.bottom;
                                float _top = Math.Max(_bottom - SyntaxWarningIcon.height * dpiPixelToScreenConversion, _pluginArea.top);
                                rect _iconArea = new rect(_pluginArea.left + 5 * dpiPixelToScreenConversion, _top, _pluginArea.right, _bottom);
                                Scene.DrawTexturedQuadRegion(SyntaxWarningIcon, _iconArea, new rect(0, 0, SyntaxWarningIcon.width, SyntaxWarningIcon.height));
                            }
                            m_needsRender = false;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mouse movement over
        /// </summary>
        /// <param name="_mouseX"></param>
        /// <param name="_mouseY"></param>
        /// <param name="_button"></param>
        public void SyntaxError_OnMouseMove(SyntaxErrorDocument _syntaxDoc, float _mouseX, float _mouseY, eMouseButtons _button)
        {
            if (_syntaxDoc == null)
            {
                return;
            }
            if (_syntaxDoc.Panel == null || _syntaxDoc.Panel.Destroyed)
            {
                return;
            }

            /*Calculate position of mouse relative to the plugin gutter area*/
            rect _gutterRect = _syntaxDoc.Panel.Layout.GetRelativeAreaRect(2);
            rect _contentRect = _syntaxDoc.Panel.RelativeContentRect;

            // Mouse coordinates are made relative to layout area 2 and to the content rectangle,
            // then floored to whole pixels.
            int _x = (int)Math.Floor(_mouseX - _gutterRect.x - _contentRect.x);
            int _y = (int)Math.Floor(_mouseY - _gutterRect.y - _contentRect.y);

            /*Check if mouse is outside the gutters area*/
            if (_x < m_left || _x > (m_left + SyntaxIcon.width) || _y < 0 || _y > _gutterRect.h)
            {
                /*Deactivate all active tooltips*/
                for (int i = 0; i < _syntaxDoc.ErrorTooltips.Keys.Count; i++)
                {
                    // Keys are read with ElementAt rather than foreach because an indexer write
                    // during a foreach may invalidate the enumerator. Overwriting an existing key
                    // keeps the count, so i stays valid.
                    int _linenumber = _syntaxDoc.ErrorTooltips.Keys.ElementAt(i);
                    KeyValuePair<bool, ToolTip> _tooltip = _syntaxDoc.ErrorTooltips[_linenumber];
                    if (_tooltip.Key)
                    {
                        _tooltip.Value.DeactivateToolTip(true);
                        // KeyValuePair is immutable, so the flag is cleared by storing a new pair
                        // that holds the same tooltip.
                        _syntaxDoc.ErrorTooltips[_linenumber] = new KeyValuePair<bool, ToolTip>(false, _tooltip.Value);
                    }
                }

                for (int i = 0; i < _syntaxDoc.WarningTooltips.Keys.Count; i++)
                {
                    // The same deactivation is applied to warnings, so leaving the icon column
                    // closes every open tooltip of this file.
                    int _linenumber = _syntaxDoc.WarningTooltips.Keys.ElementAt(i);
                    KeyValuePair<bool, ToolTip> _tooltip = _syntaxDoc.WarningTooltips[_linenumber];
                    if (_tooltip.Key)
                    {
                        _tooltip.Value.DeactivateToolTip(true);
                        _syntaxDoc.WarningTooltips[_linenumber] = new KeyValuePair<bool, ToolTip>(false, _tooltip.Value);
                    }
                }
                return;
            }

            int _line;
            int _column;

            /*Convert gutter position to cursor position*/
            _syntaxDoc.Panel.ClipPosToCursorPos(_x, _y, out _column, out _line);

            // When neither map has the hovered line, this stays at its default with a null
            // tooltip, so every active tooltip is deactivated below.
            KeyValuePair<bool, ToolTip> _activeerrortooltip;
            /*Check if errors list have tooltip in gutter position*/
            if (_syntaxDoc.ErrorTooltips.TryGetValue(_line, out _activeerrortooltip))
            {
                /*Activate tooltip if inactive*/
                if (!_activeerrortooltip.Key)
                {
                    // Activation happens only on the first move over a line; later moves over the
                    // same line see the flag true and skip it.
                    _activeerrortooltip.Value.ActivateToolTip();
                    _syntaxDoc.ErrorTooltips[_line] = new KeyValuePair<bool, ToolTip>(true, _activeerrortooltip.Value);
                }
            }else if(_syntaxDoc.WarningTooltips.TryGetValue(_line, out _activeerrortooltip))
            {
                /*Activate tooltip if inactive*/
                if (!_activeerrortooltip.Key)
                {
                    _activeerrortooltip.Value.ActivateToolTip();
                    _syntaxDoc.WarningTooltips[_line] = new KeyValuePair<bool, ToolTip>(true, _activeerrortooltip.Value);
                }
            }

            /*Deactivate all other active error tooltps*/
            for (int i = 0; i < _syntaxDoc.ErrorTooltips.Keys.Count; i++)
            {
                // Every active error tooltip other than the hovered one is deactivated, comparing
                // the tooltip objects.
                int _linenumber = _syntaxDoc.ErrorTooltips.Keys.ElementAt(i);
                KeyValuePair<bool, ToolTip> _tooltip = _syntaxDoc.ErrorTooltips[_linenumber];
                if (_tooltip.Value != _activeerrortooltip.Value)
                {
                    if (_tooltip.Key)
                    {
                        _tooltip.Value.DeactivateToolTip(true);
                        _syntaxDoc.ErrorTooltips[_linenumber] = new KeyValuePair<bool, ToolTip>(false, _tooltip.Value);
                    }
                }
            }

            /*Deactivate all other warning tooltips*/
            for (int i = 0; i < _syntaxDoc.WarningTooltips.Keys.Count; i++)
            {
                // The same check applies to warnings; when an error is hovered, no warning tooltip
                // matches it, so every active warning tooltip closes.
                int _linenumber = _syntaxDoc.WarningTooltips.Keys.ElementAt(i);
                KeyValuePair<bool, ToolTip> _tooltip = _syntaxDoc.WarningTooltips[_linenumber];
                if (_tooltip.Value != _activeerrortooltip.Value)
                {
                    if (_tooltip.Key)
                    {
                        _tooltip.Value.DeactivateToolTip(true);
                        _syntaxDoc.WarningTooltips[_linenumber] = new KeyValuePair<bool, ToolTip>(false, _tooltip.Value);
                    }
                }
            }
        }
    }
}
