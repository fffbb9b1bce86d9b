// Stands in for the GUI toolkit's desktop manager (SolbeTec.GUI.DesktopManager): the IDE has one desktop.
namespace SolbeTec.GUI
{
    public static class DesktopManager
    {
        public static int PrimaryDesktop => 0;

        /// <summary>The desktop shown (the IDE has one).</summary>
        public static int Current => PrimaryDesktop;

        public static int GetId(int _desktop) => _desktop;
    }
}
