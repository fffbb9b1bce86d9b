/*
 * Provides a one-line search box backed by a text editor document view, with a blinking caret, a
 * placeholder, and an I-bar cursor while hovered. Document changes restart the caret blink and
 * raise OnValueChanged with the new query. Gaining focus starts the blink timer and routes editor
 * input to this view; losing focus stops the timer and clears the input source.
 * ToolboxSearchBarStyle feeds the editor renderer one colour and font taken from the search bar's
 * styled properties.
 */
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using SolbeTec.Timers;
using FendaRen;
using DocView = FendaRen.DocumentView;
using SolbeTec.Plugins.CodeEditor2.Model;

namespace SolbeTec.Plugins.GMLVisual.Gadgets.Toolbox;

internal class ToolboxSearchBar : GUIBase, IInputGadget, IDocumentViewer
{
    private readonly DnDModule m_module;
    
    [CSS("search_font", "the font of the search query", eCSSMode.Normal)]
    public FontTTF Font { get; set; } = null;
    
    [CSS("selection_color", "the color of the selection", eCSSMode.Normal)]
    public Colour SelectionColor { get; set; }
    
    [CSS("override_color", "the color of the placeholder override", eCSSMode.Normal)]
    public Colour OverrideColor { get; set; }
    
    [CSS("font_size", "the font size", eCSSMode.Normal)]
    public int FontSize { get; set; }
    
    [CSS("caret_blink_frequency", "the frequency at which the caret blinks in milliseconds", eCSSMode.Normal)]
    public int CaretBlinkFrequency { get; set; }
    
    [CSS("caret", "the caret cursor texture", eCSSMode.Normal)]
    public string Cursor { get; set; }

    public ToolboxSearchBar(DnDModule _module)
    {
        m_module = _module;
        Top = GUIMeasurement.NativePixels(0);
        Left = GUIMeasurement.DpiPixels(10);
        Right = GUIMeasurement.DpiPixels(10);

        Cursor = "IBar";
        CaretBlinkFrequency = 500;
        
        StyleName = "dnd_toolbox_searchbar";

        // When no font has been set by this point, the IDE default font is used at FontSize if
        // positive, else at the IDE default size.
        if(Font == null)
        {
            Font = FontManager.GetFont(IDE.DefaultFont, FontSize > 0 ? FontSize : IDE.DefaultFontSize, IDE.DefaultFontStyle,
                IDE.DefaultFontStyleAA, IDE.DefaultFontStyleName, true);
        }
        
        OnRender.DoEveryTime(RenderSearchBar);
        OnFocus.DoEveryTime(FocusChanged);
        OnEnter.DoEveryTime(OnMouseEnter);
        OnLeave.DoEveryTime(OnMouseLeave);
        AddChildGadget(new Image() { StyleName = "dnd_toolbox_searchbar_icon" });

        m_styleConfig = new ToolboxSearchBarStyle(this);
        
        var editor = TextEditorManager.TheCodeEditor;
        DocView docView = editor.CreateDocumentAndView(string.Empty, new TextBoxEditorSettings(m_styleConfig), this);
        docView.GetDocument().AllowSyntaxCheck = false; // Really don't want the document list getting full of these
        DocView = docView;

        docView.OnCursorMoved.DoEveryTime((DocView c, CursorMovedArgs n) =>
        {
            RequireRender = true; // No actual re-render needed: just needed to update GetVisibleLineCount next frame
        });
        
        docView.GetDocument().OnDocumentChanged.DoEveryTime((DocView _doc) =>
        {
            m_caretTimer.Reset();
            m_showCursor = true;
            RequireRender = true;
            if(OnValueChanged.HasListeners)
                OnValueChanged.Throw(SearchQuery);
        });
        
        // Each elapse flips caret visibility, so the caret is on for one interval and off for the
        // next.
        m_caretTimer = new EvdaRenTimer(true, CaretBlinkFrequency, null);
        m_caretTimer.OnElapse.DoEveryTime(() =>
        {
            m_showCursor = !m_showCursor;
            RequireRender = true;
        });
        
        OnDestroyed.DoEveryTime(_ =>
        {
            m_caretTimer.Stop();
        });
    }
    
    private const int NO_CURSOR = -1;
    private readonly EvdaRenTimer m_caretTimer;

    private bool m_showCursor;
    
    private void OnMouseLeave(float _mousex, float _mousey, eMouseButtons _buttons)
    {
        if(m_cursorId != NO_CURSOR)
        {
            m_module.Package.WindowManager.RemoveCursor(m_cursorId);
            m_cursorId = NO_CURSOR;
        }
    }
    /// <summary>
    /// Any cursor still registered is removed before a new one is added, so at most one cursor id
    /// is held at a time.
    /// </summary>
    private void OnMouseEnter(float _mousex, float _mousey, eMouseButtons _buttons)
    {
        if(m_cursorId != NO_CURSOR)
        {
            m_module.Package.WindowManager.RemoveCursor(m_cursorId);
            m_cursorId = NO_CURSOR;
        }
        
        if(m_cursorId == NO_CURSOR && !string.IsNullOrEmpty(Cursor))
        {
            m_cursorId = m_module.Package.WindowManager.AddCursor(Cursor);
        }
    }

