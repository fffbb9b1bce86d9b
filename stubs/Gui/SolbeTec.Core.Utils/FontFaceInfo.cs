// Stands in for the GUI toolkit's font description (SolbeTec.Core.Utils.FontFaceInfo): a face name, size and
// whether ligatures are used.
namespace SolbeTec.Core.Utils
{
    public class FontFaceInfo
    {
        public string Face { get; set; }
        public int Size { get; set; }
        public bool UseLigatures { get; set; }
    }
}
