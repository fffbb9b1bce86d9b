// Stands in for the GUI toolkit's layout instance id (SolbeTec.GUI.LayoutInstanceID): a layout by name (a layout id).
namespace SolbeTec.GUI
{
    public class LayoutInstanceID : LayoutID
    {
        public LayoutInstanceID(string _name) : base(_name)
        {
        }
    }
}
