// Stands in for the GUI toolkit's scroll panel (SolbeTec.GUI.Gadgets.ScrollPanel): a container.
namespace SolbeTec.GUI.Gadgets
{
    [Flags]
    public enum eScrollPanelFlags
    {
        None = 0,
        Vertical = 1,
    }

    public class ScrollPanel : GUIBase
    {
        public eScrollPanelFlags ScrollPanelFlags { get; set; }
    }
}
