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

    /// <summary>A drawing pass over the gadget's content area (headless: never raised).</summary>
    public delegate void RenderEvent(TimeSpan _deltatime, rect _contentArea);

    /// <summary>A layout pass (headless: raised by UpdateLayout with the area given).</summary>
    public delegate void LayoutUpdateEvent(bool _updated, rect _contentArea, rect _clipArea);

    public class GUIBase : IGadget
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
        public object UserData { get; set; }
        public object Tag { get; set; }

        /// <summary>Whether a mouse press lands on the gadget (else on the first gadget above it that takes them).</summary>
        public bool HandleMouseEvents { get; set; }
        /// <summary>Taken out of the display (and out of the user's reach) while true.</summary>
        public bool RequestDisabled { get; set; }
        /// <summary>Shown greyed out: takes no input.</summary>
        public bool Deactivated { get; set; }
        public Colour ContentColour { get; set; } = Colour.White;
        /// <summary>Asks for the gadget to be drawn again (headless: nothing is drawn).</summary>
        public bool RequireRender { get; set; }

        /// <summary>Where the gadget would sit and how big it would be; kept, nothing is laid out.</summary>
        public GUIMeasurement Left { get; set; } = GUIMeasurement.NativePixels(0);
        public GUIMeasurement Top { get; set; } = GUIMeasurement.NativePixels(0);
        public GUIMeasurement Right { get; set; } = GUIMeasurement.NativePixels(0);
        public GUIMeasurement Bottom { get; set; } = GUIMeasurement.NativePixels(0);
        public GUIMeasurement Height { get; set; } = GUIMeasurement.NativePixels(0);
        public GadgetLayout Layout { get; } = new GadgetLayout();
        public rect AbsoluteContentRect { get; private set; } = new rect(0, 0, 0, 0);
        public rect RelativeContentRect => AbsoluteContentRect;
        /// <summary>The display's scale (one DPI pixel is one pixel headless).</summary>
        public float DPIPixelToScreenConversion => 1.0f;
        public float ScreenToDPIPixelConversion => 1.0f;

        /// <summary>The state flags: Enabled while the gadget takes input.</summary>
        public GadgetFlags SysFlags => Enabled && !Deactivated && !RequestDisabled ? GadgetFlags.Enabled : GadgetFlags.None;

        public GUIBase parent => Parent;
        public List<GUIBase> ChildGadgets => Gadgets;

        /// <summary>True from Close until the gadget is destroyed.</summary>
        public bool Closing { get; protected set; }
        public bool Destroyed { get; protected set; }

        public WeakEvent<DestroyedCallback> OnDestroyed { get; } = new WeakEvent<DestroyedCallback>();
        public WeakEvent<MouseEvent> OnMouseDown { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<MouseEvent> OnMouseUp { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<MouseEvent> OnMouseLeftDoubleClick { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<MouseEvent> OnEnter { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<MouseEvent> OnLeave { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<RenderEvent> OnClientRender { get; } = new WeakEvent<RenderEvent>();
        public WeakEvent<RenderEvent> OnRender { get; } = new WeakEvent<RenderEvent>();
        public WeakEvent<RenderEvent> OnPreRender { get; } = new WeakEvent<RenderEvent>();
        public WeakEvent<RenderEvent> OnPostRender { get; } = new WeakEvent<RenderEvent>();
        public WeakEvent<LayoutUpdateEvent> OnLayoutUpdate { get; } = new WeakEvent<LayoutUpdateEvent>();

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
            _gadget.Parent?.Gadgets.Remove(_gadget);
            _gadget.Parent = this;
            Gadgets.Add(_gadget);
        }

        public void AddChildGadget(GUIBase _gadget) => AddGadget(_gadget);

        public virtual void RemoveGadget(GUIBase _gadget)
        {
            if (_gadget != null && Gadgets.Remove(_gadget))
                _gadget.Parent = null;
        }

        public void RemoveChildGadget(GUIBase _gadget) => RemoveGadget(_gadget);

        public void RemoveFromParent() => Parent?.RemoveGadget(this);

        /// <summary>Adds to _found every gadget of the type below this one (children first, then deeper when _recursive).</summary>
        public void FindGadgets(Type _type, List<GUIBase> _found, bool _recursive, bool _a = false, bool _b = false)
        {
            foreach (var child in _recursive ? Descendants() : Gadgets)
                if (_type.IsInstanceOfType(child))
                    _found.Add(child);
        }

        /// <summary>Asks for a layout pass (headless: the next UpdateLayout).</summary>
        public void DirtyLayout()
        {
        }

        /// <summary>A layout pass over the area given: raises OnLayoutUpdate.</summary>
        public void UpdateLayout(bool _updated, bool _force, rect _contentArea, rect _clipArea, rect _parentArea, float _scale, float _x, float _y)
        {
            AbsoluteContentRect = _contentArea;
            OnLayoutUpdate.Throw(_updated, _contentArea, _clipArea);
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

        /// <summary>The mouse pointer moves onto the gadget (OnEnter) or off it (OnLeave).</summary>
        public void MouseEnter() => OnEnter.Throw(0f, 0f, eMouseButtons.None);

        public void MouseLeave() => OnLeave.Throw(0f, 0f, eMouseButtons.None);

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
            Parent?.RemoveGadget(this);
            WindowManager.Instance.RemoveWindow(this);
            foreach (var child in Gadgets.ToList())
                child.Destroy();
            OnDestroyed.Throw(this);
        }
    }
}
