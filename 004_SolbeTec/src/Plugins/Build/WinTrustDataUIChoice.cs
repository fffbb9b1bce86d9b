namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// Specifies the user's action if the file signature or catalog could not be verified.
    /// </summary>
    enum WinTrustDataUIChoice : uint
    {
        /// <summary>
        /// Valid This value displays all UI.
        /// </summary>
        All = 1,
        /// <summary>
        /// Valid This value does not display any UI.
        /// </summary>
        None = 2,
        /// <summary>
        /// Valid This value displays UI only if it is a bad certificate.
        /// </summary>
        NoBad = 3,
        /// <summary>
        /// Valid This value displays UI only if it is a good certificate.
        /// </summary>
        NoGood = 4,
    }
}
