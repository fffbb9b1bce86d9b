// Stands in for the GUI toolkit's gadget base (SolbeTec.GUI.GUIBase): headless. A gadget keeps its
// state (name, text, children, visibility) and raises its events; nothing is drawn.
// Conventions of this stand-in (stubs/Gui): one file per type, a folder per namespace; state in
// auto-properties; the user-action methods (Click, Type, Tick, Select... on the gadget types) change
// the state and raise the same events a user's input raises.
using SolbeTec.Core.Utils;
using Core.CoreOS.Input;
using SolbeTec.Graphics;
using SolbeTec.GUI.Styles;

namespace SolbeTec.GUI
{
    public delegate void DestroyedCallback(GUIBase _gadget);

    public delegate void MouseEvent(float _x, float _y, eMouseButtons _buttons);

    public class GUIBase : GUIStyle, IGadget
    {
        /// <summary>The gadget's name in its layout (what FindGadget and the host's user actions look it up by).</summary>
        public LayoutID LayoutID { get; set; } = new LayoutID(string.Empty);

        public GUIBase Parent { get; private set; }

        /// <summary>The children, in order.</summary>
        public List<GUIBase> Gadgets { get; } = new List<GUIBase>();

        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public string StyleName { get; set; }
        public GUIStyle Style { get; set; }
        public string ToolTip { get; set; }
        public string[] ToolTipLocalisationArguments { get; set; }
        public object UserData { get; set; }
        /// <summary>Place and size; headless, they are only kept.</summary>
        public GUIMeasurement MaxHeight { get; set; } = GUIMeasurement.NativePixels(0);
        public GUIMeasurement MaxWidth { get; set; } = GUIMeasurement.NativePixels(0);
        public GUIMeasurement MinHeight { get; set; } = GUIMeasurement.NativePixels(0);
        public rect AbsoluteMouseInputRect => AbsoluteContentRect;

        /// <summary>The model object the gadget shows (BindModelObject); bound gadgets show its properties.</summary>
        public object ModelObject { get; private set; }

        public void BindModelObject(object _model)
        {
            ModelObject = _model;
            foreach (var box in Descendants().Prepend(this).OfType<SolbeTec.GUI.Gadgets.TextBox>())
                box.TakeBoundText();
        }

        public void UnbindModelObject() => ModelObject = null;

        /// <summary>The named property of the model object bound to the gadget or to a gadget holding it, and that object (null when none).</summary>
        protected System.Reflection.PropertyInfo BoundModelProperty(string _name, out object _model)
        {
            _model = null;
            for (GUIBase gadget = this; gadget != null && _model == null; gadget = gadget.Parent)
                _model = gadget.ModelObject;
            return _name == null ? null : _model?.GetType().GetProperty(_name);
        }

        /// <summary>The menu the user opens on the gadget (ContextMenu.AttachToGadget, or one laid out in it).</summary>
        public SolbeTec.ContextMenu ContextMenu { get; set; }

        /// <summary>True from Close until the gadget is destroyed.</summary>
        public bool Closing { get; protected set; }
        public bool Destroyed { get; protected set; }

