// Stands in for the OS layer's key modifiers (Core.CoreOS.Input.KeyModifiers).
namespace Core.CoreOS.Input
{
    [Flags]
    public enum KeyModifiers
    {
        None = 0,
        LeftShift = 1 << 0,
        RightShift = 1 << 1,
        LeftControl = 1 << 2,
        RightControl = 1 << 3,
        LeftAlt = 1 << 4,
        RightAlt = 1 << 5,
        LeftMeta = 1 << 6,
        RightMeta = 1 << 7,
        Shift = LeftShift | RightShift,
        Ctrl = LeftControl | RightControl,
        Alt = LeftAlt | RightAlt,
        GUI = LeftMeta | RightMeta,
    }
}
