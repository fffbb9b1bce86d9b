namespace Core.CoreOS.FileAPI
{
    /// <summary>
    /// Common File operation result.
    /// Some common error returns are implicitly casted from DirectoryScanError
    /// </summary>
    public enum FileError
    {
        /// <summary>
        /// Positive values mean the operation is still in progress, zero means success and negative
        /// means failure. OK and NoError share 0, so either one compares equal.
        /// </summary>
        Pending         = 2,
        Processing      = 1,

        OK              = 0,
        NoError         = 0, // No error

        FileNotFound    = -1, // File or path was not found
        Locked          = -2, // Couldn't get lock
        DirectoryNotFound=-3, // Directory not found or not a directory
        PathTooLong     = -4, // Path is too long
        Timeout         = -5, // Timeout
        Inaccessible    = -6, // Does not have access
        Cancelled       = -7, // User cancelled operation
        InvalidData     = -8, // Data is invalid
        InvalidRequest  = -9, // Operation not permitted on supplied values
        UnknownError    = -10,// Unknown exception occurred
    }
}
