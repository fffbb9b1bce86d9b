// Stands in for the GUI toolkit's layout id (SolbeTec.GUI.LayoutID): the name a gadget has in its layout.
namespace SolbeTec.GUI
{
    public class LayoutID
    {
        private static int ms_nextId;

        public string Name { get; }
        /// <summary>The layout entry's number, unique in this process.</summary>
        public int ID { get; } = Interlocked.Increment(ref ms_nextId);

        public LayoutID(string _name)
        {
            Name = _name ?? string.Empty;
        }

        public override string ToString() => Name;
    }
}
