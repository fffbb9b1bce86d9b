// Stands in for the GUI toolkit's docks (SolbeTec.GUI.Dock, eDockContainerType): the sides of the main window a
// window docks into; the dock keeps its windows, nothing is laid out.
namespace SolbeTec.GUI
{
    public enum eDockContainerType
    {
        LeftDockContainer,
        RightDockContainer,
        BottomDockContainer,
    }

    public class Dock
    {
        public eDockContainerType Type { get; }

        /// <summary>The windows docked here, in the order they docked.</summary>
        public List<GUIBase> Docked { get; } = new List<GUIBase>();

        public Dock(eDockContainerType _type)
        {
            Type = _type;
        }

        public void DockGadget(GUIBase _gadget)
        {
            if (!Docked.Contains(_gadget))
                Docked.Add(_gadget);
        }
    }
}
