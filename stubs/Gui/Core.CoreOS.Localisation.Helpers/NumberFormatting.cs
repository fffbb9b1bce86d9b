// Stands in for the OS layer's number formatting helpers (Core.CoreOS.Localisation.Helpers): a byte count as the user
// reads it, in the current culture.
namespace Core.CoreOS.Localisation.Helpers
{
    public static class NumberFormatting
    {
        /// <summary>The count divided by 1024 _size times, whole or with two decimals.</summary>
        public static string PrettyBytes(this int _bytes, int _size, bool _decimal = false) => string.Format(_decimal ? "{0:0.00}" : "{0:0}", _bytes / Math.Pow(1024, _size));
    }
}
