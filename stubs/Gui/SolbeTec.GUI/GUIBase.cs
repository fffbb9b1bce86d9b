// Stands in for the GUI toolkit's gadget base (SolbeTec.GUI.GUIBase): headless. A gadget keeps its
// state (name, text, children, visibility) and raises its events; nothing is drawn.
// Conventions of this stand-in (stubs/Gui): one file per type, a folder per namespace; state in
// auto-properties; the user-action methods (Click, Type, Tick, Select... on the gadget types) change
// the state and raise the same events a user's input raises.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI
{
    public delegate void DestroyedCallback(GUIBase _gadget);

    public delegate void MouseEvent(float _x, float _y, eMouseButtons _buttons);

    /// <summary>A gadget's drawing step (headless: raised by nothing, listeners are kept).</summary>
    public delegate void RenderCallback(TimeSpan _deltaTime, rect _contentArea);

    public class GUIBase : IGadget
    {
        /// <summary>The gadget's name in its layout (what FindGadget and the host's user actions look it up by).</summary>
        public LayoutID LayoutID { get; set; } = new LayoutID(string.Empty);

        public GUIBase parent { get; private set; }

        /// <summary>The children, in order.</summary>
        public List<GUIBase> Gadgets { get; } = new List<GUIBase>();

        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public string StyleName { get; set; }
        public GUIStyle Style { get; set; }
        public string ToolTip { get; set; }
        public object UserData { get; set; }
        public object Tag { get; set; }

        /// <summary>Greyed out: shown, but takes no input (as RequestDisabled).</summary>
        public virtual bool Deactivated { get; set; }
        public bool RequestDisabled { get; set; }

        /// <summary>Where the gadget would sit and how big it would be; kept, nothing is laid out.</summary>
        public GUIMeasurement Width { get; set; }
        public GUIMeasurement Height { get; set; }
        public GUIMeasurement MinWidth { get; set; }
        public GUIMeasurement Left { get; set; }
        public GUIMeasurement Top { get; set; }
        public GUIMeasurement Right { get; set; }
        public GUIMeasurement Bottom { get; set; }
        public eGUIFlags GUIFlags { get; set; }
        public Colour ContentColour { get; set; }

        /// <summary>Whether the user can act on the gadget: it and the gadgets above it are enabled and not greyed out.</summary>
        public bool TakesInput
        {
            get
            {
                for (var g = this; g != null; g = g.parent)
                    if (!g.Enabled || g.Deactivated || g.RequestDisabled)
                        return false;
                return true;
            }
        }

        /// <summary>True from Close until the gadget is destroyed.</summary>
        public bool Closing { get; protected set; }
        public bool Destroyed { get; protected set; }

        public WeakEvent<DestroyedCallback> OnDestroyed { get; } = new WeakEvent<DestroyedCallback>();
        public WeakEvent<MouseEvent> OnMouseDown { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<MouseEvent> OnMouseUp { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<MouseEvent> OnMouseLeftDoubleClick { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<RenderCallback> OnRender { get; } = new WeakEvent<RenderCallback>();
        public WeakEvent<RenderCallback> OnPostRender { get; } = new WeakEvent<RenderCallback>();
        /// <summary>Raised by LayoutCreated, once the gadgets of the gadget's layout are made.</summary>
        public WeakEvent<EmptyCallback> OnLayoutCreated { get; } = new WeakEvent<EmptyCallback>();

        /// <summary>Where the gadget's content is on the screen, where its parent is, its clip area (headless: nothing is laid out).</summary>
        public rect AbsoluteContentRect => new rect(0, 0, 0, 0);
        public rect RelativeContentRect => new rect(0, 0, 0, 0);
        public rect RelativeClipRect => new rect(0, 0, 0, 0);
        /// <summary>Set to have the gadget drawn again (headless: kept, nothing is drawn).</summary>
        public bool RequireRender { get; set; }
        /// <summary>The area the gadget's content scrolls in (headless: none).</summary>
        public rect TotalScrollAreaRect => new rect(0, 0, 0, 0);
        public point ParentAbsolutePosition => new point(0, 0);

        public string ToolTipLocalisationCaption { get; set; }
        public string[] ToolTipLocalisationArguments { get; set; }
        public string ToolTipCaption { get; set; }
        public GUIMeasurement MarginLeft { get; set; }
        public GUIMeasurement MarginRight { get; set; }
        public GUIMeasurement MarginTop { get; set; }
        public GUIMeasurement MarginBottom { get; set; }

        /// <summary>Draws the gadget (headless: nothing is drawn).</summary>
        public virtual void Render(TimeSpan _deltaTime)
        {
        }

        /// <summary>Lets the gadgets handle the mouse events this gadget gets (headless: no mouse to pass on).</summary>
        public void RetranslateEventsToGadgets(params GUIBase[] _gadgets)
        {
        }

        /// <summary>Whether the gadget takes the mouse (headless: kept).</summary>
        public bool HandleMouseEvents { get; set; } = true;

        /// <summary>Draws the gadget's children (headless: nothing is drawn).</summary>
        public virtual void RenderContent(TimeSpan _deltaTime, rect _contentArea)
        {
        }

        /// <summary>Makes the gadgets of the layout in this gadget (or in _parent).</summary>
        public void AddLayout(LayoutID _layout, GUIBase _parent = null)
        {
            if (_layout == null)
                return;
            foreach (var gadget in SolbeTec.GUI.Layout.LayoutManager.CreateLayout(_layout.Name))
                (_parent ?? this).AddGadget(gadget);
        }

        /// <summary>Tells the listeners of OnLayoutCreated that the layout's gadgets are made.</summary>
        public void LayoutCreated()
        {
            OnLayoutCreated.Throw();
        }

        public GUIBase()
        {
        }

        public GUIBase(string _name)
        {
            LayoutID = new LayoutID(_name);
        }

        /// <summary>The text the gadget shows (its caption or content); the host lists it.</summary>
        public virtual string DisplayText => null;

        public virtual void AddGadget(GUIBase _gadget)
        {
            if (_gadget == null)
                return;
            _gadget.parent?.Gadgets.Remove(_gadget);
            _gadget.parent = this;
            Gadgets.Add(_gadget);
        }

        public void AddChildGadget(GUIBase _gadget) => AddGadget(_gadget);

        public virtual void RemoveGadget(GUIBase _gadget)
        {
            if (_gadget != null && Gadgets.Remove(_gadget))
                _gadget.parent = null;
        }

        public void RemoveChildGadget(GUIBase _gadget) => RemoveGadget(_gadget);

        public List<GUIBase> ChildGadgets => Gadgets;

        public void AddChildGadget(GUIBase _gadget, bool _fill) => AddGadget(_gadget);

        public void AddChildGadget(GUIBase _gadget, int _index) => AddGadget(_gadget);

        public void RemoveFromParent() => parent?.RemoveGadget(this);

        /// <summary>The window the gadget is in (null when it is in none).</summary>
        public Window GetParentWindow()
        {
            for (var g = parent; g != null; g = g.parent)
                if (g is Window window)
                    return window;
            return null;
        }

        public int GetGadgetCount() => Gadgets.Count;

        /// <summary>The first gadget of the type named _name below this one (children first, then deeper).</summary>
        public T FindGadget<T>(string _name, bool _recursive = true) where T : class
        {
            foreach (var child in Gadgets)
                if (child.LayoutID.Name == _name && child is T found)
                    return found;
            if (_recursive)
                foreach (var child in Gadgets)
                    if (child.FindGadget<T>(_name, true) is T found)
                        return found;
            return null;
        }

        public GUIBase FindGadget(string _name, bool _recursive = true) => FindGadget<GUIBase>(_name, _recursive);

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

        /// <summary>A mouse press on the gadget, as the user's click raises it.</summary>
        public virtual void MouseDown(eMouseButtons _buttons = eMouseButtons.Left)
        {
            OnMouseDown.Throw(0f, 0f, _buttons);
            OnMouseUp.Throw(0f, 0f, _buttons);
        }

        public void DoubleClick()
        {
            OnMouseLeftDoubleClick.Throw(0f, 0f, eMouseButtons.Left);
        }

        /// <summary>Closes the gadget (the reason is the caller's; every close is the same here).</summary>
        public void Close(eWindowCloseReason _reason) => Close();

        public virtual void Close()
        {
            Closing = true;
            Destroy();
        }

        /// <summary>Takes the gadget out of its parent (or the window manager) and raises OnDestroyed, once.</summary>
        public virtual void Destroy()
        {
            if (Destroyed)
                return;
            Destroyed = true;
            Closing = true;
            parent?.RemoveGadget(this);
            WindowManager.Instance.RemoveWindow(this);
            foreach (var child in Gadgets.ToList())
                child.Destroy();
            OnDestroyed.Throw(this);
        }
    }
}
