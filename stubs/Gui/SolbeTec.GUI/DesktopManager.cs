// Stands in for the GUI toolkit's desktop manager (SolbeTec.GUI.DesktopManager): the IDE has one desktop.
namespace SolbeTec.GUI
{
    public static class DesktopManager
    {
        public static int PrimaryDesktop => 0;

        private static readonly Desktop ms_desktop = new Desktop();

        /// <summary>The desktop of the id (the one desktop).</summary>
        public static Desktop Get(int _id) => _id == PrimaryDesktop ? ms_desktop : null;
    }
}
