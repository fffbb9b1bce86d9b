/*
 * Declares callback delegate types for reporting job completion and progress.
 */
namespace SolbeTec.Plugins.LocalPackage
{
    /// <summary>
    /// Callers may omit _data, which then arrives as null.
    /// </summary>
    internal delegate void JobResultCallback(bool _bSuccess, object _data = null);
    internal delegate void JobProgressCallback(float progressPercent);
}
