// Stands in for the OS layer's keys (Core.CoreOS.Input.Key, Scancode, KeyModifiers): the ones the plugins test for.
namespace Core.CoreOS.Input
{
    public enum Key
    {
        None,
        Enter,
        PadReturn,
    }

    public enum Scancode
    {
        None,
    }

    [Flags]
    public enum KeyModifiers
    {
        None = 0,
    }
}
