// Stands in for the IDE's window manager (SolbeTec.GUI.WindowManager). Headless: no plugin built
// so far opens a window, so it holds nothing yet.
namespace SolbeTec.GUI
{
    public class WindowManager
    {
    }
}
