namespace Core.CoreOS.FileAPI
{
    /// <summary>
    /// File operation callback
    /// </summary>
    public delegate void FileOpCompleteCallback(object _result, object _userData);

    /// <summary>
    /// File error operation callback.
    /// </summary>
    public delegate void FileOpErrorCallback(FileError _result, string _message, object _userData);

    /// <summary>
    /// File progress update callback.
    /// </summary>
    public delegate void FileOpUpdateCallback(int _bytesRead, object _userData);
}
