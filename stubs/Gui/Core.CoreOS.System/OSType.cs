// Stands in for the OS layer's operating-system kinds (Core.CoreOS.System.OSType).
namespace Core.CoreOS.System
{
    public enum OSType
    {
        Windows,
        Mac,
        Linux,
    }
}
