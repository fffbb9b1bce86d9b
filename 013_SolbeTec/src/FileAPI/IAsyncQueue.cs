using System;
using System.Threading.Tasks;

namespace SolbeTec.FileAPI
{
  /// <summary>
  /// Operation run by the file system on a background task.
  /// </summary>
  public delegate Task FileOperation();

  /// <summary>
  /// Queue of asynchronous requests.
  /// </summary>
  public interface IAsyncQueue : IDisposable
  {
    /// <summary>
    /// The queue is IDisposable, so whoever creates it disposes it.
    /// </summary>
    void Clear();
    void QueueRequest(IAsyncRequest _request);
    /// <summary>
    /// _amount is -1 when the caller gives no amount.
    /// </summary>
    bool DispatchCompletedRequests(int _amount = -1);
    bool PrioritiseRequest(IAsyncRequest _request);
  }
}
