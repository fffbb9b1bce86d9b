/*
 * Status codes for file operations: positive values mean the operation is still running, zero
 * means success (OK and NoError share it), negative values are failures; plus completion, error
 * and progress callback signatures.
 */
namespace Core.CoreOS.FileAPI
{
  public enum FileError
  {
    Pending = 2,
    Processing = 1,
    OK = 0,
    NoError = 0,
    FileNotFound = -1,
    Locked = -2,
    DirectoryNotFound = -3,
    PathTooLong = -4,
    Timeout = -5,
    Inaccessible = -6,
    Cancelled = -7,
    InvalidData = -8,
    InvalidRequest = -9,
    UnknownError = -10,
  }

  public delegate void FileOpCompleteCallback(object _result, object _userData);
  public delegate void FileOpErrorCallback(FileError _result, string _message, object _userData);
  public delegate void FileOpUpdateCallback(int _bytesRead, object _userData);
}
