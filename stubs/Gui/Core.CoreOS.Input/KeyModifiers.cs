// Stands in for the OS layer's key modifiers (Core.CoreOS.Input.KeyModifiers).
namespace Core.CoreOS.Input
{
    [Flags]
    public enum KeyModifiers
    {
        None = 0,
    }
}
