// Stands in for the OS layer's kinds of OS (Core.CoreOS.OSType), which Platform.OSType answers.
namespace Core.CoreOS
{
    public enum OSType
    {
        Windows,
        Mac,
        Linux,
        Unknown,
        /// <summary>No particular OS (what the OS is never answered as).</summary>
        AnyOS,
    }
}
