// Stands in for the OS windowing details (Core.CoreOS.System.Windowing): no input-method window headless.
namespace Core.CoreOS.System
{
    public static class Windowing
    {
        public static bool IsIMECandidateWindowOpen() => false;

        public static void SetIMECandidateWindowPosition(int _x, int _y, int _lineHeight)
        {
        }

        public static void DismissIME()
        {
        }
    }
}
