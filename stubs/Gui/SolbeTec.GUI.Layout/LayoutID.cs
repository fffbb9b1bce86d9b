// Stands in for the GUI toolkit's layout id (SolbeTec.GUI.Layout.LayoutID): the name a gadget has in its layout.
namespace SolbeTec.GUI.Layout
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
