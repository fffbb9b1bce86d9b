using Core.CoreOS.FileAPI;

namespace SolbeTec.FileAPI
{		
  /// <summary>	
  /// Class describes a generic file request 
  /// </summary>
  public interface IFileRequest
  { 
    /// <summary>
    /// Result is settable as well as readable. wait returns a FileError and done reports through
    /// separate success and error callbacks.
    /// </summary>
    FileError Result { get; set; }

    void done(FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror);
    FileError wait();
  }
}
