namespace SolbeTec
{
    public partial class IDE
    {
        /// <summary>
        /// The kinds of IDE build a package can set a minimum version for (no file declares the enum; written from its
        /// callers): the running IDE, the stable and monthly releases, and the internal debug build.
        /// </summary>
        public enum eBuildType
        {
            IDE,
            Stable,
            Monthly,
            eBuildType_Debug,
        }
    }
}
