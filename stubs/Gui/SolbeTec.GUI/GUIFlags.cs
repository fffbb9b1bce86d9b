// Stands in for the GUI toolkit's gadget flags (SolbeTec.GUI): kept, nothing acts on them headless.
namespace SolbeTec.GUI
{
    [Flags]
    public enum eGUIFlags
    {
        None = 0,
        AllowPTFETSelection = 1 << 0,
        BlockMouseEvents = 1 << 1,
        Bubbleup_ChildAutoscaled = 1 << 2,
        CAPTURES_WHEEL = 1 << 3,
        MouseInputEnabled = 1 << 4,
        SENDS_MOUSE_MSGS = 1 << 5,
        ShowToolTip = 1 << 6,
        TICKABLE = 1 << 7,
    }

    [Flags]
    public enum eSysFlags
    {
        None = 0,
        CapturingMouseButtonRelease = 1 << 0,
        RenderingMouseButton = 1 << 1,
        SettingMouseButtonCursor = 1 << 2,
        DragSelectMouseState = 1 << 3,
        /// <summary>The gadget takes the user's input (it is enabled, not greyed out or hidden).</summary>
        Enabled = 1 << 4,
        /// <summary>The gadget's content is locked against the user's edits.</summary>
        Locked = 1 << 5,
        GotMouseDown = 1 << 6,
        DoNotProcess = 1 << 7,
        SkipProcessEvents = 1 << 8,
        GetsInputFocus = 1 << 9,
        MEASUREMENTS_DIRTY = 1 << 10,
        CONTEXT_MENUS = 1 << 11,
        CANVAS_CONTEXT_MENU = 1 << 12,
        MouseHover = 1 << 13,
    }

    public enum eGridResizeMode
    {
        Free,
        SEPARATORS,
        Dynamic,
        AllAvailable,
        Element,
        GRID_SPECIFIED_ONLY,
        LayoutRatios,
        Pad,
        Stretch,
        AlignToLeft,
    }

    public enum eStackOrder
    {
        Horizontal,
        Vertical,
        RightToLeft,
    }

    [Flags]
    public enum eStackFlags
    {
        None = 0,
        AutoFillOrthoginalAxis = 1,
        ExpandParentOrthoginalAxisToFit = 2,
        FitContentSizeAtParentOrthogonal = 4,
    }

    public enum eStackPanelResizeMode
    {
        None,
        PreservePrimaryDimensionSecondaryWrapsWithParent,
        Full,
        Expand,
        Contract,
        SizeOrthogonal,
        FixedWidth,
        /// <summary>Sized to its content across and down.</summary>
        HORIZONTAL = 1 << 4,
        VERTICAL = 1 << 5,
    }

    [Flags]
    public enum eButtonFlags
    {
        None = 0,
        OnlyFillWhenHover = 1,
        /// <summary>The button stays pressed like a radio button.</summary>
        RADIO_CHECK = 2,
    }

    [Flags]
    public enum eWindowFlags
    {
        None = 0,
        CENTERED_ON_START = 1 << 0,
        Centered = 1 << 1,
        CloseButton = 1 << 2,
        CloseOnFocusLost = 1 << 3,
        ModalWindow = 1 << 4,
        CLOSE_BOX = 1 << 5,
        Sizeable = 1 << 6,
        DockingTabs = 1 << 7,
        TitleBar = 1 << 8,
        TitleBarShowMinimise = 1 << 9,
        CanHide = 1 << 10,
        CanClose = 1 << 11,
        CanExpand = 1 << 12,
        WINDOW_COMMON = 1 << 13,
        WINDOW_PINNED_TAB = 1 << 14,
        AllowResize = Sizeable,
        WindowLinked = 1 << 15,
        FloatingDockWindow = 1 << 16,
    }

    [Flags]
    public enum eScrollPanelFlags
    {
        None = 0,
        Clipped = 1 << 0,
        HScrollDisabled = 1 << 1,
        HScrollbar = 1 << 2,
        HorizontalHidden = 1 << 3,
        ScrollHorizontal = 1 << 4,
        VScrollEnabled = 1 << 5,
        VScrollbar = 1 << 6,
        Vertical = 1 << 7,
        Horizontal = 1 << 8,
        AutoBars = 1 << 9,
        EnableSelection = 1 << 10,
        LockVertical = 1 << 11,
        HideScrollbar = 1 << 12,
        CombinedHeight = 1 << 13,
        HorizontalScroll = ScrollHorizontal,
        SPF_ENABLE_HORIZ = Horizontal,
        SPF_RightAlignData = 1 << 14,
        SPF_ENABLE_MOUSEDRAG = 1 << 15,
    }

    [Flags]
    public enum eScrollBarFlags
    {
        None = 0,
        ControlsBetweenArrows = 1 << 0,
        DRAW_BAR = 1 << 1,
        NormalScrollBarWidth = 1 << 2,
        Visibility_Always = 1 << 3,
    }

    [Flags]
    public enum eImageFlags
    {
        None = 0,
        CenterH = 1 << 0,
        CenterV = 1 << 1,
        Centred = 1 << 2,
        DplusMonochrome128 = 1 << 3,
        DrawFont = 1 << 4,
        FillSizeTiles = 1 << 5,
        KeepAspect = 1 << 6,
        KeepAspectRatio = 1 << 7,
        Tile = 1 << 8,
        AspectCropped = 1 << 9,
    }

    [Flags]
    public enum eResizeFlags
    {
        None = 0,
        Left = 1,
        Right = 2,
        Top = 4,
        Bottom = 8,
    }

    public enum GUIContentFlags
    {
        Default,
    }

    public enum MouseCursor
    {
        Arrow,
        Hand,
        IBeam,
        No,
    }
}
