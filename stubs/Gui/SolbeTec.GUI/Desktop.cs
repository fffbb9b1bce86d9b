// Stands in for the GUI toolkit's desktop (SolbeTec.GUI.Desktop): the IDE's main window, headless: its title is
// kept, it has no size.
using SolbeTec.Graphics;

namespace SolbeTec.GUI
{
    public class Desktop
    {
        public string Title { get; set; }
        public float Width => 0;
        public float Height => 0;
        public Dpi DpiX { get; } = new Dpi();
        public float DpiXFactor => 1.0f;
    }
}
