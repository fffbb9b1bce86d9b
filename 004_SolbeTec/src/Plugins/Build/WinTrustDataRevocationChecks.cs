namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// Specifies the level of certificate revocation checks to perform.
    /// </summary>
    enum WinTrustDataRevocationChecks : uint
    {
        /// <summary>
        /// No revocation checking.
        /// </summary>
        None = 0x00000000,
        /// <summary>
        /// Check the whole chain.
        /// </summary>
        WholeChain = 0x00000001,
    }
}
