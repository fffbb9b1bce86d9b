/*
 * Provides an editable, draggable text comment gadget that sits to the right of a node window in a
 * drag-and-drop visual graph. The comment holds a multiline textbox inside its "comment_stack"
 * panel and sizes itself from the measured text. It places itself by top and left offsets plus a
 * margin from its attached node. Typing flows from the textbox's change and input-complete events
 * into CommitCommentText, which either raises OnCommentChanged or, for empty text, detaches from
 * the node and destroys the comment. The shared m_bIgnoreTextChange flag separates programmatic or
 * live text changes from finished edits. Summary mode caps the height and shows shortened text,
 * and the layout offsets are saved to XML and restored from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using  System.Xml;
using System.Globalization;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.TextEditor.Preferences;
using static SolbeTec.Utils.SearchReplace;
using FendaRen.Preferences;

namespace SolbeTec.Plugins.GMLVisual.Gadgets
{
    public class DnDComment : GUIBase, IGadget
    {
        /// <summary>
        /// Characters kept before "..." when summarized text is too tall; a flattened comment of up
        /// to 131 characters (128 plus 3) is kept whole.
        /// </summary>
        const int SUMMARY_LENGTH = 128;
        readonly DnDModule m_module;
        string m_barStyle;
        /// <summary>
        /// Shared by all instances and used only for the initial hash; attaching to a node replaces
        /// that hash.
        /// </summary>
        private static readonly Random Rand = new Random();

        /// <summary>
        /// Mouse position at left-button press; null means no drag is in progress, which
        /// Comment_OnMouseOver checks before moving anything.
        /// </summary>
        point m_dragPoint;
        /// <summary>
        /// The offsets at press time, so drag deltas are applied from the start of the drag instead
        /// of accumulating per mouse move.
        /// </summary>
        float m_originalTopOffset;
        float m_originalLeftOffset;

        string m_text;
        TextBox m_textbox;

        /// <summary>
        /// When true, a textbox text change only resizes the comment; when false, OnTextChanged
        /// treats the change as a finished edit and commits it.
        /// </summary>
        bool m_bIgnoreTextChange;
        StackPanel m_commentStack;
        /// <summary>
        /// Measuring font for all size calculations; it is only usable once m_textbox exists, so
        /// constructor order matters.
        /// </summary>
        FontTTFforDPI DpiFont => m_textbox.StyleConfig.DpiFont;

        [CSS("bar_style", "the style of the multiline textbox")]
        public string BarStyle
        {
            get => m_barStyle;
            set
            {
                // Early return skips the recursive search for the "bar" child when nothing
                // changed; the style is applied only if that child is a GUIStyle.
                if (m_barStyle == value) return;
                m_barStyle = value;
                if (FindGadget("bar", true) is GUIStyle _bg)
                    _bg.StyleName = value;
            }
        }

        /// <summary>
        /// Key that identifies this comment in saved layouts: random hex at construction, the
        /// node's UniqueHash once attached, or the value read back by RestoreLayout.
        /// </summary>
        public string Hash { get; private set; }
        public string Text
        {
            get => m_text;
            set
            {
                // Stores the raw text; UpdateLabelText then shows it, or a summary of it, without
                // committing it.
                m_text = value;
                UpdateLabelText();
            }
        }
        [CSS("margin_to_node")]
        public GUIMeasurement MarginToNode { get; set; }
        [CSS("top_offset")]
        public GUIMeasurement TopOffset { get; set; }
        [CSS("left_offset")]
        public GUIMeasurement LeftOffset { get; set; }

        /// <summary>
        /// Defaults to 16 DPI pixels; GetLinkAttachPoint caps it at half the comment's height.
        /// </summary>
        [CSS("attach_point", "the y-axis point where the link attaches to this comment, from the top")]
        public GUIMeasurement LinkAttachPoint { get; set; } = GUIMeasurement.DpiPixels(16);

        public bool IsSummary { get; private set; }

        /// <summary>
        /// Height requested by the user or layout; outside summary mode the real height is the
        /// larger of this and the measured text height.
        /// </summary>
        public float UserHeight { get; set; }

        public DnDNodeWindow Node { get; set; }

        /// <summary>
        /// Raised with the new text after a non-empty commit.
        /// </summary>
        public WeakEventStruct<CommentChanged> OnCommentChanged = new WeakEventStruct<CommentChanged>();

        /// <summary>
        /// The textbox must be created and added before ApplyCommentStyleFromPreference runs,
        /// because styling and sizing read DpiFont through m_textbox.
        /// </summary>
        public DnDComment(DnDModule _module)
            : base("dnd_comment")
        {
            m_module = _module;
            m_module.Package.WindowManager.AddLayout(this, LayoutManager.RetrieveLayoutID("DnD_Comment"));
            MarginToNode = GUIMeasurement.DpiPixels(32);
            LeftOffset = GUIMeasurement.DpiPixels(32);
            // Formats a random non-negative int as uppercase hex, e.g. 255 becomes "FF".
            Hash = string.Format("{0:X}", Rand.Next());

            m_commentStack = FindGadget<StackPanel>("comment_stack");
            m_textbox = new MultiLineTextBox
            {
                StyleName = "label_edit_multilinebox"
            };
            // Mouse events stay with the comment itself so it can be dragged and double-clicked;
            // TextboxEditBegin enables them on the textbox only while editing.
            m_textbox.HandleMouseEvents = false;
            m_textbox.OnInputComplete.DoEveryTime(TextboxEditEnd);
            m_textbox.OnTextChanged.DoEveryTime(OnTextChanged);
            m_textbox.MarginLeft = GUIMeasurement.DpiPixels(4);
            m_commentStack.AddChildGadget(m_textbox);

            // The handler is removed again in Destroy.
            DnDModule.OnPreferencesChanged.DoEveryTime(PrefsChanged);
            ApplyCommentStyleFromPreference(DnDModule.Preferences);

            StyleName = "dnd_comment";
            // Ensures at least one line of text fits: with no Height, UserHeight starts at 0 and
            // becomes the font height; a 10-pixel height with a 14-pixel font becomes 14.
            UserHeight = Height?.ToPixels(this) ?? 0;
            UserHeight = Math.Max(UserHeight, DpiFont.GetHeight());
            Height = GUIMeasurement.DpiPixels(UserHeight);
            // Both double-click forms start editing; EditComment does nothing while summarized.
            OnMouseLeftDoubleClick.DoEveryTime((_, _, _) => EditComment());
            OnMouseSlowLeftDoubleClick.DoEveryTime((_, _, _) => EditComment());
            OnMouseDown.DoEveryTime(Comment_OnMouseDown);
            OnMouseOver.DoEveryTime(Comment_OnMouseOver);
            OnMouseUp.DoEveryTime(Comment_OnMouseUp);
            OnKeyPressed.DoEveryTime(Comment_OnKeyPressed);

        }

        void TextboxEditBegin()
        {
            // Set before focus moves to the textbox, so text changes raised while focusing are
            // taken as live edits that resize the box rather than as a finished edit.
            m_bIgnoreTextChange = true;
            m_textbox.HandleMouseEvents = true;
            m_textbox.SelectAll();
            m_module.Package.WindowManager.SetFocus(m_textbox, true,false,false);
        }

        /// <summary>
        /// While editing, the flag is true, so each change just resizes to the new text; any change
        /// arriving with the flag false is handled as a completed edit.
        /// </summary>
        void OnTextChanged(string _text)
        {
            if (m_bIgnoreTextChange)
            {
                UpdateSize(_text);
            }
            else
            {
                TextboxEditEnd(_text);
                return;
            }
        }

        /// <summary>
        /// Carriage returns are dropped, so "a\r\nb" is committed as "a\nb". The commit may destroy
        /// the comment before the textbox's mouse handling and the flag are reset.
        /// </summary>
        void TextboxEditEnd(string _value)
        {
            _value = _value.Replace("\r", "");
            CommitCommentText(_value);

            m_textbox.HandleMouseEvents = false;
            m_bIgnoreTextChange = false;
        }

        private void PrefsChanged(DnDModule.DnDPreferences _prefs)
        {
            ApplyCommentStyleFromPreference(_prefs);
        }

        /// <summary>
        /// A name of UseDefaultFont, or -1 for size, antialias or style, selects the default code
        /// font settings. Antialias is on when the stored value is 0. Bold|Italic sets both flags,
        /// while Italic alone sets only FontItalic. BeginUpdateFont and EndUpdateFont bracket the
        /// changes, and the final UpdateSize re-measures, because a new font changes the text
        /// extent.
        /// </summary>
        public void ApplyCommentStyleFromPreference(DnDModule.DnDPreferences _prefs)
        {
            TextStyle commentStyle = _prefs.CommentStyle;
            m_textbox.TextColour = commentStyle.colour;
            m_textbox.BeginUpdateFont();
            m_textbox.FontName = commentStyle.name == CodeEditorColours.UseDefaultFont ? CodeEditorColours.DefaultCodeFont : commentStyle.name;
            m_textbox.FontSize = commentStyle.size == -1 ? CodeEditorColours.DefaultCodeFontSize : commentStyle.size;
            m_textbox.FontAntiAlias = commentStyle.aa == -1 ? (CodeEditorColours.DefaultCodeFontAA == 0) : (commentStyle.aa == 0);
            m_textbox.FontBold = commentStyle.style == (eFontStyle)(-1)
                ? CodeEditorColours.DefaultCodeFontStyle.HasFlag(eFontStyle.Bold)
                : (commentStyle.style == eFontStyle.Bold || commentStyle.style == (eFontStyle.Bold | eFontStyle.Italic));
            m_textbox.FontItalic = commentStyle.style == (eFontStyle)(-1)
                ? CodeEditorColours.DefaultCodeFontStyle.HasFlag(eFontStyle.Italic)
                : (commentStyle.style == eFontStyle.Italic || commentStyle.style == (eFontStyle.Bold | eFontStyle.Italic));
            m_textbox.FontStyleName = null;
            m_textbox.EndUpdateFont();
            UpdateSize();
        }

        /// <summary>
        /// The height only ever shrinks here: a requested 20 pixels on a 50-pixel comment gives 20,
        /// but 80 leaves 50. Height is set before UpdateLabelText because the summary text is
        /// fitted against it.
        /// </summary>
        public void Summarize(GUIMeasurement _height)
        {
            IsSummary = true;
            m_textbox.m_docView?.CancelSelection();
            if (_height.ToPixels(this) < Height.ToPixels(this))
                Height = _height;
            parent?.EarlyUpdateGadget(this);
            RequireRender = true;
            UpdateLabelText();
            UpdatePosition();
        }

        /// <summary>
        /// The height is not restored here; UpdateLabelText puts the full text back, and later
        /// sizing uses UserHeight again.
        /// </summary>
        public void Unsummarize()
        {
            IsSummary = false;
            UpdateLabelText();
            UpdatePosition();
        }

        /// <summary>
        /// Only text taller than _maxHeight is flattened to one line and shortened. A 131-character
        /// result (128 plus "...") is then scanned from index 65 down to 33 for a space, and the
        /// first one found becomes a line break, splitting it into two lines. Whatever the height,
        /// runs of spaces are collapsed last. The loop is needed because one Replace turns three
        /// spaces into two.
        /// </summary>
        static string SummarizeComment(string _comment, float _stringHeight, float _maxHeight)
        {
            // remove surrounding whitespace
            _comment = TrimString(_comment);

            // trim the string to fit the maximum size
            if(_stringHeight > _maxHeight)
            {
                _comment = _comment.Replace("\r\n", " ").Replace("\n", " ");

                if(_comment.Length > SUMMARY_LENGTH + 3)
                {
                    _comment = _comment.Substring(0, SUMMARY_LENGTH) + "...";
                    for(int iChange = _comment.Length / 2; iChange > _comment.Length / 4; iChange--)
                    {
                        if(_comment[iChange] == ' ')
                        {
                            _comment = _comment.Remove(iChange, 1).Insert(iChange, "\n");
                            break;
                        }
                    }
                }
            }

            // strip double-width spaces
            while(_comment.Contains("  "))
                _comment = _comment.Replace("  ", " ");

            return _comment;
        }

        /// <summary>
        /// Trims only spaces, newlines, carriage returns and tabs, and only from both ends.
        /// </summary>
        static string TrimString(string _comment)
        {
            _comment = _comment.Trim([' ', '\n', '\r', '\t']);
            return _comment;
        }

        /// <summary>
        /// _text is passed during live typing, when the new text should be measured; otherwise the
        /// textbox's current text is measured. Width is the text width plus 100 DPI pixels in
        /// screen units. Height is the current height in summary mode, or else the larger of
        /// UserHeight and the text height, e.g. 40 and 60 give 60. A relayout is requested only
        /// when either dimension differs.
        /// </summary>
        void UpdateSize(string _text = null)
        {
            string txt = _text ?? m_textbox.Text;
            DpiFont.MeasureStringLines(txt, out var stringWidth, out var stringHeight);

            var height = IsSummary ? Height.ToPixels(this) : Math.Max(UserHeight, stringHeight);
            var width = stringWidth + 100 * DPIPixelToScreenConversion;

            float currHeight = Height?.ToPixels(this) ?? 0f;
            float currWidth = Width?.ToPixels(this) ?? 0f;
            if (currHeight != height || currWidth != width) {
                Height = new GUIMeasurement(height, eGUIMeasurementMode.Pixels);
                Width = new GUIMeasurement(width, eGUIMeasurementMode.Pixels);
                parent?.EarlyUpdateGadget(this);
                RequireRender = true;
            }
        }

        void UpdateLabelText()
        {
            // Text can be set before the textbox exists, in which case there is nothing to update.
            if (m_textbox is null)
                return;
            
            // The flag is raised so the assignments below only resize instead of committing, then
            // lowered to false afterward whatever it was before.
            m_bIgnoreTextChange = true;
            if (!IsSummary)
            {
                m_textbox.Text = m_text;
                ToolTipCaption = null;
            }
            else if (IsSummary)
            {
                // The full text's height is compared with the current Height to decide whether it
                // must be shortened.
                DpiFont.MeasureStringLines(m_text, out var _, out var stringHeight);
                m_textbox.Text = SummarizeComment(m_text, stringHeight, Height.ToPixels(this));
                // In summary mode the tooltip carries the complete trimmed comment.
                ToolTipCaption = TrimString(m_text);
            }
            m_bIgnoreTextChange = false;
        }

        /// <summary>
        /// m_text is updated first in both branches. Null or empty text clears the node's back-link
        /// and destroys the comment, and no change event is raised for it.
        /// </summary>
        void CommitCommentText(string _value)
        {
            m_text = _value;
            if (string.IsNullOrEmpty(_value))
            {
                if (Node is not null)
                {
                    Node.Comment = null;
                }
                Destroy();
            }
            else
            {
                OnCommentChanged.Throw(this, _value);
            }
        }

        /// <summary>
        /// x is measured past the node's right edge (left offset plus margin), and y is capped at
        /// half the height: attach point 16 on a 20-pixel comment gives 10.
        /// </summary>
        public point GetLinkAttachPoint()
        {
            var yOff = LinkAttachPoint?.ToPixels(this) ?? 0;
            if (Height is not null)
            {
                var halfHeight = Height.ToPixels(this) / 2f;
                yOff = yOff > halfHeight ? halfHeight : yOff;
            }
            return new point(GetLeftOffset() + (MarginToNode?.ToPixels(this) ?? 0), yOff);
        }

        public float GetLeftOffset()
        {
            var left = LeftOffset?.ToPixels(this) ?? 0;
            // Negative offsets count as 0, so the comment never overlaps its node horizontally.
            return left < 0 ? 0 : left;
        }

        public float GetTopOffset()
        {
            var top = TopOffset?.ToPixels(this) ?? 0;
            // A summarized, attached comment is kept beside the node header: header 24, height 16
            // and top offset 30 clamp to 8.
            if (IsSummary && Node is not null)
            {
                return MathHelper.Clamp(top, 0, Node.HeaderHeight.ToPixels(this) - Height.ToPixels(this));
            }
            return top;            
        }

        public void EditComment()
        {
            if (!IsSummary)
                TextboxEditBegin();
        }

        /// <summary>
        /// With a node, the offsets are relative to it; without one, they are used directly as the
        /// comment's position.
        /// </summary>
        public void UpdatePosition()
        {
            if (Node is not null)
            {
                SetPosition(Node);
            } else {
                var left = GetLeftOffset();
                var top = GetTopOffset();
                SetPosition(left, top);
            }
        }

        void SetPosition(DnDNodeWindow _node)
        {
            // The node's Comment must already point to this comment, which is why AttachToNode
            // sets the back-link first.
            NorraVio.Assert(_node.Comment == this, "DnDComment.UpdatePosition called with a node this comment is not attached to",
                nameof(SetPosition),
                "D:\\a\\SolbeTec\\SolbeTec\\SolbeTec\\IDE\\Plugins\\GMLVisual\\Gadgets\\DnDComment.cs",
                408);

            // Node left 100, width 200, left offset 0 and margin 32 give x = 332.
            float x_pos = _node.Left.ToPixels(this) + _node.Width.ToPixels(this) + GetLeftOffset() + (MarginToNode?.ToPixels(this) ?? 0);
            float y_pos = _node.Top.ToPixels(this) + GetTopOffset();

            SetPosition(x_pos, y_pos);
        }

        void SetPosition(float x,float y){
            Left = new GUIMeasurement(x, eGUIMeasurementMode.Pixels);
            Top = new GUIMeasurement(y, eGUIMeasurementMode.Pixels);
        }

        void AttachToNode(DnDNodeWindow _node)
        {
            // Taking the node's hash lets a saved layout be matched to the node; the back-link is
            // set before UpdatePosition, whose SetPosition asserts it.
            Hash = _node.Node.UniqueHash;
            _node.Comment = this;
            UpdatePosition();
        }

        public void MakeSingleNodeComment(DnDNodeWindow _window)
        {
            AttachToNode(_window);
        }

        /// <summary>
        /// The window with the smallest top is used, and on ties the first one seen wins. Without
        /// an existing comment on it, a new comment spanning the windows is built and _created is
        /// true; otherwise the existing comment is returned unchanged. An empty collection yields a
        /// new, unattached comment.
        /// </summary>
        public static DnDComment CreateOrEditMultiNodeComment(DnDModule _module, ICollection<DnDNodeWindow> _windows, out bool _created)
        {
            DnDNodeWindow topMostNode = null;
            float topBound = float.MaxValue;
            float botBound = float.MinValue;
            float rightBound = float.MinValue;
            foreach (var window in _windows)
            {
                var rect = window.RelativeContentRect;
                if (rect.top < topBound)
                {
                    topBound = rect.top;
                    topMostNode = window;
                }

                if (rect.bottom > botBound)
                    botBound = rect.bottom;

                if (rect.right > rightBound)
                    rightBound = rect.right;
            }

            if (topMostNode?.Comment is null)
            {
                _created = true;
                var comment = new DnDComment(_module);
                comment.MakeMultiNodeComment(_windows);

                return comment;
            }
            _created = false;
            return topMostNode.Comment;
        }

        /// <summary>
        /// Computes the bounding box of all windows and derives offsets from the topmost one; with
        /// no windows nothing changes.
        /// </summary>
        public void MakeMultiNodeComment(IEnumerable<DnDNodeWindow> _windows)
        {
            DnDNodeWindow topMostNode = null;
            float topBound = float.MaxValue;
            float botBound = float.MinValue;
            float rightBound = float.MinValue;
            foreach (var window in _windows)
            {
                var rect = window.RelativeContentRect;
                if (rect.top < topBound)
                {
                    topBound = rect.top;
                    topMostNode = window;
                }

                if (rect.bottom > botBound)
                    botBound = rect.bottom;

                if (rect.right  > rightBound)
                    rightBound = rect.right;
            }

            if (topMostNode is not null)
            {
                // Offsets are measured from the topmost block: top offset reaches up to the
                // selection's top, left offset reaches out from that block's right edge to the
                // selection's right edge, and the height spans top to bottom of the selection.
                TopOffset =  new GUIMeasurement((topMostNode.Top.ToPixels(topMostNode) - topBound),eGUIMeasurementMode.Pixels);
                LeftOffset =  new GUIMeasurement((rightBound - (topMostNode.Left.ToPixels(topMostNode) + topMostNode.Width.ToPixels(topMostNode))),eGUIMeasurementMode.Pixels);
                // E.g. selection top 50 and bottom 250 give UserHeight 200; a selection right edge
                // of 300 past a block ending at 110 gives LeftOffset 190.
                UserHeight =  botBound - topBound;
                AttachToNode(topMostNode);
                // Runs after attaching so the new UserHeight takes effect in the size.
                UpdateSize();
            }
        }

        /// <summary>
        /// Sizing runs before the summary check, so a summarized source still gets its height
        /// capped through Summarize.
        /// </summary>
        public void CopyLayout(DnDComment _other)
        {
            TopOffset = _other.TopOffset;
            LeftOffset = _other.LeftOffset;
            UserHeight = _other.UserHeight;
            MarginToNode = _other.MarginToNode;
            LinkAttachPoint = _other.LinkAttachPoint;
            UpdateSize();

            if (_other.IsSummary)
                Summarize(_other.Height);
            else
                UpdatePosition();
        }

        /// <summary>
        /// Screen pixels are multiplied by ScreenToDPIPixelConversion so saved values do not depend
        /// on the display scale. Invariant culture keeps '.' as the decimal separator. Left and top
        /// are omitted when null, while height is always written.
        /// </summary>
        public void SaveLayout(XmlDocument _xmldoc, XmlElement el)
        {
            var scale = ScreenToDPIPixelConversion;
            el.SetAttribute("hash", Hash.ToString(CultureInfo.InvariantCulture));
            if (LeftOffset!=null) {
                el.SetAttribute("left", ((LeftOffset?.ToPixels(this) ?? 0f) * scale).ToString(CultureInfo.InvariantCulture));
            }
            if (TopOffset!=null) {
                el.SetAttribute("top", ((TopOffset?.ToPixels(this) ?? 0f) * scale).ToString(CultureInfo.InvariantCulture));
            }
            el.SetAttribute("height", (UserHeight * scale).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Missing attributes leave current values in place. Left and top come back as DPI pixels,
        /// and height is converted back to screen units. float.Parse throws on malformed numbers.
        /// Only the position is refreshed here, not the size.
        /// </summary>
        public void RestoreLayout(XmlElement el)
        {
            if (el.HasAttribute("hash"))
            {
                Hash = el.GetAttribute("hash");
            }

            if (el.HasAttribute("left"))
            {
                LeftOffset = GUIMeasurement.DpiPixels(float.Parse(el.GetAttribute("left"), NumberStyles.Float | NumberStyles.AllowLeadingWhite |
                    NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands |
                    NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture));
            }

            if (el.HasAttribute("top"))
            {
                TopOffset = GUIMeasurement.DpiPixels(float.Parse(el.GetAttribute("top"), NumberStyles.Float | NumberStyles.AllowLeadingWhite |
                    NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands |
                    NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture));
            }

            if (el.HasAttribute("height"))
            {
                UserHeight = float.Parse(el.GetAttribute("height"), NumberStyles.Float | NumberStyles.AllowLeadingWhite |
                    NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands |
                    NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture) * DPIPixelToScreenConversion;
            }


            UpdatePosition();
        }

        void Comment_OnKeyPressed(char _key)
        {
            // Focus navigation hotkeys are kept; every other key goes to the workspace handler.
            if (!(Hotkey.IsPressed("Move Focus Next") || Hotkey.IsPressed("Move Focus Previous")))
                m_module.Workspace.Workspace_OnKeyPressed(_key);
        }

        void Comment_OnMouseDown(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            // Drags start only on the left button and never in summary mode.
            if (IsSummary || !_buttons.HasFlag(eMouseButtons.Left))
                return;
            m_dragPoint = new point(_mousex, _mousey);
            m_originalTopOffset = TopOffset?.ToPixels(this) ?? 0;
            m_originalLeftOffset = LeftOffset?.ToPixels(this) ?? 0;
        }

        void Comment_OnMouseUp(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            m_dragPoint = null;
            // The workspace is marked modified only when the drag actually moved the comment.
            if ((GetLeftOffset() != m_originalLeftOffset) || (GetTopOffset() != m_originalTopOffset)) {
                m_module.Workspace.SetModified(true);
            }
        }

        void Comment_OnMouseOver(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            if (m_dragPoint == null)
                return;

            // Deltas are taken from the press point: pressed at y 100 with top offset 20, a mouse
            // at y 130 sets top 50.
            var deltaY = _mousey - m_dragPoint.y;
            var deltaX = _mousex - m_dragPoint.x;

            var changed = false;
            if (deltaY != 0)
            {
                TopOffset = new GUIMeasurement(m_originalTopOffset + deltaY, eGUIMeasurementMode.Pixels);
                changed = true;
            }
            if (deltaX != 0)
            {
                // The left offset is clamped at 0 while the top offset may go negative.
                LeftOffset = new GUIMeasurement(Math.Max(0, m_originalLeftOffset + deltaX), eGUIMeasurementMode.Pixels);
                changed = true;
            }

            if (changed)
                UpdatePosition();
        }

        internal FendaRen.DocumentView HighlightSearchResult(Result _result)
        {
            // Returns null when there is no textbox or document view; otherwise it moves to the
            // matched text and returns the view.
            var docView = m_textbox?.m_docView;
            if (docView is not null) 
                docView.GotoPositionInEditor(_result.matched, _result.lineNum, _result.charNum);
            return docView;
        }

        /// <summary>
        /// These three members hand layout loading and saving to LayoutManager's basic helpers.
        /// </summary>
        public void Load(XmlElement _node) => LayoutManager.BasicLoad(this, _node);

        public void AddLayout(XmlElement _node, LayoutInstanceID _instance) =>
            LayoutManager.BasicAddLayout(this, _node, _instance);

        public XmlElement Save(XmlElement _parentNode, XmlDocument _parentDocument) =>
            LayoutManager.BasicSave(this, _parentNode, _parentDocument);

        public override void Destroy()
        {
            base.Destroy();
            // Unsubscribing stops preference changes from restyling a destroyed comment.
            DnDModule.OnPreferencesChanged.Remove(PrefsChanged);
        }
    }
}
