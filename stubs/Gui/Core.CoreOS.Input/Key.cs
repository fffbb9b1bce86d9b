// Stands in for the OS layer's keys (Core.CoreOS.Input.Key): the keys the IDE's code names.
namespace Core.CoreOS.Input
{
    public enum Key
    {
        None,
        Enter, Escape, Tab, Space, Backspace, Delete,
        Up, Down, Left, Right, Home, End, PageUp, PageDown,
        LShift, RShift, LeftControl, RightControl, LeftMenu,
        Apostrophe, Minus, Plus, Period, Slash,
        OemBackslash, OemCloseBrackets, OemComma, OemEquals, OemOpenBrackets, OemSemicolon, OemTilde,
        KPDecimal, KPDivide, KPPeriod, KPPlus, KP_ENTER,
        _0, _1, _2, _3, _4, _5, _6, _7, _8, _9,
        Num0, Num1, Num2, Num3, Num4, Num5, Num6, Num7, Num8, Num9,
        a, b, c, d, e, f, g, h, i, j, k, l, m, n, o, p, q, r, s, t, u, v, w, x, y, z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }
}
