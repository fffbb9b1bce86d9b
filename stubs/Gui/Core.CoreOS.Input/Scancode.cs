// Stands in for the OS layer's key scancodes (Core.CoreOS.Input.Scancode).
namespace Core.CoreOS.Input
{
    public enum Scancode
    {
        None,
    }
}
