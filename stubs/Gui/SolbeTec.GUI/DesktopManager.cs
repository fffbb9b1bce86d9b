// Stands in for the GUI toolkit's desktop manager (SolbeTec.GUI.DesktopManager): the IDE has one desktop, a display of
// 1920x1080 pixels, and the mouse (headless) rests at its origin with no button pressed.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI
{
    public static class DesktopManager
    {
        public static int PrimaryDesktop => 0;

        /// <summary>The desktop shown (the IDE has one).</summary>
        public static int Current => PrimaryDesktop;

        public static int GetId(int _desktop) => _desktop;

        /// <summary>The desktops, front first.</summary>
        public static IList<int> DesktopDepthOrder => new[] { PrimaryDesktop };

        public static bool Exists(int _id) => DesktopDepthOrder.Contains(_id);

        /// <summary>Closes a desktop (the IDE's one desktop stays).</summary>
        public static void Close(int _id)
        {
        }

        public static void BringToFront(int _id)
        {
        }

        /// <summary>The desktop under a screen point (the one desktop covers the screen).</summary>
        public static int FindContainingDesktop(ipoint _point) => PrimaryDesktop;

        /// <summary>Where the mouse is on the screen.</summary>
        public static fpoint ScreenMouse => new fpoint(MouseX, MouseY);

        /// <summary>The screen point in the desktop's client area (the one desktop covers the screen).</summary>
        public static ipoint PointToClient(int _desktop, fpoint _point) => new ipoint((int)_point.x, (int)_point.y);

        public static Desktop Get(int _id) => WindowManager.GetDesktop(_id);

        public static int MouseX { get; set; }
        public static int MouseY { get; set; }
        public static eMouseButtons MouseButtons { get; set; }
        public static int CurrentDisplayWidth => 1920;
        /// <summary>The size of the desktop the IDE shows on.</summary>
        public static int Width => CurrentDisplayWidth;
        public static int Height => CurrentDisplayHeight;
        public static int CurrentDisplayHeight => 1080;

        public static bool IsApplicationBackground() => false;
        public static float CurrentDesktopWidth => 1920;
        public static float CurrentDesktopHeight => 1080;
    }
}
