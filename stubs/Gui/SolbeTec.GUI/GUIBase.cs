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

    public delegate void RenderEvent(TimeSpan _delta, rect _contentArea);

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
        public GUIMeasurement Left { get; set; }
        public bool HandleMouseEvents { get; set; } = true;
        /// <summary>Asks for the gadget to be shown disabled (it keeps taking the user's clicks here).</summary>
        public bool RequestDisabled { get; set; }
        public bool RequireRender { get; set; }
        /// <summary>A deactivated gadget ignores the user's input.</summary>
        public bool Deactivated { get; set; }
        public GUIMeasurement MarginLeft { get; set; }
        /// <summary>The menu the user opens on the gadget (ContextMenu.AttachToGadget).</summary>
        public SolbeTec.ContextMenu ContextMenu { get; set; }
        /// <summary>The model object the gadget shows (BindModelObject).</summary>
        public object ModelObject { get; private set; }

        /// <summary>True from Close until the gadget is destroyed.</summary>
        public bool Closing { get; protected set; }
        public bool Destroyed { get; protected set; }

        public WeakEvent<DestroyedCallback> OnDestroyed { get; } = new WeakEvent<DestroyedCallback>();
        public WeakEvent<MouseEvent> OnMouseDown { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<MouseEvent> OnMouseUp { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<MouseEvent> OnMouseLeftDoubleClick { get; } = new WeakEvent<MouseEvent>();
        /// <summary>Raised when the gadget would be drawn (never, headless).</summary>
        public WeakEvent<RenderEvent> OnRender { get; } = new WeakEvent<RenderEvent>();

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
            // A context menu laid out inside a gadget is the gadget's menu.
            if (_gadget is SolbeTec.ContextMenu menu)
                ContextMenu ??= menu;
        }

        public void AddChildGadget(GUIBase _gadget) => AddGadget(_gadget);

        public virtual void RemoveGadget(GUIBase _gadget)
        {
            if (_gadget != null && Gadgets.Remove(_gadget))
                _gadget.Parent = null;
        }

        public void RemoveChildGadget(GUIBase _gadget) => RemoveGadget(_gadget);

        public int GetGadgetCount() => Gadgets.Count;

        public void BindModelObject(object _model) => ModelObject = _model;

        public void UnbindModelObject() => ModelObject = null;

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