    public string SearchQuery
    {
        get => DocView.GetDocument().GetText();
        // Unchanged values are ignored. If the value holds any character other than a space,
        // letter or digit, every non-letter, non-digit character is removed, spaces included: "a-b
        // c" becomes "abc", while "a b" is kept as is.
        set
        {
            if (SearchQuery.Equals(value)) return;
            
            if(!string.IsNullOrEmpty(value))
            {
                if(value.Any(_ch => _ch != ' ' && !char.IsLetterOrDigit(_ch)))
                    value = new string(value.Where(char.IsLetterOrDigit).ToArray());
            }
            
            DocView.GetDocument().SetText(value);
        }
    }

    public readonly DocView DocView;
    private readonly ToolboxSearchBarStyle m_styleConfig;

    private void FocusChanged(bool _focus)
    {
        // Selecting the existing text on focus lets new typing replace the previous query.
        if(_focus)
        {
            if (!string.IsNullOrEmpty(SearchQuery))
                DocView.SelectAll();
            
            m_showCursor = true;
            RequireRender = true;
            
            m_caretTimer.Start();
            TextEditorManager.SetInputSource(this, DocView);
        }
        else
        {
            m_showCursor = false;
            RequireRender = true;
            
            m_caretTimer.Stop();
            TextEditorManager.SetInputSource(null, null);
        }
    }

    private int m_cursorId = NO_CURSOR;

    private void RenderSearchBar(System.TimeSpan _deltatime, rect _contentarea)
    {
        RenderContent(_deltatime, _contentarea);

        // The document text is drawn while focused or non-empty; otherwise the localised
        // placeholder is drawn in the content colour.
        if(HasFocus || !string.IsNullOrEmpty(SearchQuery))
        {
            TextRenderer.DrawText(DocView.GetRenderData(0, 1), 
                new point(Left.ToPixels(this), Top.ToPixels(this)),
                1f, 
                m_styleConfig, m_showCursor, eFontAlign.Left | eFontAlign.Middle);
        }
        else
        {
            TextRenderer.DrawText(Language.GetString("GMLVisualModule_Toolbox_SearchText"), 
                Left.ToPixels(this), 
                Top.ToPixels(this), 
                Font.FontForCurrentDPI(),
                eFontAlign.Middle, 
                eFontAlign.Left, 
                ContentColour);
        }
    }

    public int GetVisibleLineCount() => 1;

    public void ClipPosToCursorPos(int _gadgetX, int _gadgetY, out int _cursorX, out int _cursorLine, point lineTopBot = null)
    {
        _cursorX = _gadgetX;
        _cursorLine = 0;
    }

    public void CursorPosToClipPos(int _cursorX, int _cursorLine, out int _gadgetX, out int _gadgetY)
    {
        _gadgetX = WindowManager.MouseX;
        _gadgetY = 0;
    }

    public bool IsLengthyInputOperation => true;
    public bool BlockShiftShortcuts => false;

    public string ValueToString() => SearchQuery;

    public void ValueFromString(string _value)
    {
        SearchQuery = _value;
    }

    private WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new();
    /// <summary>
    /// Returned by reference so that subscribing changes the stored struct rather than a copy.
    /// </summary>
    public ref WeakEventStruct<InputValueChanged> OnValueChanged => ref m_backing_OnValueChanged;
}

/// <summary>
/// Every colour type is drawn in the search bar's override colour and font, and all decoration
/// colours return one fixed black value.
/// </summary>
internal class ToolboxSearchBarStyle : ITextStyleConfig
{
    private readonly ToolboxSearchBar m_searchBar;
    private FontTTFforDPI DpiFont => m_searchBar.Font.FontForCurrentDPI();
    
    public ToolboxSearchBarStyle(ToolboxSearchBar _searchBar)
    {
        m_searchBar = _searchBar;
    }
    
    public void GetColourAndFont(Config.eColourType _colType, out Colour _colour, out FontTTFforDPI _dpiFont)
    {
        _colour = m_searchBar.OverrideColor;
        _dpiFont = DpiFont;
    }

    public Colour GetColour(Config.eColourType _colType)
    {
        return m_searchBar.OverrideColor;
    }

    public FontTTFforDPI GetFont(Config.eColourType _colType)
    {
        return DpiFont;
    }

    public float SpaceWidth => DpiFont.SpaceWidth;
    public float LineHeight => DpiFont.FontHeight;

    public Colour SelectionColour => m_searchBar.SelectionColor;

    private readonly Colour m_background = Colour.NOALPHA_Black;
    public Colour DebuggerLineColour => m_background;
    public Colour BracketSuccessColour => m_background;
    public Colour BracketFailColour => m_background;
    public Colour HighlightColour => m_background;
    public Colour BackgroundColour => m_background;
    public Colour CurrentLineColour => m_background;
    public Colour TabLinesColour => m_background;
    public bool DisableRTL => false;
}
