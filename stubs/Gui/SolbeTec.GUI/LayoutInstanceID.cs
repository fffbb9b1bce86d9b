// Stands in for the GUI toolkit's layout instance id (SolbeTec.GUI.LayoutInstanceID): a layout by name.
namespace SolbeTec.GUI
{
    public class LayoutInstanceID
    {
        public string Name { get; }

        public LayoutInstanceID(string _name)
        {
            Name = _name;
        }
    }
}
