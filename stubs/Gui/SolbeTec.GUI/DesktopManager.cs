// Stands in for the GUI toolkit's desktop manager (SolbeTec.GUI.DesktopManager): the IDE has one desktop.
namespace SolbeTec.GUI
{
    public static class DesktopManager
    {
        public static int PrimaryDesktop => 0;
        public static float CurrentDesktopWidth => 1920;
        public static float CurrentDesktopHeight => 1080;
    }
}