        public WeakEvent<DestroyedCallback> OnDestroyed { get; } = new WeakEvent<DestroyedCallback>();
        /// <summary>Raised as the gadget starts being destroyed (before its children go).</summary>
        public WeakEvent<DestroyedCallback> OnBeginDestroyed { get; } = new WeakEvent<DestroyedCallback>();
        /// <summary>Raised once the gadget has closed (after OnDestroyed).</summary>
        public WeakEvent<EmptyCallback> OnCloseComplete { get; } = new WeakEvent<EmptyCallback>();
        public WeakEvent<MouseEvent> OnMouseDown { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<MouseEvent> OnMouseUp { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<MouseEvent> OnMouseLeftDoubleClick { get; } = new WeakEvent<MouseEvent>();
        /// <summary>Raised when files are dragged over the gadget from the OS and dropped on it.</summary>
        public WeakEvent<global::Core.CoreOS.System.OSDndEvent> OnOSDnd { get; } = new WeakEvent<global::Core.CoreOS.System.OSDndEvent>();

        public point ParentAbsolutePosition => new point(0, 0);
        public string ToolTipCaption { get; set; }

        /// <summary>Lets the gadgets handle the mouse events this gadget gets (headless: no mouse to pass on).</summary>
        public void RetranslateEventsToGadgets(params GUIBase[] _gadgets)
        {
        }

        /// <summary>Adds the gadgets of a layout in the XML form (LayoutManager.RetrieveLayout; none when null) to this gadget.</summary>
        public void AddLayout(System.Xml.XmlElement _layout, LayoutInstanceID _instance = null) => SolbeTec.GUI.Layout.LayoutManager.AddLayout(this, _layout);

        public GUIBase()
        {
            m_layout = new GadgetLayout(this);
        }

        public GUIBase(string _name) : this()
        {
            LayoutID = new LayoutID(_name);
        }

        // Layout as the gadget's layout file or code sets it: kept; headless nothing is laid out, and a gadget's areas are
        // its content area from the origin.
        public GUIMeasurement Left { get; set; } = GUIMeasurement.NativePixels(0);
        public GUIMeasurement Top { get; set; } = GUIMeasurement.NativePixels(0);
        public GUIMeasurement Right { get; set; }
        public GUIMeasurement Bottom { get; set; }
        public GUIMeasurement Width { get; set; } = GUIMeasurement.NativePixels(0);
        public GUIMeasurement Height { get; set; } = GUIMeasurement.NativePixels(0);
        public GUIMeasurement MinWidth { get; set; }
        public GUIMeasurement MarginLeft { get; set; }
        public GUIMeasurement MarginTop { get; set; }
        public GUIMeasurement MarginRight { get; set; }
        public GUIMeasurement MarginBottom { get; set; }
        public GUIMeasurement[] Margin { get; set; }
        public GUIMeasurement[] Clip { get; set; }
        public Colour ContentColour { get; set; } = Colour.White;
        public Colour MarginColour { get; set; }
        public eGUIFlags GUIFlags { get; set; }
        /// <summary>The state flags; Enabled while the gadget takes input (enabled, not greyed out or hidden).</summary>
        public eSysFlags SysFlags
        {
            get => m_sysFlags | (Enabled && !Deactivated && !RequestDisabled ? eSysFlags.Enabled : eSysFlags.None);
            set => m_sysFlags = value & ~eSysFlags.Enabled;
        }
        private eSysFlags m_sysFlags;
        /// <summary>Shown greyed out: takes no input.</summary>
        public virtual bool Deactivated { get; set; }
        public bool AcceptsFlow { get; set; }
        public bool OverridesFlowKey { get; set; }
        public bool HandleMouseEvents { get; set; } = true;
        public bool RequireRender { get; set; }
        public bool ChildLayoutDirty { get; private set; }
        public string ToolTipLocalisationCaption { get; set; }
        /// <summary>The localisation key of the tool tip's longer text.</summary>
        public string ToolTipLocalisationDescription { get; set; }
        /// <summary>The arguments of a localised caption (a title bar's), and whether they are keys to localise too.</summary>
        public string[] LocalisationArguments { get; set; }
        public bool ArgsNeedLocalisation { get; set; }
        /// <summary>The gadget the user drags the window by (a title bar's; none headless).</summary>
        public GUIBase DragGadget { get; set; }
        /// <summary>The size of the area the gadget is laid out in (its parent's).</summary>
        public point ParentDimensions => new point(Parent?.HorizontalPageSize ?? 0, Parent?.VerticalPageSize ?? 0);
        /// <summary>The gadget whose window the gadget (a popup) belongs to.</summary>
        public GUIBase FocusParent { get; set; }
        /// <summary>The gadget's tool tip: its class (SetCustomTooltip) and whether it is attached.</summary>
        public ToolTipInfo ToolTipInfo { get; } = new ToolTipInfo();
        public void SetCustomTooltip(Type _toolTip) => ToolTipInfo.ToolTipType = _toolTip;
        public int ToolTipShowDelay { get; set; }
        public object Tag { get; set; }

        /// <summary>Set to hide and disable the gadget (as a layout's "disabled"); Disabled reads it.</summary>
        public bool RequestDisabled { get; set; }
        public bool Disabled => RequestDisabled || !Enabled;

        /// <summary>Whether the user can act on the gadget: it and the gadgets above it are enabled and not greyed out.</summary>
        public bool TakesInput
        {
            get
            {
                for (var g = this; g != null; g = g.Parent)
                    if (!g.Enabled || g.Deactivated || g.RequestDisabled)
                        return false;
                return true;
            }
        }
        public bool Closed => Destroyed;
        public bool HasFocus => WindowManager.Instance.ActiveGadget == this;

        public rect AbsoluteContentRect => new rect(0, 0, HorizontalPageSize, VerticalPageSize);
        public rect AbsoluteClipRect => AbsoluteContentRect;
        public rect RelativeContentRect => AbsoluteContentRect;
        public rect RelativeClipRect => AbsoluteContentRect;
        public rect ClientRenderRect => AbsoluteContentRect;
        public GadgetLayout Layout => m_layout;
        protected GadgetLayout m_layout;

        /// <summary>What owns the gadget (a module, a workspace).</summary>
        public object Owner { get; set; }

        /// <summary>The smallest power of two at least the value (texture sizes).</summary>
        protected static int GetNextPow2(int _value)
        {
            int p = 1;
            while (p < _value)
                p <<= 1;
            return p;
        }

        /// <summary>GUI units per display pixel: one headless.</summary>
        public float DPIPixelToScreenConversion => 1f;
        public float ScreenToDPIPixelConversion => 1f;
        public Dpi DesktopDPI => Dpi.Default;

        /// <summary>The parent, as the toolkit's code also spells it.</summary>
        public GUIBase parent => Parent;
        public virtual List<GUIBase> ChildGadgets => Gadgets;
        /// <summary>The windows among the children.</summary>
        public List<GUIBase> ChildWindows => Gadgets.Where(g => g is Window).ToList();

        /// <summary>Whether the gadget is a window of the desktop (not one inside another gadget).</summary>
        public bool IsTopLevelWindow() => this is Window && (Parent == null || Parent is Window == false && WindowManager.Instance.Windows.Contains(this));

        public WeakEvent<FocusEvent> OnFocus { get; } = new WeakEvent<FocusEvent>();
        public WeakEvent<KeyPressedEvent> OnKeyPressed { get; } = new WeakEvent<KeyPressedEvent>();
        public WeakEvent<KeyDownEvent> OnKeyDown { get; } = new WeakEvent<KeyDownEvent>();
        public WeakEvent<KeyUpEvent> OnKeyUp { get; } = new WeakEvent<KeyUpEvent>();
        public WeakEvent<ImeTextInputEvent> OnImeTextInput { get; } = new WeakEvent<ImeTextInputEvent>();
        public WeakEvent<MouseEvent> OnMouseMove { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<MouseEvent> OnMouseOver { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<MouseEvent> OnEnter { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<MouseEvent> OnLeave { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<RenderEvent> OnRender { get; } = new WeakEvent<RenderEvent>();
        public WeakEvent<ScrollEvent> OnScroll { get; } = new WeakEvent<ScrollEvent>();
        public WeakEvent<MouseWheelEvent> OnMouseWheel { get; } = new WeakEvent<MouseWheelEvent>();
        /// <summary>The format a gadget shows a fraction in.</summary>
        protected static readonly string ms_floatingpointFormat = "0.00";
        public WeakEvent<RenderEvent> OnPreRender { get; } = new WeakEvent<RenderEvent>();
        public WeakEvent<RenderEvent> OnClientRender { get; } = new WeakEvent<RenderEvent>();
        public WeakEvent<RenderEvent> OnPostClientRender { get; } = new WeakEvent<RenderEvent>();
        public WeakEvent<RenderEvent> OnPostRender { get; } = new WeakEvent<RenderEvent>();
        public WeakEvent<LayoutUpdateEvent> OnLayoutUpdate { get; } = new WeakEvent<LayoutUpdateEvent>();
        public WeakEvent<LayoutUpdateEvent> OnPostLayoutUpdate { get; } = new WeakEvent<LayoutUpdateEvent>();
        public WeakEvent<EmptyCallback> OnLayoutCreated { get; } = new WeakEvent<EmptyCallback>();

        public eGridResizeMode GridResizeMode { get; set; }

        /// <summary>Builds the gadget's children from its layout (LayoutManager.AddLayout); raises OnLayoutCreated.</summary>
        public void LayoutCreated() => OnLayoutCreated.Throw();

        public void EarlyUpdateChildGadget(GUIBase _gadget)
        {
        }

        /// <summary>Asks for a layout pass (run before the gadget's next render) and a render.</summary>
        public void DirtyLayout() => RequireRender = m_layoutDirty = true;
        private bool m_layoutDirty;

        /// <summary>A layout pass over the area given (headless, one the code asks for): raises OnLayoutUpdate.</summary>
        public void UpdateLayout(bool _updated, bool _force, rect _contentArea, rect _clipArea, rect _parentArea, float _scale, float _x, float _y)
        {
            OnLayoutUpdate.Throw(_updated, _contentArea, _clipArea);
        }

        /// <summary>Adds to _found the gadgets below this one (and this one with _includeSelf) that are of the type.</summary>
        public void FindGadgets(Type _type, List<GUIBase> _found, bool _recursive, bool _includeSelf = false, bool _a = false)
        {
            if (_includeSelf && _type.IsInstanceOfType(this))
                _found.Add(this);
            foreach (var child in _recursive ? Descendants() : Gadgets)
                if (_type.IsInstanceOfType(child))
                    _found.Add(child);
        }

        public void DirtyChildLayout() => ChildLayoutDirty = true;

        public void EarlyUpdateGadget(GUIBase _gadget, bool force = false, bool include_children = false)
        {
        }

        /// <summary>Draws the gadget's content (nothing headless).</summary>
        public virtual void RenderContent(TimeSpan _deltaTime, rect _contentArea)
        {
        }

        /// <summary>The kind of gadget (its class, unless it names its own kind).</summary>
        public string Type { get => m_type ?? GetType().Name; set => m_type = value; }
        private string m_type;

        /// <summary>The text drawn on the gadget in its last render (Graphics.TextRenderer); shown as its text.</summary>
        public string RenderedText { get; set; }

        /// <summary>The gadget being drawn (what TextRenderer draws on).</summary>
        public static GUIBase Rendering { get; private set; }

        /// <summary>
        /// Lays the gadget out where its layout was dirtied (DirtyLayout), draws it where it asked for it (RequireRender), then
        /// the gadgets below it: its render events run, and the text drawn on it is kept (headless: no pixels). The window
        /// manager draws the open windows after each frame.
        /// </summary>
        public virtual void Render(TimeSpan _deltaTime)
        {
            if (m_layoutDirty)
            {
                m_layoutDirty = false;
                UpdateLayout();
                RequireRender = true;
            }
            if (RequireRender)
            {
                RequireRender = false;
                Rendering = this;
                RenderedText = null;
                try
                {
                    OnRender.Throw(_deltaTime, RelativeContentRect);
                    OnClientRender.Throw(_deltaTime, RelativeContentRect);
                    OnPostRender.Throw(_deltaTime, RelativeContentRect);
                }
                finally
                {
                    Rendering = null;
                }
            }
            foreach (var child in Gadgets.ToList())
                child.Render(_deltaTime);
        }

        /// <summary>The number of gadgets the gadget is made of (itself and every gadget below it).</summary>
        public static int GetGadgetCount(GUIBase _gadget) => 1 + _gadget.Descendants().Count();

        /// <summary>Runs the action on this gadget and every gadget below it.</summary>
        public void TraverseGadgets(Func<GUIBase, bool> _action, bool _includeSelf = true)
        {
            if (_includeSelf && !_action(this))
                return;
            foreach (var child in Descendants().ToList())
                if (!_action(child))
                    return;
        }

        /// <summary>The desktop the gadget shows on (the IDE has one).</summary>
        public Desktop FindDesktop() => Desktop.Main;

        /// <summary>Types text into the gadget, a key press for each character (as the user's typing does).</summary>
        public void TypeKeys(string _text)
        {
            // The gadget that takes an input is drawn in the frames after it.
            RequireRender = true;
            foreach (var c in _text)
                OnKeyPressed.Throw(c);
        }

        /// <summary>A key going down on the gadget (with the modifiers held).</summary>
        public void PressKey(Key _key, KeyModifiers _modifiers = KeyModifiers.None)
        {
            OnKeyDown.Throw(_key, Scancode.None, _modifiers, false);
        }

        /// <summary>The area the gadget's content scrolls in (its own size when it does not scroll).</summary>
        public virtual rect TotalScrollAreaRect => new rect(0, 0, HorizontalPageSize, VerticalPageSize);
        public virtual float HorizontalScrollValue { get; set; }
        public virtual float VerticalScrollValue { get; set; }
        /// <summary>The visible width and height of the content.</summary>
        public virtual float HorizontalPageSize => 0;
        public virtual float VerticalPageSize => 0;

        /// <summary>The text the gadget shows (its caption or content); the host lists it.</summary>
        public virtual string DisplayText => RenderedText;

        public virtual void AddGadget(GUIBase _gadget)
        {
            if (_gadget == null)
                return;
            _gadget.Parent?.Gadgets.Remove(_gadget);
            _gadget.Parent = this;
            Gadgets.Add(_gadget);
            // A context menu laid out inside a gadget is the gadget's menu.
            if (_gadget is SolbeTec.ContextMenu menu)
                ContextMenu ??= menu;
        }

        /// <summary>Adds the child last (through AddChildGadget(gadget, index), which a gadget may override).</summary>
        public bool AddChildGadget(GUIBase _gadget)
        {
            AddChildGadget(_gadget, -1);
            return _gadget != null;
        }

        /// <summary>Adds the child (its layout sized to fill this one when _fill).</summary>
        public void AddChildGadget(GUIBase _gadget, bool _fill) => AddGadget(_gadget);

        /// <summary>Adds the child at the index (at the end for a negative one).</summary>
        /// <summary>Adds the gadget at the index among the children (-1: last).</summary>
        public void AddGadget(GUIBase _gadget, int _index)
        {
            if (_index < 0)
                AddGadget(_gadget);
            else
                AddChildGadget(_gadget, _index);
        }

        public virtual void AddChildGadget(GUIBase _gadget, int _index)
        {
            AddGadget(_gadget);
            if (_index >= 0 && _index < Gadgets.Count - 1)
            {
                Gadgets.Remove(_gadget);
                Gadgets.Insert(_index, _gadget);
            }
        }

        public virtual bool RemoveGadget(GUIBase _gadget)
        {
            if (_gadget == null || !Gadgets.Remove(_gadget))
                return false;
            _gadget.Parent = null;
            return true;
        }

        public void RemoveChildGadget(GUIBase _gadget) => RemoveGadget(_gadget);

        /// <summary>The window the gadget is in (null when it is in none: a tab is no window of its own).</summary>
        public Window GetParentWindow()
        {
            for (var g = Parent; g != null; g = g.Parent)
                if (g is Window window && !(g is Gadgets.TabItem))
                    return window;
            return null;
        }

        public int GetGadgetCount() => Gadgets.Count;

        /// <summary>
        /// The first gadget of the type named _name below this one (children first, then deeper); ReportMissing tells
        /// on the console when there is none.
        /// </summary>
        public T FindGadget<T>(string _name, bool recursive = true, bool ReportMissing = false) where T : class
        {
            var gadget = FindGadgetBelow<T>(_name, recursive);
            if (gadget == null && ReportMissing)
                Console.WriteLine($"Gadget {_name} ({typeof(T).Name}) not found in {LayoutID.Name}");
            return gadget;
        }

        private T FindGadgetBelow<T>(string _name, bool _recursive) where T : class
        {
            foreach (var child in Gadgets)
                if (child.LayoutID.Name == _name && child is T found)
                    return found;
            if (_recursive)
                foreach (var child in Gadgets)
                    if (child.FindGadgetBelow<T>(_name, true) is T found)
                        return found;
            return null;
        }

        public GUIBase FindGadget(string _name, bool recursive = true) => FindGadget<GUIBase>(_name, recursive);

        /// <summary>This gadget and every gadget below it, depth first.</summary>
        public IEnumerable<GUIBase> Descendants()
        {
            foreach (var child in Gadgets.ToList())
            {
                yield return child;
                foreach (var below in child.Descendants())
                    yield return below;
            }
        }

        /// <summary>The mouse pointer moves onto the gadget (OnEnter) or off it (OnLeave).</summary>
        public void MouseEnter() => OnEnter.Throw(0f, 0f, eMouseButtons.None);

        /// <summary>
        /// A right-click: the press of the right button, then its release, which the toolkit marks as the gesture of a
        /// context menu (CANVAS_CONTEXT_MENU, CapturingMouseButtonRelease) while it is raised; the menu attached to the
        /// gadget (AttachToGadget) then opens, unless a handler has shown it already.
        /// </summary>
        public void RightClick()
        {
            OnMouseDown.Throw(0f, 0f, eMouseButtons.Right);
            SysFlags |= eSysFlags.CANVAS_CONTEXT_MENU | eSysFlags.CapturingMouseButtonRelease;
            OnMouseUp.Throw(0f, 0f, eMouseButtons.None);
            SysFlags &= ~(eSysFlags.CANVAS_CONTEXT_MENU | eSysFlags.CapturingMouseButtonRelease);
            if (ContextMenu != null && !WindowManager.Instance.Windows.Contains(ContextMenu))
                ContextMenu.ActivateMenuAtMousePos(this);
        }

        /// <summary>The mouse pointer moves to the point of the gadget (from its top left).</summary>
        public void MouseMove(float _x, float _y)
        {
            OnMouseMove.Throw(_x, _y, eMouseButtons.None);
            OnMouseOver.Throw(_x, _y, eMouseButtons.None);
        }

        public void MouseLeave() => OnLeave.Throw(0f, 0f, eMouseButtons.None);

        /// <summary>A mouse press on the gadget, as the user's click raises it.</summary>
        public virtual void MouseDown(eMouseButtons _buttons = eMouseButtons.Left)
        {
            // A press gives the gadget the focus (the keys typed next go to it).
            WindowManager.Instance.SetFocus(this);
            OnMouseDown.Throw(0f, 0f, _buttons);
            OnMouseUp.Throw(0f, 0f, _buttons);
        }

        /// <summary>A mouse press at a point of the gadget (handed on from the gadget it landed on).</summary>
        public void MouseDown(float _x, float _y, eMouseButtons _buttons) => OnMouseDown.Throw(_x, _y, _buttons);

        public void MouseUp(float _x, float _y, eMouseButtons _buttons) => OnMouseUp.Throw(_x, _y, _buttons);

        public void DoubleClick()
        {
            OnMouseLeftDoubleClick.Throw(0f, 0f, eMouseButtons.Left);
        }

        /// <summary>Why the gadget last closed.</summary>
        public eWindowCloseReason CloseReason { get; protected set; }

        public virtual void Close(eWindowCloseReason _reason)
        {
            CloseReason = _reason;
            Close();
        }

        /// <summary>Takes the gadget out of its parent (it stays alive).</summary>
        public void RemoveFromParent() => Parent?.RemoveGadget(this);

        public virtual void Close()
        {
            Closing = true;
            Destroy();
        }

        /// <summary>Takes the gadget out of its parent (or the window manager) and raises OnDestroyed, once.</summary>
        public override void Destroy()
        {
            if (Destroyed)
                return;
            Destroyed = true;
            Closing = true;
            OnBeginDestroyed.Throw(this);
            Parent?.RemoveGadget(this);
            WindowManager.Instance.RemoveWindow(this);
            foreach (var child in Gadgets.ToList())
                child.Destroy();
            OnDestroyed.Throw(this);
            OnCloseComplete.Throw();
        }

        /// <summary>Whether the gadget keeps shift-key shortcuts from the shortcut table while it has the focus.</summary>
        public virtual bool BlockShiftShortcuts => false;

        /// <summary>Draws the gadget's content (nothing is drawn headless).</summary>
        protected virtual void RenderEvent(TimeSpan _deltatime, SolbeTec.Core.Utils.rect _contentArea)
        {
        }

        // Dragging gadgets onto a gadget (DragReceiveEvents): whether it takes them, the gadget they land on, entering,
        // leaving and dropping, each with the gadgets dragged and the mouse position.
        public bool AllowDrag { get; set; }
        public bool DragReceiveEvents { get; set; }
        public WeakEvent<Func<List<GUIBase>, float, float, bool>> OnWillAcceptDragGadget { get; } = new WeakEvent<Func<List<GUIBase>, float, float, bool>>();
        public WeakEvent<Func<List<GUIBase>, float, float, GUIBase>> OnPreviewDropTarget { get; } = new WeakEvent<Func<List<GUIBase>, float, float, GUIBase>>();
        public WeakEvent<Action<List<GUIBase>, float, float>> OnDragEnter { get; } = new WeakEvent<Action<List<GUIBase>, float, float>>();
        public WeakEvent<Action<List<GUIBase>, float, float>> OnDragLeave { get; } = new WeakEvent<Action<List<GUIBase>, float, float>>();
        public WeakEvent<Action<List<GUIBase>, float, float>> OnGadgetDropped { get; } = new WeakEvent<Action<List<GUIBase>, float, float>>();
        /// <summary>A drag of this gadget begins (the gadgets dragged); what it draws while dragged (over the gadget it would land on).</summary>
        public WeakEvent<Action<List<GUIBase>>> OnBeginDrag { get; } = new WeakEvent<Action<List<GUIBase>>>();
        public WeakEvent<Action<TimeSpan, rect, GUIBase>> OnDragRender { get; } = new WeakEvent<Action<TimeSpan, rect, GUIBase>>();
        /// <summary>A double-click of the left button that is slower than the system's (the same, headless).</summary>
        public WeakEvent<MouseEvent> OnMouseSlowLeftDoubleClick { get; } = new WeakEvent<MouseEvent>();

        /// <summary>
        /// The user drops the gadgets on this one: when it takes them, they enter it, land on the gadget it names (itself
        /// when none) and are dropped there. False when it takes none.
        /// </summary>
        public bool Drop(List<GUIBase> _gadgets, float _x, float _y)
        {
            if (!DragReceiveEvents || (OnWillAcceptDragGadget.HasListeners && !(OnWillAcceptDragGadget.Throw(_gadgets, _x, _y) is true)))
                return false;
            OnDragEnter.Throw(_gadgets, _x, _y);
            var target = OnPreviewDropTarget.HasListeners ? OnPreviewDropTarget.Throw(_gadgets, _x, _y) as GUIBase ?? this : this;
            target.OnGadgetDropped.Throw(_gadgets, _x, _y);
            return true;
        }

        // Drawing into a texture of its own (nothing is drawn headless: the texture stays blank).
        public bool UseRenderTarget { get; set; }
        protected TextureRef m_RenderTarget;
        protected void RenderWithRenderTarget(TimeSpan _deltaTime)
        {
            m_RenderTarget ??= new TextureRef((string)null);
        }

        /// <summary>Where the gadget was drawn last (its content area headless).</summary>
        public rect RenderRect => RelativeContentRect;

        /// <summary>The help page of the gadget.</summary>
        public string HelpTag { get; set; }

        public void UpdateLayout() => UpdateLayout(false, false, RelativeContentRect, RelativeContentRect, RelativeContentRect, 1f, 0f, 0f);

        public void UpdateLayout(bool _force) => UpdateLayout(false, _force, RelativeContentRect, RelativeContentRect, RelativeContentRect, 1f, 0f, 0f);
    }
}
