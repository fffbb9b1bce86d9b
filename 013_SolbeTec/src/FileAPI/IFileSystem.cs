using Core.CoreOS.FileAPI;

using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace SolbeTec.FileAPI
{
    /// <summary>
    /// Class to define access to the FileAPI object due to the instance being specific to each host platform provider.
    /// </summary>
    public interface IFileSystem
    {
        /// <summary>
        /// An event to allow workers to inform the system that a file has been processed.
        /// </summary>
        Core.Utils.WeakEvent<System.Action> OnFileProcessed { get; }

        /// <summary>
        /// Closes down the worker thread and file system. There after no new file operations will be serviced.
        /// </summary>
        /// <remarks>
        /// This call will block until completed.
        /// </remarks>
        void Quit();

        /// <summary>
        /// This must be called regularly to keep processing progress updates.
        /// </summary>
        /// <remarks>
        /// You should call this from the main app loop.
        /// </remarks>
        void Tick(bool _applicationIsBackground);

        /// <summary>
        /// Loads a String from the hosts file system.  String data is allowed to contain nested zeros.
        /// </summary>
        /// <param name="_path">The file path to load.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the load operation has completed successfully. If this is null the operation is evaluated for an error only and does not create an allocation in <see cref="IFileRequest.Result"/>.  The suceeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_priority">A priority to control the queue ordering of this read request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_onupdate">A callback executed by the system to update progress during the read.  This update notification is an optional feature which can be left as null.  The succeeding delegate's signature
        /// should be of format: void OnUpdate(IFileRequest _request) {...}</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each load.</param>
        /// <returns>A IFileRequest instance that contains information about the load state.  This will remain valid until <see cref="FileOpCompleteCallback"/> or <see cref="FileOpErrorCallback"/> callbacks are executed.</returns>
        /// <remarks>
        /// Loading with this method will leave a null terminator at the end of the loaded data. This is a convenience feature
        /// to allow zero based strings to be set. This convenience should not be relied upon, and if you require a specific mechanism for GetStreaming you should use the low level <see cref="GetStream(string, FileOpCompleteCallback, FileOpErrorCallback, int, object)"/> function
        /// directly. Also note, the returned byte array is recorded at fixed length so it should never be be used directly to get the 'Length' of the data returned. Instead always use the
        /// <see cref="IFileRequest.BytesProcessed"/> to access actual length.
        /// </remarks>
        /// <seealso cref="IFileRequest"/>
        /// <seealso cref="FileOpCompleteCallback"/>
        /// <seealso cref="FileOpErrorCallback"/>
        /// <seealso cref="FileOpUpdateCallback"/>
        /// <seealso cref="ReadBinary(string, FileOpCompleteCallback, FileOpErrorCallback, int, FileOpUpdateCallback, object)"/>
        IFileRequest ReadText(string _path, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, int _priority, global::Core.CoreOS.FileAPI.FileOpUpdateCallback _onupdate, object _userData);

        /// <summary>
        /// Loads an array of bytes from the hosts file system.
        /// </summary>
        /// <param name="_path">The file path to load.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the load operation has completed successfully. If this is null the operation is evaluated for an error only and does not create an allocation in <see cref="IFileRequest.Result"/>.  The suceeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_priority">A priority to control the queue ordering of this read request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_onupdate">A callback executed by the system to update progress during the read.  This update notification is an optional feature which can be left as null.  The succeeding delegate's signature
        /// should be of format: void OnUpdate(IFileRequest _request) {...}</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each load.</param>
        /// <returns>A IFileRequest instance that contains information about the load state.  This will remain valid until <see cref="FileOpCompleteCallback"/> or <see cref="FileOpErrorCallback"/> callbacks are executed.</returns>
        /// <remarks>
        /// Loading with this method will leave a null terminator at the end of the loaded data. This is a convenience feature
        /// to allow zero based strings to be set. This convenience should not be relied upon, and if you require a specific mechanism for GetStreaming you should use the low level <see cref="GetStream(string, FileOpCompleteCallback, FileOpErrorCallback, int, object)"/> function
        /// directly. Also note, the returned byte array is recorded at fixed length so it should never be be used directly to get the 'Length' of the data returned. Instead always use the
        /// <see cref="IFileRequest.BytesProcessed"/> to access actual length.
        /// </remarks>
        /// <seealso cref="IFileRequest"/>
        /// <seealso cref="FileOpCompleteCallback"/>
        /// <seealso cref="FileOpErrorCallback"/>
        /// <seealso cref="FileOpUpdateCallback"/>
        /// <seealso cref="ReadText(string, FileOpCompleteCallback, FileOpErrorCallback, int, FileOpUpdateCallback, object)"/>
        IFileRequest ReadBinary(string _path, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, int _priority, global::Core.CoreOS.FileAPI.FileOpUpdateCallback _onupdate, object _userData);

        /// <summary>
        /// Loads JSON data from the hosts file system.
        /// </summary>
        /// <param name="_path">The file path to load.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the load operation has completed successfully. If this is null the operation is evaluated for an error only and does not create an allocation in <see cref="IFileRequest.Result"/>.  The suceeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_priority">A priority to control the queue ordering of this read request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_onupdate">A callback executed by the system to update progress during the read.  This update notification is an optional feature which can be left as null.  The succeeding delegate's signature
        /// should be of format: void OnUpdate(IFileRequest _request) {...}</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each load.</param>
        /// <returns>A IFileRequest instance that contains information about the load state.  This will remain valid until <see cref="FileOpCompleteCallback"/> or <see cref="FileOpErrorCallback"/> callbacks are executed.</returns>
        /// <seealso cref="FileOpCompleteCallback"/>
        /// <seealso cref="FileOpErrorCallback"/>
        /// <seealso cref="FileOpUpdateCallback"/>
        /// <seealso cref="IFileRequest"/>
        IFileRequest ReadJSON(string _path, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, int _priority, global::Core.CoreOS.FileAPI.FileOpUpdateCallback _onupdate, object _userData);

        /// <summary>
        /// Loads xml data from the hosts file system.
        /// </summary>
        /// <param name="_path">The file path to load.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the load operation has completed successfully. If this is null the operation is evaluated for an error only and does not create an allocation in <see cref="IFileRequest.Result"/>.  The suceeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_priority">A priority to control the queue ordering of this read request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_onupdate">A callback executed by the system to update progress during the read.  This update notification is an optional feature which can be left as null.  The succeeding delegate's signature
        /// should be of format: void OnUpdate(IFileRequest _request) {...}</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each load.</param>
        /// <returns>A IFileRequest instance that contains information about the load state.  This will remain valid until <see cref="FileOpCompleteCallback"/> or <see cref="FileOpErrorCallback"/> callbacks are executed.</returns>
        /// <seealso cref="FileOpCompleteCallback"/>
        /// <seealso cref="FileOpErrorCallback"/>
        /// <seealso cref="FileOpUpdateCallback"/>
        /// <seealso cref="IFileRequest"/>
        IFileRequest ReadXML(string _path, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, int _priority, global::Core.CoreOS.FileAPI.FileOpUpdateCallback _onupdate, object _userData);

        /// <summary>
        /// Loads a binary IFF file.
        /// </summary>
        /// <param name="_path">The file path to load.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the load operation has completed successfully. If this is null the operation is evaluated for an error only and does not create an allocation in <see cref="IFileRequest.Result"/>.  The suceeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_priority">A priority to control the queue ordering of this read request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_onupdate">A callback executed by the system to update progress during the read.  This update notification is an optional feature which can be left as null.  The succeeding delegate's signature
        /// should be of format: void OnUpdate(IFileRequest _request) {...}</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each load.</param>
        /// <returns>A IFileRequest instance that contains information about the load state.  This will remain valid until <see cref="FileOpCompleteCallback"/> or <see cref="FileOpErrorCallback"/> callbacks are executed.</returns>
        /// <seealso cref="FileOpCompleteCallback"/>
        /// <seealso cref="FileOpErrorCallback"/>
        /// <seealso cref="FileOpUpdateCallback"/>
        /// <seealso cref="IFileRequest"/>
        IFileRequest ReadIFF(string _path, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, int _priority, global::Core.CoreOS.FileAPI.FileOpUpdateCallback _onupdate, object _userData);

        /// <summary>
        /// Opens a stream to a file for reading.
        /// </summary>
        /// <param name="_path">The file path to load.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the load operation has completed successfully. The succeeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_priority">A priority to control the queue ordering of this read request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each load.</param>
        /// <returns>A IFileRequest instance that contains information about the requested operation.  A successful operation will have FileRequest.Success equal to true, FileRequest.ErrorText == null and FileRequest.Stream! == null.  You MUST call FileRequest.Release() to free FileRequest.Stream if you do not pass it to another call.</returns>
        /// <remarks>
        /// No attempt to async load the stream occurs here. It only opens the file and does not read any data.
        /// <para>You MUST close the stream using <see cref="System.IO.Stream.Close"/> once succesfully opened.  This will invalidate the IFileRequest implicitly and it could be recycled after the command has completed.</para>
        /// </remarks>
        /// <seealso cref="FileOpCompleteCallback"/>
        /// <seealso cref="FileOpErrorCallback"/>
        /// <seealso cref="FileOpUpdateCallback"/>
        /// <seealso cref="IFileRequest"/>
        IFileRequest GetStream(string _path, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, int _priority, object _userData);

        /// <summary>
        /// Writes 'string' to the file system.  <see cref="IFileRequest.BytesProcessed"/> is utilised to store the
        /// number of bytes written.
        /// </summary>
        /// <param name="_path">The file path to save to.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_data">The text to write to the file.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the save operation has completed successfully. The succeeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_openMode">How the file should be interpreted once it is open.</param>
        /// <param name="_priority">A priority to control the queue ordering of this write request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_onupdate">A callback executed by the system to update progress during the write.  This update notification is an optional feature which can be left as null.  The succeeding delegate's signature
        /// should be of format: void OnUpdate(IFileRequest _request) {...}</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each save.</param>
        /// <returns>A FileRequest instance that contains information about the requested operation.  A successful operation will have FileRequest.Success equal to true and FileRequest.ErrorText == null.</returns>
        /// <remarks>
        /// On most platforms this function will create any required directories that don't exist.
        /// </remarks>
        /// <seealso cref="FileOpCompleteCallback"/>
        /// <seealso cref="FileOpErrorCallback"/>
        /// <seealso cref="FileOpUpdateCallback"/>
        /// <seealso cref="IFileRequest"/>
        IFileRequest WriteText(string _path, string _data, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, eFileMode _openMode, int _priority, global::Core.CoreOS.FileAPI.FileOpUpdateCallback _onupdate, object _userData);

        /// <summary>
        /// Writes binary data to the file system.  <see cref="IFileRequest.BytesProcessed"/> is utilised to store the
        /// number of bytes written.
        /// </summary>
        /// <param name="_path">The file path to save to.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_data">The data to write to the file.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the save operation has completed successfully. The succeeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_openMode">How the file should be interpreted once it is open.</param>
        /// <param name="_priority">A priority to control the queue ordering of this write request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_onupdate">A callback executed by the system to update progress during the write.  This update notification is an optional feature which can be left as null.  The succeeding delegate's signature
        /// should be of format: void OnUpdate(IFileRequest _request) {...}</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each save.</param>
        /// <returns>A FileRequest instance that contains information about the requested operation.  A successful operation will have FileRequest.Success equal to true and FileRequest.ErrorText == null.</returns>
        /// <remarks>
        /// On most platforms this function will create any required directories that don't exist.
        /// </remarks>
        /// <seealso cref="FileOpCompleteCallback"/>
        /// <seealso cref="FileOpErrorCallback"/>
        /// <seealso cref="FileOpUpdateCallback"/>
        /// <seealso cref="IFileRequest"/>
        IFileRequest WriteBinary(string _path, byte[] _data, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, eFileMode _openMode, int _priority, global::Core.CoreOS.FileAPI.FileOpUpdateCallback _onupdate, object _userData);

        /// <summary>
        /// Writes JSON to the file system.
        /// </summary>
        /// <param name="_path">The file path to save to.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_data">The JSON data to serialise.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the save operation has completed successfully. The succeeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_openMode">How the file should be interpreted once it is open.</param>
        /// <param name="_priority">A priority to control the queue ordering of this write request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_onupdate">A callback executed by the system to update progress during the write.  This update notification is an optional feature which can be left as null.  The succeeding delegate's signature
        /// should be of format: void OnUpdate(IFileRequest _request) {...}</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each save.</param>
        /// <returns>A FileRequest instance that contains information about the requested operation.  A successful operation will have FileRequest.Success equal to true and FileRequest.ErrorText == null.</returns>
        /// <remarks>
        /// On most platforms this function will create any required directories that don't exist.
        /// </remarks>
        /// <seealso cref="FileOpCompleteCallback"/>
        /// <seealso cref="FileOpErrorCallback"/>
        /// <seealso cref="FileOpUpdateCallback"/>
        /// <seealso cref="IFileRequest"/>
        IFileRequest WriteJSON(string _path, Dictionary<string, object> _data, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, eFileMode _openMode, int _priority, global::Core.CoreOS.FileAPI.FileOpUpdateCallback _onupdate, object _userData);

        /// <summary>
        /// Writes XMLDocument 'data' to the file system.  <seealso cref="IFileRequest.BytesProcessed"/> is utilised to store the
        /// number of bytes required to write the entire XML document.
        /// </summary>
        /// <param name="_path">The file path to save to.  If the path is relative it is evaluated from the user's current working directory.</param>
        /// <param name="_data">The data to write to the file.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the save operation has completed successfully. The succeeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_openMode">How the file should be interpreted once it is open.</param>
        /// <param name="_priority">A priority to control the queue ordering of this write request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_onupdate">A callback executed by the system to update progress during the write.  This update notification is an optional feature which can be left as null.  The succeeding delegate's signature
        /// should be of format: void OnUpdate(IFileRequest _request) {...}</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each save.</param>
        /// <returns>A FileRequest instance that contains information about the requested operation.  A successful operation will have FileRequest.Success equal to true and FileRequest.ErrorText == null.</returns>
        /// <remarks>
        /// On most platforms this function will create any required directories that don't exist.
        /// </remarks>
        /// <seealso cref="FileOpCompleteCallback"/>
        /// <seealso cref="FileOpErrorCallback"/>
        /// <seealso cref="FileOpUpdateCallback"/>
        /// <seealso cref="IFileRequest"/>
        IFileRequest WriteXML(string _path, XmlDocument _data, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, eFileMode _openMode, int _priority, global::Core.CoreOS.FileAPI.FileOpUpdateCallback _onupdate, object _userData);

        /// <summary>
        /// Queries if a directory exists or not.
        /// </summary>
        /// <param name="_path">The directory path to query.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the operation has completed successfully, not that the directory is guaranteed to exist. The succeeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <returns>A IFileRequest instance that contains information about the request.  A successful operation will have IFileRequest.Success equal to true and IFileRequest.ErrorText == null, if the directory exists then IFileRequest.BytesProcessed == 1 else IFileRequest.BytesProcessed == 0.</returns>
        /// <remarks>
        /// Always use IFileRequest.BytesProcessed to access whether the directory exists or not.
        /// </remarks>
        /// <seealso cref="FileOpCompleteCallback"/>
        /// <seealso cref="FileOpErrorCallback"/>
        /// <seealso cref="IFileRequest"/>
        /// <seealso cref="FileExists(string, FileOpCompleteCallback, FileOpErrorCallback)"/>
        IFileRequest DirectoryExists(string _path, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror);

        /// <summary>
        /// Queries if a file exists or not.
        /// </summary>
        /// <param name="_path">The directory path to query.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the operation has completed successfully, not that the file is guaranteed to exist. The succeeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <returns>A IFileRequest instance that contains information about the request.  A successful operation will have IFileRequest.Success equal to true and IFileRequest.ErrorText == null, if the file exists then IFileRequest.BytesProcessed == 1 else IFileRequest.BytesProcessed == 0.</returns>
        /// <remarks>
        /// Always use IFileRequest.BytesProcessed to access whether the file exists or not.
        /// </remarks>
        /// <seealso cref="FileOpCompleteCallback"/>
        /// <seealso cref="FileOpErrorCallback"/>
        /// <seealso cref="IFileRequest"/>
        /// <seealso cref="DirectoryExists(string, FileOpCompleteCallback, FileOpErrorCallback)"/>
        IFileRequest FileExists(string _path, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror);

        /// <summary>
        /// Creates a new directory at the specified location.
        /// </summary>
        IFileRequest CreateDirectory(string _path, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror);

        /// <summary>
        /// Gets all directory ( shallow only ) entries that match the specified search pattern. Special care is needed when wanting to match
        /// patterns with capitol letters and the host OS varies. For this reason you should use the search pattern '*' as blanket when required.
        /// I.e. to match name3 you can search using 'name3' or the extension '.ext' in order to match all extension types you should use the
        /// search pattern '*.ext'.
        /// </summary>
        IFileRequest GetDirectoryEntries(string _path, string _searchPattern, System.IO.SearchOption _searchOption, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, object _userdata);

        /// <summary>
        /// Gets all file ( shallow only ) entries that match the specified search pattern. Special care is needed when wanting to match
        /// patterns with capitol letters and the host OS varies. For this reason you should use the search pattern '*' as blanket when required.
        /// I.e. to match name3 you can search using 'name3' or the extension '.ext' in order to match all extension types you should use the
        /// search pattern '*.ext'.
        /// </summary>
        IFileRequest GetFiles(string _path, string _searchPattern, System.IO.SearchOption _searchOption, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, object _userdata);

        /// <summary>
        /// Copies a source file to a destination copy.
        /// </summary>
        /// <param name="_srcfile">The source filename to copy.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_destfile">The destination filename.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the copy operation has completed successfully. The succeeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_priority">A priority to control the queue ordering of this copy request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_onupdate">A callback executed by the system to update progress during the copy operation.  This update notification is an optional feature which can be left as null.  The succeeding delegate's signature
        /// should be of format: void OnUpdate(IFileRequest _request) {...}</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each copy operation.</param>
        /// <returns>A IFileRequest instance that contains information about the requested operation.  A successful operation will have IFileRequest.Success equal to true and IFileRequest.ErrorText == null.</returns>
        IFileRequest CopyFile(string _srcfile, string _destfile, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, int _priority, global::Core.CoreOS.FileAPI.FileOpUpdateCallback _onupdate, object _userData);

        /// <summary>
        /// Recursively copies a source directory to a destination directory.
        /// </summary>
        /// <param name="_srcdir">The source directory name to copy.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_destdir">The destination directory.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the copy operation has completed successfully. The succeeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_priority">A priority to control the queue ordering of this copy request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each copy operation.</param>
        /// <param name="_excludeExt">An extension to exclude from the copy operation (optional).</param>
        /// <returns>A IFileRequest instance that contains information about the requested operation.  A successful operation will have IFileRequest.Success equal to true and IFileRequest.ErrorText == null.</returns>
        IFileRequest CopyDirectory(string _srcdir, string _destdir, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, int _priority, object _userData, string _excludeExt);

        /// <summary>
        /// Moves a source file to a destination copy.
        /// </summary>
        /// <param name="_srcfile">The source filename to move.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_destfile">The destination filename.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the move operation has completed successfully. The succeeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_priority">A priority to control the queue ordering of this move request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each move operation.</param>
        /// <returns>A IFileRequest instance that contains information about the requested operation.  A successful operation will have IFileRequest.Success equal to true and IFileRequest.ErrorText == null.</returns>
        IFileRequest MoveFile(string _srcfile, string _destfile, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, int _priority, object _userData);

        /// <summary>
        /// Recursively moves a source directory to a destination directory.
        /// </summary>
        /// <param name="_srcdir">The source directory name to copy.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_destdir">The destination directory.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the move operation has completed successfully. The succeeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_priority">A priority to control the queue ordering of this move request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each move operation.</param>
        /// <returns>A IFileRequest instance that contains information about the requested operation.  A successful operation will have IFileRequest.Success equal to true and IFileRequest.ErrorText == null.</returns>
        IFileRequest MoveDirectory(string _srcdir, string _destdir, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, int _priority, object _userData);

        /// <summary>
        /// Deletes a file.
        /// </summary>
        /// <param name="_srcfile">The filename to delete.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the delete operation has completed successfully. The succeeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_priority">A priority to control the queue ordering of this delete request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each delete operation.</param>
        /// <returns>A IFileRequest instance that contains information about the requested operation.  A successful operation will have IFileRequest.Success equal to true and IFileRequest.ErrorText == null.</returns>
        IFileRequest DeleteFile(string _srcfile, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, int _priority, object _userData);

        /// <summary>
        /// Recursively deletes a directory.
        /// </summary>
        /// <param name="_srcdir">The directory to delete.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the delete operation has completed successfully. The succeeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_priority">A priority to control the queue ordering of this delete request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each delete operation.</param>
        /// <returns>A IFileRequest instance that contains information about the requested operation.  A successful operation will have IFileRequest.Success equal to true and IFileRequest.ErrorText == null.</returns>
        IFileRequest DeleteDirectory(string _srcdir, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, int _priority, object _userData);

        /// <summary>
        /// Sets the process working directory.
        /// </summary>
        /// <param name="_path">The working directory to use.  The directory will be created if non-existent.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the working directory has been successfully set up. The succeeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <returns>A IFileRequest instance that contains information about the requested operation.  A successful operation will have IFileRequest.Success equal to true and IFileRequest.ErrorText == null.</returns>
        /// <remarks>
        /// On some OS's this will have no effect.
        /// </remarks>
        IFileRequest SetWorkingDirectory(string _path, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror);

        /// <summary>
        /// Gets the size of a file.
        /// </summary>
        /// <param name="_path">The path to query.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the size operation has completed successfully. The succeeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_priority">A priority to control the queue ordering of this query request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each file size operation.</param>
        /// <returns>A IFileRequest instance that contains information about the requested operation.  A successful operation will have IFileRequest.Success equal to true and IFileRequest.ErrorText == null, the file size in bytes can be read from the IFileRequest.Result variable.</returns>
        IFileRequest GetFileSize(string _path, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, int _priority, object _userData);

        /// <summary>
        /// Gets information about a filesystem object.
        /// </summary>
        /// <param name="_path">The path to query.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the size operation has completed successfully. The succeeding delegate's signature
        /// should be of format: void OnComplete(FileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(FileRequest _request) {...}</param>
        /// <param name="_priority">A priority to control the queue ordering of this query request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each file size operation.</param>
        /// <returns>A FileRequest instance that contains information about the requested operation.  A successful operation will have FileRequest.Success equal to true and FileRequest.ErrorText == null, the file information data is stored in a FileProperites instance in IFileRequest.Result variable.</returns>
        IFileRequest GetFileInfo(string _path, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, int _priority, object _userData);

        /// <summary>
        /// Gets file attributes.
        /// </summary>
        /// <param name="_path">The path to query.  If the path is relative it is evaluated from the current working directory.</param>
        /// <param name="_oncomplete">A callback to notify the caller that the size operation has completed successfully. The succeeding delegate's signature
        /// should be of format: void OnComplete(IFileRequest _request) {...}</param>
        /// <param name="_onerror">A callback to notify that an error has occurred.  The 'ErrorText' will contain error information.  The suceeding delegate's signature should be of format: void OnError(IFileRequest _request) {...}</param>
        /// <param name="_priority">A priority to control the queue ordering of this query request.  This value should be from -100 (lowest priority ) to 100 (highest priority).</param>
        /// <param name="_userData">An optional object that is propogated through to the callbacks.  This allows you to associate application specific data with each file size operation.</param>
        /// <returns>A IFileRequest instance that contains information about the requested operation.  A successful operation will have IFileRequest.Success equal to true and IFileRequest.ErrorText == null, attributes can be read by querying the Attribute property in the file information.</returns>
        IFileRequest GetFileAttributes(string _path, global::Core.CoreOS.FileAPI.FileOpCompleteCallback _oncomplete, global::Core.CoreOS.FileAPI.FileOpErrorCallback _onerror, int _priority, object _userData);
    }
}
