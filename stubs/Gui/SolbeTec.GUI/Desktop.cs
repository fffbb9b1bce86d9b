// Stands in for the GUI toolkit's desktop (SolbeTec.GUI.Desktop): the IDE's one desktop, headless.
using SolbeTec.Graphics;

namespace SolbeTec.GUI
{
    public class Desktop
    {
        public static Desktop Main { get; } = new Desktop();

        public int ID => 0;
        /// <summary>The title of the IDE's window.</summary>
        public string Title { get; set; }
        public Dpi DpiX => Dpi.Default;
        public float DpiXFactor => DpiX.ToPixelsFactor;
        public int MouseX => DesktopManager.MouseX;
        public int MouseY => DesktopManager.MouseY;
        public int Width => WindowManager.Width;
        public int Height => WindowManager.Height;
    }
}
