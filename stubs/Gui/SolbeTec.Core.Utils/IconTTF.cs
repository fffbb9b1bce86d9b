// Stands in for the GUI toolkit's icon reference (SolbeTec.Core.Utils.IconTTF): an icon by its path or by its
// ["font", "glyph"] name; nothing is drawn.
namespace SolbeTec.Core.Utils
{
    public class IconTTF
    {
        public string Name { get; }

        private IconTTF(string _name)
        {
            Name = _name;
        }

        public static IconTTF FromString(string _name) => string.IsNullOrEmpty(_name) ? null : new IconTTF(_name);

        public override string ToString() => Name;
    }
}
