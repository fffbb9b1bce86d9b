namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// Describes the result of the verification as either an error code or success.
    /// </summary>
    enum WinVerifyTrustResult : uint
    {
        /// <summary>
        /// The file is trusted and all necessary checks were successful.
        /// </summary>
        Success = 0,
        ProviderUnknown = 0x800B0001,
        ActionUnknown = 0x800B0002,
        SubjectFormUnknown = 0x800B0003,
        SubjectNotTrusted = 0x800B0004,
        FileNotSigned = 0x800B0100,
        SubjectExplicitlyDistrusted = 0x800B0111,
        SignatureOrFileCorrupt = 0x80096010,
        SubjectCertExpired = 0x800B0101,
        SubjectCertificateRevoked = 0x800B010C,
    }
}
