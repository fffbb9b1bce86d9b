// Stands in for the GUI toolkit's layout id (SolbeTec.GUI.LayoutID): the name a gadget has in its layout.
namespace SolbeTec.GUI
{
    public class LayoutID
    {
        public string Name { get; }

        public LayoutID(string _name)
        {
            Name = _name ?? string.Empty;
        }

        public override string ToString() => Name;
    }
}
