// Stands in for the OS layer's keys (Core.CoreOS.Input.Key).
namespace Core.CoreOS.Input
{
    public enum Key
    {
        None,
        Up,
        Down,
        Return,
        Escape,
        Tab,
    }
}
