// Stands in for the OS layer's mouse buttons (SolbeTec.Core.Utils.eMouseButtons), with the keys held with them and a
// second click (double click).
namespace SolbeTec.Core.Utils
{
    [Flags]
    public enum eMouseButtons
    {
        None = 0,
        kMouseButtonNone = None,
        Left = 1,
        Right = 2,
        Middle = 4,
        X1 = 8,
        Buttons = Left | Right | Middle | X1,
        Ctrl = 16,
        Alt = 32,
        Click2 = 64,
    }

    public static class eMouseButtonsExtensions
    {
        public static bool HasAnyFlag(this eMouseButtons _buttons, eMouseButtons _flags) => (_buttons & _flags) != 0;
    }
}
