// Stands in for the GUI toolkit's gadget base (SolbeTec.GUI.GUIBase): headless. A gadget keeps its
// state (name, text, children, visibility) and raises its events; nothing is drawn.
// Conventions of this stand-in (stubs/Gui): one file per type, a folder per namespace; state in
// auto-properties; the user-action methods (Click, Type, Tick, Select... on the gadget types) change
// the state and raise the same events a user's input raises.
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Styles;

namespace SolbeTec.GUI
{
    public delegate void DestroyedCallback(GUIBase _gadget);

    public delegate void MouseEvent(float _x, float _y, eMouseButtons _buttons);

    public delegate bool KeyDown(global::Core.CoreOS.Input.Key _key, global::Core.CoreOS.Input.Scancode _scancode, global::Core.CoreOS.Input.KeyModifiers _modifiers, bool _repeat);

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

        /// <summary>Place and size; headless, they are only kept.</summary>
        public GUIMeasurement Left { get; set; } = GUIMeasurement.NativePixels(0);
        public GUIMeasurement Top { get; set; } = GUIMeasurement.NativePixels(0);
        public GUIMeasurement Width { get; set; } = GUIMeasurement.NativePixels(0);
        public GUIMeasurement Height { get; set; } = GUIMeasurement.NativePixels(0);
        public GUIMeasurement MaxHeight { get; set; } = GUIMeasurement.NativePixels(0);
        public GUIMeasurement MarginTop { get; set; }
        public GUIMeasurement MarginBottom { get; set; }
        public float DPIPixelToScreenConversion => 1f;
        public rect AbsoluteContentRect => new rect(Left.ToPixels(this), Top.ToPixels(this), Width.ToPixels(this), Height.ToPixels(this));
        public rect AbsoluteMouseInputRect => AbsoluteContentRect;

        /// <summary>Whether the gadget or one below it has the focus.</summary>
        public bool HasFocus
        {
            get
            {
                for (var g = WindowManager.Instance.FocusedGadget; g != null; g = g.Parent)
                    if (g == this)
                        return true;
                return false;
            }
        }

        /// <summary>The context menu the gadget opens (none here).</summary>
        public GUIBase ContextMenu { get; set; }

        /// <summary>True from Close until the gadget is destroyed.</summary>
        public bool Closing { get; protected set; }
        public bool Destroyed { get; protected set; }

        public WeakEvent<DestroyedCallback> OnDestroyed { get; } = new WeakEvent<DestroyedCallback>();
        /// <summary>Raised once the gadget has closed (after OnDestroyed).</summary>
        public WeakEvent<EmptyCallback> OnCloseComplete { get; } = new WeakEvent<EmptyCallback>();
        public WeakEvent<MouseEvent> OnMouseDown { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<MouseEvent> OnMouseUp { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<MouseEvent> OnMouseLeftDoubleClick { get; } = new WeakEvent<MouseEvent>();
        public WeakEvent<KeyDown> OnKeyDown { get; } = new WeakEvent<KeyDown>();

        public GUIBase()
        {
        }

        public GUIBase(string _name)
        {
            LayoutID = new LayoutID(_name);
        }

        /// <summary>The area the gadget's content scrolls in (its own size when it does not scroll).</summary>
        public virtual rect TotalScrollAreaRect => new rect(0, 0, HorizontalPageSize, VerticalPageSize);
        public virtual float HorizontalScrollValue { get; set; }
        public virtual float VerticalScrollValue { get; set; }
        /// <summary>The visible width and height of the content.</summary>
        public virtual float HorizontalPageSize => 0;
        public virtual float VerticalPageSize => 0;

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

        /// <summary>Adds the child at the index (at the end for a negative one).</summary>
        public virtual void AddChildGadget(GUIBase _gadget, int _index)
        {
            AddGadget(_gadget);
            if (_index >= 0 && _index < Gadgets.Count - 1)
            {
                Gadgets.Remove(_gadget);
                Gadgets.Insert(_index, _gadget);
            }
        }

        public virtual void RemoveGadget(GUIBase _gadget)
        {
            if (_gadget != null && Gadgets.Remove(_gadget))
                _gadget.Parent = null;
        }

        public void RemoveChildGadget(GUIBase _gadget) => RemoveGadget(_gadget);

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

        /// <summary>Why the gadget last closed.</summary>
        public eWindowCloseReason CloseReason { get; protected set; }

        public void Close(eWindowCloseReason _reason)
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
            OnCloseComplete.Throw();
        }
    }
}
