// Stands in for the GUI toolkit's popup window (SolbeTec.GUI.Gadgets.PopupWindow): a window laid out as a grid that
// opens over the IDE (ActivatePopup) and closes again; the window manager lists it while it is open.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class PopupWindow : Window
    {
        public Grid Grid { get; } = new Grid();

        public bool Active { get; private set; }

        public WeakEvent<Action<bool>> OnActiveStateChange { get; } = new WeakEvent<Action<bool>>();

        public PopupWindow()
        {
            AddGadget(Grid);
        }

        public GridLayout[] GridColumnLayout
        {
            get => Grid.GridColumnLayout;
            set => Grid.GridColumnLayout = value;
        }

        public void AddChildGadget(GUIBase _gadget, int _row, int _column, int _rowSpan, int _columnSpan) => Grid.AddChildGadget(_gadget, _row, _column, _rowSpan, _columnSpan);

        public void ActivatePopup(bool _focus) => ActivatePopup();

        /// <summary>Lays the popup out again (headless: nothing to lay out).</summary>
        public void UpdateLayout()
        {
        }

        public void UpdateLayout(bool _a, bool _b, rect _area, rect _clip, rect _screen, float _scale, float _x, float _y)
        {
        }

        public void ActivatePopup()
        {
            if (Active)
                return;
            Active = true;
            WindowManager.Instance.AddWindow(this);
            OnActiveStateChange.Throw(true);
        }

        public void DeactivatePopup()
        {
            if (!Active)
                return;
            Active = false;
            WindowManager.Instance.RemoveWindow(this);
            OnActiveStateChange.Throw(false);
        }
    }
}
