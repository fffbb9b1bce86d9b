namespace SolbeTec.GMDebug.Networking
{
    public enum eConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        ConnectionError
    }

    /// <summary>
    /// Reasons a connection attempt failed.
    /// </summary>
    internal enum eNetworkError
    {
        None,
        NULL_Argument,
        Socket_Error,
        General_Exception,
        LoginError,
        InvalidGameStructure,
        VersionError
    };
}
