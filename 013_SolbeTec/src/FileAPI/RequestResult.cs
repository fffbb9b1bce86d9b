namespace SolbeTec.FileAPI
{
    /// <summary>
    /// This notification occurs if the request has completed successfully.
    /// </summary>
    public delegate void RequestResult();

    /// <summary>
    /// Represents a result callback placed into a source control queue.
    /// </summary>
    public delegate void SourceControlActionComplete(string _description, object _userdata);

    /// <summary>
    /// Represents an error callback placed into a source control queue.
    /// </summary>
    public delegate void SourceControlActionError(string _description, object _userdata);

    /// <summary>
    /// Enum to map system file mode codes.
    /// </summary>
    public enum eFileMode
    {
        /// <summary>
        /// Specifies that the file should be created only if it does not already exist.
        /// </summary>
        CreateNew = 1,

        /// <summary>
        /// Specifies that the file should always be created even if it does already exist ( this will overwrite/delete any previous contents ).
        /// </summary>
        Create = 2,

        /// <summary>
        /// Specifies that an existing file should be opened.
        /// </summary>
        Open = 3,

        /// <summary>
        /// Specifies that a file should be opened if it exists, otherwise created.
        /// </summary>
        OpenOrCreate = 4,

        /// <summary>
        /// Specifies that a file should be opened for existing data which should be deleted.
        /// </summary>
        Truncate = 5,

        /// <summary>
        /// Specifies that a file should be opened for appending. If the file does not exist it will be created, otherwise the marker will be set at the end of the file.
        /// </summary>
        Append = 6
    }
}
