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

        /// <summary>A layout's id and its instance's id name the same layout (callers hold either).</summary>
        public static implicit operator LayoutID(LayoutInstanceID _id) => _id == null ? null : new LayoutID(_id.Name);

        public static implicit operator LayoutInstanceID(LayoutID _id) => _id == null ? null : new LayoutInstanceID(_id.Name);
    }
}
